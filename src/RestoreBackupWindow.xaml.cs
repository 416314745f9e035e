/*
 * Lets the user pick a backup from the view model's list and restore it, behind a selection check
 * and a yes/no confirmation. One RestoreBackupViewModel serves as both the binding source and the
 * object the click handler drives. After the restore command runs, its RestoreCompleted flag
 * decides whether the whole process exits.
 */
using System.Windows;
using POS.Desktop.ViewModels;

namespace POS.Desktop;

/// <summary>
/// شاشة استعادة نسخة احتياطية من بيانات قاعدة البيانات.
/// </summary>
public partial class RestoreBackupWindow : Window
{
    private readonly RestoreBackupViewModel _viewModel;

    public RestoreBackupWindow()
    {
        InitializeComponent();

        // Kept in a field as well as set as DataContext, so the handler reads SelectedBackup and
        // runs the command on the same instance the XAML binds to.
        _viewModel = new RestoreBackupViewModel();
        DataContext = _viewModel;
    }

    private void RestoreButton_Click(object sender, RoutedEventArgs e)
    {
        if (_viewModel.SelectedBackup == null)
        {
            MessageBox.Show("اختر نسخة احتياطية من القائمة أولًا.", "تنبيه", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var confirm = MessageBox.Show(
            $"متأكد تبي تستعيد النسخة بتاريخ {_viewModel.SelectedBackup.CreatedAt:yyyy-MM-dd HH:mm}؟\n\n" +
            "كل البيانات الحالية (فواتير، مخزون، إعدادات) بتُستبدل بالكامل بمحتوى هذي النسخة.\n" +
            "(نأخذ نسخة أمان من وضعك الحالي تلقائيًا قبل الاستبدال، تحسبًا)",
            "تأكيد الاستعادة - إجراء لا يمكن التراجع عنه بسهولة",
            MessageBoxButton.YesNo, MessageBoxImage.Warning
        );
        // Any answer other than Yes, including closing the dialog, cancels without touching data.
        if (confirm != MessageBoxResult.Yes) return;

        _viewModel.RestoreCommand.Execute(null);

        // If the command finishes without setting RestoreCompleted, the window stays open and
        // nothing more happens here.
        if (_viewModel.RestoreCompleted)
        {
            MessageBox.Show("تمت الاستعادة بنجاح!\n\n" +
                            "البرنامج رح يقفل الآن تلقائيًا - افتحه من جديد عشان التغييرات تنطبق.",
                "تم", MessageBoxButton.OK, MessageBoxImage.Information);
            // Ends the process with exit code 0 right after the message, so the app has to be
            // started again to run on the restored data.
            System.Environment.Exit(0);
        }
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
