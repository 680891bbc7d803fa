/*
 * Entry point: it reads the screenshot options, runs the command-line path when the arguments ask
 * for it and screenshot capture is off, and otherwise starts the WPF App and returns its exit
 * code.
 */
using System;
using System.Windows;
using ComPortConfigurator.Services;

namespace ComPortConfigurator;

public static class Program
{
    [STAThread]
    public static int Main(string[] args)
    {
        ScreenshotCapture.TryParse(args);

        if (!ScreenshotCapture.Enabled && CliRunner.IsCli(args))
        {
            try
            {
                return CliRunner.Run(args);
            }
            catch (Exception ex)
            {
                // A console is attached only on this failure path, so the error text reaches the
                // caller, which gets exit code 1.
                ConsoleHelper.Attach();
                ConsoleHelper.WriteError("Unerwarteter Fehler: " + ex.Message);
                return 1;
            }
        }

        var app = new App();
        app.InitializeComponent();
        return app.Run();
    }
}
