/*
 * A named way of paying, referenced by each Payment.
 */
namespace POS.Desktop.Models;

public class PaymentMethod
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Name { get; set; } = string.Empty;
}
