/*
 * Builds a supplier account statement from purchase orders and supplier payments, and records new
 * payments against it. Selecting a supplier rebuilds the statement: orders become debit rows and
 * payments become credit rows, merged by date with a running balance whose last value becomes the
 * outstanding balance. Registering a payment checks the amount against that balance, adds the
 * payment, spreads it over unpaid orders oldest first, saves, and reloads the statement. All reads
 * and writes go through one context that the view model creates and migrates itself.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using POS.Desktop.Data;
using POS.Desktop.Models;

namespace POS.Desktop.ViewModels
{
    /// <summary>
    /// One statement line: each row sets either Debit or Credit, and RunningBalance is filled in
    /// only after the rows are sorted.
    /// </summary>
    public class StatementRow
    {
        public DateTime Date { get; set; }
        public string Description { get; set; } = string.Empty;
        public decimal Debit { get; set; }
        public decimal Credit { get; set; }
        public decimal RunningBalance { get; set; }
    }

    public partial class SupplierStatementViewModel : ObservableObject
    {
        private readonly AppDbContext _db;
        private readonly User _currentUser;

        public ObservableCollection<Supplier> Suppliers { get; } = new();
        public ObservableCollection<StatementRow> StatementRows { get; } = new();

        [ObservableProperty]
        private Supplier? selectedSupplier;

        [ObservableProperty]
        private decimal outstandingBalance;

        [ObservableProperty]
        private decimal paymentAmount;

        [ObservableProperty]
        private string statusMessage = string.Empty;

        public SupplierStatementViewModel(User currentUser)
        {
            _currentUser = currentUser;
            _db = new AppDbContext();
            _db.Database.Migrate();

            // The supplier list is read once here, sorted by name, and is not reloaded later.
            foreach (var supplier in _db.Suppliers.OrderBy(s => s.Name).ToList())
                Suppliers.Add(supplier);
        }

        /// <summary>
        /// Runs from the generated SelectedSupplier setter and clears any message left over from
        /// the previous supplier.
        /// </summary>
        partial void OnSelectedSupplierChanged(Supplier? value)
        {
            StatusMessage = string.Empty;
            LoadStatement();
        }

        private void LoadStatement()
        {
            StatementRows.Clear();
            OutstandingBalance = 0;
            if (SelectedSupplier == null) return;

            var orders = _db.PurchaseOrders
                .Where(o => o.SupplierId == SelectedSupplier.Id)
                .ToList();
            var payments = _db.SupplierPayments
                .Where(p => p.SupplierId == SelectedSupplier.Id)
                .ToList();

            // The Concat and OrderBy run in memory, and the sort is stable, so a payment and an
            // order with the same date keep the order first.
            var rows = orders
                .Select(o => new StatementRow
                {
                    Date = o.CreatedAt,
                    Description = string.IsNullOrWhiteSpace(o.InvoiceNumber)
                        ? "بضاعة جديدة"
                        : $"بضاعة جديدة (فاتورة المورد: {o.InvoiceNumber})",
                    Debit = o.TotalAmount
                })
                .Concat(payments.Select(p => new StatementRow
                {
                    Date = p.CreatedAt,
                    Description = string.IsNullOrWhiteSpace(p.Notes)
                        ? "دفعة"
                        : $"دفعة - {p.Notes}",
                    Credit = p.Amount
                }))
                .OrderBy(r => r.Date)
                .ToList();

            // For example, an order of 500, a payment of 200 and an order of 100 give balances of
            // 500, 300 and 400, and the last balance becomes OutstandingBalance.
            decimal runningBalance = 0;
            foreach (var row in rows)
            {
                runningBalance += row.Debit - row.Credit;
                row.RunningBalance = runningBalance;
                StatementRows.Add(row);
            }

            OutstandingBalance = runningBalance;
        }

        [RelayCommand]
        private void RegisterPayment()
        {
            if (SelectedSupplier == null)
            {
                StatusMessage = "اختر مورد أولًا";
                return;
            }
            if (PaymentAmount <= 0)
            {
                StatusMessage = "أدخل مبلغ صحيح أكبر من صفر";
                return;
            }
            // The check uses the balance computed by LoadStatement, so an amount above it is
            // rejected before anything is tracked or saved.
            if (PaymentAmount > OutstandingBalance)
            {
                StatusMessage = "المبلغ أكبر من إجمالي المستحق على هذا المورد";
                return;
            }

            // The payment is only tracked at this point and is written together with the order
            // updates by the single SaveChanges below.
            _db.SupplierPayments.Add(new SupplierPayment
            {
                SupplierId = SelectedSupplier.Id,
                Amount = PaymentAmount,
                UserId = _currentUser.Id
            });

            // apply FIFO: pay oldest unpaid purchase order portions first
            decimal remaining = PaymentAmount;
            // Oldest unpaid orders are settled first, e.g. paying 300 against 200 and 250 due
            // clears the first and leaves the second PartiallyPaid with 100 paid.
            foreach (var order in _db.PurchaseOrders
                .Where(o => o.SupplierId == SelectedSupplier.Id && o.PaymentStatus != SupplierPaymentStatus.Paid)
                .OrderBy(o => o.CreatedAt)
                .ToList())
            {
                if (remaining <= 0) break;
                // For example, a total of 250 with 100 paid leaves 150 due, so a remaining 300
                // applies 150, marks the order Paid and carries 150 forward.
                decimal due = order.TotalAmount - order.PaidAmount;
                decimal applied = Math.Min(due, remaining);
                order.PaidAmount += applied;
                order.PaymentStatus = order.PaidAmount >= order.TotalAmount
                    ? SupplierPaymentStatus.Paid
                    : SupplierPaymentStatus.PartiallyPaid;
                remaining -= applied;
            }

            _db.SaveChanges();
            StatusMessage = $"تم تسجيل دفعة بمبلغ {PaymentAmount:0.000} د.أ بنجاح";
            // Clearing the amount and reloading shows the new payment as a credit row and lowers
            // OutstandingBalance.
            PaymentAmount = 0;
            LoadStatement();
        }
    }
}
