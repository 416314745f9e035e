/*
 * Settings dialog bound to a SettingsViewModel created in the constructor and read back through
 * the ViewModel cast. The client secret is copied into it by hand from the PasswordBox. Backup
 * restores run behind the same selection check and confirmation as RestoreBackupWindow.
 */
using System.Windows;
using System.Windows.Controls;
using POS.Desktop.ViewModels;

namespace POS.Desktop;

public partial class SettingsWindow : Window
{
    /// <summary>
    /// The cast throws if DataContext is ever replaced by another type, so it must stay the
    /// SettingsViewModel set in the constructor.
    /// </summary>
    private SettingsViewModel ViewModel => (SettingsViewModel)DataContext;

    public SettingsWindow()
    {
        InitializeComponent();
        DataContext = new SettingsViewModel();
    }

    // PasswordBox لا يقبل Binding مباشر لكلمة المرور - نُكمّل هذا الحقل يدويًا عند التغيير.
    private void ClientSecretBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
        ViewModel.EInvoiceClientSecretInput = ClientSecretBox.Password;
    }

    private void RestoreButton_Click(object sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedBackup == null)
        {
            MessageBox.Show("اختر نسخة احتياطية من القائمة أولًا.", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var confirm = MessageBox.Show(
            $"متأكد تبي تستعيد النسخة بتاريخ {ViewModel.SelectedBackup.CreatedAt:yyyy-MM-dd HH:mm}؟\n\n" +
            "كل البيانات الحالية بتُستبدل بالكامل بمحتوى هذي النسخة.\n" +
            "(نأخذ نسخة أمان من وضعك الحالي تلقائيًا قبل الاستبدال)",
            "تأكيد الاستعادة - إجراء لا يمكن التراجع عنه بسهولة",
            MessageBoxButton.YesNo, MessageBoxImage.Warning
        );
        if (confirm != MessageBoxResult.Yes) return;

        // On a completed restore the process exits with code 0 after the message; otherwise the
        // dialog stays open.
        ViewModel.RestoreBackupCommand.Execute(null);

        if (ViewModel.RestoreCompleted)
        {
            MessageBox.Show("تمت الاستعادة بنجاح!\n\nالبرنامج رح يقفل الآن تلقائيًا - افتحه من جديد عشان التغييرات تنطبق.",
                "تم", MessageBoxButton.OK, MessageBoxImage.Information);
            System.Environment.Exit(0);
        }
    }
}
