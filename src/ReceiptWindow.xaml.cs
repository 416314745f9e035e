/*
 * Shows an invoice receipt and offers on-screen printing, thermal printing and sending through
 * WhatsApp. The constructor reads the first store settings row and fills in a missing customer,
 * then builds the on-screen FlowDocument once. The button handlers reuse the cached invoice,
 * cashier name and settings instead of querying again. Thermal printing builds a separate document
 * for EscPosPrinterService, while regular printing prints a resized copy of the on-screen
 * document.
 */
using POS.Desktop.Data;
using POS.Desktop.Models;
using POS.Desktop.Services;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

namespace POS.Desktop
{
    public partial class ReceiptWindow : Window
    {
        private readonly FlowDocument _document;
        private readonly Invoice _invoice;
        private readonly string _cashierName;
        private readonly StoreSettings? _settings;

        public ReceiptWindow(Invoice invoice, string cashierName)
        {
            InitializeComponent();

            // This window isn't always opened from a place that loaded the customer,
            // so load it here if needed so the same document can be used for printing.
            using var db = new AppDbContext();
            var settings = db.StoreSettings.FirstOrDefault();
            // With no settings row, tax is shown on the receipt, and the thermal print handler
            // applies the same default.
            bool showTaxOnReceipt = settings?.ShowTaxOnReceipt ?? true;
            if (invoice.Customer == null && invoice.CustomerId != null)
            {
                // The customer is read without tracking and stored on the caller's Invoice object,
                // so it outlives this context, which is disposed when the constructor returns.
                invoice.Customer = db.Customers.AsNoTracking().FirstOrDefault(c => c.Id == invoice.CustomerId);
            }

            _invoice = invoice;
            _cashierName = cashierName;
            _settings = settings;
            _document = ReceiptService.CreateReceiptDocument(invoice, cashierName, settings, showTaxOnReceipt);
            DocViewer.Document = _document;

            // The WhatsApp button is always available.
            WhatsAppButton.Visibility = Visibility.Visible;
        }

        private void WhatsAppButton_Click(object sender, RoutedEventArgs e)
        {
            // Use the customer's number if we have one; otherwise ask quickly.
            string? phone = _invoice.Customer?.Phone;
            // A blank customer phone, or no customer at all, falls back to the PhoneNumberWindow,
            // and cancelling that window aborts the send.
            if (string.IsNullOrWhiteSpace(phone))
            {
                var phoneWindow = new PhoneNumberWindow();
                if (phoneWindow.ShowDialog() != true) return;
                phone = phoneWindow.PhoneNumber;
            }

            // The fallback name applies when there are no settings or StoreName is null, but not
            // when StoreName is an empty string.
            string storeName = _settings?.StoreName ?? "متجري";
            string message = WhatsAppService.BuildInvoiceMessage(_invoice, storeName);

            try
            {
                // The null-forgiving operator holds because phone is either a non-blank customer
                // number or the trimmed, non-empty text returned by PhoneNumberWindow.
                WhatsAppService.OpenWhatsAppChat(phone!, message);
            }
            catch
            {
                MessageBox.Show("تعذّر فتح واتساب. تأكد من الرقم وحاول من جديد.", "خطأ",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ThermalPrintButton_Click(object sender, RoutedEventArgs e)
        {
            string? printerName = _settings?.ThermalPrinterName;
            if (string.IsNullOrWhiteSpace(printerName))
            {
                MessageBox.Show("ما فيه طابعة حرارية مضبوطة. روح شاشة الإعدادات العامة وعبّي اسم الطابعة بالضبط زي ما يظهر بـ Windows.",
                    "الطابعة غير مضبوطة", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            string storeName = _settings?.StoreName ?? "متجري";
            bool showTaxOnReceipt = _settings?.ShowTaxOnReceipt ?? true;

            // The thermal printer gets its own document rather than the on-screen one.
            var thermalDocument = ReceiptService.CreateThermalDocument(_invoice, _cashierName, storeName, showTaxOnReceipt);

            // PrintReceipt reports failure through its return value, so this result chooses
            // between the success and failure messages rather than an exception handler.
            bool success = EscPosPrinterService.PrintReceipt(thermalDocument, printerName);
            if (success)
            {
                MessageBox.Show("تم إرسال الفاتورة للطابعة الحرارية بنجاح.", "تم",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show($"تعذّر الطباعة على \"{printerName}\". تأكد الاسم مطابق تمامًا لاسم الطابعة بـ Windows وإنها متصلة وشغّالة.",
                    "فشلت الطباعة", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            var printDialog = new PrintDialog();
            if (printDialog.ShowDialog() == true)
            {
                FlowDocument documentForPrint = CloneDocumentForPrint(_document, printDialog);
                // The cast works because FlowDocument implements IDocumentPaginatorSource, and the
                // paginator lays out the clone at the printer's page size.
                printDialog.PrintDocument(((IDocumentPaginatorSource)documentForPrint).DocumentPaginator, "فاتورة");
            }
        }

        /// <summary>
        /// Clones the FlowDocument and applies the printer's printable area to the clone
        /// only, so the on-screen preview keeps its normal size.
        /// </summary>
        private static FlowDocument CloneDocumentForPrint(FlowDocument original, PrintDialog printDialog)
        {
            // Serialising to XAML and parsing it back gives an independent FlowDocument, and
            // XamlWriter writes current property values rather than bindings or event handlers.
            string xaml = XamlWriter.Save(original);
            var clone = (FlowDocument)XamlReader.Parse(xaml);

            clone.PageWidth = printDialog.PrintableAreaWidth;
            clone.PageHeight = printDialog.PrintableAreaHeight;
            // The clone gets a fixed margin of 30 device-independent units on every side, inside
            // the printable area.
            clone.PagePadding = new Thickness(30);

            return clone;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
