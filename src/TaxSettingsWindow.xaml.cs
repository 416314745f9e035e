using System.Windows;
using POS.Desktop.ViewModels;

namespace POS.Desktop;

public partial class TaxSettingsWindow : Window
{
    public TaxSettingsWindow()
    {
        InitializeComponent();
        DataContext = new TaxSettingsViewModel();
    }

    // PasswordBox لا يقبل Binding مباشر لكلمة المرور - نُكمّل هذا الحقل يدويًا عند التغيير،
    // بنفس النمط المستخدم في SettingsWindow.
    private void ClientSecretBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
        // Uses a type check instead of a cast, so the handler does nothing if DataContext has not
        // been set yet.
        if (DataContext is TaxSettingsViewModel vm)
            vm.EInvoiceClientSecretInput = ClientSecretBox.Password;
    }
}
