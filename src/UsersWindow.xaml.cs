/*
 * User management window bound to a UsersViewModel that receives the caller's current user.
 */
using System.Windows;
using POS.Desktop.Models;
using POS.Desktop.ViewModels;

namespace POS.Desktop;

public partial class UsersWindow : Window
{
    public UsersWindow(User currentUser)
    {
        InitializeComponent();
        DataContext = new UsersViewModel(currentUser);
    }
}
