using System;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace ComPortConfigurator.Services
{
    public static class LocalizationManager
    {
        /// <summary>
        /// "de" or "en" from the settings is used as it is; anything else (empty means automatic)
        /// follows the UI culture: German gives "de", every other language "en".
        /// </summary>
        public static string DetectStartupCode(string? language)
        {
            if (language is "de" or "en") return language;
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de" ? "de" : "en";
        }

        /// <summary>
        /// Puts Resources/Strings.&lt;code&gt;.xaml into the application's merged dictionaries in
        /// place of the previous language.
        /// </summary>
        public static void ApplyLanguage(string code)
        {
            var dictionaries = Application.Current.Resources.MergedDictionaries;
            var previous = dictionaries.FirstOrDefault(d => d.Source?.OriginalString.Contains("Strings.") == true);
            if (previous != null) dictionaries.Remove(previous);
            dictionaries.Add(new ResourceDictionary
            {
                Source = new Uri($"/ComPortConfigurator;component/src/Resources/Strings.{code}.xaml", UriKind.Relative)
            });
        }
    }
}
