/*
 * Searches invoices for the current user and starts refunds. The selected invoice, the user and
 * the possibly null session are passed to a refund dialog, and the search is run again afterwards.
 */
using System.Windows;
using POS.Desktop.Models;
using POS.Desktop.ViewModels;

namespace POS.Desktop;

public partial class InvoiceHistoryWindow : Window
{
    private readonly InvoiceHistoryViewModel _viewModel;
    private readonly User _currentUser;
    private readonly CashSession? _currentSession;

    public InvoiceHistoryWindow(User currentUser, CashSession? currentSession)
    {
        InitializeComponent();
        _currentUser = currentUser;
        _currentSession = currentSession;
        _viewModel = new InvoiceHistoryViewModel(currentUser);
        DataContext = _viewModel;
    }

    private void RefundButton_Click(object sender, RoutedEventArgs e)
    {
        if (_viewModel.SelectedInvoice is null)
        {
            return;
        }

        if (!_viewModel.CanRefundSelectedInvoice)
        {
            MessageBox.Show("ما تقدر تسترجع هذي الفاتورة (إما ملغاة/مسترجعة مسبقًا، أو هي فاتورة استرجاع بنفسها).", "غير مسموح",
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var refundWindow = new RefundWindow(_viewModel.SelectedInvoice, _currentUser, _currentSession);
        refundWindow.ShowDialog();
        // The search runs again however the refund dialog was closed, so a completed refund shows
        // its new state in the list.
        _viewModel.SearchInvoicesCommand.Execute(null);
    }
}
