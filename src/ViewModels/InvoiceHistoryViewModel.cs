/*
 * Lists invoices within a date window and lets a permitted user void one. SearchInvoices fills
 * Invoices from an untracked query and then clears the selection. A change of selection resets the
 * reason and the message, and raises the computed flags so bound controls update. VoidInvoice
 * reloads the chosen invoice as a tracked entity on the same context. It adds item quantities back
 * to inventory, records stock movements and an audit entry, and saves them in one SaveChanges
 * call. It then runs the search again.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using POS.Desktop.Data;
using POS.Desktop.Models;

namespace POS.Desktop.ViewModels;

public partial class InvoiceHistoryViewModel : ObservableObject
{
    /// <summary>
    /// This context is created per view model and migrated in the constructor, and both the
    /// searches and the void write go through it.
    /// </summary>
    private readonly AppDbContext _db;
    private readonly User _currentUser;

    public ObservableCollection<Invoice> Invoices { get; } = new();

    /// <summary>
    /// The default window covers seven days including today, from today minus 6 days through today.
    /// </summary>
    [ObservableProperty] private DateTime? fromDate = DateTime.Today.AddDays(-6);
    [ObservableProperty] private DateTime? toDate = DateTime.Today;
    [ObservableProperty] private string searchNumber = string.Empty;
    [ObservableProperty] private Invoice? selectedInvoice;
    [ObservableProperty] private string voidReason = string.Empty;
    [ObservableProperty] private string statusMessage = string.Empty;

    /// <summary>
    /// A user with no role gets false, since a null compared with true is false.
    /// </summary>
    public bool CanVoidInvoice => _currentUser.Role?.CanVoidInvoice == true;

    public bool HasSelectedInvoice => SelectedInvoice != null;
    public bool NoSelectedInvoice => SelectedInvoice == null;

    /// <summary>
    /// Voiding needs a completed invoice whose cash shift is still open. Refunding does not check the
    /// shift, but excludes numbers starting with "RFD-".
    /// </summary>
    public bool CanVoidSelectedInvoice =>
        CanVoidInvoice &&
        SelectedInvoice != null &&
        SelectedInvoice.Status == InvoiceStatus.Completed &&
        SelectedInvoice.CashSession?.Status == CashSessionStatus.Open;

    public bool CanRefundSelectedInvoice =>
        CanVoidInvoice &&
        SelectedInvoice != null &&
        SelectedInvoice.Status == InvoiceStatus.Completed &&
        !SelectedInvoice.InvoiceNumber.StartsWith("RFD-");

    /// <summary>
    /// The computed flags have no backing fields, so bound controls see new values only when their
    /// names are raised here.
    /// </summary>
    partial void OnSelectedInvoiceChanged(Invoice? value)
    {
        VoidReason = string.Empty;
        StatusMessage = string.Empty;
        OnPropertyChanged(nameof(CanVoidSelectedInvoice));
        OnPropertyChanged(nameof(CanRefundSelectedInvoice));
        OnPropertyChanged(nameof(HasSelectedInvoice));
        OnPropertyChanged(nameof(NoSelectedInvoice));
    }

    public InvoiceHistoryViewModel(User currentUser)
    {
        _currentUser = currentUser;
        _db = new AppDbContext();
        _db.Database.Migrate();

        // The first load runs only after Migrate, so the query meets an up-to-date schema.
        SearchInvoices();
    }

    [RelayCommand]
    private void SearchInvoices()
    {
        var from = (FromDate ?? DateTime.Today.AddDays(-6)).Date;
        // The upper bound is exclusive and falls at the start of the next day, so a ToDate of day
        // D gives D+1 at 00:00 and includes all of day D.
        var to = (ToDate ?? DateTime.Today).Date.AddDays(1);

        // Read untracked, so a status changed by another screen, such as a refund, is seen.
        var query = _db.Invoices.AsNoTracking()
            .Include(i => i.Items)
            .Include(i => i.User)
            .Include(i => i.Customer)
            .Include(i => i.CashSession)
            .Include(i => i.Payments)
            .ThenInclude(p => p.PaymentMethod)
            .Where(i => i.CreatedAt >= from && i.CreatedAt < to);

        if (!string.IsNullOrWhiteSpace(SearchNumber))
        {
            var term = SearchNumber.Trim();
            // Contains matches the term anywhere in the number, not only at the start.
            query = query.Where(i => i.InvoiceNumber.Contains(term));
        }

        // Results are newest first and capped at 200, so older matches in a wide window are not
        // listed.
        var result = query.OrderByDescending(i => i.CreatedAt).Take(200).ToList();

        Invoices.Clear();
        foreach (var invoice in result)
        {
            Invoices.Add(invoice);
        }

        // Clearing the selection fires OnSelectedInvoiceChanged, which also blanks StatusMessage
        // and VoidReason.
        SelectedInvoice = null;
    }

    [RelayCommand]
    private void VoidInvoice()
    {
        if (SelectedInvoice == null) return;

        // This check uses the untracked copy loaded by the last search, so the status and shift
        // state are as of that search.
        if (!CanVoidSelectedInvoice)
        {
            StatusMessage = "ما تقدر تلغي هذي الفاتورة (إما ملغاة/مسترجعة مسبقًا، أو الوردية مقفولة)";
            return;
        }

        if (string.IsNullOrWhiteSpace(VoidReason))
        {
            StatusMessage = "سبب الإلغاء مطلوب";
            return;
        }

        // SelectedInvoice is untracked, so the invoice is reloaded by Id to get an instance whose
        // changes SaveChanges will write. First throws if the row no longer exists.
        var invoiceId = SelectedInvoice.Id;

        var invoice = _db.Invoices
            .Include(i => i.Items)
            .First(i => i.Id == invoiceId);

        foreach (var item in invoice.Items)
        {
            // If a product has no inventory row, no quantity is restored, but a movement record is
            // still added.
            var inv = _db.Inventory.FirstOrDefault(x => x.ProductId == item.ProductId);
            if (inv != null)
            {
                inv.QuantityOnHand += item.Quantity;
            }

            // تسجيل حركة الإرجاع في سجل المخزون
            _db.StockMovements.Add(new StockMovement
            {
                ProductId = item.ProductId,
                MovementType = StockMovementType.Return,
                QuantityChange = item.Quantity,
                ReferenceType = "InvoiceVoid",
                ReferenceId = invoice.Id,
                Notes = $"إلغاء فاتورة رقم {invoice.InvoiceNumber}",
                UserId = _currentUser.Id
            });
        }

        // None of the stock, status or audit changes reach the database until the single
        // SaveChanges below.
        invoice.Status = InvoiceStatus.Voided;
        invoice.VoidReason = VoidReason.Trim();
        invoice.UpdatedAt = DateTime.Now;

        _db.AuditLogs.Add(new AuditLog
        {
            UserId = _currentUser.Id,
            Action = "VoidInvoice",
            EntityType = "Invoice",
            EntityId = invoice.Id,
            Details = $"سبب الإلغاء: {invoice.VoidReason}"
        });

        _db.SaveChanges();

        // The search clears the selection and with it the message, so the message is set after it.
        SearchInvoices();
        // The invoice variable still holds the tracked instance, so its number is available after
        // the list has been refreshed.
        StatusMessage = $"تم إلغاء الفاتورة رقم {invoice.InvoiceNumber} بنجاح، وأُعيدت الكميات للمخزون";
    }
}
