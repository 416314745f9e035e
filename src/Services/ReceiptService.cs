/*
 * Builds three printable FlowDocument layouts from one routine: a wide receipt, a narrow thermal
 * receipt and a kitchen ticket. The public methods differ only in page width, where the store name
 * comes from, whether the tax line appears, and the kitchen flag. Build adds header paragraphs and
 * an item table, then, for receipts only, totals, payments and a closing line. Kitchen tickets
 * return right after the table, so they never show prices, totals, the cashier or the customer.
 * Para and Row create every text block, so font size, weight and alignment are decided in those
 * two places.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using POS.Desktop.Models;

namespace POS.Desktop.Services;

/// <summary>
/// Builds receipt and kitchen-ticket FlowDocuments (right-to-left, amounts in "0.000 د.أ").
/// </summary>
public static class ReceiptService
{
    private const string DefaultStoreName = "متجري";
    /// <summary>
    /// Build compares the page width to this exact value to choose 4-unit padding instead of 16, so
    /// thermal layouts must pass this constant and not a computed width.
    /// </summary>
    private const double ThermalWidth = 384;

    /// <summary>
    /// Settings may be null. The store name is then null and Build prints DefaultStoreName instead.
    /// </summary>
    public static FlowDocument CreateReceiptDocument(Invoice invoice, string cashierName, StoreSettings? settings, bool showTaxOnReceipt)
        => Build(invoice, cashierName, settings?.StoreName, showTaxOnReceipt, kitchen: false, pageWidth: 420);

    public static FlowDocument CreateThermalDocument(Invoice invoice, string cashierName, string storeName, bool showTaxOnReceipt)
        => Build(invoice, cashierName, storeName, showTaxOnReceipt, kitchen: false, pageWidth: ThermalWidth);

    /// <summary>
    /// Kitchen tickets pass a null cashier and false for tax. The kitchen path reads neither value.
    /// </summary>
    public static FlowDocument CreateKitchenTicketDocument(Invoice invoice, string storeName)
        => Build(invoice, null, storeName, false, kitchen: true, pageWidth: ThermalWidth);

    private static FlowDocument Build(Invoice invoice, string? cashierName, string? storeName, bool showTax, bool kitchen, double pageWidth)
    {
        var doc = new FlowDocument
        {
            FlowDirection = FlowDirection.RightToLeft,
            FontFamily = new FontFamily("Tahoma"),
            FontSize = 13,
            Foreground = Brushes.Black,
            Background = Brushes.White,
            PageWidth = pageWidth,
            PagePadding = new Thickness(pageWidth == ThermalWidth ? 4 : 16),
            // One column only, whatever the page width.
            ColumnWidth = 100000,
        };

        // A null or whitespace-only name falls back to the default, shown bold, centred and at
        // size 18.
        doc.Blocks.Add(Para(string.IsNullOrWhiteSpace(storeName) ? DefaultStoreName : storeName, 18, true, true));
        if (kitchen)
            doc.Blocks.Add(Para("تذكرة المطبخ", 14, true, true));
        // The queue number appears only when the invoice has one. It prints at size 26 on kitchen
        // tickets and 15 on receipts.
        if (invoice.QueueNumber.HasValue)
            doc.Blocks.Add(Para($"رقم الدور: {invoice.QueueNumber}", kitchen ? 26 : 15, true, true));

        doc.Blocks.Add(Para($"رقم الفاتورة: {invoice.InvoiceNumber}"));
        doc.Blocks.Add(Para($"التاريخ: {invoice.CreatedAt:yyyy-MM-dd HH:mm}"));
        if (!kitchen)
        {
            // Only kitchen tickets pass a null cashier, and they skip this block. A null here
            // would leave the label with nothing after it.
            doc.Blocks.Add(Para($"الكاشير: {cashierName}"));
            if (invoice.Customer != null)
                doc.Blocks.Add(Para($"العميل: {invoice.Customer.Name}"));
        }

        var table = new Table { CellSpacing = 0, Margin = new Thickness(0, 6, 0, 6) };
        // Star widths are shares of the page width after padding. Receipt columns 2.2 : 0.8 : 1.2
        // : 1.3 sum to 5.5, so the item column gets 2.2 / 5.5 = 40%. Kitchen columns 1 : 0.3 give
        // the item column about 77%.
        table.Columns.Add(new TableColumn { Width = new GridLength(kitchen ? 1 : 2.2, GridUnitType.Star) });
        table.Columns.Add(new TableColumn { Width = new GridLength(kitchen ? 0.3 : 0.8, GridUnitType.Star) });
        if (!kitchen)
        {
            table.Columns.Add(new TableColumn { Width = new GridLength(1.2, GridUnitType.Star) });
            table.Columns.Add(new TableColumn { Width = new GridLength(1.3, GridUnitType.Star) });
        }

        var rows = new TableRowGroup();
        // The number of header cells must match the number of columns: 2 on kitchen tickets and 4
        // on receipts. In a right-to-left document the first column is drawn at the right.
        rows.Rows.Add(Row(true, kitchen ? new[] { "الصنف", "الكمية" } : new[] { "الصنف", "الكمية", "السعر", "المجموع" }));
        foreach (var item in invoice.Items)
        {
            // "0.###" drops trailing zeros and rounds to three places: 2 gives "2", 1.5 gives
            // "1.5", and 0.3333 gives "0.333".
            var qty = item.Quantity.ToString("0.###");
            rows.Rows.Add(Row(false, kitchen
                ? new[] { item.ProductNameSnapshot, qty }
                : new[] { item.ProductNameSnapshot, qty, item.UnitPrice.ToString("0.000"), item.LineTotal.ToString("0.000") }));
        }
        table.RowGroups.Add(rows);
        doc.Blocks.Add(table);

        // Kitchen tickets end here, so nothing below prints on them.
        if (kitchen)
            return doc;

        doc.Blocks.Add(Para($"المجموع الفرعي: {Money(invoice.SubTotal)}"));
        // The discount line prints even when the discount is zero. The tax line depends on
        // showTax.
        doc.Blocks.Add(Para($"الخصم: {Money(invoice.DiscountAmount)}"));
        if (showTax)
            doc.Blocks.Add(Para($"الضريبة: {Money(invoice.TaxAmount)}"));
        doc.Blocks.Add(Para($"الإجمالي: {Money(invoice.TotalAmount)}", 16, true));

        // Each payment gets its own line. A missing method name falls back to a generic label, and
        // a null amount prints as 0.000.
        foreach (var payment in invoice.Payments)
            doc.Blocks.Add(Para($"{payment.PaymentMethod?.Name ?? "دفعة"}: {Money(payment.Amount ?? 0)}"));

        doc.Blocks.Add(Para("شكرًا لزيارتكم", 13, false, true));
        return doc;
    }

    /// <summary>
    /// Amounts always show three decimals with the currency suffix, so 1.5 becomes "1.500 د.أ".
    /// </summary>
    private static string Money(decimal amount) => $"{amount:0.000} د.أ";

    // The default alignment is the start edge, i.e. the right in this right-to-left document.
    private static Paragraph Para(string text, double size = 13, bool bold = false, bool center = false)
        => new(new Run(text))
        {
            FontSize = size,
            FontWeight = bold ? FontWeights.Bold : FontWeights.Normal,
            TextAlignment = center ? TextAlignment.Center : TextAlignment.Left,
            Margin = new Thickness(0, 1, 0, 1),
        };

    private static TableRow Row(bool header, string[] cells)
    {
        var row = new TableRow();
        foreach (var text in cells)
        {
            // Header cells are bold and have a 1-unit bottom border. Body cells are drawn with
            // zero border, and every cell wraps its own size-12 paragraph.
            var cell = new TableCell(Para(text, 12, header))
            {
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(0, 0, 0, header ? 1 : 0),
            };
            row.Cells.Add(cell);
        }
        return row;
    }
}
