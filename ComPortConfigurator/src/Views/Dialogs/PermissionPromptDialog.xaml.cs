/*
 * Prompts for credentials to unlock a permission and asks for a user name only in app-users mode.
 * Login sends the trimmed name and password to the permission manager's unlock check and logs the
 * result. Success closes the window with a true result, and failure shows an error so the user can
 * retry. A static field keeps the last accepted name across dialog instances.
 */
using System.Threading.Tasks;
using System.Windows;
using ComPortConfigurator.Services;
using ComPortConfigurator.Services.Security;

namespace ComPortConfigurator.Views.Dialogs;

public partial class PermissionPromptDialog : Window
{
    // User name typed on the previous prompt in this session. Pre-filled so a
    // retry doesn't make the user retype it.
    private static string _lastUserName = "";

    private readonly bool _needsUserName;

    public PermissionPromptDialog(PermissionAction? action = null)
    {
        InitializeComponent();

        _needsUserName = PermissionManager.Instance.Mode == PermissionMode.AppUsers;
        UserRowLabel.Visibility = _needsUserName ? Visibility.Visible : Visibility.Collapsed;
        UserNameTextBox.Visibility = _needsUserName ? Visibility.Visible : Visibility.Collapsed;

        if (action.HasValue)
            ActionText.Text = Loc.T("Str.Perm.Prompt.Action", Loc.T("Str.Perm.Cat." + action.Value));
        else
            ActionText.Visibility = Visibility.Collapsed;

        if (_needsUserName)
            UserNameTextBox.Text = _lastUserName;

        Loaded += (_, _) =>
        {
            // The name box gets focus only when it is shown and empty, so a pre-filled name sends
            // the user straight to the password.
            if (_needsUserName && UserNameTextBox.Text.Length == 0)
                UserNameTextBox.Focus();
            else
                PasswordInput.Focus();
        };
    }

    private async void LoginButton_Click(object sender, RoutedEventArgs e)
    {
        // Both buttons stay disabled through the delay after a failed attempt, so the dialog can't
        // be resubmitted or cancelled mid-check.
        LoginButton.IsEnabled = false;
        CancelButton.IsEnabled = false;

        // Null in password-only mode, which makes the failure log fall back to the mode name.
        var userName = _needsUserName ? UserNameTextBox.Text.Trim() : null;
        if (PermissionManager.Instance.TryUnlock(userName, PasswordInput.Password))
        {
            if (_needsUserName)
                _lastUserName = userName ?? "";
            ActivityLogger.Instance.LogInfo(Loc.T("Str.Log.PermUnlocked",
                PermissionManager.Instance.CurrentUserName ?? PermissionManager.Instance.Mode.ToString()));
            // In WPF, setting DialogResult closes the window and makes ShowDialog return true.
            DialogResult = true;
            return;
        }

        // Brief delay blunts brute-force attempts on the password.
        await Task.Delay(500);

        ActivityLogger.Instance.LogWarning(Loc.T("Str.Log.PermLoginFailed",
            string.IsNullOrEmpty(userName) ? PermissionManager.Instance.Mode.ToString() : userName));
        ErrorText.Visibility = Visibility.Visible;
        PasswordInput.Clear();
        LoginButton.IsEnabled = true;
        CancelButton.IsEnabled = true;
        PasswordInput.Focus();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
