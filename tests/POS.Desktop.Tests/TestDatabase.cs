using System.Runtime.CompilerServices;
using Microsoft.Data.Sqlite;
using POS.Desktop.Models;
using POS.Desktop.Services;
using POS.Desktop.ViewModels;
using Xunit;

// Every test shares the one app-data folder that AppDataPaths fixes on first use, so they run one
// at a time, each on a freshly emptied folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace POS.Desktop.Tests;

internal static class TestEnvironment
{
    /// <summary>
    /// Points the user's app-data folder at a temporary directory before AppDataPaths is touched.
    /// </summary>
    [ModuleInitializer]
    internal static void PointAppDataAtTemp()
    {
        var folder = Path.Combine(Path.GetTempPath(), "pos-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
    }
}

/// <summary>
/// Each test starts on a new, empty SQLite file and an empty app-data folder.
/// </summary>
public abstract class DbTest : IDisposable
{
    protected DbTest()
    {
        SqliteConnection.ClearAllPools();
        foreach (var file in Directory.GetFiles(AppDataPaths.RootFolder, "*", SearchOption.AllDirectories))
            File.Delete(file);
        CartLineItem.PricesIncludeTax = false;
    }

    public void Dispose() => SqliteConnection.ClearAllPools();

    protected static User SignIn(string username = "admin", string password = "admin123")
    {
        var login = new LoginViewModel { Username = username };
        Assert.True(login.TryLogin(password), login.ErrorMessage);
        return login.LoggedInUser!;
    }

    protected static CashSession OpenShift(User user, decimal openingBalance = 0m)
    {
        var shift = new OpenShiftViewModel(user) { OpeningBalance = openingBalance };
        shift.StartNewShiftCommand.Execute(null);
        return shift.Session!;
    }

    /// <summary>
    /// Adds a product with opening stock through the products screen and returns it.
    /// </summary>
    protected static Product AddProduct(string name, decimal salePrice, decimal quantity = 10m, string? barcode = null, decimal costPrice = 0m)
    {
        var products = new ProductsViewModel
        {
            Name = name, SalePrice = salePrice, CostPrice = costPrice, OpeningQuantity = quantity, Barcode = barcode,
        };
        products.SaveProductCommand.Execute(null);
        return products.Products.First(p => p.Name == name);
    }

    /// <summary>
    /// Puts the products in the cart and pays in cash; returns the saved invoice.
    /// </summary>
    protected static Invoice Sell(PosViewModel pos, params Product[] products)
    {
        foreach (var product in products) pos.AddToCartCommand.Execute(product);
        Invoice? sold = null;
        Action<Invoice> done = invoice => sold = invoice;
        pos.InvoiceCompleted += done;
        pos.QuickCashCheckoutCommand.Execute(null);
        pos.InvoiceCompleted -= done;
        return sold!;
    }

    /// <summary>
    /// Saves a purchase order of one product from the first active supplier.
    /// </summary>
    protected static void Buy(User user, Product product, decimal quantity, decimal unitCost, decimal paidNow = 0m)
    {
        var order = new PurchaseOrderViewModel(user);
        order.SelectedSupplier = order.Suppliers.First();
        order.AddProductCommand.Execute(product);
        order.Lines[0].Quantity = quantity;
        order.Lines[0].UnitCost = unitCost;
        order.PaidNowAmount = paidNow;
        order.SaveCommand.Execute(null);
    }
}
