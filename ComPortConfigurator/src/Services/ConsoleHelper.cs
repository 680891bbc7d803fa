using System;
using System.Runtime.InteropServices;

namespace ComPortConfigurator.Services
{
    /// <summary>
    /// The program is a Windows GUI application, so command-line mode borrows the console of the
    /// process that started it.
    /// </summary>
    public static class ConsoleHelper
    {
        private const int AttachParentProcess = -1;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AttachConsole(int processId);

        public static void Attach()
        {
            if (OperatingSystem.IsWindows())
                AttachConsole(AttachParentProcess);
        }

        public static void WriteError(string message) => Console.Error.WriteLine(message);
    }
}
