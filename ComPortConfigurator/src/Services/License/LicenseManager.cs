namespace ComPortConfigurator.Services.License
{
    public class LicenseManager
    {
        public static LicenseManager Instance { get; } = new();

        /// <summary>
        /// The tier in force. Nothing in the program activates a licence, so it is Trial.
        /// </summary>
        public string StatusText => LicenseTier.Trial.ToString();
    }
}
