/*
 * Lets a user resume an existing shift or start a new one through the view model's commands, and
 * closes as an accepted dialog so the caller can read Session. Starting closes only when the
 * command produced a session; resuming closes as accepted right after its command runs.
 */
using System.Windows;
using POS.Desktop.Models;
using POS.Desktop.ViewModels;

namespace POS.Desktop;

public partial class OpenShiftWindow : Window
{
    public OpenShiftViewModel ViewModel { get; }

    public CashSession? Session => ViewModel.Session;

    public OpenShiftWindow(User user)
    {
        InitializeComponent();
        ViewModel = new OpenShiftViewModel(user);
        DataContext = ViewModel;
    }

    private void ResumeButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.ResumeShiftCommand.Execute(null);
        DialogResult = true;
        Close();
    }

    private void StartButton_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.StartNewShiftCommand.Execute(null);

        if (ViewModel.Session != null)
        {
            DialogResult = true;
            Close();
        }
    }
}
