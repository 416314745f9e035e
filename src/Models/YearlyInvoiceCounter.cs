/*
 * A year paired with the last number counted for it.
 */
namespace POS.Desktop.Models;

public class YearlyInvoiceCounter
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public int Year { get; set; }
    public int LastNumber { get; set; }
}
