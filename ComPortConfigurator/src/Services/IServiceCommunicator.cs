namespace ComPortConfigurator.Services
{
    /// <summary>
    /// NotInstalled is value 0, so an unassigned ServiceState reads as NotInstalled.
    /// </summary>
    public enum ServiceState
    {
        NotInstalled,
        Stopped,
        Running,
        Unknown
    }

    /// <summary>
    /// Outcome of a privileged service action. Lets the UI distinguish "the
    /// service is healthy" from "you do not have permission right now" from a
    /// genuine failure.
    /// </summary>
    public enum PrivilegedActionResult
    {
        /// <summary>
        /// Success is value 0 and is the default.
        /// </summary>
        Success,
        Failed,
        /// <summary>Service reached but denied; elevation is required for this action.</summary>
        ServiceUnavailableNeedsElevation
    }
}
