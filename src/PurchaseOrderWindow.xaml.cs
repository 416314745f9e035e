/*
 * Hosts the purchase order form, where the save button runs the view model's SaveCommand directly
 * and shows a confirmation and closes only once IsCompleted is set, leaving the window open
 * otherwise.
 */
using System.Windows;
using POS.Desktop.Models;
using POS.Desktop.ViewModels;

namespace POS.Desktop
{
    public partial class PurchaseOrderWindow : Window
    {
        private readonly PurchaseOrderViewModel _viewModel;

        public PurchaseOrderWindow(User currentUser)
        {
            InitializeComponent();
            _viewModel = new PurchaseOrderViewModel(currentUser);
            DataContext = _viewModel;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.SaveCommand.Execute(null);
            if (_viewModel.IsCompleted)
            {
                MessageBox.Show(_viewModel.StatusMessage, "تم", MessageBoxButton.OK, MessageBoxImage.Information);
                Close();
            }
        }
    }
}
