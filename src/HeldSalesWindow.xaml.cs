/*
 * Lists held invoices through its view model. Resuming one records it as SelectedForResume and
 * closes the dialog with true, so the opener can read it. Deleting asks for confirmation first and
 * keeps the window open.
 */
using System.Windows;
using System.Windows.Controls;
using POS.Desktop.Models;
using POS.Desktop.ViewModels;

namespace POS.Desktop;

public partial class HeldSalesWindow : Window
{
    private readonly HeldSalesViewModel _viewModel;

    public Invoice? SelectedForResume => _viewModel.SelectedForResume;

    public HeldSalesWindow()
    {
        InitializeComponent();
        _viewModel = new HeldSalesViewModel();
        DataContext = _viewModel;
    }

    private void ResumeButton_Click(object sender, RoutedEventArgs e)
    {
        // Both buttons find their invoice in the Tag of the clicked element, and any other sender
        // or tag is ignored.
        if (sender is not FrameworkElement element || element.Tag is not Invoice invoice)
        {
            return;
        }

        _viewModel.ResumeCommand.Execute(invoice);
        DialogResult = true;
        Close();
    }

    private void DeleteButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement element || element.Tag is not Invoice invoice)
        {
            return;
        }

        if (MessageBox.Show("متأكد تبي تحذف هذا الطلب المعلّق نهائيًا؟", "تأكيد الحذف",
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
            _viewModel.DeleteCommand.Execute(invoice);
        }
    }
}
