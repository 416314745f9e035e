/*
 * One change to a product's stock quantity, typed Sale, Purchase or Return. It can point at its
 * source by reference type and id, and is stamped with the local time.
 */
namespace POS.Desktop.Models;

public class StockMovement
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string ProductId { get; set; } = string.Empty;
    public StockMovementType MovementType { get; set; }
    public decimal QuantityChange { get; set; }
    public string? ReferenceType { get; set; }
    public string? ReferenceId { get; set; }
    public string? Notes { get; set; }
    public string? UserId { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.Now;
}
