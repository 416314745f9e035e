/*
 * Exercises supplier purchasing through the view models: purchase orders, supplier upkeep, and the
 * supplier statement with payments. Suppliers are saved through SuppliersViewModel first, because
 * the order and statement screens pick from the saved suppliers. DbTest.Buy then saves single-line
 * orders.
 */
using Microsoft.EntityFrameworkCore;
using POS.Desktop.Data;
using POS.Desktop.Models;
using POS.Desktop.ViewModels;
using Xunit;

namespace POS.Desktop.Tests;

public class PurchaseTests : DbTest
{
    [Fact]
    public void PurchaseOrderRaisesStockAndCostAndIsListedWithWhatIsOwed()
    {
        var user = SignIn();
        var tea = AddProduct("شاي", 2m, 5m, costPrice: 1m);
        new SuppliersViewModel { Name = "مورد الشاي" }.SaveSupplierCommand.Execute(null);
        var vm = new PurchaseOrderViewModel(user);
        // Saving checks for a supplier before it checks for lines, so each missing piece is
        // reported in turn.
        vm.SaveCommand.Execute(null);
        Assert.Equal("اختر مورد أولًا", vm.StatusMessage);
        vm.SelectedSupplier = vm.Suppliers.Single();
        vm.SaveCommand.Execute(null);
        Assert.Equal("أضف صنف واحد على الأقل", vm.StatusMessage);
        // A partial name is enough for the search to find the product.
        vm.ProductSearchText = "شا";
        vm.AddProductCommand.Execute(vm.SearchResults.Single());
        vm.Lines[0].Quantity = 10m;
        vm.Lines[0].UnitCost = 1.2m;
        vm.PaidNowAmount = 5m;
        vm.SaveCommand.Execute(null);
        Assert.True(vm.IsCompleted);

        using var db = new AppDbContext();
        var order = db.PurchaseOrders.Include(o => o.Items).Single();
        // 10 × 1.2 gives a total of 12; paying 5 now leaves the order partially paid with 7
        // outstanding, the figure the history screen reports.
        Assert.Equal((12m, 5m, SupplierPaymentStatus.PartiallyPaid, 10m), (order.TotalAmount, order.PaidAmount, order.PaymentStatus, order.Items.Single().Quantity));
        var product = db.Products.Include(p => p.Inventory).Single();
        // The cost price takes the latest unit cost of 1.2, and stock rises from 5 to 15.
        Assert.Equal((1.2m, 15m), (product.CostPrice, product.Inventory!.QuantityOnHand));
        var history = new PurchaseOrderHistoryViewModel();
        Assert.Equal(("مورد الشاي", 7m), (history.Orders.Single().Supplier!.Name, history.TotalOutstanding));
    }

    [Fact]
    public void SupplierIsAddedEditedAndDeactivated()
    {
        var user = SignIn();
        // A whitespace-only name counts as missing.
        var vm = new SuppliersViewModel { Name = " " };
        vm.SaveSupplierCommand.Execute(null);
        Assert.Equal("اسم المورد مطلوب", vm.StatusMessage);
        vm.Name = "مورد";
        vm.Phone = "0790000001";
        vm.SaveSupplierCommand.Execute(null);
        vm.EditSupplierCommand.Execute(vm.Suppliers.Single());
        vm.Name = "مورد الألبان";
        // After EditSupplierCommand, saving updates the same supplier rather than adding a second
        // one, and the phone entered earlier is kept.
        vm.SaveSupplierCommand.Execute(null);
        Assert.Equal("تم تحديث \"مورد الألبان\" بنجاح", vm.StatusMessage);
        vm.ToggleActiveCommand.Execute(vm.Suppliers.Single());

        using var db = new AppDbContext();
        var supplier = db.Suppliers.Single();
        Assert.Equal(("مورد الألبان", "0790000001", false), (supplier.Name, supplier.Phone, supplier.IsActive));
        // A deactivated supplier is left out of the suppliers offered for a new purchase order.
        Assert.Empty(new PurchaseOrderViewModel(user).Suppliers);
    }

    [Fact]
    public void StatementRunsTheBalanceAndPaysTheOldestOrdersFirst()
    {
        var user = SignIn();
        var tea = AddProduct("شاي", 2m);
        new SuppliersViewModel { Name = "مورد" }.SaveSupplierCommand.Execute(null);
        Buy(user, tea, 10m, 2m, paidNow: 5m);
        Buy(user, tea, 10m, 3m);
        var vm = new SupplierStatementViewModel(user);
        vm.SelectedSupplier = vm.Suppliers.Single();
        // Rows run oldest first: the 20 order, then the 5 paid with it (20 − 5 = 15), then the 30
        // order (15 + 30 = 45).
        Assert.Equal(new[] { 20m, 15m, 45m }, vm.StatementRows.Select(r => r.RunningBalance));
        // 46 exceeds the 45 owed and is refused. 25 then goes to the oldest order first, clearing
        // its remaining 15 and putting 10 on the second order, which leaves 20 owed.
        vm.PaymentAmount = 46m;
        vm.RegisterPaymentCommand.Execute(null);
        Assert.Equal("المبلغ أكبر من إجمالي المستحق على هذا المورد", vm.StatusMessage);
        vm.PaymentAmount = 25m;
        vm.RegisterPaymentCommand.Execute(null);

        Assert.Equal((25m, 20m), (vm.StatementRows.Last().Credit, vm.OutstandingBalance));
        using var db = new AppDbContext();
        Assert.Equal(new[] { (20m, SupplierPaymentStatus.Paid), (10m, SupplierPaymentStatus.PartiallyPaid) },
            db.PurchaseOrders.OrderBy(o => o.CreatedAt).AsEnumerable().Select(o => (o.PaidAmount, o.PaymentStatus)));
    }
}
