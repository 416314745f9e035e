/*
 * Builds a refund against an existing invoice. One RefundLineItem per original item holds an
 * editable refund quantity and derives its amount, tax and total from it, and RefundViewModel sums
 * those totals live. ConfirmRefund checks the quantities and writes a refund invoice whose
 * quantities and amounts are negative. It also returns the goods to stock with a Return movement,
 * marks the original invoice Refunded and adds an audit entry, all saved in one SaveChanges call.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using POS.Desktop.Data;
using POS.Desktop.Models;

namespace POS.Desktop.ViewModels;

public partial class RefundLineItem : ObservableObject
{
    public string ProductId { get; set; } = string.Empty;
    public string ProductName { get; set; } = string.Empty;
    public decimal OriginalQuantity { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal TaxRate { get; set; }

    [ObservableProperty] private decimal refundQuantity;

    /// <summary>
    /// Raises change notifications for the three computed amounts so bindings refresh. Each
    /// notification also reaches RefundViewModel's PropertyChanged handler, which recalculates the
    /// total.
    /// </summary>
    partial void OnRefundQuantityChanged(decimal value)
    {
        OnPropertyChanged(nameof(RefundAmount));
        OnPropertyChanged(nameof(RefundTax));
        OnPropertyChanged(nameof(RefundTotal));
    }

    public decimal RefundAmount => RefundQuantity * UnitPrice;
    /// <summary>
    /// TaxRate is a percentage: 2 units at 5.000 with a rate of 16 give amount 10.000, tax 1.600
    /// and total 11.600.
    /// </summary>
    public decimal RefundTax => RefundAmount * (TaxRate / 100m);
    public decimal RefundTotal => RefundAmount + RefundTax;
}

public partial class RefundViewModel : ObservableObject
{
    private readonly AppDbContext _db;
    private readonly Invoice _originalInvoice;
    private readonly User _currentUser;
    private readonly CashSession _currentSession;

    public RefundViewModel(Invoice originalInvoice, User currentUser, CashSession currentSession)
    {
        _originalInvoice = originalInvoice;
        _currentUser = currentUser;
        _currentSession = currentSession;
        _db = new AppDbContext();
        _db.Database.Migrate();

        foreach (var item in originalInvoice.Items)
        {
            // Every line starts at a refund quantity of 0, so nothing is refunded until the user
            // enters a quantity.
            Lines.Add(new RefundLineItem
            {
                ProductId = item.ProductId,
                ProductName = item.ProductNameSnapshot,
                OriginalQuantity = item.Quantity,
                UnitPrice = item.UnitPrice,
                TaxRate = item.TaxRate,
                RefundQuantity = 0
            });
        }

        // Handlers are attached after the lines are filled, so the initial zero quantities trigger
        // no recalculation and the total starts at its default of 0.
        foreach (var line in Lines)
            line.PropertyChanged += (_, _) => RecalculateTotal();
    }

    public string OriginalInvoiceNumber => _originalInvoice.InvoiceNumber;
    public bool IsCompleted { get; private set; }
    public ObservableCollection<RefundLineItem> Lines { get; } = new();

    [ObservableProperty] private decimal totalRefundAmount;
    [ObservableProperty] private string statusMessage = string.Empty;

    private void RecalculateTotal() => TotalRefundAmount = Lines.Sum(l => l.RefundTotal);

    [RelayCommand]
    private void ConfirmRefund()
    {
        // Lines with zero or negative quantities are left out entirely.
        var refundingLines = Lines.Where(l => l.RefundQuantity > 0).ToList();
        if (!refundingLines.Any())
        {
            StatusMessage = "اختر كمية استرجاع لصنف واحد على الأقل";
            return;
        }

        // التحقق من أن الكميات المستردة لا تتجاوز الكميات المباعة
        foreach (var line in refundingLines)
        {
            // The first line asking for more than was sold stops the whole refund with a message
            // naming its product.
            if (line.RefundQuantity > line.OriginalQuantity)
            {
                StatusMessage = $"كمية استرجاع \"{line.ProductName}\" أكبر من الكمية المباعة أصلًا";
                return;
            }
        }

        // The refund number is built from the local time to the second and keeps the original
        // customer, while the current session and user are recorded as the ones performing the
        // refund.
        var refundInvoice = new Invoice
        {
            InvoiceNumber = $"RFD-{DateTime.Now:yyyyMMdd-HHmmss}",
            OriginalInvoiceId = _originalInvoice.Id,
            CashSessionId = _currentSession.Id,
            CustomerId = _originalInvoice.CustomerId,
            UserId = _currentUser.Id,
            Status = InvoiceStatus.Refunded,
            EInvoiceStatus = EInvoiceStatus.NotRequired
        };

        decimal refundSubTotal = 0;
        decimal refundTax = 0;

        // Each refund line is stored negated, so 2 units with a total of 11.600 become quantity -2
        // and line total -11.600. The running subtotal and tax go negative in step.
        foreach (var line in refundingLines)
        {
            refundInvoice.Items.Add(new InvoiceItem
            {
                ProductId = line.ProductId,
                ProductNameSnapshot = line.ProductName,
                Quantity = -line.RefundQuantity,        // كمية سالبة للدلالة على عودة البضاعة
                UnitPrice = line.UnitPrice,
                TaxRate = line.TaxRate,
                TaxAmount = -line.RefundTax,
                LineTotal = -line.RefundTotal
            });

            refundSubTotal -= line.RefundAmount;
            refundTax -= line.RefundTax;

            // إرجاع البضاعة إلى المخزون
            var inventory = _db.Inventory.FirstOrDefault(i => i.ProductId == line.ProductId);
            // Stock goes back up by the positive refund quantity, but only where an inventory row
            // exists.
            if (inventory != null)
                inventory.QuantityOnHand += line.RefundQuantity;

            _db.StockMovements.Add(new StockMovement
            {
                ProductId = line.ProductId,
                MovementType = StockMovementType.Return,
                QuantityChange = line.RefundQuantity,
                ReferenceType = "Refund",
                Notes = $"استرجاع من الفاتورة {_originalInvoice.InvoiceNumber}",
                UserId = _currentUser.Id
            });
        }

        refundInvoice.SubTotal = refundSubTotal;
        refundInvoice.TaxAmount = refundTax;
        refundInvoice.TotalAmount = refundSubTotal + refundTax;
        _db.Invoices.Add(refundInvoice);

        // تحديث حالة الفاتورة الأصلية
        var originalInvoice = _db.Invoices.First(i => i.Id == _originalInvoice.Id);
        originalInvoice.Status = InvoiceStatus.Refunded;
        originalInvoice.UpdatedAt = DateTime.Now;

        _db.AuditLogs.Add(new AuditLog
        {
            UserId = _currentUser.Id,
            Action = "RefundInvoice",
            EntityType = "Invoice",
            EntityId = _originalInvoice.Id,
            Details = $"استرجاع بقيمة {refundInvoice.TotalAmount:0.000} - فاتورة استرجاع رقم {refundInvoice.InvoiceNumber}"
        });

        // Nothing is written before this call, so any validation return above leaves the database
        // untouched.
        _db.SaveChanges();

        StatusMessage = $"تم إنشاء فاتورة استرجاع رقم {refundInvoice.InvoiceNumber} بنجاح";
        IsCompleted = true;
    }
}
