/*
 * Holds one purchase line whose LineTotal is Quantity times UnitCost and is re-announced when
 * either changes; for example, 3 × 2.50 gives 7.50.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace POS.Desktop.ViewModels;

public partial class PurchaseLineItem : ObservableObject
{
    public string ProductId { get; set; } = string.Empty;
    public string ProductName { get; set; } = string.Empty;

    [ObservableProperty]
    private decimal quantity;

    [ObservableProperty]
    private decimal unitCost;

    public decimal LineTotal => Quantity * UnitCost;

    partial void OnQuantityChanged(decimal value) => OnPropertyChanged(nameof(LineTotal));

    partial void OnUnitCostChanged(decimal value) => OnPropertyChanged(nameof(LineTotal));
}
