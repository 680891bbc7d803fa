using System.Globalization;
using System.Windows;

namespace ComPortConfigurator.Services
{
    /// <summary>
    /// Localized strings from the application's resources (Resources/Strings.&lt;code&gt;.xaml).
    /// </summary>
    public static class Loc
    {
        /// <summary>
        /// The string with that key, formatted with args; the key itself where there is none, as in
        /// command-line mode, where no Application exists.
        /// </summary>
        public static string T(string key, params object?[] args)
        {
            if (Application.Current?.TryFindResource(key) is not string text) return key;
            return args.Length == 0 ? text : string.Format(CultureInfo.CurrentCulture, text, args);
        }
    }
}
