namespace POS.Desktop.ViewModels;

/// <summary>
/// صف منتج تحت الحد الأدنى.
/// </summary>
public class LowStockRow
{
    public string ProductName { get; set; } = string.Empty;
    /// <summary>
    /// Both quantities are decimal, so fractional stock levels are allowed.
    /// </summary>
    public decimal QuantityOnHand { get; set; }
    public decimal ReorderLevel { get; set; }
}
