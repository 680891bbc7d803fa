/*
 * Any argument at all selects command-line mode. Run then attaches to the parent console and
 * answers "list" with the saved rules in priority order and exit code 0; any other first argument
 * gets the usage text and code 2.
 */
using System;
using System.Linq;

namespace ComPortConfigurator.Services
{
    /// <summary>
    /// Command-line mode. No resources exist here, so the texts are not localized.
    /// </summary>
    public static class CliRunner
    {
        /// <summary>
        /// Run reads args[0] without a length check, so it must only be called when this returns
        /// true.
        /// </summary>
        public static bool IsCli(string[] args) => args.Length > 0;

        public static int Run(string[] args)
        {
            ConsoleHelper.Attach();
            if (args[0] == "list")
            {
                foreach (var rule in ConfigurationManager.Instance.LoadSettings().Rules.OrderBy(r => r.Priority))
                {
                    // One tab-separated line per rule: priority, name, formatted device name,
                    // desired port, state. The test expects, for example, "1\tEins\tScanner +
                    // [COM]\tCOM3\taktiv".
                    Console.WriteLine($"{rule.Priority}\t{rule.Rulename}\t{rule.FormattedDeviceName}\t{rule.DesiredCom}\t"
                        + (rule.IsEnabled ? "aktiv" : "inaktiv"));
                }
                return 0;
            }

            ConsoleHelper.WriteError("Aufruf: ComPortConfigurator list | ComPortConfigurator --screenshot <datei.png>");
            return 2;
        }
    }
}
