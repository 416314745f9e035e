/*
 * Runs the close-shift screen for one cash session. On construction it totals the session's
 * non-voided cash payments and sets expected drawer cash to the opening balance plus those sales.
 * Each change to a note count or the coin amount recomputes the counted cash, and that in turn
 * recomputes the difference against the expected amount. The close command writes the counted and
 * expected cash, the closed status and the close time onto the stored session, using the same
 * context the constructor opened.
 */
using Microsoft.EntityFrameworkCore;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using POS.Desktop.Data;
using POS.Desktop.Models;

namespace POS.Desktop.ViewModels;

public partial class CloseShiftViewModel : ObservableObject
{
    private readonly AppDbContext _db;
    /// <summary>
    /// Only the id is kept, because CloseShift reloads the session through _db so that its changes
    /// land on an entity tracked by this context.
    /// </summary>
    private readonly string _sessionId;

    public decimal OpeningBalance { get; }
    
    [ObservableProperty]
    private decimal totalCashSales;

    [ObservableProperty]
    private decimal expectedCash;

    // Denominations
    [ObservableProperty]
    private int count50;

    [ObservableProperty]
    private int count20;

    [ObservableProperty]
    private int count10;

    [ObservableProperty]
    private int count5;

    [ObservableProperty]
    private int count1;

    [ObservableProperty]
    private decimal coinsAmount;

    [ObservableProperty]
    private decimal actualCash;

    [ObservableProperty]
    private decimal difference;

    [ObservableProperty]
    private string statusMessage = string.Empty;

    public bool IsClosed { get; private set; }

    public CloseShiftViewModel(CashSession session)
    {
        _sessionId = session.Id;
        _db = new AppDbContext();
        _db.Database.Migrate();
        OpeningBalance = session.OpeningBalance;

        // Voided sales are left out: their cash went back out of this drawer.
        // Sum over a nullable projection yields null when no cash payments match;
        // GetValueOrDefault turns that into 0, so a shift with no cash sales expects just the
        // opening balance.
        TotalCashSales = _db.Payments
            .Include(p => p.Invoice)
            .Include(p => p.PaymentMethod)
            .Where(p => p.Invoice.CashSessionId == _sessionId 
                     && p.Invoice.Status != InvoiceStatus.Voided
                     && p.PaymentMethod.Name == "Cash")
            .Sum(p => p.Amount)
            .GetValueOrDefault();

        ExpectedCash = OpeningBalance + TotalCashSales;
    }

    partial void OnCount50Changed(int value) => RecalculateActualCash();
    partial void OnCount20Changed(int value) => RecalculateActualCash();
    partial void OnCount10Changed(int value) => RecalculateActualCash();
    partial void OnCount5Changed(int value) => RecalculateActualCash();
    partial void OnCount1Changed(int value) => RecalculateActualCash();
    partial void OnCoinsAmountChanged(decimal value) => RecalculateActualCash();

    /// <summary>
    /// Positive means the drawer holds more than expected; for example, an expected 150 and a
    /// counted 140 give -10.
    /// </summary>
    partial void OnActualCashChanged(decimal value)
    {
        Difference = ActualCash - ExpectedCash;
    }

    private void RecalculateActualCash()
    {
        // For example, 2 fifties, 1 twenty and 3.50 in coins give 100 + 20 + 3.50 = 123.50.
        ActualCash = (Count50 * 50m) 
                   + (Count20 * 20m) 
                   + (Count10 * 10m) 
                   + (Count5 * 5m) 
                   + (Count1 * 1m) 
                   + CoinsAmount;
    }

    [RelayCommand]
    private void CloseShift()
    {
        // First throws if no session with this id is found.
        var session = _db.CashSessions.First(c => c.Id == _sessionId);
        session.ClosingBalance = ActualCash;
        session.ExpectedClosingCash = ExpectedCash;
        session.Status = CashSessionStatus.Closed;
        session.ClosedAt = DateTime.Now;

        _db.SaveChanges();

        IsClosed = true;
        StatusMessage = "تم إغلاق الوردية بنجاح";
    }
}
