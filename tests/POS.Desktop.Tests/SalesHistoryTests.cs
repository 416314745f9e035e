/*
 * Checks what happens after a sale: finding and voiding invoices, refunding part of one, the
 * dashboard and sales report figures, and which shifts each user may see. Sales go through
 * DbTest.Sell on a point-of-sale view model, so each sale is a cash invoice with 16% tax added to
 * net prices. The tests then read the stored invoices, stock and audit rows to see the effects.
 */
using Microsoft.EntityFrameworkCore;
using POS.Desktop.Data;
using POS.Desktop.Models;
using POS.Desktop.ViewModels;
using Xunit;

namespace POS.Desktop.Tests;

public class SalesHistoryTests : DbTest
{
    [Fact]
    public void SaleIsFoundByDateAndNumberAndVoidedWithAReason()
    {
        var user = SignIn();
        var tea = AddProduct("شاي", 2m, 5m);
        var session = OpenShift(user, 50m);
        var pos = new PosViewModel(user, session);
        Sell(pos, tea);
        var sale = Sell(pos, tea, tea);
        // Both sales fall within today's range; narrowing the search by the second sale's number
        // leaves just that invoice to select.
        var vm = new InvoiceHistoryViewModel(user) { FromDate = DateTime.Today, ToDate = DateTime.Today };
        vm.SearchInvoicesCommand.Execute(null);
        Assert.Equal(2, vm.Invoices.Count);
        vm.SearchNumber = sale.InvoiceNumber;
        vm.SearchInvoicesCommand.Execute(null);
        vm.SelectedInvoice = Assert.Single(vm.Invoices);
        // Voiding without a reason is refused with a status message.
        vm.VoidInvoiceCommand.Execute(null);
        Assert.Equal("سبب الإلغاء مطلوب", vm.StatusMessage);
        vm.VoidReason = "خطأ بالطلب";
        vm.VoidInvoiceCommand.Execute(null);
        Assert.StartsWith("تم إلغاء الفاتورة رقم", vm.StatusMessage);
        // Only the first sale of 2.32 still counts toward expected cash: 50 + 2.32 = 52.32, with
        // the voided 4.64 sale left out.
        Assert.Equal(52.32m, new CloseShiftViewModel(session).ExpectedCash);

        using var db = new AppDbContext();
        Assert.Equal(InvoiceStatus.Voided, db.Invoices.Single(i => i.Id == sale.Id).Status);
        // Stock went 5 − 1 − 2 = 2, and the void puts the 2 back, giving 4 and a +2 InvoiceVoid
        // movement.
        Assert.Equal(4m, db.Inventory.Single().QuantityOnHand);
        Assert.Equal(2m, db.StockMovements.Single(m => m.ReferenceType == "InvoiceVoid" && m.ReferenceId == sale.Id).QuantityChange);
        Assert.Equal("سبب الإلغاء: خطأ بالطلب", db.AuditLogs.Single(a => a.Action == "VoidInvoice" && a.EntityId == sale.Id).Details);
    }

    [Fact]
    public void PartOfALineIsRefundedWithNegativeAmounts()
    {
        var user = SignIn();
        var tea = AddProduct("شاي", 2m, 5m);
        var session = OpenShift(user);
        var sale = Sell(new PosViewModel(user, session), tea, tea, tea);
        var history = new InvoiceHistoryViewModel(user);
        history.SelectedInvoice = history.Invoices.Single();
        Assert.True(history.CanRefundSelectedInvoice);
        var vm = new RefundViewModel(history.SelectedInvoice, user, session);
        // Four is more than the three sold, so the refund is refused with a status message.
        vm.Lines[0].RefundQuantity = 4m;
        vm.ConfirmRefundCommand.Execute(null);
        Assert.Equal("كمية استرجاع \"شاي\" أكبر من الكمية المباعة أصلًا", vm.StatusMessage);
        vm.Lines[0].RefundQuantity = 1m;
        // One tea at 2 plus 16% tax comes to 2.32.
        Assert.Equal(2.32m, vm.TotalRefundAmount);
        vm.ConfirmRefundCommand.Execute(null);
        Assert.True(vm.IsCompleted);
        // Searching again reloads the invoices so the selection shows the refund; after a partial
        // refund, the original can no longer be refunded.
        history.SearchInvoicesCommand.Execute(null); // as InvoiceHistoryWindow does after the refund
        history.SelectedInvoice = history.Invoices.Single(i => i.Id == sale.Id);
        Assert.Equal(InvoiceStatus.Refunded, history.SelectedInvoice.Status);
        Assert.False(history.CanRefundSelectedInvoice);

        using var db = new AppDbContext();
        var refund = db.Invoices.Include(i => i.Items).Single(i => i.OriginalInvoiceId == sale.Id);
        // The refund is a separate invoice linked through OriginalInvoiceId with negated amounts,
        // and returning one unit takes stock from 2 back to 3.
        Assert.Equal((-2m, -0.32m, -2.32m, -1m), (refund.SubTotal, refund.TaxAmount, refund.TotalAmount, refund.Items.Single().Quantity));
        Assert.Equal(InvoiceStatus.Refunded, db.Invoices.Single(i => i.Id == sale.Id).Status);
        Assert.Equal(3m, db.Inventory.Single().QuantityOnHand);
        Assert.Single(db.AuditLogs, a => a.Action == "RefundInvoice" && a.EntityId == sale.Id);
    }

    [Fact]
    public void DashboardComparesTodayWithYesterdayAndListsWhatNeedsAttention()
    {
        var empty = new DashboardViewModel();
        // With no sales at all there is no yesterday data, and the change reports 0.
        Assert.Equal((false, 0m), (empty.HasYesterdayData, empty.SalesChangePercent));

        var user = SignIn();
        var tea = AddProduct("شاي", 10m, 7m);
        var products = new ProductsViewModel { Name = "حليب", SalePrice = 1m, ExpiryDate = DateTime.Today.AddDays(10) };
        products.SaveProductCommand.Execute(null);
        new SuppliersViewModel { Name = "مورد" }.SaveSupplierCommand.Execute(null);
        // The unpaid purchase of 3 at 2 leaves 6 owed to suppliers.
        Buy(user, products.Products.Single(p => p.Name == "حليب"), 3m, 2m);
        var pos = new PosViewModel(user, OpenShift(user));
        var old = Sell(pos, tea);
        using (var db = new AppDbContext())
        {
            // ExecuteUpdate moves the first sale's timestamp to yesterday directly in the
            // database, which gives the dashboard a previous day to compare with.
            db.Invoices.Where(i => i.Id == old.Id).ExecuteUpdate(s => s.SetProperty(i => i.CreatedAt, DateTime.Today.AddDays(-1)));
        }
        products.EditProductCommand.Execute(products.Products.Single(p => p.Id == tea.Id));
        products.ReorderLevel = 5m;
        products.SaveProductCommand.Execute(null);
        Sell(pos, tea, tea);

        var vm = new DashboardViewModel();
        // Today's two teas come to 23.2 against yesterday's 11.6, a rise of (23.2 − 11.6) / 11.6 =
        // 100%.
        Assert.Equal((23.2m, 1, 100m), (vm.TodaySalesTotal, vm.TodayInvoiceCount, vm.SalesChangePercent));
        // Stock of 7 − 1 − 2 = 4 is below the reorder level of 5, the second product expires in 10
        // days, and only today's sale counts toward the top products.
        Assert.Equal(("شاي", 4m), (vm.LowStockProducts.Single().ProductName, vm.LowStockProducts.Single().QuantityOnHand));
        Assert.Equal(("حليب", 10), (vm.ExpiringProducts.Single().ProductName, vm.ExpiringProducts.Single().DaysLeft));
        Assert.Equal(("شاي", 2m), (vm.TopProductsToday.Single().ProductName, vm.TopProductsToday.Single().TotalQuantity));
        Assert.Equal(6m, vm.SuppliersOutstandingTotal);
    }

    [Fact]
    public void ReportSumsRevenueTaxCostAndProfitOverTheRange()
    {
        var user = SignIn();
        var tea = AddProduct("شاي", 10m, costPrice: 6m);
        var cake = AddProduct("كيك", 5m, costPrice: 2m);
        var pos = new PosViewModel(user, OpenShift(user));
        Sell(pos, tea, tea);
        Sell(pos, cake);

        // A start date after the end date is refused.
        var vm = new ReportsViewModel { FromDate = DateTime.Today.AddDays(1) };
        vm.GenerateReportCommand.Execute(null);
        Assert.Equal("تاريخ البداية يجب أن يكون قبل تاريخ النهاية", vm.StatusMessage);
        vm.FromDate = DateTime.Today;
        vm.GenerateReportCommand.Execute(null);
        // Net sales are 2 × 10 + 5 = 25 with 4 tax, so revenue including tax is 29. Cost is 2 × 6
        // + 2 = 14, profit is 25 − 14 = 11, and the margin is 11 / 25 = 44%.
        Assert.Equal((29m, 4m, 14m, 11m, 44m, 2), (vm.TotalRevenue, vm.TotalTax, vm.TotalCost, vm.TotalProfit, vm.ProfitMarginPercent, vm.TotalInvoices));
        var day = Assert.Single(vm.DailySales);
        Assert.Equal((DateTime.Today, 29m, 2), (day.Date, day.TotalSales, day.InvoiceCount));
        Assert.Equal(new[] { "شاي", "كيك" }, vm.TopProducts.Select(p => p.ProductName));
        // The first product's revenue is 20 plus 16% tax, or 23.2, against a cost of 2 × 6 = 12.
        Assert.Equal((2m, 23.2m, 12m), (vm.TopProducts[0].TotalQuantity, vm.TopProducts[0].TotalRevenue, vm.TopProducts[0].TotalCost));
    }

    [Fact]
    public void ShiftHistoryShowsEveryClosedShiftToTheAdminAndOnlyHisOwnToACashier()
    {
        var admin = SignIn();
        var users = new UsersViewModel(admin) { FullName = "سارة", Username = "sara", Password = "1234" };
        users.SaveUserCommand.Execute(null);
        var cashier = SignIn("sara", "1234");
        new CloseShiftViewModel(OpenShift(admin)).CloseShiftCommand.Execute(null);
        new CloseShiftViewModel(OpenShift(cashier)).CloseShiftCommand.Execute(null);
        // The cashier's second shift, still open, appears in neither list.
        OpenShift(cashier);

        Assert.Equal(2, new ShiftHistoryViewModel(admin).Sessions.Count);
        var own = Assert.Single(new ShiftHistoryViewModel(cashier).Sessions);
        Assert.Equal((cashier.Id, CashSessionStatus.Closed), (own.UserId, own.Status));
    }
}
