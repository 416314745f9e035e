/*
 * Gives a user either their already-open cash session or a new one. The constructor looks for an
 * open session for this user; if one exists, it sets Session and exposes that session's opening
 * balance. StartNewShift checks the entered balance, inserts an open session, saves it, and then
 * sets Session for the caller to read.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using POS.Desktop.Data;
using POS.Desktop.Models;
using System.Linq;
using System.Windows;

namespace POS.Desktop.ViewModels;

public partial class OpenShiftViewModel : ObservableObject
{
    private readonly AppDbContext _db;
    private readonly User _user;

    [ObservableProperty]
    private decimal openingBalance;

    public bool HasExistingOpenSession { get; }
    public bool NoExistingOpenSession => !HasExistingOpenSession;
    public decimal ExistingOpeningBalance { get; }

    public CashSession? Session { get; private set; }

    [ObservableProperty]
    private string statusMessage = string.Empty;

    public OpenShiftViewModel(User user)
    {
        _user = user;
        _db = new AppDbContext();
        _db.Database.Migrate();

        // If the user has more than one open session, FirstOrDefault returns just one of them.
        var existingSession = _db.CashSessions
            .FirstOrDefault(c => c.UserId == user.Id && c.Status == CashSessionStatus.Open);
        if (existingSession != null)
        {
            HasExistingOpenSession = true;
            ExistingOpeningBalance = existingSession.OpeningBalance;
            Session = existingSession;
        }
    }

    [RelayCommand]
    private void ResumeShift()
    {
    }

    [RelayCommand]
    private void StartNewShift()
    {
        // Zero is accepted, and only negative balances are rejected.
        if (OpeningBalance < 0)
        {
            StatusMessage = "الرصيد الافتتاحي لا يمكن أن يكون سالب";
            return;
        }

        var session = new CashSession
        {
            UserId = _user.Id,
            OpeningBalance = OpeningBalance,
            Status = CashSessionStatus.Open
        };

        _db.CashSessions.Add(session);
        _db.SaveChanges();

        // Session is assigned only after the save, so a save that throws leaves it unchanged.
        Session = session;
    }
}
