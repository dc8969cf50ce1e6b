// Stand-in for HandyControl.Controls.Growl: short messages shown in a small window that closes by
// itself. Callable from any thread; does nothing when no WPF application is running.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace HandyControl.Controls
{
    public static class Growl
    {
        // The token picks a Growl panel in HandyControl; here every message goes to the same place.
        public static void Success(string message) => Show(message, GrowlKind.Success);
        public static void Success(string message, string token) => Show(message, GrowlKind.Success);
        public static void Info(string message) => Show(message, GrowlKind.Info);
        public static void Info(string message, string token) => Show(message, GrowlKind.Info);
        public static void Warning(string message) => Show(message, GrowlKind.Warning);
        public static void Warning(string message, string token) => Show(message, GrowlKind.Warning);
        public static void Error(string message) => Show(message, GrowlKind.Error);
        public static void Error(string message, string token) => Show(message, GrowlKind.Error);

        private static void Show(string message, GrowlKind kind)
        {
            // This method touches no WPF type, so it runs where WPF cannot be loaded.
            if (WpfHost.IsLoaded)
            {
                GrowlWindow.Post(message, kind);
            }
        }
    }

    internal enum GrowlKind
    {
        Success,
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// The WPF half of Growl: a borderless, top-most window at the bottom right of the work area
    /// that does not take focus and closes after a few seconds. Open messages stack upwards.
    /// </summary>
    internal static class GrowlWindow
    {
        private static readonly TimeSpan ShowTime = TimeSpan.FromSeconds(4);

        // Only touched on the UI thread.
        private static readonly List<Window> open = new List<Window>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Post(string message, GrowlKind kind)
        {
            Application app = Application.Current;
            if (app == null)
            {
                return;
            }
            app.Dispatcher.BeginInvoke(new Action(() => Open(message, kind)));
        }

        private static void Open(string message, GrowlKind kind)
        {
            var content = new Border
            {
                Padding = new Thickness(14, 10, 14, 10),
                Child = new TextBlock
                {
                    Text = message,
                    TextWrapping = TextWrapping.Wrap,
                    MaxWidth = 320,
                    Foreground = Brushes.White
                }
            };
            content.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            Rect area = SystemParameters.WorkArea;
            double bottom = area.Bottom - 10;
            foreach (Window other in open)
            {
                bottom -= other.ActualHeight + 8;
            }

            var window = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.Manual,
                Topmost = true,
                ShowInTaskbar = false,
                ShowActivated = false,
                Background = new SolidColorBrush(ColorOf(kind)),
                Content = content,
                Left = area.Right - 10 - content.DesiredSize.Width,
                Top = bottom - content.DesiredSize.Height
            };

            var timer = new DispatcherTimer { Interval = ShowTime };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                window.Close();
            };
            window.Closed += (sender, e) => open.Remove(window);

            open.Add(window);
            window.Show();
            timer.Start();
        }

        private static Color ColorOf(GrowlKind kind)
        {
            switch (kind)
            {
                case GrowlKind.Success:
                    return Color.FromRgb(0x2D, 0xA4, 0x4E);
                case GrowlKind.Warning:
                    return Color.FromRgb(0xD4, 0x8A, 0x06);
                case GrowlKind.Error:
                    return Color.FromRgb(0xD9, 0x30, 0x25);
                default:
                    return Color.FromRgb(0x1F, 0x7A, 0xE0);
            }
        }
    }
}
