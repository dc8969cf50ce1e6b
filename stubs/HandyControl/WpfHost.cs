// Stand-in for HandyControl: a guard so that static calls (Growl, ThemeManager) work where WPF is
// absent, such as tests on Linux.
using System;
using System.Reflection;

namespace HandyControl
{
    internal static class WpfHost
    {
        /// <summary>
        /// True when PresentationFramework is loaded, which it is whenever a WPF Application exists.
        /// Callers check this before calling a method that touches a WPF type, since such a method
        /// fails to compile where WPF cannot be loaded.
        /// </summary>
        public static bool IsLoaded
        {
            get
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assembly.GetName().Name == "PresentationFramework")
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
