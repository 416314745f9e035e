/*
 * Backs a customer list and a single add/edit form over one database context that the view model
 * creates for itself. After every save or toggle, Customers is refilled from the database, so the
 * list shows stored values. The form properties hold either a blank new customer
 * (EditingCustomerId null) or a copy of an existing one. SaveCustomer reads that id to choose
 * between insert and update, then resets the form through NewCustomer.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using POS.Desktop.Data;
using POS.Desktop.Models;
using Microsoft.EntityFrameworkCore;

namespace POS.Desktop.ViewModels;

/// <summary>
/// مدير شاشة العملاء (اسم العميل وهاتفه ورقم ضريبته).
/// يدعم الإضافة والتعديل والإيقاف/التفعيل.
/// </summary>
public partial class CustomersViewModel : ObservableObject
{
    private readonly AppDbContext _db;

    public ObservableCollection<Customer> Customers { get; } = new();

    // حقول النموذج
    [ObservableProperty] private string? editingCustomerId;
    [ObservableProperty] private string name = string.Empty;
    [ObservableProperty] private string? phone;
    [ObservableProperty] private string? taxNumber;
    [ObservableProperty] private string formTitle = "إضافة عميل جديد";
    [ObservableProperty] private string statusMessage = string.Empty;

    public CustomersViewModel()
    {
        _db = new AppDbContext();
        // Applies pending migrations before the first query so that the Customers table exists.
        _db.Database.Migrate();
        LoadCustomers();
    }

    private void LoadCustomers()
    {
        Customers.Clear();
        // Sorts by name descending. The entities stay tracked by _db, which lets ToggleActive save
        // a change made directly on a list item.
        foreach (var c in _db.Customers.OrderByDescending(c => c.Name).ToList())
            Customers.Add(c);
    }

    [RelayCommand]
    private void EditCustomer(Customer customer)
    {
        if (customer is null) return;
        // Copies values into the form instead of binding the entity, so the stored customer
        // changes only when SaveCustomer runs.
        EditingCustomerId = customer.Id;
        Name = customer.Name;
        Phone = customer.Phone;
        TaxNumber = customer.TaxNumber;
        FormTitle = "تعديل: " + customer.Name;
        StatusMessage = string.Empty;
    }

    [RelayCommand]
    private void NewCustomer()
    {
        EditingCustomerId = null;
        Name = string.Empty;
        Phone = null;
        TaxNumber = null;
        FormTitle = "إضافة عميل جديد";
        StatusMessage = string.Empty;
    }

    [RelayCommand]
    private void SaveCustomer()
    {
        // Whitespace-only names are rejected here. Phone and tax number are optional, and blank
        // ones are stored as null.
        if (string.IsNullOrWhiteSpace(Name))
        {
            StatusMessage = "اسم العميل مطلوب";
            return;
        }

        if (EditingCustomerId is null)
        {
            // إنشاء عميل جديد
            var customer = new Customer
            {
                Name = Name.Trim(),
                Phone = string.IsNullOrWhiteSpace(Phone) ? null : Phone.Trim(),
                TaxNumber = string.IsNullOrWhiteSpace(TaxNumber) ? null : TaxNumber.Trim(),
                IsActive = true
            };
            _db.Customers.Add(customer);
            _db.SaveChanges();
            StatusMessage = $"تمت إضافة \"{customer.Name}\" بنجاح";
        }
        else
        {
            // تعديل عميل موجود
            var customer = _db.Customers.FirstOrDefault(c => c.Id == EditingCustomerId);
            // The id may no longer match a row; the form is then left unchanged so the user can
            // see what they entered.
            if (customer is null) { StatusMessage = "تعذّر إيجاد العميل"; return; }
            customer.Name = Name.Trim();
            customer.Phone = string.IsNullOrWhiteSpace(Phone) ? null : Phone.Trim();
            customer.TaxNumber = string.IsNullOrWhiteSpace(TaxNumber) ? null : TaxNumber.Trim();
            _db.SaveChanges();
            StatusMessage = $"تم تحديث \"{customer.Name}\" بنجاح";
        }

        // NewCustomer clears StatusMessage, so the outcome text is restored after the form reset.
        var message = StatusMessage;
        LoadCustomers();
        NewCustomer();
        StatusMessage = message;
    }

    [RelayCommand]
    private void ToggleActive(Customer customer)
    {
        if (customer is null) return;
        // Flips the flag on the tracked instance; SaveChanges writes it and the reload rebuilds
        // the list.
        customer.IsActive = !customer.IsActive;
        _db.SaveChanges();
        LoadCustomers();
    }
}
