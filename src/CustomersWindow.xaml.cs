/*
 * Opens the customers screen; all behavior lives in its view model.
 */
using System.Windows;
using POS.Desktop.ViewModels;

namespace POS.Desktop;

public partial class CustomersWindow : Window
{
    public CustomersWindow()
    {
        InitializeComponent();
        DataContext = new CustomersViewModel();
    }
}
