/*
 * Edits the discount on one cart line in place. The constructor loads the line's type and value
 * into the controls. Apply or Clear write back to the item before closing with true, while Cancel
 * leaves the item untouched.
 */
using System.Windows;
using POS.Desktop.ViewModels;

namespace POS.Desktop;

public partial class LineDiscountWindow : Window
{
    private readonly CartLineItem _item;

    public LineDiscountWindow(CartLineItem item)
    {
        InitializeComponent();
        _item = item;

        ProductNameText.Text = item.ProductName;

        // Any type other than Fixed, including no discount, preselects the percentage option.
        if (item.DiscountType == DiscountKind.Fixed)
        {
            FixedRadio.IsChecked = true;
        }
        else
        {
            PercentageRadio.IsChecked = true;
        }

        // The "0.###" format drops trailing zeros, so 2.50 shows as 2.5.
        ValueTextBox.Text = item.DiscountValue > 0 ? item.DiscountValue.ToString("0.###") : "0";
    }

    private void ApplyButton_Click(object sender, RoutedEventArgs e)
    {
        // Parsing uses the current culture, which the app sets to use "." as the decimal
        // separator.
        if (!decimal.TryParse(ValueTextBox.Text, out var value) || value < 0)
        {
            StatusText.Text = "أدخل رقم صحيح أكبر أو يساوي صفر";
            return;
        }

        _item.DiscountType = FixedRadio.IsChecked == true ? DiscountKind.Fixed : DiscountKind.Percentage;
        _item.DiscountValue = value;

        DialogResult = true;
        Close();
    }

    private void ClearButton_Click(object sender, RoutedEventArgs e)
    {
        _item.DiscountType = DiscountKind.None;
        _item.DiscountValue = 0;

        DialogResult = true;
        Close();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
