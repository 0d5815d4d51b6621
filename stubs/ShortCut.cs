// Stand-in for the maker's ControlLibrary (not available): .lnk shortcuts through the WScript.Shell COM object.
using System;

namespace ControlLibrary
{
    public class ShortCut
    {
        /// <summary>What the shortcut points to.</summary>
        public class Param
        {
            public enum Style
            {
                Normal,
                Minimized,
            }

            public string description;
            /// <summary>Null means the running program.</summary>
            public string targetPath;
            public string arguments;
            public string iconpath;
            public Style style;
        }

        /// <summary>Writes the shortcut file; failures are swallowed.</summary>
        public static void Create(string lnkPath, Param p)
        {
            try
            {
                Type type = Type.GetTypeFromProgID("WScript.Shell");
                if (type == null)
                {
                    return;
                }
                dynamic shell = Activator.CreateInstance(type);
                dynamic link = shell.CreateShortcut(lnkPath);
                link.TargetPath = p.targetPath ?? Environment.ProcessPath;
                if (p.arguments != null)
                {
                    link.Arguments = p.arguments;
                }
                if (p.description != null)
                {
                    link.Description = p.description;
                }
                if (p.iconpath != null)
                {
                    link.IconLocation = p.iconpath;
                }
                // WshShortcut.WindowStyle: 1 normal, 7 minimized (not active).
                link.WindowStyle = p.style == Param.Style.Minimized ? 7 : 1;
                link.Save();
            }
            catch (Exception)
            {
                // No WScript.Shell or the file cannot be written: no shortcut.
            }
        }
    }
}
