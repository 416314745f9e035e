/*
 * Collects how a sale's total due is split across the stored payment methods and checks that split
 * before confirming. The constructor migrates and reads the database, builds one entry per method,
 * and preloads the full amount on the first entry. Every entry change re-sums the paid and
 * remaining totals, which Confirm then validates.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using POS.Desktop.Data;
using POS.Desktop.Models;
using System.Collections.ObjectModel;

namespace POS.Desktop.ViewModels;

public partial class PaymentViewModel : ObservableObject
{
    private readonly AppDbContext _db;

    [ObservableProperty]
    private decimal totalPaid;

    [ObservableProperty]
    private decimal remaining;

    public decimal TotalDue { get; }
    public bool IsConfirmed { get; private set; }

    public ObservableCollection<PaymentEntry> Entries { get; } = [];

    [ObservableProperty]
    private string statusMessage = string.Empty;

    public PaymentViewModel(decimal totalDue)
    {
        TotalDue = totalDue;

        _db = new AppDbContext();
        // Migrate runs before the query so the payment method table exists.
        _db.Database.Migrate();

        // Methods are sorted in memory: Cash first, then the rest by name.
        var methods = _db.PaymentMethods
            .ToList()
            .OrderBy(m => m.Name == "Cash" ? 0 : 1)
            .ThenBy(m => m.Name)
            .ToList();

        foreach (var m in methods)
        {
            var entry = new PaymentEntry { Method = m };
            // The full amount goes to whichever method sorts first, which is not Cash if no method
            // has that name.
            if (Entries.Count == 0) entry.Amount = totalDue; // default: cash pays in full
            entry.PropertyChanged += (_, _) => RecalculateTotals();
            Entries.Add(entry);
        }

        RecalculateTotals();
    }

    private void RecalculateTotals()
    {
        TotalPaid = Entries.Sum(e => e.Amount);
        // Overpaying makes this negative: due 100 and paid 120 gives -20.
        Remaining = TotalDue - TotalPaid;
    }

    [RelayCommand]
    private void Confirm()
    {
        var withAmounts = Entries.Where(e => e.Amount > 0).ToList();
        if (!withAmounts.Any())
        {
            StatusMessage = "أدخل مبلغ دفع بطريقة واحدة على الأقل";
            return;
        }

        // Cash alone may overpay (customer takes change). Any other payment,
        // single-method or split, must match the total due.
        bool singleCash = withAmounts.Count == 1 && withAmounts[0].Method.Name == "Cash";
        if (singleCash)
        {
            // A lone Cash entry must cover at least the total due, but may exceed it.
            if (withAmounts[0].Amount < TotalDue)
            {
                StatusMessage = "المبلغ المدفوع أقل من المطلوب";
                return;
            }
        }
        else if (Math.Abs(Remaining) > 0.005m)
        {
            // Any other payment must match within 0.005, so 100.004 against 100 passes.
            StatusMessage = "مجموع المبالغ المدخلة لازم يطابق المبلغ المطلوب بالضبط عند الدفع المقسّم";
            return;
        }

        // IsConfirmed is never reset, so a later failed Confirm leaves it true.
        IsConfirmed = true;
    }
}
