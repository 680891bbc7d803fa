/*
 * Lists three result values, Cancel, Ignore and Retry; Cancel is the default.
 */
using System.Windows;

namespace ComPortConfigurator.Views.Dialogs
{
    public enum DeviceInUseDialogResult
    {
        Cancel,
        Ignore,
        Retry
    }
}
