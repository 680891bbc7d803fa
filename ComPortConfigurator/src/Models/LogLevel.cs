/*
 * Defines three severity values, Info, Warning and Error, in ascending order.
 */
using System.Collections.Concurrent;

namespace ComPortConfigurator.Models
{
    public enum LogLevel
    {
        Info,
        Warning,
        Error
    }
}
