namespace POS.Desktop.ViewModels;

/// <summary>
/// نوع الخصم على السطر أو على الفاتورة كاملة.
/// </summary>
public enum DiscountKind
{
    None,
    Percentage,
    Fixed,
}
