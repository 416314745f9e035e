/*
 * Keeps a name-sorted supplier list and an add/edit form over one EF Core context that the
 * constructor creates and migrates. EditSupplier copies a supplier into the bound form fields, and
 * NewSupplier clears them. SaveSupplier inserts a new supplier when EditingSupplierId is null and
 * otherwise updates the stored one. After each save or active toggle, the list is reloaded from
 * the database.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using POS.Desktop.Data;
using POS.Desktop.Models;

namespace POS.Desktop.ViewModels;

public partial class SuppliersViewModel : ObservableObject
{
    /// <summary>
    /// One context lives as long as the view model, so the suppliers shown in the list stay tracked
    /// by it and edits made to them persist on SaveChanges.
    /// </summary>
    private readonly AppDbContext _db;

    public ObservableCollection<Supplier> Suppliers { get; } = new();

    /// <summary>
    /// Null means the form adds a new supplier; a value makes SaveSupplier update the supplier with
    /// that Id.
    /// </summary>
    [ObservableProperty] private string? editingSupplierId;
    [ObservableProperty] private string name = string.Empty;
    [ObservableProperty] private string? phone;
    [ObservableProperty] private string? email;
    [ObservableProperty] private string? address;
    [ObservableProperty] private string formTitle = "إضافة مورد جديد";
    [ObservableProperty] private string statusMessage = string.Empty;

    public SuppliersViewModel()
    {
        _db = new AppDbContext();
        // Pending migrations are applied before the first query, so the supplier table exists by
        // the time LoadSuppliers runs.
        _db.Database.Migrate();
        LoadSuppliers();
    }

    private void LoadSuppliers()
    {
        // The list is cleared and fully refilled, not merged, so it matches the database order
        // after every change.
        Suppliers.Clear();
        foreach (var s in _db.Suppliers.OrderBy(s => s.Name).ToList())
            Suppliers.Add(s);
    }

    [RelayCommand]
    private void EditSupplier(Supplier supplier)
    {
        if (supplier == null) return;
        EditingSupplierId = supplier.Id;
        Name = supplier.Name;
        Phone = supplier.Phone;
        Email = supplier.Email;
        Address = supplier.Address;
        FormTitle = "تعديل: " + supplier.Name;
        StatusMessage = string.Empty;
    }

    [RelayCommand]
    private void NewSupplier()
    {
        EditingSupplierId = null;
        Name = string.Empty;
        Phone = null;
        Email = null;
        Address = null;
        FormTitle = "إضافة مورد جديد";
        StatusMessage = string.Empty;
    }

    [RelayCommand]
    private void SaveSupplier()
    {
        // A name of only spaces, such as "   ", sets an error status and leaves the form as typed,
        // with no database write.
        if (string.IsNullOrWhiteSpace(Name))
        {
            StatusMessage = "اسم المورد مطلوب";
            return;
        }

        if (EditingSupplierId == null)
        {
            var supplier = new Supplier
            {
                Name = Name.Trim(),
                Phone = string.IsNullOrWhiteSpace(Phone) ? null : Phone.Trim(),
                Email = string.IsNullOrWhiteSpace(Email) ? null : Email.Trim(),
                Address = string.IsNullOrWhiteSpace(Address) ? null : Address.Trim(),
                IsActive = true
            };
            _db.Suppliers.Add(supplier);
            _db.SaveChanges();
            StatusMessage = "تمت إضافة \"" + supplier.Name + "\" بنجاح";
        }
        else
        {
            var supplier = _db.Suppliers.FirstOrDefault(s => s.Id == EditingSupplierId);
            // If no stored supplier has that Id, the form keeps its values so the user still sees
            // their input.
            if (supplier == null) { StatusMessage = "تعذّر إيجاد المورد"; return; }
            supplier.Name = Name.Trim();
            supplier.Phone = string.IsNullOrWhiteSpace(Phone) ? null : Phone.Trim();
            supplier.Email = string.IsNullOrWhiteSpace(Email) ? null : Email.Trim();
            supplier.Address = string.IsNullOrWhiteSpace(Address) ? null : Address.Trim();
            _db.SaveChanges();
            StatusMessage = "تم تحديث \"" + supplier.Name + "\" بنجاح";
        }

        // NewSupplier clears StatusMessage, so the success text is saved here and restored after
        // the form reset.
        var message = StatusMessage;
        LoadSuppliers();
        NewSupplier();
        StatusMessage = message;
    }

    [RelayCommand]
    private void ToggleActive(Supplier supplier)
    {
        if (supplier == null) return;
        // Suppliers are deactivated rather than deleted; the flip is saved at once and the list is
        // reloaded to show it.
        supplier.IsActive = !supplier.IsActive;
        _db.SaveChanges();
        LoadSuppliers();
    }
}
