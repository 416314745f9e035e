/*
 * Lists purchase order history and opens windows for new orders, suppliers and supplier
 * statements, passing the signed-in user to the windows that take one.
 */
using System.Windows;
using POS.Desktop.Models;
using POS.Desktop.ViewModels;

namespace POS.Desktop
{
    public partial class PurchaseOrderHistoryWindow : Window
    {
        private readonly User _currentUser;

        public PurchaseOrderHistoryWindow(User currentUser)
        {
            InitializeComponent();
            _currentUser = currentUser;
            DataContext = new PurchaseOrderHistoryViewModel();
        }

        private void NewOrderButton_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the order window closes, and the list is then rebuilt with a
            // new view model whether or not an order was saved.
            new PurchaseOrderWindow(_currentUser).ShowDialog();
            // Refresh the list after adding a new order.
            DataContext = new PurchaseOrderHistoryViewModel();
        }

        private void SuppliersButton_Click(object sender, RoutedEventArgs e)
        {
            new SuppliersWindow().ShowDialog();
        }

        private void StatementButton_Click(object sender, RoutedEventArgs e)
        {
            new SupplierStatementWindow(_currentUser).ShowDialog();

            // Refresh the list after the statement window closes.
            DataContext = new PurchaseOrderHistoryViewModel();
        }
    }
}
