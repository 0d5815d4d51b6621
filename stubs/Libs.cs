// Stand-in for the maker's ControlLibrary (not available): value parsing, arguments, paths, culture and property-change helpers on .NET.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Resources;

namespace ControlLibrary
{
    public static class Libs
    {
        /// <summary>text as an int, or fallback where it does not parse.</summary>
        public static int CheckValue(string text, int fallback)
        {
            return int.TryParse(text, out int value) ? value : fallback;
        }

        /// <summary>text as a double, or fallback where it does not parse.</summary>
        public static double CheckValue(string text, double fallback)
        {
            return double.TryParse(text, out double value) ? value : fallback;
        }

        /// <summary>text as a bool, or fallback where it does not parse.</summary>
        public static bool CheckValue(string text, bool fallback)
        {
            return bool.TryParse(text, out bool value) ? value : fallback;
        }

        /// <summary>text, or fallback where text is null.</summary>
        public static string CheckValue(string text, string fallback)
        {
            return text ?? fallback;
        }

        /// <summary>text (#AARRGGBB, as Color.ToString writes it) as a Color, or fallback where it does not convert.</summary>
        public static Color CheckValue(string text, Color fallback)
        {
            if (string.IsNullOrEmpty(text))
            {
                return fallback;
            }
            try
            {
                return ColorConverter.ConvertFromString(text) is Color color ? color : fallback;
            }
            catch (Exception e) when (e is FormatException || e is InvalidOperationException || e is ArgumentException)
            {
                // Malformed hex, tokens or context colours are each reported by a different exception.
                return fallback;
            }
        }

        /// <summary>
        /// The arguments as a list. A first argument starting with url (a protocol activation) has
        /// url taken off and its rest split on spaces. cmd is the whole line.
        /// </summary>
        public static List<string> ArgumentSplit(string[] args, string url, out string cmd)
        {
            List<string> list = new List<string>();
            if (args == null)
            {
                cmd = string.Empty;
                return list;
            }
            cmd = string.Join(" ", args);
            for (int i = 0; i < args.Length; i++)
            {
                if (i == 0 && !string.IsNullOrEmpty(url) && args[i].StartsWith(url, StringComparison.OrdinalIgnoreCase))
                {
                    // A URI carries spaces as %20, so the rest is unescaped before splitting.
                    string rest = Uri.UnescapeDataString(args[i].Substring(url.Length));
                    list.AddRange(rest.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                }
                else
                {
                    list.Add(args[i]);
                }
            }
            return list;
        }

        /// <summary>
        /// True, with the package's LocalState folder in workDir, when exePath lies under a
        /// "WindowsApps" folder (a store install); else false and "".
        /// </summary>
        public static bool GetStoreLocal(string exePath, string familyName, out string workDir)
        {
            workDir = string.Empty;
            if (string.IsNullOrEmpty(exePath))
            {
                return false;
            }
            foreach (string segment in exePath.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (string.Equals(segment, "WindowsApps", StringComparison.OrdinalIgnoreCase))
                {
                    string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    workDir = Path.Combine(local, "Packages", familyName, "LocalState");
                    return true;
                }
            }
            return false;
        }

        /// <summary>Copies the WPF pack resource to file where file is missing.</summary>
        public static void CopyModuleIcon(string file, string packUri)
        {
            if (File.Exists(file))
            {
                return;
            }
            try
            {
                StreamResourceInfo info = Application.GetResourceStream(new Uri(packUri));
                if (info == null)
                {
                    return;
                }
                using (Stream source = info.Stream)
                using (FileStream target = File.Create(file))
                {
                    source.CopyTo(target);
                }
            }
            catch (IOException)
            {
                // Resource missing or file not writable: the icon is left uncopied.
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }

    public static class ColorCheck
    {
        /// <summary>The same alpha with each colour channel inverted.</summary>
        public static Color Inverted(Color c)
        {
            return Color.FromArgb(c.A, (byte)(255 - c.R), (byte)(255 - c.G), (byte)(255 - c.B));
        }
    }

    public static class AssemblyData
    {
        /// <summary>dir where it is not empty, else the assembly's folder.</summary>
        public static string GetFilePath(Assembly a, string dir)
        {
            if (!string.IsNullOrEmpty(dir))
            {
                return dir;
            }
            return string.IsNullOrEmpty(a.Location) ? AppContext.BaseDirectory : Path.GetDirectoryName(a.Location);
        }
    }

    public static class Lang
    {
        /// <summary>
        /// Makes the culture (name "" = the current UI culture) the UI culture of this thread and
        /// of new threads, and returns it.
        /// </summary>
        public static CultureInfo SetCultureInfo(string name)
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;
            if (!string.IsNullOrEmpty(name))
            {
                try
                {
                    culture = new CultureInfo(name);
                }
                catch (CultureNotFoundException)
                {
                    // A culture Windows does not have keeps the current one.
                }
            }
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            return culture;
        }
    }

    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Sets field and raises PropertyChanged when the value changes; true on a change.</summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            return true;
        }
    }
}
