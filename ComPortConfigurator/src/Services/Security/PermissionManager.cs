using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using ComPortConfigurator.Models;
using ComPortConfigurator.Views.Dialogs;

namespace ComPortConfigurator.Services.Security
{
    public enum PermissionAction
    {
        /// <summary>Repair a mis-mapped port via a rule (Port Overview / rule buttons).</summary>
        ApplyCorrections,
        /// <summary>Create/change/delete rules in the editor and change their order.</summary>
        EditRules,
        /// <summary>Export/import profiles and enable/switch/delete a profile.</summary>
        ManageProfiles,
        /// <summary>Change general/logging/security settings.</summary>
        ChangeSettings,
        /// <summary>Activate or deactivate the software license / Testmodus.</summary>
        ManageLicense,
        /// <summary>Install/start/stop/remove the background service.</summary>
        ControlService,
        /// <summary>Port list export/print.</summary>
        ExportPrint
    }

    /// <summary>
    /// Off is value 0 and is therefore the default mode.
    /// </summary>
    public enum PermissionMode
    {
        Off,
        WindowsUser,
        GlobalPassword,
        AppUsers
    }

    /// <summary>
    /// Values rise from None through User to Admin.
    /// </summary>
    public enum PermissionRole
    {
        None,
        User,
        Admin
    }

    /// <summary>
    /// Who may change what, read from permissions.json in %ProgramData%\ComPortConfigurator; a
    /// missing file means Mode Off. A successful unlock lasts for the rest of the run.
    /// </summary>
    public class PermissionManager
    {
        private static readonly Lazy<PermissionManager> _instance = new(() => new PermissionManager(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ComPortConfigurator", "permissions.json")));
        private static readonly JsonSerializerOptions Options = new() { Converters = { new JsonStringEnumConverter() } };

        private readonly PermissionSettings _settings;
        private bool _unlocked;

        internal PermissionManager(string path)
        {
            _settings = File.Exists(path)
                ? JsonSerializer.Deserialize<PermissionSettings>(File.ReadAllText(path), Options) ?? new PermissionSettings()
                : new PermissionSettings();

            // A member of the local Administrators group needs no password in WindowsUser mode.
            if (Mode == PermissionMode.WindowsUser)
            {
                using var identity = WindowsIdentity.GetCurrent();
                if (new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator))
                    Unlock(identity.Name);
            }
        }

        public static PermissionManager Instance => _instance.Value;

        public PermissionMode Mode => _settings.Mode;

        /// <summary>The unlocked user's name; null while locked and in GlobalPassword mode.</summary>
        public string? CurrentUserName { get; private set; }

        /// <summary>
        /// Checks the password (and in AppUsers mode the user name, compared case-insensitively). A
        /// wrong or empty entry gives false and unlocks nothing.
        /// </summary>
        public bool TryUnlock(string? userName, string password)
        {
            switch (Mode)
            {
                case PermissionMode.Off:
                    return true;
                case PermissionMode.AppUsers:
                    var user = _settings.Users.FirstOrDefault(u => string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase));
                    if (user == null || !Matches(password, user.PasswordHash)) return false;
                    Unlock(user.UserName);
                    return true;
                default:
                    if (!Matches(password, _settings.PasswordHash)) return false;
                    using (var identity = Mode == PermissionMode.WindowsUser ? WindowsIdentity.GetCurrent() : null)
                        Unlock(identity?.Name);
                    return true;
            }
        }

        /// <summary>
        /// True when unlocked or when Mode is Off; otherwise asks for the login, in a prompt owned
        /// by the main window, and returns its result.
        /// </summary>
        public bool Demand(PermissionAction action)
        {
            if (_unlocked || Mode == PermissionMode.Off) return true;
            return new PermissionPromptDialog(action) { Owner = Application.Current.MainWindow }.ShowDialog() == true;
        }

        private void Unlock(string? userName)
        {
            _unlocked = true;
            CurrentUserName = userName;
        }

        /// <summary>The hash is the SHA-256 of the UTF-8 password in hex.</summary>
        private static bool Matches(string password, string? hash) =>
            !string.IsNullOrEmpty(password) && !string.IsNullOrEmpty(hash)
            && Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password))).Equals(hash, StringComparison.OrdinalIgnoreCase);

        private sealed class PermissionSettings
        {
            public PermissionMode Mode { get; set; }
            public string? PasswordHash { get; set; }
            public List<PermissionUser> Users { get; set; } = new();
        }

        private sealed class PermissionUser
        {
            public string UserName { get; set; } = "";
            public string? PasswordHash { get; set; }
        }
    }
}
