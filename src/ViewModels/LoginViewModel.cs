/*
 * Handles sign-in against stored users and prepares the minimum data a fresh database needs. The
 * constructor migrates the schema and then seeds, so TryLogin always runs against seeded tables.
 * Seeding adds two roles and one admin user only when their tables are empty, and adds each of
 * four payment methods if it is missing by name. TryLogin receives the password as an argument,
 * looks up an active user by exact username, checks the hash, and on success exposes the user
 * through LoggedInUser.
 */
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.EntityFrameworkCore;
using POS.Desktop.Data;
using POS.Desktop.Models;
using POS.Desktop.Services;

namespace POS.Desktop.ViewModels;

public partial class LoginViewModel : ObservableObject
{
    private readonly AppDbContext _db;

    public User? LoggedInUser { get; private set; }

    [ObservableProperty]
    private string username = string.Empty;

    [ObservableProperty]
    private string errorMessage = string.Empty;

    public LoginViewModel()
    {
        _db = new AppDbContext();
        _db.Database.Migrate();

        SeedEssentialDataIfEmpty();
    }

    public bool TryLogin(string password)
    {
        ErrorMessage = string.Empty;

        // Empty or whitespace-only input in either field fails before any query runs.
        if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(password))
        {
            ErrorMessage = "الرجاء إدخال اسم المستخدم وكلمة المرور";
            return false;
        }

        // Inactive users are filtered in the query, so they get the same message as an unknown
        // username.
        var user = _db.Users
            .Include(u => u.Role)
            .FirstOrDefault(u => u.Username == Username && u.IsActive);

        if (user == null)
        {
            ErrorMessage = "اسم المستخدم غير صحيح";
            return false;
        }

        if (!PasswordHasher.Verify(password, user.PasswordHash))
        {
            ErrorMessage = "كلمة المرور غير صحيحة";
            return false;
        }

        LoggedInUser = user;
        return true;
    }

    private void SeedEssentialDataIfEmpty()
    {
        // Roles are saved before the user block because the admin user needs the Admin role's Id.
        if (!_db.Roles.Any())
        {
            _db.Roles.AddRange(
                new Role { Name = "Admin", CanVoidInvoice = true, CanApplyDiscount = true, CanManageProducts = true, CanViewReports = true, CanManageUsers = true },
                new Role { Name = "Cashier", CanVoidInvoice = false, CanApplyDiscount = false, CanManageProducts = false, CanViewReports = false, CanManageUsers = false }
            );

            _db.SaveChanges();
        }

        // This runs only when no users exist at all. First throws if roles existed before seeding
        // but none is named Admin.
        if (!_db.Users.Any())
        {
            var adminRole = _db.Roles.First(r => r.Name == "Admin");
            _db.Users.Add(new User
            {
                FullName = "مدير النظام",
                Username = "admin",
                PasswordHash = PasswordHasher.Hash("admin123"),
                RoleId = adminRole.Id
            });
            _db.SaveChanges();
        }

        // Each name is checked and saved on its own, so a missing method is added even when the
        // others already exist.
        EnsurePaymentMethodExists("Cash");
        EnsurePaymentMethodExists("Card");
        EnsurePaymentMethodExists("كليك");
        EnsurePaymentMethodExists("محفظة إلكترونية");
    }

    private void EnsurePaymentMethodExists(string name)
    {
        if (!_db.PaymentMethods.Any(m => m.Name == name))
        {
            _db.PaymentMethods.Add(new PaymentMethod { Name = name });
            _db.SaveChanges();
        }
    }
}
