/*
 * A named role with five permission flags, all false by default: void, discount, products, reports
 * and users.
 */
namespace POS.Desktop.Models;

public class Role
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Name { get; set; } = string.Empty;
    public bool CanVoidInvoice { get; set; }
    public bool CanApplyDiscount { get; set; }
    public bool CanManageProducts { get; set; }
    public bool CanViewReports { get; set; }
    public bool CanManageUsers { get; set; }
}
