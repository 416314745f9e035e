/*
 * Shows the license state and the machine's hardware ID, and lets the user either activate from a
 * .lic file or, during an active trial, continue. CanProceed is set true only by a successful
 * activation or by continuing the trial. The caller checks it together with the dialog result.
 */
using System.Windows;
using Microsoft.Win32;
using POS.Desktop.Services.Licensing;

namespace POS.Desktop;

public partial class LicenseWindow : Window
{
    private readonly bool _trialStillActive;

    public bool CanProceed { get; private set; }

    public LicenseWindow(LicenseStatus status, int? trialDaysLeft)
    {
        InitializeComponent();

        HardwareIdTextBox.Text = HardwareIdService.GetHardwareId();
        _trialStillActive = status == LicenseStatus.TrialActive;

        StatusMessageText.Text = status switch
        {
            LicenseStatus.TrialActive => $"عندك {trialDaysLeft} يوم متبقي من الفترة التجريبية المجانية.",
            LicenseStatus.TrialExpired => "انتهت الفترة التجريبية المجانية. لازم تفعّل البرنامج للمتابعة.",
            LicenseStatus.ActivatedExpired => "ترخيصك انتهت صلاحيته. تواصل مع المورد لتجديده.",
            _ => "البرنامج غير مفعّل حاليًا."
        };

        // The continue-trial button appears only when the status is TrialActive; with every other
        // status the user must activate or close.
        ContinueTrialButton.Visibility = _trialStillActive ? Visibility.Visible : Visibility.Collapsed;
    }

    private void CopyHardwareIdButton_Click(object sender, RoutedEventArgs e)
    {
        Clipboard.SetText(HardwareIdTextBox.Text);
        MessageBox.Show("تم نسخ البصمة.", "تم", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    private void ActivateButton_Click(object sender, RoutedEventArgs e)
    {
        var openFileDialog = new OpenFileDialog
        {
            Filter = "ملف الترخيص (*.lic)|*.lic"
        };

        if (openFileDialog.ShowDialog() != true)
        {
            return;
        }

        // On failure the message is shown in red and the window stays open, so another file can be
        // tried.
        var (success, message) = LicenseService.ActivateWithFile(openFileDialog.FileName);
        ActivationResultText.Text = message;
        ActivationResultText.Foreground = success
            ? System.Windows.Media.Brushes.Green
            : System.Windows.Media.Brushes.Red;

        if (success)
        {
            CanProceed = true;
            MessageBox.Show(message, "تم التفعيل", MessageBoxButton.OK, MessageBoxImage.Information);
            DialogResult = true;
            Close();
        }
    }

    private void ContinueTrialButton_Click(object sender, RoutedEventArgs e)
    {
        CanProceed = true;
        DialogResult = true;
        Close();
    }

    /// <summary>
    /// Closing sets CanProceed false explicitly, and in the startup flow this leads to application
    /// shutdown.
    /// </summary>
    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        CanProceed = false;
        DialogResult = false;
        Close();
    }
}
