// Stand-in for the maker's ControlLibrary (not available): light/dark window colours from the Windows app theme setting.
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;

namespace ControlLibrary
{
    public class ColorTheme
    {
        private const int WM_SETTINGCHANGE = 0x001A;
        private const string PersonalizeKey = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";

        private bool _subscribe;
        private bool _paint;

        /// <summary>
        /// Gives the window the light or dark colours of the current app theme when paint is true,
        /// and remembers whether theme changes are followed (subscribe).
        /// </summary>
        public void Setup(Window w, bool mouseEffect, bool subscribe, bool paint)
        {
            // mouseEffect asks for a mouse hover effect of the maker's theming, which a stand-in
            // has not; it is unused.
            _subscribe = subscribe;
            _paint = paint;
            Apply(w);
        }

        /// <summary>
        /// On a WM_SETTINGCHANGE for "ImmersiveColorSet" the colours are applied again, and true is
        /// returned, if Setup subscribed; otherwise false.
        /// </summary>
        public bool CheckTheme(Window w, int msg, IntPtr lParam, bool dialog = false)
        {
            // dialog is unused: SettingDlg passes true, CommandDlg and MainWindow false, and the
            // colours applied do not differ between them here.
            if (msg != WM_SETTINGCHANGE || lParam == IntPtr.Zero || !_subscribe)
            {
                return false;
            }
            if (Marshal.PtrToStringUni(lParam) != "ImmersiveColorSet")
            {
                return false;
            }
            Apply(w);
            return true;
        }

        /// <summary>Hooks the maker's theming DLL, which a stand-in has not; does nothing.</summary>
        public static void DllHook(bool first, bool second)
        {
        }

        /// <summary>Frees the maker's theming DLL, which a stand-in has not; does nothing.</summary>
        public static void DllFree()
        {
        }

        private void Apply(Window w)
        {
            if (!_paint || w == null)
            {
                return;
            }
            bool light = IsLightTheme();
            SolidColorBrush background = new SolidColorBrush(light ? Color.FromArgb(0xFF, 0xF3, 0xF3, 0xF3) : Color.FromArgb(0xFF, 0x20, 0x20, 0x20));
            background.Freeze();
            w.Background = background;
            w.Foreground = light ? Brushes.Black : Brushes.White;
        }

        // AppsUseLightTheme is a DWORD, 0 for dark; where it is missing the theme is light.
        private static bool IsLightTheme()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(PersonalizeKey))
                {
                    object value = key?.GetValue("AppsUseLightTheme");
                    return !(value is int dword) || dword != 0;
                }
            }
            catch (SecurityException)
            {
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }
        }
    }
}
