/*
 * Shows shift history through a ShiftHistoryViewModel built with the user passed in by the caller.
 */
using System.Windows;
using POS.Desktop.Models;
using POS.Desktop.ViewModels;

namespace POS.Desktop;

public partial class ShiftHistoryWindow : Window
{
    public ShiftHistoryWindow(User currentUser)
    {
        InitializeComponent();
        DataContext = new ShiftHistoryViewModel(currentUser);
    }
}
