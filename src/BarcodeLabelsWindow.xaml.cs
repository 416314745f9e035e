/*
 * Lets the user print sheets of barcode labels for one product. The view model holds the product,
 * the quantity and the status text. The print handler checks them, asks for a printer, builds a
 * flow document of labels sized to that printer's printable area and sends it. Each label is built
 * separately and repeated, and the window keeps no state of its own beyond the view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using POS.Desktop.Models;
using POS.Desktop.Services;
using POS.Desktop.ViewModels;

namespace POS.Desktop;

public partial class BarcodeLabelsWindow : Window
{
    private readonly BarcodeLabelsViewModel _viewModel;

    public BarcodeLabelsWindow(Product product)
    {
        InitializeComponent();

        _viewModel = new BarcodeLabelsViewModel(product);
        DataContext = _viewModel;

        // The preview is generated only when the product has a barcode; otherwise the image stays
        // empty.
        if (_viewModel.HasBarcode)
        {
            PreviewBarcodeImage.Source = BarcodeImageService.Generate(product.Barcode, 300, 100);
        }
    }

    private void PrintButton_Click(object sender, RoutedEventArgs e)
    {
        if (!_viewModel.HasBarcode)
        {
            _viewModel.StatusMessage = "أضف باركود للمنتج أولًا من شاشة إدارة المنتجات";
            return;
        }

        // Quantity must be 1 to 500 inclusive. Invalid input never opens the printer dialog, and a
        // cancelled dialog returns without changing the status message.
        if (_viewModel.Quantity <= 0 || _viewModel.Quantity > 500)
        {
            _viewModel.StatusMessage = "أدخل عدد صحيح بين 1 و 500";
            return;
        }

        var printDialog = new PrintDialog();
        if (printDialog.ShowDialog() != true)
        {
            return;
        }

        IDocumentPaginatorSource document = BuildLabelsDocument(_viewModel.Product, _viewModel.Quantity, printDialog);
        printDialog.PrintDocument(document.DocumentPaginator, "ملصقات باركود");
        _viewModel.StatusMessage = $"تم إرسال {_viewModel.Quantity} ملصق للطباعة";
    }

    /// <summary>
    /// Each row of labels is a WrapPanel in its own BlockUIContainer, so the document breaks
    /// pages between rows. The inner width is the printable width minus 40, which is the 20 page
    /// padding on each side.
    /// </summary>
    private static FlowDocument BuildLabelsDocument(Product product, int quantity, PrintDialog printDialog)
    {
        // Setting ColumnWidth to the page width keeps the flow document in a single column instead
        // of splitting the page into several.
        var document = new FlowDocument
        {
            FlowDirection = System.Windows.FlowDirection.RightToLeft,
            FontFamily = new System.Windows.Media.FontFamily("Segoe UI"),
            PageWidth = printDialog.PrintableAreaWidth,
            PageHeight = printDialog.PrintableAreaHeight,
            PagePadding = new Thickness(20),
            ColumnWidth = printDialog.PrintableAreaWidth
        };

        // Each label takes 188 across: 180 width plus a margin of 4 on each side. For a printable
        // width of 800 this gives (800 - 40) / 188 = 4.04, truncated to 4 per row. Math.Max keeps
        // at least one label per row on narrow pages.
        var perRow = Math.Max(1, (int)((printDialog.PrintableAreaWidth - 40) / 188));
        for (var row = 0; row < quantity; row += perRow)
        {
            var wrapPanel = new WrapPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                Width = printDialog.PrintableAreaWidth - 40
            };

            // The upper bound clamps the last row, so 10 labels at 4 per row give rows of 4, 4 and
            // 2.
            for (var i = row; i < Math.Min(quantity, row + perRow); i++)
            {
                wrapPanel.Children.Add(BuildSingleLabel(product));
            }

            document.Blocks.Add(new BlockUIContainer(wrapPanel) { Margin = new Thickness(0) });
        }

        return document;
    }

    private static Border BuildSingleLabel(Product product)
    {
        // The barcode is rendered at 220 by 70 and then scaled down uniformly to 45 high, so it
        // fits the 180-wide label without distortion.
        var barcodeImage = new Image
        {
            Source = BarcodeImageService.Generate(product.Barcode, 220, 70),
            Height = 45,
            Stretch = System.Windows.Media.Stretch.Uniform
        };

        var stack = new StackPanel
        {
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center
        };
        stack.Children.Add(new TextBlock
        {
            Text = product.Name,
            FontWeight = FontWeights.Bold,
            FontSize = 11,
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            MaxWidth = 160
        });
        // The price always shows three decimals, so 1.5 prints as 1.500 with the app-wide "."
        // separator.
        stack.Children.Add(new TextBlock
        {
            Text = $"{product.SalePrice:0.000} د.أ",
            FontSize = 11,
            TextAlignment = TextAlignment.Center,
            Margin = new Thickness(0, 1, 0, 3)
        });
        stack.Children.Add(barcodeImage);
        stack.Children.Add(new TextBlock
        {
            Text = product.Barcode,
            FontSize = 9,
            TextAlignment = TextAlignment.Center,
            Margin = new Thickness(0, 2, 0, 0)
        });

        return new Border
        {
            BorderBrush = System.Windows.Media.Brushes.LightGray,
            BorderThickness = new Thickness(1),
            Padding = new Thickness(6),
            Margin = new Thickness(4),
            Width = 180,
            Child = stack
        };
    }
}
