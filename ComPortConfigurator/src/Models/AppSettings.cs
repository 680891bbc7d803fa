using System.Collections.Generic;

namespace ComPortConfigurator.Models
{
    /// <summary>
    /// The contents of settings.json.
    /// </summary>
    public class AppSettings
    {
        public string Theme { get; set; } = "Light";
        /// <summary>"de", "en", or empty for the UI culture's language.</summary>
        public string Language { get; set; } = "";
        public int LogRetentionDays { get; set; } = 30;
        public bool StartMinimized { get; set; }
        public bool MinimizeToTray { get; set; }
        public List<Rule> Rules { get; set; } = new();
    }
}
