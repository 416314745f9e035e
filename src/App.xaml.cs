using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using POS.Desktop.Models;
using POS.Desktop.Services;
using POS.Desktop.Services.Licensing;

namespace POS.Desktop;

public partial class App : Application
{
    /// <summary>
    /// Order matters: the handlers and culture are set before any window opens, so every dialog,
    /// from licence through shift, already has both.
    /// </summary>
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Marking these handled keeps the app running after a UI-thread exception, so a failed
        // click does not end the sale screen.
        DispatcherUnhandledException += OnDispatcherUnhandledException;
        AppDomain.CurrentDomain.UnhandledException += OnAppDomainUnhandledException;
        System.Threading.Tasks.TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;

        // توحيد الكلتشر على الصيغة الإنجليزية في كل التطبيق، عشان الأرقام تظهر بصيغة ثابتة
        // (فاصل عشري "." وفاصل آلاف ",") حتى لو جهاز الزبون إعداداته بالعربي
        var invariantLike = new CultureInfo("en-US");
        // The en-US culture is forced to "." and "," so prices parse and show the same way whatever
        // the machine's regional settings are.
        invariantLike.NumberFormat.NumberDecimalSeparator = ".";
        invariantLike.NumberFormat.NumberGroupSeparator = ",";
        Thread.CurrentThread.CurrentCulture = invariantLike;
        Thread.CurrentThread.CurrentUICulture = invariantLike;
        // The default culture is set as well as the current thread's, so threads created later
        // also use the fixed format.
        CultureInfo.DefaultThreadCurrentCulture = invariantLike;
        CultureInfo.DefaultThreadCurrentUICulture = invariantLike;

        // نبدأ بوضع إغلاق يدوي عشان إغلاق النوافذ الحوارية اللي قبل نافذة البيع ما يقفل
        // البرنامج؛ بنغيره لـ OnMainWindowClose لما تفتح نافذة البيع الرئيسية
        ShutdownMode = ShutdownMode.OnExplicitShutdown;

        // أول شيء نقرر وضع الترخيص، عشان نقرر بعدها إذا نعرض نافذة التفعيل أول قبل اللوقن
        var (licenseStatus, trialDaysLeft, _) = LicenseService.CheckStatus();
        // TrialActive and Activated go straight to login; only the three blocking states show the
        // licence window.
        if (licenseStatus is LicenseStatus.NotActivated or LicenseStatus.TrialExpired or LicenseStatus.ActivatedExpired)
        {
            var licenseWindow = new LicenseWindow(licenseStatus, trialDaysLeft);
            // Both checks are needed: closing the window with its title-bar button leaves
            // DialogResult unset and CanProceed false, and both lead to shutdown.
            if (licenseWindow.ShowDialog() != true || !licenseWindow.CanProceed)
            {
                // Shutdown is explicit here because ShutdownMode is still OnExplicitShutdown, so
                // closing a dialog alone would leave the process running with no window.
                Shutdown();
                return;
            }
        }

        var loginWindow = new LoginWindow();
        if (loginWindow.ShowDialog() != true || loginWindow.LoggedInUser is null)
        {
            Shutdown();
            return;
        }

        // نسخ احتياطي يومي (مرة واحدة لكل يوم) قبل ما يبدأ البيع
        BackupService.RunDailyBackupIfNeeded();

        // The shift is opened only after the backup, so the day's copy is taken before any sale in
        // it.
        var openShiftWindow = new OpenShiftWindow(loginWindow.LoggedInUser);

        if (openShiftWindow.ShowDialog() != true || openShiftWindow.Session is null)
        {
            Shutdown();
            return;
        }

        var mainWindow = new MainWindow(loginWindow.LoggedInUser, openShiftWindow.Session);

        // من هنا شغل نافذة البيع الطبيعي - نرجع لوضع الإغلاق العادي ونثبّت النافذة
        ShutdownMode = ShutdownMode.OnMainWindowClose;
        MainWindow = mainWindow;
        mainWindow.Show();
    }

    // نقطة التقاط مركزية لأي استثناء مهمل بالـ UI thread بكامل البرنامج - بدل
    // ما البرنامج يعلّق أو يقفل بصمت، يسجّل تفاصيل كاملة بملف ويطلع رسالة واحدة
    // بالعربي للزبون توجّهه لملف السجل
    private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        var logPath = CrashLogger.LogError(e.Exception, "خطأ بواجهة المستخدم (UI Thread)");

        MessageBox.Show(
            $"صار خطأ غير متوقع بالبرنامج. تم تسجيل التفاصيل بملف عشان الدعم الفني.\n\nجرّب تكمل شغلك عادي - لو تكررت المشكلة، أرسل ملف السجل الأخير.\n\nمسار الملف: {logPath}",
            "خطأ غير متوقع",
            MessageBoxButton.OK,
            MessageBoxImage.Warning);

        e.Handled = true;
    }

    // نفس فكرة فوق بس لأي خيط ثانوي (background thread) - ما رح نعرض MessageBox
    // لأن الخيط هذا مش بخيط الـ UI، بس نسجل لأن أي إغلاق بالخلفية لازم يظهر بالسجل
    private void OnAppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        // ExceptionObject can be a non-Exception object, and those are not logged.
        if (e.ExceptionObject is Exception ex)
        {
            CrashLogger.LogError(ex, "خطأ بخيط ثانوي (Background Thread) - البرنامج هيقفل");
        }
    }

    // لما يفشل Task بالخلفية وما حدا ينتظره، نسجله بدل ما يتجاهل بصمت
    private void OnUnobservedTaskException(object? sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
    {
        CrashLogger.LogError(e.Exception, "خطأ بمهمة خلفية غير مراقَبة (Unobserved Task)");
        // SetObserved stops the task failure from being escalated any further once it is logged.
        e.SetObserved();
    }
}
