using System;

namespace POS.Desktop.ViewModels;

/// <summary>
/// صف منتج قريب من انتهاء الصلاحية.
/// </summary>
public class ExpiringProductRow
{
    public string ProductName { get; set; } = string.Empty;
    public DateTime ExpiryDate { get; set; }
    /// <summary>
    /// This is stored, not computed from ExpiryDate, so it does not change as time passes.
    /// </summary>
    public int DaysLeft { get; set; }
}
