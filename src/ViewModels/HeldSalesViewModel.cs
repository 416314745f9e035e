/*
 * Shows invoices on hold, newest first, with their items and customer loaded. It also lets the
 * view pick one to resume or delete one. The constructor creates its own context, applies
 * migrations, and loads the list. Resume only records the choice for a caller to read. Delete
 * removes the invoice and its lines from the database, sets a status message, and reloads the
 * list.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using POS.Desktop.Data;
using POS.Desktop.Models;

namespace POS.Desktop.ViewModels
{
    public partial class HeldSalesViewModel : ObservableObject
    {
        private readonly AppDbContext _db;
        public ObservableCollection<Invoice> HeldSales { get; } = new();

        [ObservableProperty]
        private string statusMessage = string.Empty;

        /// <summary>
        /// Set only by Resume and never cleared here, so it keeps the last invoice picked.
        /// </summary>
        public Invoice? SelectedForResume { get; private set; }

        public HeldSalesViewModel()
        {
            _db = new AppDbContext();
            _db.Database.Migrate();
            LoadHeldSales();
        }

        private void LoadHeldSales()
        {
            HeldSales.Clear();
            foreach (var inv in _db.Invoices
                         .Include(i => i.Items)
                         .Include(i => i.Customer)
                         .Where(i => i.Status == InvoiceStatus.OnHold)
                         .OrderByDescending(i => i.CreatedAt)
                         .ToList())
            {
                HeldSales.Add(inv);
            }
        }

        [RelayCommand]
        private void Resume(Invoice? invoice)
        {
            if (invoice == null) return;
            SelectedForResume = invoice;
        }

        [RelayCommand]
        private void Delete(Invoice? invoice)
        {
            if (invoice == null) return;
            // Re-reads the invoice by Id with its items instead of using the passed instance, and
            // First throws if it no longer exists. Lines are removed explicitly so both deletions
            // are saved together.
            var inv = _db.Invoices.Include(i => i.Items).First(i => i.Id == invoice.Id);
            _db.InvoiceItems.RemoveRange(inv.Items);
            _db.Invoices.Remove(inv);
            _db.SaveChanges();
            // Status text for a successful delete. The list is then rebuilt from the database so
            // the deleted invoice disappears.
            StatusMessage = "تم حذف الطلب المعلّق";
            LoadHeldSales();
        }
    }
}
