using Microsoft.EntityFrameworkCore;
using POS.Desktop.Data;
using POS.Desktop.ViewModels;
using Xunit;

namespace POS.Desktop.Tests;

public class SignInTests : DbTest
{
    [Fact]
    public void FreshDatabaseSeedsAdminRolesAndPaymentMethods()
    {
        var login = new LoginViewModel { Username = "admin" };

        using var db = new AppDbContext();
        Assert.Equal(new[] { "Admin", "Cashier" }, db.Roles.OrderBy(r => r.Name).Select(r => r.Name));
        Assert.Equal(4, db.PaymentMethods.Count());

        Assert.False(login.TryLogin("wrong"));
        Assert.Equal("كلمة المرور غير صحيحة", login.ErrorMessage);
        Assert.False(login.TryLogin(""));
        Assert.True(login.TryLogin("admin123"));
        Assert.True(login.LoggedInUser!.Role!.CanManageUsers);
    }
}
