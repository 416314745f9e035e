/*
 * Takes the password from the password box and passes it to the view model. On success the window
 * closes as an accepted dialog, so the caller can read LoggedInUser. On failure it clears the box
 * for another try.
 */
using System.Windows;
using System.Windows.Input;
using POS.Desktop.Models;
using POS.Desktop.ViewModels;

namespace POS.Desktop;

public partial class LoginWindow : Window
{
    public User? LoggedInUser => ViewModel.LoggedInUser;

    public LoginViewModel ViewModel { get; } = new();

    public LoginWindow()
    {
        InitializeComponent();
        DataContext = ViewModel;
        UsernameTextBox.Focus();
        VersionText.Text = "الإصدار 1.1.0";
    }

    private void LoginButton_Click(object sender, RoutedEventArgs e)
    {
        AttemptLogin();
    }

    private void PasswordBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            AttemptLogin();
        }
    }

    /// <summary>
    /// The button click and Enter in the password box both route here, so either one gives the same
    /// outcome.
    /// </summary>
    private void AttemptLogin()
    {
        if (ViewModel.TryLogin(PasswordBox.Password))
        {
            DialogResult = true;
            Close();
        }
        else
        {
            PasswordBox.Clear();
        }
    }
}
