using System;

using System.ComponentModel;

namespace ComPortConfigurator.Models
{
    public class Rule : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public string Rulename { get; set; } = "";
        /// <summary>
        /// Only IsEnabled raises PropertyChanged; setting Priority or the other properties does not
        /// notify bindings.
        /// </summary>
        public int Priority { get; set; }
        
        private bool _isEnabled = true;
        public bool IsEnabled 
        {
            get => _isEnabled;
            set 
            {
                // Raises the event only on a real change, so setting the same value twice does not
                // notify.
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    OnPropertyChanged(nameof(IsEnabled));
                }
            }
        }
        
        public string VID { get; set; } = "";
        public string PID { get; set; } = "";
        public string SerialNumber { get; set; } = "";
        public string DeviceName { get; set; } = "";
        public string DeviceNameFormat { get; set; } = "Devicename + [COM]"; // Default format
        public string DesiredCom { get; set; } = "";
        public bool ReservePort { get; set; }
        public string MatchBy { get; set; } = "VID + PID";
        public string Description { get; set; } = "";

        /// <summary>
        /// Example: DeviceName "Scanner" with the default format gives "Scanner + [COM]". An empty
        /// format returns DeviceName. An empty DeviceName leaves the literal "Devicename". The
        /// Replace is case-sensitive.
        /// </summary>
        public string FormattedDeviceName 
        {
            get 
            {
                if (string.IsNullOrEmpty(DeviceNameFormat)) return DeviceName;
                string result = DeviceNameFormat;
                
                // If we have a Devicename, replace it.
                if (!string.IsNullOrEmpty(DeviceName)) 
                    result = result.Replace("Devicename", DeviceName);
                
                // If [COM] still exists (or as a fallback), we don't know it here.
                // Currently we don't pass the actual found COM here.
                // Let's just keep the literal [COM] if it can't be replaced.
                return result;
            }
        }
    }
}
