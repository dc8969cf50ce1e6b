// Stand-in for HandyControl.Controls.NotifyIcon: the window's tray icon, handed on to
// System.Windows.Forms.NotifyIcon. The element itself takes no space in the window.
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows;
using HandyControl.Data;
using Forms = System.Windows.Forms;

namespace HandyControl.Controls
{
    public class NotifyIcon : FrameworkElement
    {
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            nameof(Click), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NotifyIcon));

        private Forms.NotifyIcon icon;

        public NotifyIcon()
        {
            Visibility = Visibility.Collapsed;
            Loaded += (sender, e) => OpenIcon();
            Unloaded += (sender, e) => CloseIcon();
            Dispatcher.ShutdownStarted += (sender, e) => CloseIcon();
        }

        /// <summary>
        /// Raised when the tray icon is clicked with the left mouse button.
        /// </summary>
        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        /// <summary>
        /// Shows a balloon tip on the tray icon. Callable from any thread.
        /// </summary>
        public void ShowBalloonTip(string title, string content, NotifyIconInfoType infoType)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => ShowBalloonTip(title, content, infoType)));
                return;
            }
            // WinForms refuses an empty balloon text.
            if (icon != null && !string.IsNullOrEmpty(content))
            {
                icon.ShowBalloonTip(3000, title, content, (Forms.ToolTipIcon)infoType);
            }
        }

        private void OpenIcon()
        {
            if (icon != null)
            {
                return;
            }
            string text = Window.GetWindow(this)?.Title;
            if (string.IsNullOrEmpty(text))
            {
                text = Assembly.GetEntryAssembly()?.GetName().Name ?? string.Empty;
            }

            icon = new Forms.NotifyIcon
            {
                Icon = ApplicationIcon(),
                // The tray tooltip has a length limit.
                Text = text.Length > 63 ? text.Substring(0, 63) : text,
                Visible = true
            };
            icon.MouseClick += (sender, e) =>
            {
                if (e.Button == Forms.MouseButtons.Left)
                {
                    RaiseEvent(new RoutedEventArgs(ClickEvent, this));
                }
            };
        }

        private void CloseIcon()
        {
            if (icon != null)
            {
                icon.Visible = false;
                icon.Dispose();
                icon = null;
            }
        }

        /// <summary>
        /// The icon of the program's executable, or the standard application icon.
        /// </summary>
        private static Icon ApplicationIcon()
        {
            string path = Environment.ProcessPath;
            if (path != null && File.Exists(path))
            {
                return Icon.ExtractAssociatedIcon(path) ?? SystemIcons.Application;
            }
            return SystemIcons.Application;
        }
    }
}
