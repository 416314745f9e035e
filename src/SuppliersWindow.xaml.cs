/*
 * Supplier window whose bindings come from a new SuppliersViewModel created on construction.
 */
using System.Windows;
using POS.Desktop.ViewModels;

namespace POS.Desktop;

public partial class SuppliersWindow : Window
{
    public SuppliersWindow()
    {
        InitializeComponent();
        DataContext = new SuppliersViewModel();
    }
}
