/*
 * Hosts a refund of an existing invoice for the given user and cash session, where confirming runs
 * the view model's ConfirmRefundCommand and shows its StatusMessage and closes only when
 * IsCompleted becomes true, leaving the window open otherwise.
 */
using System.Windows;
using POS.Desktop.Models;
using POS.Desktop.ViewModels;

namespace POS.Desktop
{
    public partial class RefundWindow : Window
    {
        private readonly RefundViewModel _viewModel;

        public RefundWindow(Invoice originalInvoice, User currentUser, CashSession currentSession)
        {
            InitializeComponent();
            _viewModel = new RefundViewModel(originalInvoice, currentUser, currentSession);
            DataContext = _viewModel;
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ConfirmRefundCommand.Execute(null);
            if (_viewModel.IsCompleted)
            {
                MessageBox.Show(_viewModel.StatusMessage, "تم", MessageBoxButton.OK, MessageBoxImage.Information);
                Close();
            }
        }
    }
}
