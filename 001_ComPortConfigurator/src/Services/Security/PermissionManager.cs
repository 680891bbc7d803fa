using System.Security.Principal;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using ComPortConfigurator.Models;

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
}
