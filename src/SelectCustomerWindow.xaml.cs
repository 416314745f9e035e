/*
 * Dialog that hands a chosen customer back to its caller through SelectedCustomer and
 * DialogResult. A true result with a null customer means a walk-in sale.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using POS.Desktop.Models;
using POS.Desktop.ViewModels;

namespace POS.Desktop;

public partial class SelectCustomerWindow : Window
{
    public Customer? SelectedCustomer { get; private set; }

    public SelectCustomerWindow()
    {
        InitializeComponent();
        DataContext = new SelectCustomerViewModel();
    }

    private void WalkInButton_Click(object sender, RoutedEventArgs e)
    {
        SelectedCustomer = null; // عميل عابر = بدون عميل محدد
        // A true DialogResult makes ShowDialog return true, so callers must still check
        // SelectedCustomer for null.
        DialogResult = true;
        Close();
    }

    private void CustomerListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        var listView = sender as ListView;
        if (listView == null) return;
        if (listView.SelectedItem is Customer selected)
        {
            SelectedCustomer = selected;
            DialogResult = true;
            Close();
        }
    }
}
