/*
 * Shows a supplier statement through a SupplierStatementViewModel built from the caller's current
 * user.
 */
using System.Windows;
using POS.Desktop.Models;
using POS.Desktop.ViewModels;

namespace POS.Desktop;

public partial class SupplierStatementWindow : Window
{
    public SupplierStatementWindow(User currentUser)
    {
        InitializeComponent();
        DataContext = new SupplierStatementViewModel(currentUser);
    }
}
