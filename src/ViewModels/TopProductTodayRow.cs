namespace POS.Desktop.ViewModels;

/// <summary>
/// صف المنتج الأكثر مبيعاً اليوم.
/// </summary>
public class TopProductTodayRow
{
    public string ProductName { get; set; } = string.Empty;
    /// <summary>
    /// The total is decimal, so fractional quantities sold are kept.
    /// </summary>
    public decimal TotalQuantity { get; set; }
}
