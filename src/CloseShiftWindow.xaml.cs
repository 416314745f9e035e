/*
 * Shows the shift-closing view model for one cash session. Once its close command reports the
 * shift closed, it confirms to the user and closes with a true result.
 */
using System.Windows;
using POS.Desktop.Models;
using POS.Desktop.ViewModels;

namespace POS.Desktop;

public partial class CloseShiftWindow : Window
{
    private readonly CloseShiftViewModel _viewModel;

    public CloseShiftWindow(CashSession session)
    {
        InitializeComponent();
        _viewModel = new CloseShiftViewModel(session);
        DataContext = _viewModel;
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        _viewModel.CloseShiftCommand.Execute(null);

        // If the command leaves IsClosed false, the window stays open.
        if (_viewModel.IsClosed)
        {
            MessageBox.Show("تم إغلاق الوردية بنجاح. سيتم إغلاق البرنامج الآن.", "تم",
                MessageBoxButton.OK, MessageBoxImage.Information);
            DialogResult = true;
            Close();
        }
    }
}
