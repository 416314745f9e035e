/*
 * Covers signing in, the cash shift cycle, the checkout paths of the point-of-sale screen, and
 * sending finished sales to an electronic-invoicing server. Each class drives the view models as
 * the windows do, then opens a fresh AppDbContext to check what was saved. The sale figures add a
 * 16% tax on top of net prices. The e-invoicing test points the saved tax settings at a local stub
 * server and runs the background sender on demand.
 */
using System.Net;
using System.Net.Sockets;
using Microsoft.EntityFrameworkCore;
using POS.Desktop.Data;
using POS.Desktop.Models;
using POS.Desktop.Services.EInvoicing;
using POS.Desktop.ViewModels;
using Xunit;

namespace POS.Desktop.Tests;

public class SignInTests : DbTest
{
    [Fact]
    public void FreshDatabaseSeedsAdminRolesAndPaymentMethods()
    {
        // The login view model is built before the tables are read, and the seeded roles and
        // payment methods are expected to exist by then.
        var login = new LoginViewModel { Username = "admin" };

        using var db = new AppDbContext();
        Assert.Equal(new[] { "Admin", "Cashier" }, db.Roles.OrderBy(r => r.Name).Select(r => r.Name));
        Assert.Equal(4, db.PaymentMethods.Count());

        Assert.False(login.TryLogin("wrong"));
        Assert.Equal("كلمة المرور غير صحيحة", login.ErrorMessage);
        // An empty password is refused just as a wrong one is; the seeded admin password succeeds,
        // and that user's role can manage users.
        Assert.False(login.TryLogin(""));
        Assert.True(login.TryLogin("admin123"));
        Assert.True(login.LoggedInUser!.Role!.CanManageUsers);
    }
}

public class ShiftTests : DbTest
{
    [Fact]
    public void ShiftOpensResumesAndClosesWithItsCashSales()
    {
        var user = SignIn();
        // A negative opening balance is refused before any session is created.
        var open = new OpenShiftViewModel(user) { OpeningBalance = -1m };
        open.StartNewShiftCommand.Execute(null);
        Assert.Null(open.Session);
        Assert.Equal("الرصيد الافتتاحي لا يمكن أن يكون سالب", open.StatusMessage);

        var session = OpenShift(user, 50m);
        // With a shift already open, a new open-shift screen offers that same session and its
        // opening balance instead of starting another.
        var again = new OpenShiftViewModel(user);
        Assert.True(again.HasExistingOpenSession);
        Assert.Equal(50m, again.ExistingOpeningBalance);
        Assert.Equal(session.Id, again.Session!.Id);

        var product = AddProduct("قهوة", 3m);
        var pos = new PosViewModel(user, session);
        pos.AddToCartCommand.Execute(pos.Products.Single(p => p.Id == product.Id));
        pos.QuickCashCheckoutCommand.Execute(null);

        var close = new CloseShiftViewModel(session);
        // One coffee at 3 plus 16% tax is 3.48 in cash sales, so the drawer should hold 50 + 3.48
        // = 53.48.
        Assert.Equal(3.48m, close.TotalCashSales);
        Assert.Equal(53.48m, close.ExpectedCash);
        close.Count50 = 1;
        close.Count1 = 3;
        close.CoinsAmount = 0.5m;
        // Counted cash is 1 × 50 + 3 × 1 + 0.5 in coins = 53.5, so the difference is 53.5 − 53.48
        // = 0.02; the counted amount becomes the closing balance.
        Assert.Equal(0.02m, close.Difference);
        close.CloseShiftCommand.Execute(null);

        using var db = new AppDbContext();
        var closed = db.CashSessions.Single();
        Assert.Equal(CashSessionStatus.Closed, closed.Status);
        Assert.Equal(53.5m, closed.ClosingBalance);
        Assert.False(new OpenShiftViewModel(user).HasExistingOpenSession);
    }
}

public class SaleTests : DbTest
{
    /// <summary>
    /// A at 10.000 ×2 with 10% off the line, B at 5.000, and 2.300 off the invoice: the invoice
    /// discount is shared 1.8 / 0.5 by line net (18 / 5), tax is 16% of 20.7.
    /// </summary>
    private static PosViewModel CartWithDiscounts()
    {
        var user = SignIn();
        AddProduct("A", 10m, 5m);
        AddProduct("B", 5m, 5m);
        var pos = new PosViewModel(user, OpenShift(user));
        var a = pos.Products.Single(p => p.Name == "A");
        pos.AddToCartCommand.Execute(a);
        pos.AddToCartCommand.Execute(a);
        pos.AddToCartCommand.Execute(pos.Products.Single(p => p.Name == "B"));
        pos.CartItems[0].DiscountType = DiscountKind.Percentage;
        pos.CartItems[0].DiscountValue = 10m;
        // Totals are refreshed explicitly after the line discount is set, before the invoice
        // discount is applied.
        pos.RefreshTotalsCommand.Execute(null);
        pos.InvoiceDiscountType = DiscountKind.Fixed;
        pos.InvoiceDiscountValue = 2.3m;
        return pos;
    }

    [Fact]
    public void CheckoutWithSplitPaymentSavesNumberedInvoiceAndLowersStock()
    {
        var pos = CartWithDiscounts();

        Assert.Equal(25m, pos.SubTotal);
        Assert.Equal(2.3m, pos.InvoiceDiscountAmount);
        Assert.Equal(3.312m, pos.TaxAmount);
        Assert.Equal(24.012m, pos.TotalAmount);

        // Driven as MainWindow.OnPaymentRequested drives the payment window.
        PaymentViewModel? payment = null;
        pos.PaymentRequested += total =>
        {
            payment = new PaymentViewModel(total);
            payment.Entries.Single(e => e.Method.Name == "Cash").Amount = 10m;
            payment.Entries.Single(e => e.Method.Name == "Card").Amount = 10m;
            payment.ConfirmCommand.Execute(null);
            // Cash 10 plus card 10 covers only 20 of 24.012, so confirming fails with 4.012
            // remaining; raising the card amount to 14.012 makes the sum exact.
            Assert.False(payment.IsConfirmed);
            Assert.Equal(4.012m, payment.Remaining);

            payment.Entries.Single(e => e.Method.Name == "Card").Amount = 14.012m;
            payment.ConfirmCommand.Execute(null);
            Assert.True(payment.IsConfirmed);
            // Only entries with an amount are passed on, so the invoice records two payments, cash
            // then card.
            pos.FinalizeSale(payment.Entries.Where(e => e.Amount > 0).ToList());
        };
        Invoice? receipt = null;
        pos.InvoiceCompleted += invoice => receipt = invoice;
        pos.CheckoutCommand.Execute(null);

        Assert.Empty(pos.CartItems);
        Assert.Equal(new[] { "Cash", "Card" }, receipt!.Payments.Select(p => p.PaymentMethod?.Name));
        using var db = new AppDbContext();
        var invoice = db.Invoices.Include(i => i.Items).Include(i => i.Payments).Single();
        Assert.Equal($"INV-{DateTime.Now.Year}-00001", invoice.InvoiceNumber);
        Assert.Equal(1, invoice.QueueNumber);
        Assert.Equal(24.012m, invoice.TotalAmount);
        // The stored discount is the 2 taken off line A plus the 2.3 invoice discount.
        Assert.Equal(4.3m, invoice.DiscountAmount);
        Assert.Equal(24.012m, invoice.Items.Sum(i => i.LineTotal));
        Assert.Equal(24.012m, invoice.Payments.Sum(p => p.Amount));
        // No tax settings are saved in this test, and the sale is marked as not needing an
        // electronic invoice.
        Assert.Equal(EInvoiceStatus.NotRequired, invoice.EInvoiceStatus);
        // Stock falls from 5 to 3 for A and from 5 to 4 for B, with one stock movement per cart
        // line.
        Assert.Equal(new[] { 3m, 4m }, db.Inventory.Include(i => i.Product).OrderBy(i => i.Product.Name).AsEnumerable().Select(i => i.QuantityOnHand));
        Assert.Equal(2, db.StockMovements.Count(m => m.ReferenceId == invoice.Id));
    }

    [Fact]
    public void QuickCashCheckoutPaysInCashAndTakesTheNextNumbers()
    {
        var pos = CartWithDiscounts();
        pos.QuickCashCheckoutCommand.Execute(null);
        pos.AddToCartCommand.Execute(pos.Products.Single(p => p.Name == "B"));
        pos.CartItems[0].Quantity = 2m; // edited in the cart's grid
        // Two of B at 5 make 10 net, plus 16% tax, giving 11.6; the quantity edit takes effect
        // without a refresh command.
        Assert.Equal(11.6m, pos.TotalAmount);
        pos.QuickCashCheckoutCommand.Execute(null);

        Assert.True(pos.LastSaleWasQuickCash);
        using var db = new AppDbContext();
        var second = db.Invoices.Include(i => i.Payments).ThenInclude(p => p.PaymentMethod).Single(i => i.QueueNumber == 2);
        Assert.Equal($"INV-{DateTime.Now.Year}-00002", second.InvoiceNumber);
        Assert.Equal(11.6m, second.Payments.Single(p => p.PaymentMethod.Name == "Cash").Amount);
        // B's stock has dropped from 5 by one in the first sale and by two in this one, leaving 2.
        Assert.Equal(new[] { 3m, 2m }, db.Inventory.AsEnumerable().Select(i => i.QuantityOnHand));
    }

    [Fact]
    public void EmptyCartIsNotCheckedOut()
    {
        var user = SignIn();
        var pos = new PosViewModel(user, OpenShift(user));
        pos.QuickCashCheckoutCommand.Execute(null);
        Assert.Equal("السلة فارغة", pos.StatusMessage);
        using var db = new AppDbContext();
        Assert.Empty(db.Invoices);
    }
}

public class EInvoicingTests : DbTest
{
    private static void SaveTaxSettings(int port, string secret)
    {
        var tax = new TaxSettingsViewModel
        {
            EInvoicingEnabled = true,
            TaxNumber = "12345678",
            IncomeSourceSequence = "987654",
            EInvoiceClientId = "client-1",
            EInvoiceClientSecretInput = secret,
            EInvoiceApiBaseUrl = $"http://127.0.0.1:{port}",
        };
        tax.SaveCommand.Execute(null);
    }

    [Fact]
    public async Task FinishedSaleIsSentToTheServerOnlyWithTheRightCredentials()
    {
        // Binding to port 0 lets the system pick a free loopback port, which is released again so
        // the stub server can listen on it.
        var freePort = new TcpListener(IPAddress.Loopback, 0);
        freePort.Start();
        int port = ((IPEndPoint)freePort.LocalEndpoint).Port;
        freePort.Stop();
        using var server = new EInvoiceStubServer(port, "client-1", "right-secret");

        var user = SignIn();
        AddProduct("A", 10m);
        SaveTaxSettings(port, "wrong-secret");
        var pos = new PosViewModel(user, OpenShift(user));
        pos.AddToCartCommand.Execute(pos.Products.Single());
        pos.QuickCashCheckoutCommand.Execute(null);

        // Processing is awaited directly so the queue is settled before it is inspected.
        await EInvoicingBackgroundService.TriggerProcessingAsync();
        using (var db = new AppDbContext())
        {
            var row = db.EInvoiceSyncQueue.Include(q => q.Invoice).Single();
            Assert.NotEqual(EInvoiceQueueStatus.Sent, row.Status);
            // The wrong secret leaves the row unsent with an error starting with 401 and the
            // invoice still Pending, yet its reference number 1 is already assigned.
            Assert.StartsWith("401", row.LastError);
            Assert.Equal(EInvoiceStatus.Pending, row.Invoice.EInvoiceStatus);
            Assert.Equal(1, row.Invoice.EInvoiceRefNumber);
        }

        // Saving the correct secret and processing again sends the same queued row and marks the
        // invoice Submitted.
        SaveTaxSettings(port, "right-secret");
        await EInvoicingBackgroundService.TriggerProcessingAsync();
        using (var db = new AppDbContext())
        {
            var row = db.EInvoiceSyncQueue.Include(q => q.Invoice).Single();
            Assert.Equal(EInvoiceQueueStatus.Sent, row.Status);
            Assert.Equal(EInvoiceStatus.Submitted, row.Invoice.EInvoiceStatus);
        }
    }
}
