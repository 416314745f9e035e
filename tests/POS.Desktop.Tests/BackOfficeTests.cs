/*
 * These end-to-end tests drive the view models and services against the database, using the DbTest
 * base helpers to sign in, add products, open shifts and sell. Most tests first feed invalid input
 * and check the status message. They then run the valid path and open a fresh AppDbContext to
 * confirm what was stored. The tests cover held sales, customers, products with internal barcodes,
 * users and permissions, settings with an encrypted secret, daily backup and restore, and the
 * crash log.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using POS.Desktop.Data;
using POS.Desktop.Models;
using POS.Desktop.Services;
using POS.Desktop.Services.Security;
using POS.Desktop.ViewModels;
using Xunit;

namespace POS.Desktop.Tests;

public class BackOfficeTests : DbTest
{
    [Fact]
    public void HeldSaleKeepsStockAndResumesIntoTheCart()
    {
        var user = SignIn();
        var tea = AddProduct("شاي", 2m, 5m);
        var customers = new CustomersViewModel { Name = "سامي" };
        customers.SaveCustomerCommand.Execute(null);
        var pos = new PosViewModel(user, OpenShift(user));
        // Holding an empty cart is refused with a status message and stores nothing.
        pos.HoldSaleCommand.Execute(null);
        Assert.Equal("السلة فارغة، ما فيه شي تعلّقه", pos.StatusMessage);

        pos.AddToCartCommand.Execute(tea);
        pos.AddToCartCommand.Execute(tea);
        pos.CartItems[0].DiscountType = DiscountKind.Fixed;
        pos.CartItems[0].DiscountValue = 1m;
        pos.InvoiceDiscountType = DiscountKind.Fixed;
        pos.InvoiceDiscountValue = 0.5m;
        pos.SelectedCustomer = customers.Customers.Single();
        // This builds three held sales: two teas with a 1 line discount, a 0.5 invoice discount
        // and a customer; then one plain tea; then three plain teas. Only the first sale has a
        // CustomerId, which the later Single lookups rely on.
        pos.HoldSaleCommand.Execute(null);
        pos.AddToCartCommand.Execute(tea);
        pos.HoldSaleCommand.Execute(null);
        pos.AddToCartCommand.Execute(tea);
        pos.AddToCartCommand.Execute(tea);
        pos.AddToCartCommand.Execute(tea);
        pos.HoldSaleCommand.Execute(null);
        Assert.Empty(pos.CartItems);

        var held = new HeldSalesViewModel();
        Assert.Equal(3, held.HeldSales.Count);
        held.ResumeCommand.Execute(held.HeldSales.Single(i => i.CustomerId != null));
        // ResumeCommand only records the chosen sale in SelectedForResume. Loading it into the
        // cart is a separate ResumeHeldSale call.
        pos.ResumeHeldSale(held.SelectedForResume!);
        // Deleting the three-tea sale leaves exactly one held sale without a customer for the
        // Single lookup below.
        held.DeleteCommand.Execute(held.HeldSales.Single(i => i.Items.Single().Quantity == 3m));

        var line = Assert.Single(pos.CartItems);
        Assert.Equal((2m, 1m, 0.5m), (line.Quantity, line.DiscountAmount, pos.InvoiceDiscountAmount));
        // 2 × 2 = 4, less the 1 line discount gives 3, less the 0.5 invoice discount gives 2.5,
        // and 2.5 × 1.16 gives the asserted 2.9.
        Assert.Equal(2.9m, pos.TotalAmount);
        Assert.Equal("سامي", pos.SelectedCustomer!.Name);

        // The plain held sale resumed over the dropped cart keeps neither its customer nor its
        // discount.
        pos.ResumeHeldSale(held.HeldSales.Single(i => i.CustomerId == null));
        Assert.Equal((null, DiscountKind.None, 0m), (pos.SelectedCustomer, pos.InvoiceDiscountType, pos.InvoiceDiscountValue));
        // One tea at 2 × 1.16 gives 2.32.
        Assert.Equal(2.32m, pos.TotalAmount);
        using var db = new AppDbContext();
        // Every held sale has been resumed or deleted by now, so no invoice rows remain, and
        // holding never reduced the stock of 5.
        Assert.Empty(db.Invoices);
        Assert.Empty(db.InvoiceItems);
        Assert.Equal(5m, db.Inventory.Single().QuantityOnHand);
    }

    [Fact]
    public void CustomerIsAddedEditedDeactivatedAndKeptOnItsSale()
    {
        var user = SignIn();
        var tea = AddProduct("شاي", 2m);
        // The whitespace-only name must be rejected.
        var vm = new CustomersViewModel { Name = " " };
        vm.SaveCustomerCommand.Execute(null);
        Assert.Equal("اسم العميل مطلوب", vm.StatusMessage);
        vm.Name = "سامي";
        vm.Phone = "0791234567";
        vm.SaveCustomerCommand.Execute(null);
        Assert.Equal("تمت إضافة \"سامي\" بنجاح", vm.StatusMessage);
        vm.Name = "ليلى";
        vm.SaveCustomerCommand.Execute(null);
        vm.EditCustomerCommand.Execute(vm.Customers.Single(c => c.Name == "سامي"));
        vm.Name = "سامي علي";
        vm.SaveCustomerCommand.Execute(null);
        // The second customer is deactivated, so the picker below lists only the renamed first one
        // and finds nothing when searching for the deactivated name.
        vm.ToggleActiveCommand.Execute(vm.Customers.Single(c => c.Name == "ليلى"));

        var select = new SelectCustomerViewModel();
        Assert.Equal("سامي علي", Assert.Single(select.Customers).Name);
        select.SearchText = "ليلى";
        Assert.Empty(select.Customers);
        // A fragment of the phone number is enough to find the customer.
        select.SearchText = "1234";
        var pos = new PosViewModel(user, OpenShift(user)) { SelectedCustomer = Assert.Single(select.Customers) };
        var sale = Sell(pos, tea);
        // As ReceiptWindow does: the customer is loaded by its own context onto the sold invoice.
        using (var receiptDb = new AppDbContext())
            sale.Customer ??= receiptDb.Customers.AsNoTracking().First(c => c.Id == sale.CustomerId);
        Sell(pos, tea);
        pos.AddToCartCommand.Execute(tea);
        pos.HoldSaleCommand.Execute(null);

        using var db = new AppDbContext();
        // Two sales plus the held sale make three invoice rows.
        Assert.Equal(3, db.Invoices.Count());
        // The customer's later rename shows through the sale's customer link.
        Assert.Equal("سامي علي", db.Invoices.Include(i => i.Customer).Single(i => i.Id == sale.Id).Customer!.Name);
        Assert.False(db.Customers.Single(c => c.Name == "ليلى").IsActive);
    }

    [Fact]
    public void ProductWithCategoryAndInternalBarcodeIsFoundByTheTill()
    {
        var user = SignIn();
        var vm = new ProductsViewModel();
        // Saving an empty form fails on the name first, then on a sale price that is not above
        // zero.
        vm.SaveProductCommand.Execute(null);
        Assert.Equal("اسم المنتج مطلوب", vm.StatusMessage);
        vm.Name = "عصير مانجا";
        vm.SaveProductCommand.Execute(null);
        Assert.Equal("سعر البيع يجب أن يكون أكبر من صفر", vm.StatusMessage);
        vm.NewCategoryName = "مشروبات";
        vm.AddNewCategoryCommand.Execute(null);
        vm.GenerateInternalBarcodeCommand.Execute(null);
        Assert.Equal("2000000000015", vm.Barcode);
        vm.SalePrice = 1.5m;
        vm.OpeningQuantity = 12m;
        vm.SaveProductCommand.Execute(null);
        // Generating again after the save gives a new code instead of repeating the one now taken.
        vm.GenerateInternalBarcodeCommand.Execute(null);
        Assert.Equal("2000000000022", vm.Barcode);
        vm.EditProductCommand.Execute(vm.Products.Single());
        vm.SalePrice = 1.75m;
        vm.SaveProductCommand.Execute(null);
        Assert.Equal("تم تحديث \"عصير مانجا\" بنجاح", vm.StatusMessage);

        var pos = new PosViewModel(user, OpenShift(user)) { SearchText = "مانجا" };
        // A new PosViewModel sees the updated price at construction. The later change to 2 needs
        // LoadProducts, as the next lines show.
        Assert.Equal(1.75m, Assert.Single(pos.Products).SalePrice);
        vm.EditProductCommand.Execute(vm.Products.Single());
        vm.SalePrice = 2m;
        vm.SaveProductCommand.Execute(null);
        pos.LoadProducts(); // as MainWindow does when the products window closes
        pos.SearchText = "2000000000015";
        pos.SearchEnterCommand.Execute(null);
        Assert.Equal(("عصير مانجا", 2m), (Assert.Single(pos.CartItems).ProductName, pos.CartItems[0].UnitPrice));

        // After deactivation, the barcode no longer matches on the till. The product keeps its
        // category and its opening stock of 12.
        vm.ToggleActiveCommand.Execute(vm.Products.Single());
        pos.LoadProducts();
        pos.SearchText = "2000000000015";
        pos.SearchEnterCommand.Execute(null);
        Assert.Equal("لم يتم إيجاد منتج مطابق", pos.StatusMessage);
        using var db = new AppDbContext();
        var product = db.Products.Include(p => p.Category).Include(p => p.Inventory).Single();
        Assert.Equal(("مشروبات", 12m, false), (product.Category!.Name, product.Inventory!.QuantityOnHand, product.IsActive));
    }

    [Fact]
    public void CashierIsAddedSignsInWithoutDiscountRightsAndIsDeactivated()
    {
        var admin = SignIn();
        var tea = AddProduct("شاي", 2m);
        var users = new UsersViewModel(admin) { FullName = "سارة", Username = "admin", Password = "1234" };
        // The username "admin" is already held by the signed-in account, so it is rejected.
        users.SaveUserCommand.Execute(null);
        Assert.Equal("اسم المستخدم هذا مستخدم مسبقًا", users.StatusMessage);
        users.Username = "sara";
        users.Password = "12";
        users.SaveUserCommand.Execute(null);
        Assert.Equal("كلمة المرور مطلوبة (4 أحرف على الأقل)", users.StatusMessage);
        users.Password = "1234";
        users.SaveUserCommand.Execute(null);
        Assert.Equal("تمت إضافة \"سارة\" بنجاح", users.StatusMessage);
        users.EditUserCommand.Execute(users.Users.Single(u => u.Username == "sara"));
        (users.FullName, users.Username, users.Password) = ("سارة أحمد", "sara2", "12");
        // A short new password rejects the whole edit, so the name stays unchanged.
        users.SaveUserCommand.Execute(null);
        Assert.Equal("كلمة المرور الجديدة قصيرة (4 أحرف على الأقل)", users.StatusMessage);
        Assert.Equal("سارة", users.Users.Single(u => u.Username == "sara").FullName);
        // The signed-in account cannot deactivate itself.
        users.ToggleActiveCommand.Execute(users.Users.Single(u => u.Username == "admin"));
        Assert.Equal("ما تقدر تعطّل حسابك الحالي وأنت مسجّل دخول فيه", users.StatusMessage);

        var cashier = SignIn("sara", "1234");
        var pos = new PosViewModel(cashier, OpenShift(cashier));
        Assert.False(pos.CanApplyDiscount || pos.CanVoidInvoice || pos.CanManageProducts || pos.CanViewReports || pos.CanManageUsers);
        pos.AddToCartCommand.Execute(tea);
        pos.CartItems[0].DiscountType = DiscountKind.Fixed;
        pos.CartItems[0].DiscountValue = 1m;
        pos.InvoiceDiscountType = DiscountKind.Fixed;
        pos.InvoiceDiscountValue = 0.5m;
        decimal due = 0m;
        pos.PaymentRequested += total => due = total;
        pos.CheckoutCommand.Execute(null);
        // The cashier lacks discount rights, so both discounts are ignored: one tea at 2 × 1.16
        // comes to 2.32, and the line discount reads 0.
        Assert.Equal((2.32m, 0m), (due, pos.CartItems[0].DiscountAmount));

        users.ToggleActiveCommand.Execute(users.Users.Single(u => u.Username == "sara"));
        var login = new LoginViewModel { Username = "sara" };
        // A deactivated account fails login with the same message as an unknown username.
        Assert.False(login.TryLogin("1234"));
        Assert.Equal("اسم المستخدم غير صحيح", login.ErrorMessage);
    }

    [Fact]
    public void SettingsAreSavedWithTheSecretEncryptedAndPricesTurnTaxInclusive()
    {
        var user = SignIn();
        var tea = AddProduct("شاي", 1.16m);
        var pos = new PosViewModel(user, OpenShift(user));
        var vm = new SettingsViewModel { StoreName = " " };
        vm.SaveGeneralCommand.Execute(null);
        Assert.Equal("اسم المتجر مطلوب", vm.GeneralStatusMessage);
        vm.StoreName = "بقالة الأمل";
        vm.ShowTaxOnReceipt = false;
        vm.SaveGeneralCommand.Execute(null);
        vm.EInvoicingEnabled = true;
        vm.TaxNumber = "123";
        vm.SaveTaxCommand.Execute(null);
        // Turning e-invoicing on with only a tax number is refused until the remaining fields are
        // filled.
        Assert.StartsWith("لتفعيل الفوترة الإلكترونية لازم تعبّي", vm.TaxStatusMessage);
        vm.IncomeSourceSequence = "9";
        vm.EInvoiceClientId = "client";
        vm.EInvoiceApiBaseUrl = "https://api.example";
        vm.EInvoiceClientSecretInput = "s3cret";
        vm.SaveTaxCommand.Execute(null);
        Assert.True(vm.HasSavedSecret);

        var tax = new TaxSettingsViewModel { EInvoicingEnabled = true, EInvoiceClientId = "" };
        // A new view model detects the stored secret from the database, without any secret input.
        Assert.True(tax.HasSavedSecret);
        tax.SaveCommand.Execute(null);
        Assert.StartsWith("لتفعيل الفوترة الإلكترونية لازم تعبّي", tax.StatusMessage);
        tax.EInvoicingEnabled = false;
        // With e-invoicing off, the blank client id is accepted and stored as null.
        tax.SaveCommand.Execute(null);
        Assert.Equal("تم حفظ بيانات الضريبة بنجاح", tax.StatusMessage);

        pos.AddToCartCommand.Execute(tea);
        pos.RefreshTaxSettings();
        // After refreshing, prices include tax: 1.16 contains 0.16 tax on a net of 1.00.
        Assert.Equal((1.16m, 0.16m), (pos.TotalAmount, pos.TaxAmount));
        using var db = new AppDbContext();
        var saved = db.StoreSettings.Single();
        Assert.Equal(("بقالة الأمل", "123", null, false), (saved.StoreName, saved.TaxNumber, saved.EInvoiceClientId, saved.EInvoicingEnabled));
        // Only the encrypted form is stored, and it decrypts back to the entered secret.
        Assert.Equal("s3cret", SecretProtector.Unprotect(saved.EInvoiceClientSecretEncrypted!));
    }

    [Fact]
    public void DailyBackupIsTakenOnceAndRestoredAfterASafetyCopy()
    {
        static long Customers(string file)
        {
            // With pooling off, closing the connection releases the database file before it is
            // restored or copied.
            using var connection = new SqliteConnection($"Data Source={file};Pooling=False");
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT COUNT(*) FROM Customers";
            return (long)command.ExecuteScalar()!;
        }

        SignIn();
        new CustomersViewModel { Name = "قبل" }.SaveCustomerCommand.Execute(null);
        BackupService.RunDailyBackupIfNeeded();
        new CustomersViewModel { Name = "بعد" }.SaveCustomerCommand.Execute(null);
        // A second run on the same day adds no new backup, so the single backup holds only the
        // first customer.
        BackupService.RunDailyBackupIfNeeded();
        var settings = new SettingsViewModel();
        settings.RestoreBackupCommand.Execute(null);
        Assert.Equal("اختر نسخة احتياطية من القائمة أولًا", settings.BackupStatusMessage);
        settings.SelectedBackup = Assert.Single(settings.Backups);
        Assert.Equal($"pos_database_{DateTime.Now:yyyy-MM-dd}.db", settings.SelectedBackup.FileName);
        settings.RestoreBackupCommand.Execute(null);
        Assert.True(settings.RestoreCompleted);
        Assert.Equal(1L, Customers(AppDataPaths.DatabasePath));
        // The restore puts the one-customer backup in place, after a safety copy of the
        // two-customer database was taken.
        Assert.Equal(2L, Customers(Directory.GetFiles(AppDataPaths.BackupsFolder, "before_restore_*.db").Single()));

        var restore = new RestoreBackupViewModel();
        restore.RestoreCommand.Execute(null);
        Assert.Equal("اختر نسخة احتياطية من القائمة أولًا", restore.StatusMessage);
        // The backup list again shows exactly one file, so the safety copy does not appear among
        // the backups.
        restore.SelectedBackup = Assert.Single(restore.Backups);
        restore.RestoreCommand.Execute(null);
        Assert.True(restore.RestoreCompleted);
        Assert.Equal(1L, Customers(AppDataPaths.DatabasePath));
    }

    [Fact]
    public void CrashLoggerWritesTheErrorFileInTheLogsFolder()
    {
        // The log file goes in the logs folder and holds the context, the message and the inner
        // exception's message.
        var path = CrashLogger.LogError(new InvalidOperationException("boom", new Exception("inner")), "بيع");
        Assert.Equal(AppDataPaths.LogsFolder, Path.GetDirectoryName(path));
        var text = File.ReadAllText(path);
        Assert.Contains("السياق: بيع", text);
        Assert.Contains("الرسالة: boom", text);
        Assert.Contains("خطأ داخلي: inner", text);
    }
}
