/*
 * Builds a sales report for a chosen date range from completed invoices. GenerateReport runs from
 * the constructor and again through its generated command. It first loads matching invoices for
 * revenue, tax, invoice count and per-day totals. It then loads their line items with product data
 * for the top ten products, cost, profit and margin. Both queries use the same status and date
 * filter, so every figure covers the same invoices.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using POS.Desktop.Data;
using POS.Desktop.Models;

namespace POS.Desktop.ViewModels;

public partial class ReportsViewModel : ObservableObject
{
    private readonly AppDbContext _db;

    /// <summary>
    /// The default range covers the last seven days, today included.
    /// </summary>
    [ObservableProperty] private DateTime? fromDate = DateTime.Today.AddDays(-6);
    [ObservableProperty] private DateTime? toDate = DateTime.Today;

    [ObservableProperty] private decimal totalRevenue;
    [ObservableProperty] private decimal totalTax;
    [ObservableProperty] private decimal totalCost;
    [ObservableProperty] private decimal totalProfit;
    [ObservableProperty] private decimal profitMarginPercent;
    [ObservableProperty] private int totalInvoices;

    [ObservableProperty] private string statusMessage = string.Empty;

    public ObservableCollection<DailySalesRow> DailySales { get; } = [];
    public ObservableCollection<TopProductRow> TopProducts { get; } = [];

    public ReportsViewModel()
    {
        _db = new AppDbContext();
        _db.Database.Migrate();
        GenerateReport();
    }

    [RelayCommand]
    private void GenerateReport()
    {
        // A null date falls back to today. The end moves to the next midnight, so the upper bound
        // is exclusive yet still covers all of ToDate; for example, 1st to 7th queries from 1st
        // 00:00 up to 8th 00:00.
        var from = (FromDate ?? DateTime.Today).Date;
        var to = (ToDate ?? DateTime.Today).Date.AddDays(1);

        // This is reached only when FromDate is after ToDate, and the previous figures are left
        // unchanged.
        if (from >= to)
        {
            StatusMessage = "تاريخ البداية يجب أن يكون قبل تاريخ النهاية";
            return;
        }

        StatusMessage = string.Empty;

        var completed = _db.Invoices
            .Where(i => i.Status == InvoiceStatus.Completed
                        && i.CreatedAt >= from
                        && i.CreatedAt < to)
            .ToList();

        TotalRevenue = completed.Sum(i => i.TotalAmount);
        TotalTax = completed.Sum(i => i.TaxAmount);
        TotalInvoices = completed.Count;

        DailySales.Clear();
        foreach (var row in completed
            .GroupBy(i => i.CreatedAt.Date)
            .OrderBy(g => g.Key)
            .Select(g => new DailySalesRow
            {
                Date = g.Key,
                TotalSales = g.Sum(x => x.TotalAmount),
                InvoiceCount = g.Count()
            }))
            DailySales.Add(row);

        TopProducts.Clear();
        var items = _db.InvoiceItems
            .Include(ii => ii.Invoice)
            .Include(ii => ii.Product)
            .Where(ii => ii.Invoice.Status == InvoiceStatus.Completed
                         && ii.Invoice.CreatedAt >= from
                         && ii.Invoice.CreatedAt < to)
            .ToList();

        // Rows are grouped by the name snapshot stored on each item, not by product; an item whose
        // Product is null adds zero cost.
        foreach (var row in items
            .GroupBy(ii => ii.ProductNameSnapshot)
            .Select(g => new TopProductRow
            {
                ProductName = g.Key,
                TotalQuantity = g.Sum(x => x.Quantity),
                TotalRevenue = g.Sum(x => x.LineTotal),
                TotalCost = g.Sum(x => x.Quantity * (x.Product?.CostPrice ?? 0))
            })
            .OrderByDescending(x => x.TotalQuantity)
            .Take(10))
            TopProducts.Add(row);

        TotalCost = items.Sum(x => x.Quantity * (x.Product?.CostPrice ?? 0));
        // Profit and margin use line totals minus their tax; for example, a net of 200 and a cost
        // of 150 give a profit of 50 and a margin of 25.0.
        var netExcl = items.Sum(x => x.LineTotal - x.TaxAmount);
        TotalProfit = netExcl - TotalCost;
        ProfitMarginPercent = netExcl > 0
            ? Math.Round(TotalProfit / netExcl * 100, 1)
            : 0;
    }
}
