/*
 * Loads the 200 newest purchase orders, with supplier and items, into a bindable collection and
 * sums what remains owed on them. The constructor opens its own context and applies pending
 * migrations before loading.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.EntityFrameworkCore;
using POS.Desktop.Data;
using POS.Desktop.Models;

namespace POS.Desktop.ViewModels;

public class PurchaseOrderHistoryViewModel : ObservableObject
{
    private readonly AppDbContext _db;
    public ObservableCollection<PurchaseOrder> Orders { get; } = new();

    /// <summary>
    /// Recomputed on each read, so it counts only the loaded orders, not all orders.
    /// </summary>
    public decimal TotalOutstanding => Orders.Sum(o => o.RemainingAmount);

    public PurchaseOrderHistoryViewModel()
    {
        _db = new AppDbContext();
        _db.Database.Migrate();
        LoadOrders();
    }

    private void LoadOrders()
    {
        Orders.Clear();
        foreach (var o in _db.PurchaseOrders.Include(o => o.Supplier).Include(o => o.Items)
            .OrderByDescending(o => o.CreatedAt).Take(200).ToList())
            Orders.Add(o);
        // The sum raises no change notice of its own, so this call refreshes bound views after a
        // reload.
        OnPropertyChanged(nameof(TotalOutstanding));
    }
}
