using CommunityToolkit.Mvvm.ComponentModel;
using POS.Desktop.Models;

namespace POS.Desktop.ViewModels;

/// <summary>
/// بيانات نافذة طباعة ملصقات الباركود لمنتج واحد: المنتج، عدد الملصقات،
/// ورسالة الحالة عند غياب الباركود.
/// </summary>
public partial class BarcodeLabelsViewModel : ObservableObject
{
    public Product Product { get; }

    [ObservableProperty]
    private int quantity = 1;

    [ObservableProperty]
    private string statusMessage = string.Empty;

    /// <summary>
    /// Whitespace-only barcodes count as missing.
    /// </summary>
    public bool HasBarcode => !string.IsNullOrWhiteSpace(Product.Barcode);

    public BarcodeLabelsViewModel(Product product)
    {
        Product = product;
        // The status message is only set at construction. Adding a barcode later does not clear
        // it.
        if (!HasBarcode)
            StatusMessage = "هذا المنتج ما عنده باركود مسجّل — أضف باركود له أولًا من شاشة إدارة المنتجات";
    }
}
