// Stand-in for HandyControl.Themes.ThemeManager and ApplicationTheme: switches the program between
// a light and a dark look.
//
// Setting ApplicationTheme puts two SolidColorBrush resources into Application.Current.Resources,
// which the views use through DynamicResource:
//     BackgroundBrush  ({DynamicResource BackgroundBrush})
//     ForegroundBrush  ({DynamicResource ForegroundBrush})
// and also sets Background and Foreground of every open window. With no application running it
// only stores the value.
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace HandyControl.Themes
{
    public enum ApplicationTheme
    {
        Light,
        Dark
    }

    public class ThemeManager
    {
        public static ThemeManager Current { get; } = new ThemeManager();

        private ApplicationTheme applicationTheme = ApplicationTheme.Light;

        public ApplicationTheme ApplicationTheme
        {
            get { return applicationTheme; }
            set
            {
                applicationTheme = value;
                // Checked first so that no WPF type is touched where WPF cannot be loaded.
                if (WpfHost.IsLoaded)
                {
                    Apply(value);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Apply(ApplicationTheme theme)
        {
            Application app = Application.Current;
            if (app == null)
            {
                return;
            }
            if (!app.Dispatcher.CheckAccess())
            {
                app.Dispatcher.BeginInvoke(new Action(() => Apply(theme)));
                return;
            }

            bool dark = theme == ApplicationTheme.Dark;
            var background = new SolidColorBrush(dark ? Color.FromRgb(0x1E, 0x1E, 0x1E) : Colors.White);
            var foreground = new SolidColorBrush(dark ? Color.FromRgb(0xF0, 0xF0, 0xF0) : Color.FromRgb(0x21, 0x21, 0x21));
            background.Freeze();
            foreground.Freeze();

            app.Resources["BackgroundBrush"] = background;
            app.Resources["ForegroundBrush"] = foreground;
            foreach (Window window in app.Windows)
            {
                window.Background = background;
                window.Foreground = foreground;
            }
        }
    }
}
