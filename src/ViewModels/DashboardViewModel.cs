/*
 * Builds a dashboard snapshot from the database: today's completed sales total and invoice count,
 * the percent change against yesterday, low-stock products, today's best sellers by quantity, the
 * amount still owed on unpaid purchase orders, and products near expiry. The constructor creates
 * its own context, applies pending migrations, then runs LoadDashboard. LoadDashboard is also
 * exposed as a command so the view can refresh. Each run overwrites the scalar properties and
 * clears and refills the three collections.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using POS.Desktop.Data;
using POS.Desktop.Models;

namespace POS.Desktop.ViewModels;

/// <summary>
/// لوحة تحكم مختصرة عند فتح POS للكاشير.
/// </summary>
public partial class DashboardViewModel : ObservableObject
{
    private readonly AppDbContext _db;

    [ObservableProperty]
    private decimal todaySalesTotal;

    [ObservableProperty]
    private int todayInvoiceCount;

    [ObservableProperty]
    private decimal salesChangePercent;

    [ObservableProperty]
    private bool hasYesterdayData;

    [ObservableProperty]
    private decimal suppliersOutstandingTotal;

    public ObservableCollection<LowStockRow> LowStockProducts { get; } = new();
    public ObservableCollection<TopProductTodayRow> TopProductsToday { get; } = new();
    public ObservableCollection<ExpiringProductRow> ExpiringProducts { get; } = new();

    public DashboardViewModel()
    {
        _db = new AppDbContext();
        _db.Database.Migrate();
        LoadDashboard();
    }

    [RelayCommand]
    private void LoadDashboard()
    {
        // Day windows are half-open in local time, from midnight up to the next midnight, so an
        // invoice stamped exactly at midnight counts only for the new day.
        var today = DateTime.Today;
        var tomorrow = today.AddDays(1);
        var yesterday = today.AddDays(-1);

        var todayInvoices = _db.Invoices
            .Where(i => i.Status == InvoiceStatus.Completed && i.CreatedAt >= today && i.CreatedAt < tomorrow)
            .ToList();
        TodaySalesTotal = todayInvoices.Sum(i => i.TotalAmount);
        TodayInvoiceCount = todayInvoices.Count;

        // Summing as nullable decimal with a zero fallback yields 0 when yesterday had no
        // completed invoices, instead of failing on an empty set.
        var yesterdayTotal = _db.Invoices
            .Where(i => i.Status == InvoiceStatus.Completed && i.CreatedAt >= yesterday && i.CreatedAt < today)
            .Sum(i => (decimal?)i.TotalAmount) ?? 0m;
        HasYesterdayData = yesterdayTotal > 0;
        // For example, today 150 and yesterday 120 gives (150 - 120) / 120 * 100 = 25.0, rounded
        // to one decimal. A zero total for yesterday gives 0 with HasYesterdayData false, which
        // avoids dividing by zero.
        SalesChangePercent = HasYesterdayData
            ? Math.Round((TodaySalesTotal - yesterdayTotal) / yesterdayTotal * 100m, 1)
            : 0m;

        LowStockProducts.Clear();
        // Products qualify only when they are active, not deleted, tracked, have a positive
        // reorder level, and have an inventory row at or below that level. They are listed lowest
        // stock first, capped at 15.
        foreach (var row in _db.Products.Include(p => p.Inventory)
                     .Where(p => p.IsActive && !p.IsDeleted && p.TrackInventory && p.ReorderLevel > 0 && p.Inventory != null && p.Inventory.QuantityOnHand <= p.ReorderLevel)
                     .OrderBy(p => p.Inventory!.QuantityOnHand)
                     .Take(15)
                     .Select(p => new LowStockRow
                     {
                         ProductName = p.Name,
                         QuantityOnHand = p.Inventory!.QuantityOnHand,
                         ReorderLevel = p.ReorderLevel
                     })
                     .ToList())
        {
            LowStockProducts.Add(row);
        }

        TopProductsToday.Clear();
        // Grouping and summing run in memory after AsEnumerable. Lines are keyed by the product
        // name stored on each invoice line, so one product sold under two names counts as two
        // rows. The five largest quantities are kept.
        foreach (var row in _db.InvoiceItems.Include(ii => ii.Invoice)
                     .Where(ii => ii.Invoice.Status == InvoiceStatus.Completed && ii.Invoice.CreatedAt >= today && ii.Invoice.CreatedAt < tomorrow)
                     .AsEnumerable()
                     .GroupBy(ii => ii.ProductNameSnapshot)
                     .Select(g => new TopProductTodayRow { ProductName = g.Key, TotalQuantity = g.Sum(x => x.Quantity) })
                     .OrderByDescending(x => x.TotalQuantity)
                     .Take(5))
        {
            TopProductsToday.Add(row);
        }

        // Every order whose status is not Paid contributes its RemainingAmount, summed in memory.
        SuppliersOutstandingTotal = _db.PurchaseOrders
            .Where(o => o.PaymentStatus != SupplierPaymentStatus.Paid)
            .AsEnumerable()
            .Sum(o => o.RemainingAmount);

        ExpiringProducts.Clear();
        // The 30-day threshold also admits products already past expiry. These are listed earliest
        // first, with no cap.
        var expiryThreshold = DateTime.Today.AddDays(30);
        foreach (var p in _db.Products
                     .Where(p => p.IsActive && !p.IsDeleted && p.ExpiryDate != null && p.ExpiryDate <= expiryThreshold)
                     .OrderBy(p => p.ExpiryDate)
                     .Select(p => new ExpiringProductRow
                     {
                         ProductName = p.Name,
                         ExpiryDate = p.ExpiryDate!.Value,
                         DaysLeft = 0
                     })
                     .ToList())
        {
            // DaysLeft compares calendar dates only: an expiry three days ahead gives 3, and
            // yesterday's gives -1.
            p.DaysLeft = (p.ExpiryDate.Date - DateTime.Today).Days;
            ExpiringProducts.Add(p);
        }
    }
}
