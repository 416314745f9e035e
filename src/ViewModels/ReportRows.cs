/*
 * Plain row shapes for a daily sales report and a top-products report. They hold values and
 * compute nothing except Profit.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.EntityFrameworkCore;
using POS.Desktop.Data;
using POS.Desktop.Models;

namespace POS.Desktop.ViewModels;

public class DailySalesRow
{
    public DateTime Date { get; set; }
    public decimal TotalSales { get; set; }
    public int InvoiceCount { get; set; }
}

public class TopProductRow
{
    public string ProductName { get; set; } = string.Empty;
    public decimal TotalQuantity { get; set; }
    public decimal TotalRevenue { get; set; }
    public decimal TotalCost { get; set; }
    /// <summary>
    /// Computed on each read, for example revenue 50 minus cost 30 gives 20.
    /// </summary>
    public decimal Profit => TotalRevenue - TotalCost;
}
