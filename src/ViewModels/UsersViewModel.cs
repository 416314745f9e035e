/*
 * Manages user accounts with one form that both adds and edits, using a single database context
 * for the view's lifetime. EditingUserId picks the mode: null means SaveUser creates a user,
 * otherwise it updates the user with that id. SaveUser checks required fields, the role, username
 * uniqueness and password length, hashes any new password, then reloads the list and resets the
 * form to add mode. ToggleActive flips a listed user's active flag, but never for the account that
 * is logged in.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using POS.Desktop.Data;
using POS.Desktop.Models;
using POS.Desktop.Services;

namespace POS.Desktop.ViewModels;

public partial class UsersViewModel : ObservableObject
{
    private readonly AppDbContext _db;
    /// <summary>
    /// Used only to stop the logged-in user from deactivating themselves, compared by Id.
    /// </summary>
    private readonly User _currentUser;

    public ObservableCollection<User> Users { get; } = new();
    public ObservableCollection<Role> Roles { get; } = new();

    [ObservableProperty] private string fullName = string.Empty;
    [ObservableProperty] private string username = string.Empty;
    [ObservableProperty] private string password = string.Empty;
    [ObservableProperty] private Role? selectedRole;

    [ObservableProperty] private string? editingUserId;     // null = adding new
    [ObservableProperty] private string formTitle = "إضافة مستخدم جديد";
    [ObservableProperty] private string statusMessage = string.Empty;

    public UsersViewModel(User currentUser)
    {
        _currentUser = currentUser;
        _db = new AppDbContext();
        _db.Database.Migrate();
        // Roles load before users so the default role is chosen before any editing starts.
        LoadRoles();
        LoadUsers();
    }

    private void LoadRoles()
    {
        Roles.Clear();
        foreach (var r in _db.Roles.OrderBy(r => r.Name).ToList()) Roles.Add(r);
        if (SelectedRole == null)
            SelectedRole = Roles.FirstOrDefault(r => r.Name == "Cashier") ?? Roles.FirstOrDefault();
    }

    private void LoadUsers()
    {
        Users.Clear();
        // Each user's Role is loaded with it, and the list is sorted by full name.
        foreach (var u in _db.Users.Include(u => u.Role).OrderBy(u => u.FullName).ToList())
            Users.Add(u);
    }

    [RelayCommand]
    private void EditUser(User? user)
    {
        if (user == null) return;
        EditingUserId = user.Id;
        FullName = user.FullName;
        Username = user.Username;
        // The password box is cleared; saving it blank keeps the existing hash.
        Password = string.Empty;
        // If the user's role is not in Roles, SelectedRole becomes null and SaveUser will refuse
        // until a role is picked.
        SelectedRole = Roles.FirstOrDefault(r => r.Id == user.RoleId);
        FormTitle = $"تعديل: {user.FullName}";
        StatusMessage = string.Empty;
    }

    [RelayCommand]
    private void NewUser()
    {
        EditingUserId = null;
        FullName = string.Empty;
        Username = string.Empty;
        Password = string.Empty;
        SelectedRole = Roles.FirstOrDefault(r => r.Name == "Cashier") ?? Roles.FirstOrDefault();
        FormTitle = "إضافة مستخدم جديد";
        StatusMessage = string.Empty;
    }

    [RelayCommand]
    private void SaveUser()
    {
        if (string.IsNullOrWhiteSpace(FullName) || string.IsNullOrWhiteSpace(Username))
        { StatusMessage = "الاسم واسم المستخدم مطلوبين"; return; }
        if (SelectedRole == null)
        { StatusMessage = "اختر دور للمستخدم"; return; }

        // Compares the trimmed username with other users' names; excluding the edited id lets a
        // user keep their own username.
        var duplicate = _db.Users.Any(u => u.Username == Username.Trim() && u.Id != EditingUserId);
        if (duplicate)
        { StatusMessage = "اسم المستخدم هذا مستخدم مسبقًا"; return; }

        if (EditingUserId == null)
        {
            // creating a new user
            if (string.IsNullOrWhiteSpace(Password) || Password.Length < 4)
            { StatusMessage = "كلمة المرور مطلوبة (4 أحرف على الأقل)"; return; }

            var newUser = new User
            {
                FullName = FullName.Trim(),
                Username = Username.Trim(),
                PasswordHash = PasswordHasher.Hash(Password),
                RoleId = SelectedRole.Id,
                IsActive = true,
            };
            _db.Users.Add(newUser);
            _db.SaveChanges();
            StatusMessage = $"تمت إضافة \"{newUser.FullName}\" بنجاح";
        }
        else
        {
            // editing an existing user
            var user = _db.Users.FirstOrDefault(u => u.Id == EditingUserId);
            if (user == null) { StatusMessage = "تعذّر إيجاد المستخدم"; return; }
            // Checked before the tracked user is touched, so a refused edit changes nothing.
            if (!string.IsNullOrWhiteSpace(Password) && Password.Length < 4)
            { StatusMessage = "كلمة المرور الجديدة قصيرة (4 أحرف على الأقل)"; return; }

            user.FullName = FullName.Trim();
            user.Username = Username.Trim();
            user.RoleId = SelectedRole.Id;
            // Only a non-blank password replaces the hash.
            if (!string.IsNullOrWhiteSpace(Password))
            {
                user.PasswordHash = PasswordHasher.Hash(Password);
            }
            user.UpdatedAt = DateTime.Now;
            _db.SaveChanges();
            StatusMessage = $"تم تحديث \"{user.FullName}\" بنجاح";
        }

        var message = StatusMessage;
        LoadUsers();
        // Reloads first, then clears the form and restores the default role, so the next save adds
        // a new user. NewUser clears StatusMessage, so the outcome text is restored after it.
        NewUser(); // reset form
        StatusMessage = message;
    }

    [RelayCommand]
    private void ToggleActive(User? user)
    {
        if (user == null) return;
        if (user.Id == _currentUser.Id)
        { StatusMessage = "ما تقدر تعطّل حسابك الحالي وأنت مسجّل دخول فيه"; return; }

        // The user comes from Users, loaded through this same context, so the change is tracked
        // and SaveChanges persists it; LoadUsers then refreshes the list.
        user.IsActive = !user.IsActive;
        user.UpdatedAt = DateTime.Now;
        _db.SaveChanges();
        LoadUsers();
    }
}
