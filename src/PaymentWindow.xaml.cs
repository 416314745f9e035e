/*
 * Takes payments toward a total due and closes as accepted only when the view model's confirm
 * command sets IsConfirmed. ConfirmedPayments is rebuilt on each read from the current entries and
 * keeps only those with a positive amount, so zero and negative rows are dropped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using POS.Desktop.ViewModels;

namespace POS.Desktop;

public partial class PaymentWindow : Window
{
    private readonly PaymentViewModel _viewModel;

    public bool IsConfirmed => _viewModel.IsConfirmed;

    public List<PaymentEntry> ConfirmedPayments => _viewModel.Entries
        .Where(e => e.Amount > 0)
        .ToList();

    public PaymentWindow(decimal totalDue)
    {
        InitializeComponent();
        _viewModel = new PaymentViewModel(totalDue);
        DataContext = _viewModel;
    }

    private void ConfirmButton_Click(object sender, RoutedEventArgs e)
    {
        _viewModel.ConfirmCommand.Execute(null);
        if (_viewModel.IsConfirmed)
        {
            DialogResult = true;
            Close();
        }
    }
}
