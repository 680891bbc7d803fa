using System;
using System.IO;

namespace ComPortConfigurator.Services
{
    /// <summary>
    /// The log files in the Logs folder beside settings.json.
    /// </summary>
    public class LogFileManager
    {
        private static readonly Lazy<LogFileManager> _instance = new(() => new LogFileManager(LogFolder));

        private readonly string _folder;

        internal LogFileManager(string folder)
        {
            _folder = folder;
        }

        public static LogFileManager Instance => _instance.Value;

        public static string LogFolder => Path.Combine(ConfigurationManager.AppDataFolder, "Logs");

        /// <summary>
        /// Deletes the *.log files last written more than <paramref name="days"/> days ago.
        /// </summary>
        public void CleanupOldLogs(int days)
        {
            if (!Directory.Exists(_folder)) return;
            var cutoff = DateTime.Now.AddDays(-days);
            foreach (var file in Directory.GetFiles(_folder, "*.log"))
            {
                if (File.GetLastWriteTime(file) < cutoff)
                    File.Delete(file);
            }
        }
    }
}
