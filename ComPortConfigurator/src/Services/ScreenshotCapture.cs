using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ComPortConfigurator.Services
{
    /// <summary>
    /// Screenshot mode (--screenshot &lt;file.png&gt;): the main window is saved as a PNG once it has
    /// rendered, then the application shuts down.
    /// </summary>
    public static class ScreenshotCapture
    {
        private static string? _path;

        public static bool Enabled => _path != null;

        public static void TryParse(string[] args)
        {
            int index = Array.IndexOf(args, "--screenshot");
            if (index >= 0 && index + 1 < args.Length)
                _path = Path.GetFullPath(args[index + 1]);
        }

        /// <summary>
        /// A fixed size and position, so that every screenshot looks alike.
        /// </summary>
        public static void PrepareMainWindow(Window window)
        {
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.SizeToContent = SizeToContent.Manual;
            window.WindowState = WindowState.Normal;
            window.Left = 0;
            window.Top = 0;
            window.Width = 1100;
            window.Height = 650;
        }

        public static void Hook(Application app, Window window)
        {
            // ContentRendered comes after the first frame; ApplicationIdle waits for the layout and
            // data binding that follow it.
            window.ContentRendered += (_, _) => window.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, () =>
            {
                // The window's first visual is its client area, background included.
                var root = (FrameworkElement)VisualTreeHelper.GetChild(window, 0);
                var dpi = VisualTreeHelper.GetDpi(window);
                var bitmap = new RenderTargetBitmap((int)Math.Ceiling(root.ActualWidth * dpi.DpiScaleX),
                    (int)Math.Ceiling(root.ActualHeight * dpi.DpiScaleY), dpi.PixelsPerInchX, dpi.PixelsPerInchY, PixelFormats.Pbgra32);
                bitmap.Render(root);
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                using (var stream = File.Create(_path!))
                    encoder.Save(stream);
                app.Shutdown();
            });
        }
    }
}
