/*
 * Drives a purchase-receiving screen. The constructor loads active suppliers and a cached product
 * list, and the search text filters that cache into SearchResults. AddProduct and RemoveLine edit
 * Lines, and every change to Lines or to a line's properties ends up in RecalculateTotal. Save
 * checks the supplier, the lines and the paid amount, then records the order and its items,
 * updates each product's cost and stock, and logs stock movements and any immediate supplier
 * payment, all through the one context held for the view model's lifetime.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using POS.Desktop.Data;
using POS.Desktop.Models;

namespace POS.Desktop.ViewModels;

public partial class PurchaseOrderViewModel : ObservableObject
{
    private readonly AppDbContext _db;
    private readonly User _currentUser;

    public PurchaseOrderViewModel(User currentUser)
    {
        _currentUser = currentUser;
        // Each view model owns its own context and applies pending migrations before its first
        // query.
        _db = new AppDbContext();
        _db.Database.Migrate();

        foreach (var supplier in _db.Suppliers.Where(s => s.IsActive).OrderBy(s => s.Name).ToList())
            Suppliers.Add(supplier);

        // Products are read once here, so searching filters this in-memory list instead of
        // querying the database on every keystroke.
        _allProducts = _db.Products.Where(p => p.IsActive && !p.IsDeleted).ToList();

        // Adding or removing lines recalculates the total. Edits inside an existing line are
        // caught by the per-line handler attached in AddProduct.
        Lines.CollectionChanged += (_, _) => RecalculateTotal();
    }

    [ObservableProperty] private Supplier? selectedSupplier;
    [ObservableProperty] private string? supplierInvoiceNumber;
    [ObservableProperty] private string productSearchText = string.Empty;
    [ObservableProperty] private decimal totalAmount;
    [ObservableProperty] private bool payNow;
    [ObservableProperty] private decimal paidNowAmount;
    [ObservableProperty] private string statusMessage = string.Empty;

    public ObservableCollection<Supplier> Suppliers { get; } = new();
    public ObservableCollection<PurchaseLineItem> Lines { get; } = new();
    public ObservableCollection<Product> SearchResults { get; } = new();
    public bool IsCompleted { get; private set; }

    private List<Product> _allProducts = new();

    /// <summary>
    /// Rebuilds SearchResults on every text change. It shows at most the first 8 products whose
    /// name contains the text ignoring case, or whose barcode contains it with the default
    /// case-sensitive comparison. Blank text leaves the list empty.
    /// </summary>
    partial void OnProductSearchTextChanged(string value)
    {
        SearchResults.Clear();
        if (string.IsNullOrWhiteSpace(value)) return;

        foreach (var p in _allProducts
            .Where(p => p.Name.Contains(value, StringComparison.OrdinalIgnoreCase) ||
                        (p.Barcode != null && p.Barcode.Contains(value)))
            .Take(8))
            SearchResults.Add(p);
    }

    /// <summary>
    /// Ticking PayNow copies the current total into the paid amount and unticking resets it to 0.
    /// RecalculateTotal keeps the two in step while it stays ticked.
    /// </summary>
    partial void OnPayNowChanged(bool value) => PaidNowAmount = value ? TotalAmount : 0;

    [RelayCommand]
    private void AddProduct(Product? product)
    {
        if (product == null) return;

        // A product already in the list gets its quantity raised by one rather than a second line,
        // so each ProductId appears at most once.
        var existing = Lines.FirstOrDefault(l => l.ProductId == product.Id);
        if (existing != null)
        {
            existing.Quantity += 1;
        }
        else
        {
            var line = new PurchaseLineItem
            {
                ProductId = product.Id,
                ProductName = product.Name,
                Quantity = 1,
                UnitCost = product.CostPrice
            };
            line.PropertyChanged += (_, _) => RecalculateTotal();
            Lines.Add(line);
        }

        ProductSearchText = string.Empty;
        SearchResults.Clear();
        // Called explicitly because bumping an existing line's quantity does not change the
        // collection itself.
        RecalculateTotal();
    }

    [RelayCommand]
    private void RemoveLine(PurchaseLineItem line)
    {
        if (line == null) return;
        Lines.Remove(line);
        RecalculateTotal();
    }

    private void RecalculateTotal()
    {
        TotalAmount = Lines.Sum(l => l.LineTotal);
        if (PayNow) PaidNowAmount = TotalAmount;
    }

    [RelayCommand]
    private void Save()
    {
        if (SelectedSupplier == null)
        {
            StatusMessage = "اختر مورد أولًا";
            return;
        }
        if (!Lines.Any())
        {
            StatusMessage = "أضف صنف واحد على الأقل";
            return;
        }
        if (PaidNowAmount < 0 || PaidNowAmount > TotalAmount)
        {
            StatusMessage = "المبلغ المدفوع غير صحيح";
            return;
        }

        // For a total of 100, paying 0 gives Unpaid, 100 gives Paid and 40 gives PartiallyPaid.
        var paymentStatus = PaidNowAmount <= 0
            ? SupplierPaymentStatus.Unpaid
            : PaidNowAmount >= TotalAmount
                ? SupplierPaymentStatus.Paid
                : SupplierPaymentStatus.PartiallyPaid;

        var po = new PurchaseOrder
        {
            SupplierId = SelectedSupplier.Id,
            InvoiceNumber = string.IsNullOrWhiteSpace(SupplierInvoiceNumber) ? null : SupplierInvoiceNumber.Trim(),
            Status = PurchaseOrderStatus.Received,
            TotalAmount = TotalAmount,
            PaymentStatus = paymentStatus,
            PaidAmount = PaidNowAmount,
            UserId = _currentUser.Id
        };

        foreach (var line in Lines)
        {
            po.Items.Add(new PurchaseOrderItem
            {
                ProductId = line.ProductId,
                Quantity = line.Quantity,
                UnitCost = line.UnitCost
            });

            // First throws when no product row has this id, which stops the save before
            // SaveChanges runs.
            var product = _db.Products.First(p => p.Id == line.ProductId);
            product.CostPrice = line.UnitCost; // تحديث آخر سعر شراء

            var inventory = _db.Inventory.FirstOrDefault(i => i.ProductId == line.ProductId);
            // Stock is raised only when an inventory row already exists for the product. No row is
            // created here.
            if (inventory != null) inventory.QuantityOnHand += line.Quantity;

            _db.StockMovements.Add(new StockMovement
            {
                ProductId = line.ProductId,
                MovementType = StockMovementType.Purchase,
                QuantityChange = line.Quantity,
                ReferenceType = "PurchaseOrder",
                ReferenceId = po.Id,
                UserId = _currentUser.Id
            });
        }

        _db.PurchaseOrders.Add(po);
        if (PaidNowAmount > 0)
            _db.SupplierPayments.Add(new SupplierPayment { SupplierId = po.SupplierId, Amount = PaidNowAmount, UserId = _currentUser.Id });
        // One SaveChanges writes the order, its items, the payment, the cost updates, the stock
        // changes and the movements together.
        _db.SaveChanges();

        StatusMessage = $"تم حفظ أمر الشراء بنجاح - الإجمالي {TotalAmount:0.000} د.أ";
        // Set only after SaveChanges returns without throwing.
        IsCompleted = true;
    }
}
