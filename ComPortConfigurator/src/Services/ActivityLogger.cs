using System;
using System.IO;
using ComPortConfigurator.Models;

namespace ComPortConfigurator.Services
{
    /// <summary>
    /// Appends one line a message to today's file in the Logs folder; safe to call from any
    /// thread, as the crash handlers do.
    /// </summary>
    public class ActivityLogger
    {
        private static readonly Lazy<ActivityLogger> _instance = new(() => new ActivityLogger(LogFileManager.LogFolder));

        private readonly object _lock = new();
        private readonly string _folder;

        internal ActivityLogger(string folder)
        {
            _folder = folder;
        }

        public static ActivityLogger Instance => _instance.Value;

        public void LogInfo(string message) => Write(LogLevel.Info, message);

        public void LogWarning(string message) => Write(LogLevel.Warning, message);

        public void LogError(string message) => Write(LogLevel.Error, message);

        private void Write(LogLevel level, string message)
        {
            var now = DateTime.Now;
            lock (_lock)
            {
                Directory.CreateDirectory(_folder);
                File.AppendAllText(Path.Combine(_folder, $"{now:yyyy-MM-dd}.log"),
                    $"{now:yyyy-MM-dd HH:mm:ss} [{level}] {message}{Environment.NewLine}");
            }
        }
    }
}
