using CommunityToolkit.Mvvm.ComponentModel;
using POS.Desktop.Models;

namespace POS.Desktop.ViewModels;

/// <summary>
/// يمثل سطر منتج واحد في سلة المبيعات - الكمية الحالية والسعر والضريبة.
/// </summary>
public partial class CartLineItem : ObservableObject
{
    public string ProductId { get; set; } = string.Empty;
    public string ProductName { get; set; } = string.Empty;

    // نوع تصنيف الضريبة لهذا السطر - يحدد هل تُحتسب عليه ضريبة أصلًا.
    public TaxCategory TaxCategory { get; set; }

    [ObservableProperty]
    private decimal quantity;

    [ObservableProperty]
    private decimal unitPrice;

    [ObservableProperty]
    private decimal taxRate;

    // خصم سطر المنتج: نسبة مئوية من مجموع السطر أو مبلغ ثابت.
    [ObservableProperty]
    private DiscountKind discountType;

    [ObservableProperty]
    private decimal discountValue;

    // الكمية × سعر الوحدة، قبل أي خصم واستقطاع ضريبي (المجموع الأولي للسطر).
    public decimal RawSubTotal => Quantity * UnitPrice;

    // قيمة خصم السطر المطبّق، محصورة بين صفر والمجموع الأولي للسطر.
    public decimal DiscountAmount
    {
        get
        {
            var raw = RawSubTotal;
            // Example: 2 × 50 = 100 raw. 10% gives 10, and Fixed 10 also gives 10. An unknown or
            // None kind gives 0.
            var amt = DiscountType switch
            {
                DiscountKind.Percentage => raw * (DiscountValue / 100m),
                DiscountKind.Fixed => DiscountValue,
                _ => 0m,
            };
            if (amt < 0) amt = 0; // قيمة سالبة تحوّلها لزيادة سعر
            if (amt > raw) amt = raw; // لا يتجاوز سعر السطر نفسه
            return amt;
        }
    }

    // المجموع الأولي بعد الخصم (Net-of-discount) - الأساس المشترك لحساب كل من ضريبة السطر
    // والإجمالي في هذا الكلاس.
    public decimal LineSubTotal => RawSubTotal - DiscountAmount;

    // الضريبة على هذا السطر بعد الخصم:
    // - لا تحتسب ضريبة لسطر تصنيفه غير الخاضع للضريبة القياسية، بغض النظر عن النسبة.
    // - السعر غير شامل:  الضريبة = الصافي × النسبة / 100
    // - السعر شامل:       الجزء المحتوى في الصافي = الصافي − الصافي / (1 + النسبة/100)
    public decimal LineTax
    {
        get
        {
            // Zero-rated or exempt lines return 0 even when TaxRate is non-zero.
            if (TaxCategory != TaxCategory.Standard)
                return 0m;
            // Exclusive example: 90 × 15% = 13.5.
            if (!PricesIncludeTax)
                return LineSubTotal * (TaxRate / 100m);
            // Inclusive example: 90 − 90 / 1.15 ≈ 11.74. The result is not rounded here.
            return LineSubTotal - (LineSubTotal / (1m + TaxRate / 100m));
        }
    }

    // هذا السطر مع ضريبته - بعد الخصم في كلتا الحالتين:
    // - شامل:  صافي السطر (المجموع الأولي − الخصم) لا يتغيّر
    // - غير شامل: (صافي المجموع + ضريبة السطر) بعد الخصم
    public decimal LineTotal => PricesIncludeTax ? LineSubTotal : LineSubTotal + LineTax;

    // يُخبر الواجهة إن كان هذا السطر فيه خصم مُطبّق فعلًا.
    public bool HasDiscount => DiscountType != DiscountKind.None && DiscountValue > 0m;

    // هل أسعار الوحدات شاملة الضريبة - إعداد مشترك لكل أسطر السلة.
    public static bool PricesIncludeTax { get; set; }

    // عند تعديل الكمية أو سعر الوحدة أو معلومات الخصم، لازم تحديث الخصائص المحسوبة،
    // لأنها غير قابلة للملاحظة بدون OnPropertyChanged صريح لكل منها.
    private void RaiseAllComputed()
    {
        OnPropertyChanged(nameof(RawSubTotal));
        OnPropertyChanged(nameof(DiscountAmount));
        OnPropertyChanged(nameof(LineSubTotal));
        OnPropertyChanged(nameof(LineTax));
        OnPropertyChanged(nameof(LineTotal));
        OnPropertyChanged(nameof(HasDiscount));
    }

    /// <summary>
    /// TaxRate and TaxCategory have no hook here, so changing them does not refresh the computed
    /// properties.
    /// </summary>
    partial void OnQuantityChanged(decimal value) => RaiseAllComputed();

    partial void OnUnitPriceChanged(decimal value) => RaiseAllComputed();

    partial void OnDiscountTypeChanged(DiscountKind value) => RaiseAllComputed();

    partial void OnDiscountValueChanged(decimal value) => RaiseAllComputed();
}
