/*
 * Reads and writes AppSettings as indented JSON at one file path per instance. The shared Instance
 * uses settings.json in the ComPortConfigurator folder under the user's application data folder;
 * tests build their own instances with any path through the internal constructor.
 */
using System;
using System.IO;
using System.Text.Json;
using ComPortConfigurator.Models;

namespace ComPortConfigurator.Services
{
    /// <summary>
    /// Reads and writes the settings file settings.json in %APPDATA%\ComPortConfigurator.
    /// </summary>
    public class ConfigurationManager
    {
        private static readonly Lazy<ConfigurationManager> _instance =
            new(() => new ConfigurationManager(Path.Combine(AppDataFolder, "settings.json")));
        /// <summary>
        /// The same options are used for reading, where WriteIndented has no effect.
        /// </summary>
        private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };

        private readonly string _path;

        internal ConfigurationManager(string path)
        {
            _path = path;
        }

        public static ConfigurationManager Instance => _instance.Value;

        public static string AppDataFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ComPortConfigurator");

        /// <summary>
        /// A missing file gives the defaults; an unreadable one throws.
        /// </summary>
        public AppSettings LoadSettings()
        {
            // A file containing only the JSON literal null deserializes to null, which also falls
            // back to the defaults. Properties missing from the file keep their initializer
            // values.
            if (!File.Exists(_path)) return new AppSettings();
            return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(_path), Options) ?? new AppSettings();
        }

        public void SaveSettings(AppSettings settings)
        {
            // File.WriteAllText does not create folders, so without this the first save into a
            // fresh folder would fail.
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            File.WriteAllText(_path, JsonSerializer.Serialize(settings, Options));
        }
    }
}
