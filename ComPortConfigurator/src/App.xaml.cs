/*
 * Starts the WPF application. It first installs handlers that log exceptions from the UI thread,
 * the AppDomain and unobserved tasks. It then loads the settings and uses them to set the theme,
 * the language and the log retention before it creates the main window. In screenshot mode the
 * window is prepared and hooked; otherwise the start-minimized settings decide its state. Any
 * exception during this setup shows an error box and ends the app with exit code 1.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ComPortConfigurator.Services;

namespace ComPortConfigurator;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Standard-UI-Schrift app-weit.
        Control.FontFamilyProperty.OverrideMetadata(
            typeof(Window), new FrameworkPropertyMetadata(new FontFamily("Segoe UI")));

        // Setting Handled keeps the process alive after a UI-thread exception, so the user only
        // sees a warning box.
        DispatcherUnhandledException += (_, args) =>
        {
            LogCrash("UI", args.Exception);
            MessageBox.Show(Loc.T("Str.App.CrashMessage", args.Exception.Message),
                Loc.T("Str.App.CrashTitle"), MessageBoxButton.OK, MessageBoxImage.Warning);
            args.Handled = true;
        };
        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
        {
            // ExceptionObject is typed as object, so only values that really are Exceptions get
            // logged.
            if (args.ExceptionObject is Exception ex) LogCrash("AppDomain", ex);
        };
        TaskScheduler.UnobservedTaskException += (_, args) =>
        {
            LogCrash("Task", args.Exception);
            // Marking the exception observed stops the runtime from escalating it after it is
            // logged.
            args.SetObserved();
        };

        // These singletons are created before the try block, so an exception thrown while building
        // them is not caught by the startup error box.
        _ = Services.License.LicenseManager.Instance;
        _ = Services.Security.PermissionManager.Instance;
        try
        {
            var settings = ConfigurationManager.Instance.LoadSettings();
            ThemeManager.ApplyTheme(settings.Theme);
            LocalizationManager.ApplyLanguage(LocalizationManager.DetectStartupCode(settings.Language));
            LogFileManager.Instance.CleanupOldLogs(settings.LogRetentionDays);
            ActivityLogger.Instance.LogInfo(Loc.T("Str.Log.AppStarted"));
            ActivityLogger.Instance.LogInfo(Loc.T("Str.Log.License", Services.License.LicenseManager.Instance.StatusText));

            var mainWindow = new Views.MainWindow();
            // Screenshot mode takes priority, so the StartMinimized and MinimizeToTray settings
            // are ignored while it is enabled.
            if (ScreenshotCapture.Enabled)
            {
                ScreenshotCapture.PrepareMainWindow(mainWindow);
                ScreenshotCapture.Hook(this, mainWindow);
            }
            else if (settings.StartMinimized)
            {
                if (settings.MinimizeToTray)
                    mainWindow.Hide();
                else
                    mainWindow.WindowState = WindowState.Minimized;
            }
            mainWindow.Show();
            MainWindow = mainWindow;
        }
        catch (Exception ex)
        {
            MessageBox.Show(Loc.T("Str.App.StartError", ex.Message), Loc.T("Str.AppTitle"),
                MessageBoxButton.OK, MessageBoxImage.Error);
            Shutdown(1);
        }
    }

    private static void LogCrash(string source, Exception ex)
    {
        // Errors inside the logger are swallowed so that a crash handler can never throw a second
        // exception.
        try { ActivityLogger.Instance.LogError(Loc.T("Str.Log.UnhandledException", source, ex)); }
        catch { }
    }
}
