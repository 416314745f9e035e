/*
 * Pairs one payment method with an amount that raises change notifications when edited.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using POS.Desktop.Models;

namespace POS.Desktop.ViewModels;

public partial class PaymentEntry : ObservableObject
{
    public PaymentMethod Method { get; set; } = null!;

    [ObservableProperty]
    private decimal amount;
}
