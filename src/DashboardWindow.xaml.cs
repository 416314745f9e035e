/*
 * Opens the dashboard screen; all behavior lives in its view model.
 */
using System.Windows;
using POS.Desktop.ViewModels;

namespace POS.Desktop;

public partial class DashboardWindow : Window
{
    public DashboardWindow()
    {
        InitializeComponent();
        DataContext = new DashboardViewModel();
    }
}
