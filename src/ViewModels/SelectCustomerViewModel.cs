/*
 * Loads active customers once, ordered by name, and applies pending migrations before that query.
 * Customers is the visible, filtered subset, and it is rebuilt from the cached list whenever
 * SearchText changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.EntityFrameworkCore;
using POS.Desktop.Data;
using POS.Desktop.Models;

namespace POS.Desktop.ViewModels
{
    public partial class SelectCustomerViewModel : ObservableObject
    {
        private readonly AppDbContext _db;
        /// <summary>
        /// This is a snapshot taken in the constructor, so later changes to the database do not
        /// appear until a new instance is created.
        /// </summary>
        private List<Customer> _allCustomers = new();
        public ObservableCollection<Customer> Customers { get; } = new();
        [ObservableProperty] private string searchText = string.Empty;

        public SelectCustomerViewModel()
        {
            _db = new AppDbContext();
            _db.Database.Migrate();
            _allCustomers = _db.Customers.Where(c => c.IsActive).OrderBy(c => c.Name).ToList();
            ApplyFilter();
        }

        partial void OnSearchTextChanged(string value) => ApplyFilter();

        private void ApplyFilter()
        {
            Customers.Clear();
            // Blank or whitespace-only text shows everyone. The name match ignores case, while the
            // phone match is case-sensitive and skips customers with no phone.
            var filtered = string.IsNullOrWhiteSpace(SearchText)
                ? _allCustomers
                : _allCustomers.Where(c => c.Name.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ||
                                            (c.Phone != null && c.Phone.Contains(SearchText)));
            foreach (var c in filtered) Customers.Add(c);
        }
    }
}
