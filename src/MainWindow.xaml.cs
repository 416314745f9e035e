/*
 * Hosts the sales screen around a PosViewModel built from the logged-in user and the open cash
 * session, and reacts to its events. A payment request opens a payment dialog, whose confirmed
 * entries go back to FinalizeSale. A completed invoice triggers drawer, kitchen and receipt
 * output. Toolbar handlers check the view model's permission flags before opening management
 * dialogs, then reload products or tax settings where those dialogs may have changed them.
 * E-invoicing background processing starts when the window loads and then runs every 60 seconds on
 * a timer that stops when the window closes.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Microsoft.EntityFrameworkCore;
using POS.Desktop.Data;
using POS.Desktop.Models;
using POS.Desktop.Services;
using POS.Desktop.Services.EInvoicing;
using POS.Desktop.ViewModels;

namespace POS.Desktop;

public partial class MainWindow : Window
{
    private const string DeveloperAttributionLine = "LORLEMEX — حلول نقاط بيع للسوق الأردني | 0790000000";

    /// <summary>
    /// Drives the periodic e-invoicing trigger; as a DispatcherTimer, its Tick runs on the UI
    /// thread.
    /// </summary>
    private readonly System.Windows.Threading.DispatcherTimer _eInvoiceSyncTimer;

    public MainWindow(User currentUser, CashSession currentSession)
    {
        InitializeComponent();
        // These two events are how the view model hands work to this window: PaymentRequested
        // starts the payment dialog and InvoiceCompleted starts the post-sale output.
        var vm = new PosViewModel(currentUser, currentSession);
        vm.InvoiceCompleted += OnInvoiceCompleted;
        vm.PaymentRequested += OnPaymentRequested;
        // The invoice-discount value box follows the view model after a sale, a hold, a resume or
        // a checkout that strips discounts. Text that already reads as the view model's value is
        // left as the cashier typed it.
        vm.PropertyChanged += (_, e) =>
        {
            // Setting Text raises TextChanged, which parses the text back into the view model, so
            // this comparison also stops a rewrite when the two already agree. For example, typed
            // "5.0" against a value of 5 parses equal, so the box is untouched.
            if (e.PropertyName == nameof(PosViewModel.InvoiceDiscountValue) &&
                DiscountValueOf(InvoiceDiscountValueTextBox.Text) != vm.InvoiceDiscountValue)
            {
                // Zero is shown as an empty box rather than as a digit.
                InvoiceDiscountValueTextBox.Text = vm.InvoiceDiscountValue == 0 ? string.Empty : vm.InvoiceDiscountValue.ToString();
            }
        };
        DataContext = vm;
        VersionText.Text = "الإصدار 1.1.0";
        DeveloperInfoText.Text = DeveloperAttributionLine;
        // The attribution is a non-empty constant, so this resolves to Visible; the check only
        // matters if the constant is emptied.
        DeveloperInfoText.Visibility = string.IsNullOrWhiteSpace(DeveloperAttributionLine)
            ? Visibility.Collapsed
            : Visibility.Visible;
        LoadCompanyLogo();

        // Focus goes to the search box once the window is ready. The first background run starts
        // here, and its task is not awaited, so loading does not wait for it.
        Loaded += (_, _) =>
        {
            SearchTextBox.Focus();
            // Background sync starts once the main window has loaded.
            _ = EInvoicingBackgroundService.TriggerProcessingAsync();
        };

        _eInvoiceSyncTimer = new System.Windows.Threading.DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(60),
        };
        _eInvoiceSyncTimer.Tick += (_, _) => _ = EInvoicingBackgroundService.TriggerProcessingAsync();
        _eInvoiceSyncTimer.Start();
        // Stopping on Closed keeps the timer from firing after the window is gone.
        Closed += (_, _) => _eInvoiceSyncTimer.Stop();
    }

    /// <summary>
    /// Looks for Assets/company_logo.png beside the executable. When the file is absent or fails to
    /// load, this method leaves the image source unset.
    /// </summary>
    private void LoadCompanyLogo()
    {
        try
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "company_logo.png");
            if (File.Exists(path))
            {
                CompanyLogoImage.Source = new BitmapImage(new Uri(path));
            }
        }
        catch
        {
            // Logo is optional - silently ignore load failures.
        }
    }

    private void SearchTextBox_KeyDown(object sender, KeyEventArgs e)
    {
        // Only Enter acts. The command runs the view model's search action, and focus returns to
        // the box so the next entry can be typed at once.
        if (e.Key != Key.Enter)
        {
            return;
        }

        if (DataContext is not PosViewModel vm)
        {
            return;
        }

        vm.SearchEnterCommand.Execute(null);
        SearchTextBox.Focus();
    }

    /// <summary>
    /// Handler for PaymentRequested. The sale is finalized only when the dialog returns true and
    /// the window also reports confirmation; otherwise nothing happens here.
    /// </summary>
    private void OnPaymentRequested(decimal totalDue)
    {
        if (DataContext is not PosViewModel vm)
        {
            return;
        }

        var paymentWindow = new PaymentWindow(totalDue);
        if (paymentWindow.ShowDialog() == true && paymentWindow.IsConfirmed)
        {
            vm.FinalizeSale(paymentWindow.ConfirmedPayments);
        }
    }

    /// <summary>
    /// Post-sale order is cash drawer, then kitchen ticket, then customer receipt. The receipt
    /// dialog opens only when thermal auto-print did not succeed and the sale was not quick cash.
    /// For example, a normal sale with auto-print off shows the dialog, while a successful thermal
    /// print skips it.
    /// </summary>
    private void OnInvoiceCompleted(Invoice invoice)
    {
        if (DataContext is not PosViewModel vm)
        {
            return;
        }

        TryOpenCashDrawerIfEnabled();
        TryPrintKitchenTicketIfEnabled(invoice);

        using var db = new AppDbContext();
        // Settings are read here for the thermal step; the drawer and kitchen helpers each open
        // their own context and read them again. FirstOrDefault gives null when no settings row
        // exists, and the helpers then treat output as disabled.
        var settings = db.StoreSettings.AsNoTracking().FirstOrDefault();
        var autoPrintedThermal = TryAutoPrintThermalIfEnabled(invoice, vm.CurrentUserDisplayName, settings);
        if (!autoPrintedThermal && !vm.LastSaleWasQuickCash)
        {
            var receiptWindow = new ReceiptWindow(invoice, vm.CurrentUserDisplayName);
            receiptWindow.ShowDialog();
        }

        SearchTextBox.Focus();
    }

    private void TryOpenCashDrawerIfEnabled()
    {
        try
        {
            using var db = new AppDbContext();
            var settings = db.StoreSettings.AsNoTracking().FirstOrDefault();
            // The drawer is opened through the thermal printer's name, so it needs both the
            // setting on and a thermal printer named. A null settings row fails the == true test.
            if (settings?.OpenCashDrawerOnSale == true &&
                !string.IsNullOrWhiteSpace(settings.ThermalPrinterName))
            {
                EscPosPrinterService.OpenCashDrawer(settings.ThermalPrinterName);
            }
        }
        catch
        {
            // Ignore cash drawer errors silently - drawer is a secondary device.
        }
    }

    private void TryPrintKitchenTicketIfEnabled(Invoice invoice)
    {
        try
        {
            using var db = new AppDbContext();
            var settings = db.StoreSettings.AsNoTracking().FirstOrDefault();
            // Null settings also returns here, since settings?.KitchenPrinterName is then null;
            // past this check, settings is non-null.
            if (string.IsNullOrWhiteSpace(settings?.KitchenPrinterName))
            {
                return;
            }

            var doc = ReceiptService.CreateKitchenTicketDocument(invoice, settings.StoreName);
            // The print result is discarded, so a failed kitchen ticket does not change the sale
            // flow.
            _ = EscPosPrinterService.PrintReceipt(doc, settings.KitchenPrinterName);
        }
        catch
        {
            // Kitchen ticket is optional - ignore failures silently.
        }
    }

    /// <summary>
    /// Returns true only when auto-print is enabled, a thermal printer is named and PrintReceipt
    /// reports success. A disabled setting or any exception yields false, which makes
    /// OnInvoiceCompleted fall back to the receipt dialog.
    /// </summary>
    private bool TryAutoPrintThermalIfEnabled(Invoice invoice, string cashierName, StoreSettings? settings)
    {
        try
        {
            if (settings?.AutoPrintThermalOnSale == true &&
                !string.IsNullOrWhiteSpace(settings.ThermalPrinterName))
            {
                var doc = ReceiptService.CreateThermalDocument(invoice, cashierName, settings.StoreName, settings.ShowTaxOnReceipt);
                return EscPosPrinterService.PrintReceipt(doc, settings.ThermalPrinterName);
            }
        }
        catch
        {
            // Ignore thermal auto-print errors - fall back to manual flow.
        }

        return false;
    }

    private void LineDiscountButton_Click(object sender, RoutedEventArgs e)
    {
        // The button sits inside a cart row, so that row's CartLineItem comes from the sender's
        // DataContext.
        if (sender is not FrameworkElement fe
            || fe.DataContext is not CartLineItem line)
        {
            return;
        }

        if (DataContext is not PosViewModel vm)
        {
            return;
        }

        // Without discount permission the click does nothing and shows no message, unlike the
        // toolbar handlers.
        if (!vm.CanApplyDiscount)
        {
            return;
        }

        // The dialog is given the line itself; when it returns true, the totals are refreshed so
        // the cart reflects the change.
        var dlg = new LineDiscountWindow(line);
        if (dlg.ShowDialog() == true)
        {
            vm.RefreshTotalsCommand.Execute(null);
        }
    }

    private void InvoiceDiscountTypeCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (DataContext is not PosViewModel vm)
        {
            return;
        }

        if (sender is not System.Windows.Controls.ComboBox combo)
        {
            return;
        }

        // The combo index maps by position: 1 is percentage and 2 is fixed, while index 0 or no
        // selection (-1) means no discount. Reordering the combo's items changes this mapping.
        vm.InvoiceDiscountType = combo.SelectedIndex switch
        {
            1 => DiscountKind.Percentage,
            2 => DiscountKind.Fixed,
            _ => DiscountKind.None,
        };
    }

    private void InvoiceDiscountValueTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        if (DataContext is not PosViewModel vm)
        {
            return;
        }

        if (sender is not System.Windows.Controls.TextBox tb)
        {
            return;
        }

        // Text that does not parse, including an empty box, becomes 0.
        vm.InvoiceDiscountValue = DiscountValueOf(tb.Text);
    }

    /// <summary>
    /// Parses with the current culture. For example, "12.5" gives 12.5 where the decimal separator
    /// is a dot, and "abc" gives 0.
    /// </summary>
    private static decimal DiscountValueOf(string text) => decimal.TryParse(text, out var d) ? d : 0m;

    private void ManageProductsButton_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is not PosViewModel vm)
        {
            return;
        }

        if (!vm.CanManageProducts)
        {
            MessageBox.Show("ما عندك صلاحية إدارة المنتجات.", "غير مسموح", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var window = new ProductsWindow();
        window.ShowDialog();
        // Products are reloaded after the dialog closes, so edits made there show on the sales
        // screen.
        vm.LoadProducts();
    }

    private void SettingsButton_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is not PosViewModel vm)
        {
            return;
        }

        // The settings screen is gated by the user-management flag, the same one the users screen
        // uses.
        if (!vm.CanManageUsers)
        {
            MessageBox.Show("هذي الشاشة للمدير فقط.", "غير مسموح", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var window = new SettingsWindow();
        window.ShowDialog();
        // Tax settings are re-read after the dialog, so the view model picks up any change made
        // there.
        vm.RefreshTaxSettings();
    }

    private void UsersButton_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is not PosViewModel vm)
        {
            return;
        }

        if (!vm.CanManageUsers)
        {
            MessageBox.Show("هذي الشاشة للمدير فقط.", "غير مسموح", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var window = new UsersWindow(vm.CurrentUser);
        window.ShowDialog();
    }

    private void CustomersButton_Click(object sender, RoutedEventArgs e)
    {
        var window = new CustomersWindow();
        window.ShowDialog();
    }

    private void SelectCustomerButton_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is not PosViewModel vm)
        {
            return;
        }

        var dlg = new SelectCustomerWindow();
        if (dlg.ShowDialog() == true)
        {
            vm.SelectedCustomer = dlg.SelectedCustomer;
        }
    }

    private void HeldSalesButton_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is not PosViewModel vm)
        {
            return;
        }

        // Resuming a held sale replaces the current cart without saving it, so a non-empty cart
        // needs a Yes before the picker opens; an empty cart skips the question.
        if (vm.CartItems.Any() && MessageBox.Show(
                "عندك سلة حالية فيها أصناف. استئناف طلب معلّق بيفضي السلة الحالية بدون حفظها. تكمل؟",
                "تأكيد",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning) != MessageBoxResult.Yes)
        {
            return;
        }

        var dlg = new HeldSalesWindow();
        // Both a true result and a chosen sale are required; a true result with nothing selected
        // does nothing.
        if (dlg.ShowDialog() == true && dlg.SelectedForResume != null)
        {
            vm.ResumeHeldSale(dlg.SelectedForResume);
        }
    }

    private void ShiftHistoryButton_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is not PosViewModel vm)
        {
            return;
        }

        var window = new ShiftHistoryWindow(vm.CurrentUser);
        window.ShowDialog();
    }

    private void DashboardButton_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is not PosViewModel vm)
        {
            return;
        }

        if (!vm.CanViewReports)
        {
            MessageBox.Show("هذي الشاشة للمدير فقط.", "غير مسموح", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var window = new DashboardWindow();
        window.ShowDialog();
    }

    private void PurchasesButton_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is not PosViewModel vm)
        {
            return;
        }

        if (!vm.CanManageProducts)
        {
            MessageBox.Show("ما عندك صلاحية إدارة المشتريات.", "غير مسموح", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var window = new PurchaseOrderHistoryWindow(vm.CurrentUser);
        window.ShowDialog();
        vm.LoadProducts();
    }

    private void InvoiceHistoryButton_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is not PosViewModel vm)
        {
            return;
        }

        // Invoice history is gated by the void permission rather than a reporting one, and
        // products are reloaded after it closes.
        if (!vm.CanVoidInvoice)
        {
            MessageBox.Show("ما عندك صلاحية إلغاء/استرجاع الفواتير.", "غير مسموح", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var window = new InvoiceHistoryWindow(vm.CurrentUser, vm.CurrentSession);
        window.ShowDialog();
        vm.LoadProducts();
    }

    private void ReportsButton_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is not PosViewModel vm)
        {
            return;
        }

        if (!vm.CanViewReports)
        {
            MessageBox.Show("ما عندك صلاحية الاطلاع على التقارير.", "غير مسموح", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var window = new ReportsWindow();
        window.ShowDialog();
    }

    /// <summary>
    /// An async void event handler. A first status message shows while one processing run is
    /// awaited; then products reload and a second message replaces the first, whichever way the run
    /// went.
    /// </summary>
    private async void SyncNowButton_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is not PosViewModel posViewModel)
        {
            return;
        }

        posViewModel.StatusMessage = "جاري المزامنة...";
        await EInvoicingBackgroundService.TriggerProcessingAsync();
        posViewModel.LoadProducts();
        posViewModel.StatusMessage = "تمت محاولة المزامنة";
    }

    private void CloseShiftButton_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is not PosViewModel vm)
        {
            return;
        }

        var window = new CloseShiftWindow(vm.CurrentSession);
        // A true result from the close-shift dialog shuts down the whole application, not just
        // this window.
        if (window.ShowDialog() == true)
        {
            Application.Current.Shutdown();
        }
    }
}
