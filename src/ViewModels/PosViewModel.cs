/*
 * Runs a point-of-sale screen. It loads active products into a filterable list and builds a cart
 * of CartLineItem lines. RecalculateTotals recomputes subtotal, invoice discount, tax and total
 * whenever the cart, a line or a discount setting changes. One AppDbContext, created and migrated
 * in the constructor, serves every read and write. A cart leaves in three ways: HoldSale stores an
 * on-hold invoice that ResumeHeldSale later loads back and deletes; Checkout raises
 * PaymentRequested with the amount due; QuickCashCheckout calls FinalizeSale directly with one
 * cash payment. The static CartLineItem.PricesIncludeTax flag decides whether tax is extracted
 * from prices or added on top.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using POS.Desktop.Data;
using POS.Desktop.Models;

namespace POS.Desktop.ViewModels;

public partial class PosViewModel : ObservableObject
{
    /// <summary>
    /// Created in the constructor and used for every query and save here; FinalizeSale clears its
    /// change tracker after each completed sale.
    /// </summary>
    private readonly AppDbContext _db;

    public ObservableCollection<Product> Products { get; } = new();
    public ObservableCollection<CartLineItem> CartItems { get; } = new();
    public ObservableCollection<Category> Categories { get; } = new();

    /// <summary>
    /// Holds the active, undeleted products read by the last LoadProducts. ApplyFilter copies a
    /// subset of it into Products, and SearchEnter looks barcodes up here, so a barcode match
    /// ignores the category and text filters.
    /// </summary>
    private List<Product> _allProducts = new();

    [ObservableProperty] private decimal subTotal;
    [ObservableProperty] private decimal taxAmount;
    [ObservableProperty] private decimal totalAmount;
    [ObservableProperty] private string statusMessage = string.Empty;

    private readonly User _currentUser;
    private readonly CashSession _currentSession;

    /// <summary>
    /// Shows a fixed label when no customer is chosen; OnSelectedCustomerChanged raises its change
    /// notification because this property has no setter of its own.
    /// </summary>
    public string SelectedCustomerDisplay => SelectedCustomer?.Name ?? "عميل نقدي";
    public string CurrentUserDisplayName => _currentUser.FullName;

    [ObservableProperty] private Category? selectedCategoryFilter;

    partial void OnSelectedCategoryFilterChanged(Category? value) => ApplyFilter();

    [ObservableProperty] private string searchText = string.Empty;
    partial void OnSearchTextChanged(string value) => ApplyFilter();

    [ObservableProperty]
    private Customer? selectedCustomer;

    partial void OnSelectedCustomerChanged(Customer? value) =>
        OnPropertyChanged(nameof(SelectedCustomerDisplay));

    public CashSession CurrentSession => _currentSession;
    public User CurrentUser => _currentUser;
    /// <summary>
    /// Each permission is false when the user has no Role loaded.
    /// </summary>
    public bool CanManageProducts => _currentUser.Role?.CanManageProducts ?? false;
    public bool CanViewReports => _currentUser.Role?.CanViewReports ?? false;
    public bool CanManageUsers => _currentUser.Role?.CanManageUsers ?? false;
    public bool CanVoidInvoice => _currentUser.Role?.CanVoidInvoice ?? false;
    public bool CanApplyDiscount => _currentUser.Role?.CanApplyDiscount ?? false;
    /// <summary>
    /// Tax appears as a separate line only when prices exclude it.
    /// </summary>
    public bool ShowTaxLine => !CartLineItem.PricesIncludeTax;

    /// <summary>
    /// Re-reads store settings. Prices count as tax-inclusive only when a settings row exists and
    /// ShowTaxOnReceipt is false; with no row, tax is added on top. It then notifies ShowTaxLine
    /// and recalculates, since the same cart now yields a different tax and total.
    /// </summary>
    public void RefreshTaxSettings()
    {
        var settings = _db.StoreSettings.AsNoTracking().FirstOrDefault();
        CartLineItem.PricesIncludeTax = settings is not null && !settings.ShowTaxOnReceipt;
        OnPropertyChanged(nameof(ShowTaxLine));
        RecalculateTotals();
    }

    [ObservableProperty]
    private DiscountKind invoiceDiscountType = DiscountKind.None;

    [ObservableProperty]
    private decimal invoiceDiscountValue;

    [ObservableProperty]
    private decimal invoiceDiscountAmount;

    partial void OnInvoiceDiscountTypeChanged(DiscountKind value) => RecalculateTotals();
    partial void OnInvoiceDiscountValueChanged(decimal value) => RecalculateTotals();
    /// <summary>
    /// HasInvoiceDiscount is computed, so it is notified whenever RecalculateTotals writes a new
    /// amount.
    /// </summary>
    partial void OnInvoiceDiscountAmountChanged(decimal value) => OnPropertyChanged(nameof(HasInvoiceDiscount));

    public bool HasInvoiceDiscount => InvoiceDiscountAmount > 0;

    public PosViewModel(User currentUser, CashSession currentSession)
    {
        _currentUser = currentUser;
        _currentSession = currentSession;
        _db = new AppDbContext();
        // Pending migrations are applied before the first query below.
        _db.Database.Migrate();

        var settings = _db.StoreSettings.AsNoTracking().FirstOrDefault();
        // Uses the same rule as RefreshTaxSettings and is set before loading, so the first totals
        // use the right mode.
        CartLineItem.PricesIncludeTax = settings is not null && !settings.ShowTaxOnReceipt;

        SeedSampleProductsIfEmpty();
        LoadProducts();

        // Hooked after loading. From here on, adding or removing lines, and editing a line in the
        // cart's grid, recalculates totals.
        CartItems.CollectionChanged += (_, e) =>
        {
            // NewItems is null for a Clear, hence the empty array. Each added line gets a handler,
            // so editing its quantity or discount recalculates the totals.
            foreach (CartLineItem line in e.NewItems ?? Array.Empty<CartLineItem>())
                line.PropertyChanged += (_, _) => RecalculateTotals();
            RecalculateTotals();
        };
    }

    public void LoadProducts()
    {
        // Read untracked, so names, prices and barcodes saved by other screens are seen.
        _allProducts = _db.Products.AsNoTracking()
            .Where(p => p.IsActive && !p.IsDeleted)
            .ToList();

        // Categories are filled only on the first call, ordered by SortOrder and then Name; later
        // calls refresh products but keep this list.
        if (!Categories.Any())
        {
            foreach (var cat in _db.Categories
                .OrderBy(c => c.SortOrder)
                .ThenBy(c => c.Name)
                .ToList())
            {
                Categories.Add(cat);
            }
        }

        ApplyFilter();
    }

    [RelayCommand]
    private void SelectCategoryFilter(Category? category)
    {
        SelectedCategoryFilter = category;
    }

    /// <summary>
    /// Rebuilds Products from _allProducts. It first keeps the selected category's products by id,
    /// then those whose name or barcode contains the search text, ignoring case. Blank or
    /// whitespace-only text keeps everything, and "12" matches any barcode containing "12".
    /// </summary>
    private void ApplyFilter()
    {
        Products.Clear();

        IEnumerable<Product> filtered = _allProducts;

        if (SelectedCategoryFilter is not null)
        {
            filtered = filtered.Where(p => p.CategoryId == SelectedCategoryFilter.Id);
        }

        if (!string.IsNullOrWhiteSpace(SearchText))
        {
            filtered = filtered.Where(p =>
                p.Name.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ||
                (p.Barcode != null && p.Barcode.Contains(SearchText, StringComparison.OrdinalIgnoreCase)));
        }

        foreach (var product in filtered)
        {
            Products.Add(product);
        }
    }

    /// <summary>
    /// Handles Enter in the search box. An exact barcode match on the trimmed text wins. Otherwise,
    /// if the filter left exactly one product, that product is added. Clearing SearchText re-runs
    /// ApplyFilter, so the full list returns.
    /// </summary>
    [RelayCommand]
    private void SearchEnter()
    {
        var trimmed = SearchText.Trim();
        if (string.IsNullOrEmpty(trimmed)) return;

        // This comparison is exact and case-sensitive, unlike the substring filter.
        var exactBarcodeMatch = _allProducts.FirstOrDefault(p => p.Barcode == trimmed);

        if (exactBarcodeMatch is not null)
        {
            AddToCart(exactBarcodeMatch);
            SearchText = string.Empty;
            return;
        }

        if (Products.Count == 1)
        {
            AddToCart(Products[0]);
            SearchText = string.Empty;
            return;
        }

        StatusMessage = "لم يتم إيجاد منتج مطابق";
    }

    /// <summary>
    /// Runs only when the products table has no rows at all, deleted ones included. It adds four
    /// sample products at a 16 percent rate, with the first unit found or no unit.
    /// </summary>
    private void SeedSampleProductsIfEmpty()
    {
        const decimal salesTaxRate = 16m;

        if (_db.Products.Any()) return;

        var defaultUnit = _db.Units.FirstOrDefault();

        var samples = new[]
        {
            new Product { Name = "قهوة عربية", SalePrice = 12m, CostPrice = 6m, UnitId = defaultUnit?.Id, TaxRate = salesTaxRate },
            new Product { Name = "شاي أحمر", SalePrice = 8m, CostPrice = 3m, UnitId = defaultUnit?.Id, TaxRate = salesTaxRate },
            new Product { Name = "كيكة شوكولاتة", SalePrice = 18m, CostPrice = 9m, UnitId = defaultUnit?.Id, TaxRate = salesTaxRate },
            new Product { Name = "عصير برتقال", SalePrice = 10m, CostPrice = 4m, UnitId = defaultUnit?.Id, TaxRate = salesTaxRate },
        };
        _db.Products.AddRange(samples);
        // The first save assigns product ids, which the Inventory rows need; the second save
        // stores a stock of 100 for each product.
        _db.SaveChanges();

        foreach (var p in samples)
        {
            _db.Inventory.Add(new Inventory { ProductId = p.Id, QuantityOnHand = 100 });
        }
        _db.SaveChanges();
    }

    /// <summary>
    /// A product already in the cart, matched by ProductId, gains one unit instead of a second
    /// line. A new line takes the product's tax rate, or 16 when it has none. A null parameter does
    /// nothing.
    /// </summary>
    [RelayCommand]
    private void AddToCart(Product product)
    {
        if (product is null) return;

        var existing = CartItems.FirstOrDefault(c => c.ProductId == product.Id);
        if (existing is not null)
        {
            existing.Quantity += 1;
        }
        else
        {
            var line = new CartLineItem
            {
                ProductId = product.Id,
                ProductName = product.Name,
                UnitPrice = product.SalePrice,
                TaxRate = product.TaxRate ?? 16m,
                TaxCategory = product.TaxCategory,
                Quantity = 1,
            };
            CartItems.Add(line);
        }
        RecalculateTotals();
    }

    [RelayCommand]
    public void RefreshTotals() => RecalculateTotals();

    [RelayCommand]
    private void RemoveFromCart(CartLineItem? item)
    {
        if (item is null) return;
        CartItems.Remove(item);
        RecalculateTotals();
    }

    /// <summary>
    /// SubTotal is the raw amount before any discount. The invoice discount is worked out on the
    /// net after item discounts and clamped to between zero and that net. It is spread over lines
    /// in proportion to each LineSubTotal, and only Standard lines are taxed. Example at 16
    /// percent: lines of 60 and 40 with a 10 percent invoice discount give 10, split 6 and 4,
    /// leaving 54 and 36. Tax-exclusive, tax is 14.40 and the total is 104.40. Tax-inclusive, tax
    /// is about 12.41 and the total is 90.
    /// </summary>
    private void RecalculateTotals()
    {
        // An empty cart zeroes the computed amounts but keeps the chosen discount type and value.
        if (!CartItems.Any())
        {
            SubTotal = 0;
            TaxAmount = 0;
            TotalAmount = 0;
            InvoiceDiscountAmount = 0;
            return;
        }

        decimal rawSub = CartItems.Sum(c => c.RawSubTotal);
        decimal netAfterItemDiscounts = CartItems.Sum(c => c.LineSubTotal);

        decimal invDiscount = InvoiceDiscountType switch
        {
            DiscountKind.Percentage => netAfterItemDiscounts * (InvoiceDiscountValue / 100m),
            DiscountKind.Fixed => InvoiceDiscountValue,
            _ => 0
        };

        if (invDiscount < 0) invDiscount = 0;
        // A fixed discount above the net is capped: a fixed 150 on a net of 100 becomes 100.
        if (invDiscount > netAfterItemDiscounts) invDiscount = netAfterItemDiscounts;
        InvoiceDiscountAmount = invDiscount;

        decimal tax = 0;
        foreach (var item in CartItems)
        {
            // The zero guard covers a cart whose lines are all discounted to nothing.
            decimal share = netAfterItemDiscounts > 0 ? item.LineSubTotal / netAfterItemDiscounts : 0;
            decimal itemInvDisc = invDiscount * share;
            decimal netAfter = item.LineSubTotal - itemInvDisc;

            // Non-standard lines still absorb their share of the invoice discount above, but add
            // no tax.
            if (item.TaxCategory != TaxCategory.Standard) continue;

            if (CartLineItem.PricesIncludeTax)
            {
                decimal taxableBase = netAfter / (1m + item.TaxRate / 100m);
                tax += netAfter - taxableBase;
            }
            else
            {
                tax += netAfter * (item.TaxRate / 100m);
            }
        }

        SubTotal = rawSub;
        TaxAmount = tax;
        // In inclusive mode the tax is already inside the net, so it is added only in exclusive
        // mode.
        TotalAmount = CartLineItem.PricesIncludeTax
            ? netAfterItemDiscounts - invDiscount
            : netAfterItemDiscounts - invDiscount + tax;
    }

    /// <summary>
    /// Stores the cart as an OnHold invoice numbered from the clock to the second. It uses no
    /// counter, queue number, stock change or payment. DiscountAmount holds item discounts plus the
    /// invoice discount, so ResumeHeldSale can split them back apart.
    /// </summary>
    [RelayCommand]
    private void HoldSale()
    {
        if (!CartItems.Any())
        {
            StatusMessage = "السلة فارغة، ما فيه شي تعلّقه";
            return;
        }

        var invoice = new Invoice
        {
            InvoiceNumber = $"HOLD-{DateTime.Now:yyyyMMdd-HHmmss}",
            CashSessionId = _currentSession.Id,
            CustomerId = SelectedCustomer?.Id,
            UserId = _currentUser.Id,
            SubTotal = SubTotal,
            DiscountAmount = CartItems.Sum(c => c.DiscountAmount) + InvoiceDiscountAmount,
            TaxAmount = TaxAmount,
            TotalAmount = TotalAmount,
            Status = InvoiceStatus.OnHold,
            EInvoiceStatus = Models.EInvoiceStatus.NotRequired,
        };

        foreach (var item in CartItems)
        {
            // Line tax and total come from the line's own LineTax and LineTotal; the invoice-level
            // discount is recorded only in the header.
            invoice.Items.Add(new InvoiceItem
            {
                ProductId = item.ProductId,
                ProductNameSnapshot = item.ProductName,
                Quantity = item.Quantity,
                UnitPrice = item.UnitPrice,
                DiscountAmount = item.DiscountAmount,
                TaxRate = item.TaxRate,
                TaxAmount = item.LineTax,
                LineTotal = item.LineTotal,
                TaxCategorySnapshot = item.TaxCategory,
            });
        }

        _db.Invoices.Add(invoice);
        _db.SaveChanges();

        StatusMessage = $"تم تعليق الفاتورة ({CartItems.Count} صنف) - تقدر تستأنفها لاحقًا من \"الطلبات المعلّقة\"";

        // Clearing the cart also recalculates through CollectionChanged; the explicit call follows
        // the discount reset.
        CartItems.Clear();
        SelectedCustomer = null;
        InvoiceDiscountType = DiscountKind.None;
        InvoiceDiscountValue = 0;
        RecalculateTotals();
    }

    /// <summary>
    /// Replaces the current cart with the held lines. Each item discount comes back as a fixed
    /// amount, whatever kind it was before. The invoice discount is the header discount minus the
    /// item discounts: a header of 15 with item discounts of 5 resumes as a fixed 10. The held
    /// invoice and its items are then deleted, so it can be resumed once. First requires the
    /// invoice to still exist in the database.
    /// </summary>
    public void ResumeHeldSale(Invoice heldInvoice)
    {
        CartItems.Clear();

        foreach (var item in heldInvoice.Items)
        {
            var cartLine = new CartLineItem
            {
                ProductId = item.ProductId,
                ProductName = item.ProductNameSnapshot,
                Quantity = item.Quantity,
                UnitPrice = item.UnitPrice,
                TaxRate = item.TaxRate,
                TaxCategory = item.TaxCategorySnapshot,
            };

            // A line with no discount keeps the line's default discount settings.
            if (item.DiscountAmount > 0)
            {
                cartLine.DiscountType = DiscountKind.Fixed;
                cartLine.DiscountValue = item.DiscountAmount;
            }

            CartItems.Add(cartLine);
        }

        // The resumed sale carries exactly its own customer and discount; those of a dropped cart
        // are cleared.
        SelectedCustomer = heldInvoice.CustomerId is null ? null : _db.Customers.FirstOrDefault(c => c.Id == heldInvoice.CustomerId);

        decimal itemLevelDiscountsTotal = heldInvoice.Items.Sum(i => i.DiscountAmount);
        decimal invLevelDiscount = heldInvoice.DiscountAmount - itemLevelDiscountsTotal;
        InvoiceDiscountType = invLevelDiscount > 0 ? DiscountKind.Fixed : DiscountKind.None;
        InvoiceDiscountValue = invLevelDiscount > 0 ? invLevelDiscount : 0;

        var held = _db.Invoices.Include(i => i.Items).First(i => i.Id == heldInvoice.Id);
        _db.InvoiceItems.RemoveRange(held.Items);
        _db.Invoices.Remove(held);
        _db.SaveChanges();

        RecalculateTotals();
        StatusMessage = "تم استئناف الفاتورة المعلّقة";
    }

    /// <summary>
    /// InvoiceCompleted fires after the sale is committed, carrying the saved invoice;
    /// PaymentRequested carries the total to collect.
    /// </summary>
    public event Action<Invoice>? InvoiceCompleted;
    public event Action<decimal>? PaymentRequested;

    /// <summary>
    /// Resets the quick-cash flag, then raises PaymentRequested without saving anything. For users
    /// without the discount permission, every invoice and line discount is stripped and the totals
    /// recomputed first, so the amount passed on is undiscounted.
    /// </summary>
    [RelayCommand]
    private void Checkout()
    {
        LastSaleWasQuickCash = false;
        if (!CartItems.Any())
        {
            StatusMessage = "السلة فارغة";
            return;
        }

        if (!CanApplyDiscount)
        {
            InvoiceDiscountType = DiscountKind.None;
            InvoiceDiscountValue = 0;
            foreach (var item in CartItems)
            {
                item.DiscountType = DiscountKind.None;
                item.DiscountValue = 0;
            }
            RecalculateTotals();
        }

        PaymentRequested?.Invoke(TotalAmount);
    }

    /// <summary>
    /// True only after QuickCashCheckout reaches FinalizeSale; Checkout resets it.
    /// </summary>
    public bool LastSaleWasQuickCash { get; private set; }

    [RelayCommand]
    private void QuickCashCheckout()
    {
        if (!CartItems.Any())
        {
            StatusMessage = "السلة فارغة";
            return;
        }

        if (!CanApplyDiscount)
        {
            InvoiceDiscountType = DiscountKind.None;
            InvoiceDiscountValue = 0;
            foreach (var item in CartItems)
            {
                item.DiscountType = DiscountKind.None;
                item.DiscountValue = 0;
            }
            RecalculateTotals();
        }

        // The method must be named exactly "Cash". FinalizeSale uses the same name to cap the
        // recorded amount.
        var cashMethod = _db.PaymentMethods.FirstOrDefault(m => m.Name == "Cash");
        if (cashMethod is null)
        {
            StatusMessage = "طريقة الدفع النقدي غير موجودة بالنظام";
            return;
        }

        var payment = new PaymentEntry
        {
            Method = cashMethod,
            Amount = TotalAmount,
        };

        // Set before FinalizeSale, so InvoiceCompleted handlers can read it.
        LastSaleWasQuickCash = true;
        FinalizeSale(new List<PaymentEntry> { payment });
    }

    /// <summary>
    /// Saves the cart as a completed invoice. The header takes SubTotal, TaxAmount and TotalAmount
    /// as RecalculateTotals last left them. Counters, stock decrements, the invoice, stock
    /// movements, the e-invoice queue entry and payments all go through one transaction, committed
    /// at the end. Afterwards the handler is notified and the cart, customer and discounts are
    /// reset.
    /// </summary>
    public void FinalizeSale(List<PaymentEntry> payments)
    {
        var settings = _db.StoreSettings.AsNoTracking().FirstOrDefault();
        bool einvoicingEnabled = settings?.EInvoicingEnabled ?? false;

        decimal totalDiscountAmount = CartItems.Sum(c => c.DiscountAmount) + InvoiceDiscountAmount;
        decimal netLineTotal = CartItems.Sum(c => c.LineSubTotal);

        // The ExecuteUpdate statements and SaveChanges calls below all run in this transaction;
        // disposal without Commit rolls them back, counter increments included.
        using var transaction = _db.Database.BeginTransaction();

        int queueNumber = GetNextQueueNumber();

        var invoice = new Invoice
        {
            InvoiceNumber = GenerateInvoiceNumber(),
            QueueNumber = queueNumber,
            CashSessionId = _currentSession.Id,
            CustomerId = SelectedCustomer?.Id,
            UserId = _currentUser.Id,
            SubTotal = SubTotal,
            DiscountAmount = totalDiscountAmount,
            TaxAmount = TaxAmount,
            TotalAmount = TotalAmount,
            Status = InvoiceStatus.Completed,
            EInvoiceStatus = einvoicingEnabled ? Models.EInvoiceStatus.Pending : Models.EInvoiceStatus.NotRequired,
            EInvoiceUuid = einvoicingEnabled ? Guid.NewGuid().ToString() : null,
        };

        if (einvoicingEnabled)
        {
            invoice.EInvoiceRefNumber = Services.EInvoicing.EInvoiceSequenceService.GetNextSequence(_db);
        }

        var stockMovements = new List<StockMovement>();

        // Each line repeats the proportional split from RecalculateTotals, so stored line taxes
        // add up to the header tax. Example: a line of 60 in a net of 100 with a 10 invoice
        // discount takes 6, is charged 54, and at an exclusive 16 percent stores tax 8.64 and a
        // LineTotal of 62.64.
        foreach (var item in CartItems)
        {
            decimal share = netLineTotal > 0 ? item.LineSubTotal / netLineTotal : 0;
            decimal itemInvDiscShare = InvoiceDiscountAmount * share;
            decimal combinedDiscount = item.DiscountAmount + itemInvDiscShare;

            decimal chargeableAmount = item.LineSubTotal - itemInvDiscShare;

            decimal itemTax = 0;
            if (item.TaxCategory == TaxCategory.Standard)
            {
                if (CartLineItem.PricesIncludeTax)
                {
                    decimal taxableBase = chargeableAmount / (1m + item.TaxRate / 100m);
                    itemTax = chargeableAmount - taxableBase;
                }
                else
                {
                    itemTax = chargeableAmount * (item.TaxRate / 100m);
                }
            }

            decimal itemLineTotal = CartLineItem.PricesIncludeTax
                ? chargeableAmount
                : chargeableAmount + itemTax;

            invoice.Items.Add(new InvoiceItem
            {
                ProductId = item.ProductId,
                ProductNameSnapshot = item.ProductName,
                Quantity = item.Quantity,
                UnitPrice = item.UnitPrice,
                DiscountAmount = combinedDiscount,
                TaxRate = item.TaxRate,
                TaxAmount = itemTax,
                LineTotal = itemLineTotal,
                TaxCategorySnapshot = item.TaxCategory,
            });

            var quantityToDeduct = item.Quantity;
            // ExecuteUpdate runs in the database at once, outside the change tracker, lowering
            // every Inventory row for the product by the sold quantity.
            _db.Inventory
                .Where(i => i.ProductId == item.ProductId)
                .ExecuteUpdate(setters => setters.SetProperty(
                    i => i.QuantityOnHand, i => i.QuantityOnHand - quantityToDeduct));

            stockMovements.Add(new StockMovement
            {
                ProductId = item.ProductId,
                MovementType = StockMovementType.Sale,
                QuantityChange = -item.Quantity,
                ReferenceType = nameof(Invoice),
            });
        }

        _db.Invoices.Add(invoice);
        // This save assigns invoice.Id, which the movements, the queue entry and the payments
        // need, so movements are collected first and linked afterwards.
        _db.SaveChanges();

        foreach (var movement in stockMovements)
        {
            movement.ReferenceId = invoice.Id;
            _db.StockMovements.Add(movement);
        }

        if (einvoicingEnabled)
        {
            _db.EInvoiceSyncQueue.Add(new EInvoiceSyncQueue
            {
                InvoiceId = invoice.Id,
                Status = EInvoiceQueueStatus.Queued,
            });
            _db.SaveChanges();

            // The processing task is started and not awaited.
            _ = Services.EInvoicing.EInvoicingBackgroundService.TriggerProcessingAsync();
        }

        foreach (var p in payments)
        {
            var paymentRecord = new Payment
            {
                InvoiceId = invoice.Id,
                PaymentMethodId = p.Method.Id,
                // The method is taken through _db, so the receipt can name it.
                PaymentMethod = _db.PaymentMethods.Find(p.Method.Id),
                Amount = p.Method.Name == "Cash" && p.Amount > TotalAmount ? TotalAmount : p.Amount,
            };
            _db.Payments.Add(paymentRecord);
        }

        _db.SaveChanges();
        transaction.Commit();
        // The sold invoice is handed to the receipt window, which may set its customer from
        // another context; untracked here, that never reaches a later sale or hold.
        _db.ChangeTracker.Clear();

        StatusMessage = $"تم حفظ الفاتورة رقم {invoice.InvoiceNumber} بنجاح";
        // Fired before the reset below, so handlers still see the cart and customer.
        InvoiceCompleted?.Invoke(invoice);

        SelectedCustomer = null;
        InvoiceDiscountType = DiscountKind.None;
        InvoiceDiscountValue = 0;
        CartItems.Clear();
        RecalculateTotals();
    }

    /// <summary>
    /// Numbers invoices per calendar year. The year's counter row is created on its first invoice,
    /// then incremented in the database. The new value is read back untracked, because the tracked
    /// counter still holds the old value. A LastNumber of 41 yields INV-{year}-00042, padded to
    /// five digits and wider beyond that.
    /// </summary>
    private string GenerateInvoiceNumber()
    {
        var year = DateTime.Now.Year;

        var counter = _db.YearlyInvoiceCounters.FirstOrDefault(c => c.Year == year);
        if (counter is null)
        {
            counter = new YearlyInvoiceCounter { Year = year, LastNumber = 0 };
            _db.YearlyInvoiceCounters.Add(counter);
            _db.SaveChanges();
        }

        _db.YearlyInvoiceCounters
            .Where(c => c.Id == counter.Id)
            .ExecuteUpdate(setters => setters.SetProperty(c => c.LastNumber, c => c.LastNumber + 1));

        int nextNumber = _db.YearlyInvoiceCounters.AsNoTracking().First(c => c.Id == counter.Id).LastNumber;
        return $"INV-{year}-{nextNumber:00000}";
    }

    /// <summary>
    /// Works like GenerateInvoiceNumber but keyed on the local date, so queue numbers restart at 1
    /// each day.
    /// </summary>
    private int GetNextQueueNumber()
    {
        var today = DateTime.Today;
        var counter = _db.DailyQueueCounters.FirstOrDefault(c => c.Date == today);
        if (counter is null)
        {
            counter = new DailyQueueCounter { Date = today, LastNumber = 0 };
            _db.DailyQueueCounters.Add(counter);
            _db.SaveChanges();
        }

        _db.DailyQueueCounters
            .Where(c => c.Id == counter.Id)
            .ExecuteUpdate(setters => setters.SetProperty(c => c.LastNumber, c => c.LastNumber + 1));

        return _db.DailyQueueCounters.AsNoTracking().First(c => c.Id == counter.Id).LastNumber;
    }
}
