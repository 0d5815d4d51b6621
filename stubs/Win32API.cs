// Stand-in for the maker's ControlLibrary (not available): window placement, system menu and monitor work areas through user32.
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ControlLibrary
{
    public static class Win32API
    {
        public const int WM_SYSCOMMAND = 0x0112;
        public const int SC_MOVE = 0xF010;

        private const int SC_KEYMENU = 0xF100;
        private const int SC_MOUSEMENU = 0xF090;
        private const int WM_NCRBUTTONDOWN = 0x00A4;
        private const int WM_NCRBUTTONUP = 0x00A5;
        private const int HTCAPTION = 2;
        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOZORDER = 0x0004;
        private const int SWP_NOACTIVATE = 0x0010;
        private const int SW_RESTORE = 9;
        private const int SW_SHOWMAXIMIZED = 3;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, int flags);

        /// <summary>Shows the caller's own menu in place of the window's system menu.</summary>
        public static void SystemMenu(Action show, int msg, IntPtr wParam, ref bool handled)
        {
            // Without a menu of its own the message goes on, and Windows shows its system menu.
            if (show == null)
            {
                return;
            }
            long command = wParam.ToInt64() & 0xFFF0;
            bool keyOrMouse = msg == WM_SYSCOMMAND && (command == SC_KEYMENU || command == SC_MOUSEMENU);
            bool caption = (msg == WM_NCRBUTTONDOWN || msg == WM_NCRBUTTONUP) && wParam.ToInt64() == HTCAPTION;
            if (!keyOrMouse && !caption)
            {
                return;
            }
            // A right click on the caption is swallowed on button down and shows the menu on
            // button up, as Windows does, so the menu opens once.
            if (msg != WM_NCRBUTTONDOWN)
            {
                show();
            }
            handled = true;
        }

        /// <summary>Moves the rectangle (pixels), keeping its size, into the work area of the nearest monitor.</summary>
        public static void CheckScreen(ref int left, ref int top, ref int right, ref int bottom)
        {
            NativeMethods.RECT rect = new NativeMethods.RECT { Left = left, Top = top, Right = right, Bottom = bottom };
            IntPtr monitor = NativeMethods.MonitorFromRect(ref rect, NativeMethods.MONITOR_DEFAULTTONEAREST);
            if (!NativeMethods.TryGetMonitorInfo(monitor, out NativeMethods.MONITORINFO info))
            {
                return;
            }
            NativeMethods.RECT work = info.rcWork;
            int width = right - left;
            int height = bottom - top;
            if (work.Right < left + width)
            {
                left = work.Right - width;
            }
            if (left < work.Left)
            {
                left = work.Left;
            }
            if (work.Bottom < top + height)
            {
                top = work.Bottom - height;
            }
            if (top < work.Top)
            {
                top = work.Top;
            }
            right = left + width;
            bottom = top + height;
        }

        /// <summary>Centres the window in the work area of its monitor.</summary>
        public static void CenterScreen(IntPtr hwnd)
        {
            if (!NativeMethods.GetWindowRect(hwnd, out NativeMethods.RECT rect))
            {
                return;
            }
            IntPtr monitor = NativeMethods.MonitorFromWindow(hwnd, NativeMethods.MONITOR_DEFAULTTONEAREST);
            if (!NativeMethods.TryGetMonitorInfo(monitor, out NativeMethods.MONITORINFO info))
            {
                return;
            }
            NativeMethods.RECT work = info.rcWork;
            int x = work.Left + (work.Right - work.Left - (rect.Right - rect.Left)) / 2;
            int y = work.Top + (work.Bottom - work.Top - (rect.Bottom - rect.Top)) / 2;
            SetWindowPos(hwnd, IntPtr.Zero, x, y, 0, 0, SWP_NOSIZE | SWP_NOZORDER | SWP_NOACTIVATE);
        }

        /// <summary>Brings the window to the front even while another process has the focus.</summary>
        public static void SetForceForegroundWindow(IntPtr hwnd)
        {
            if (NativeMethods.IsIconic(hwnd))
            {
                NativeMethods.ShowWindow(hwnd, SW_RESTORE);
            }
            IntPtr foreground = NativeMethods.GetForegroundWindow();
            uint foreThread = NativeMethods.GetWindowThreadProcessId(foreground, out uint _);
            uint thisThread = NativeMethods.GetCurrentThreadId();
            bool attached = false;
            if (foreground != IntPtr.Zero && foreThread != thisThread)
            {
                attached = NativeMethods.AttachThreadInput(thisThread, foreThread, true);
            }
            NativeMethods.BringWindowToTop(hwnd);
            NativeMethods.SetForegroundWindow(hwnd);
            if (attached)
            {
                NativeMethods.AttachThreadInput(thisThread, foreThread, false);
            }
        }

        /// <summary>
        /// The window's placement as "length,flags,showCmd,minX,minY,maxX,maxY,left,top,right,bottom";
        /// "" when the window has no handle.
        /// </summary>
        public static string GetWindowPosition(Window w, string s = "")
        {
            // s is unused: every caller passes "", and no other meaning can be read from the calls.
            IntPtr hwnd = new WindowInteropHelper(w).Handle;
            if (hwnd == IntPtr.Zero)
            {
                return "";
            }
            NativeMethods.WINDOWPLACEMENT wp = new NativeMethods.WINDOWPLACEMENT();
            wp.length = Marshal.SizeOf<NativeMethods.WINDOWPLACEMENT>();
            if (!NativeMethods.GetWindowPlacement(hwnd, ref wp))
            {
                return "";
            }
            // rcNormalPosition is in workspace coordinates, which differ from screen coordinates
            // when the taskbar is on the left or top. Readers take left/top as screen pixels, so
            // while the window is in its normal state its screen rectangle is written instead.
            if (!NativeMethods.IsIconic(hwnd) && !NativeMethods.IsZoomed(hwnd)
                && NativeMethods.GetWindowRect(hwnd, out NativeMethods.RECT rect))
            {
                wp.rcNormalPosition = rect;
            }
            int[] values =
            {
                wp.length, wp.flags, wp.showCmd,
                wp.ptMinPosition.X, wp.ptMinPosition.Y, wp.ptMaxPosition.X, wp.ptMaxPosition.Y,
                wp.rcNormalPosition.Left, wp.rcNormalPosition.Top, wp.rcNormalPosition.Right, wp.rcNormalPosition.Bottom,
            };
            string[] texts = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                texts[i] = values[i].ToString(CultureInfo.InvariantCulture);
            }
            return string.Join(",", texts);
        }

        /// <summary>
        /// Restores a placement written by GetWindowPosition. An empty or malformed string leaves
        /// the window where it is.
        /// </summary>
        public static void SetWindowPosition(string data, Window w, bool setSize = false, bool checkScreen = true)
        {
            IntPtr hwnd = new WindowInteropHelper(w).Handle;
            if (hwnd == IntPtr.Zero || string.IsNullOrEmpty(data))
            {
                return;
            }
            string[] texts = data.Split(',');
            if (texts.Length != 11)
            {
                return;
            }
            int[] values = new int[texts.Length];
            for (int i = 0; i < texts.Length; i++)
            {
                if (!int.TryParse(texts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out values[i]))
                {
                    return;
                }
            }
            int left = values[7];
            int top = values[8];
            int right = values[9];
            int bottom = values[10];
            int flags = SWP_NOZORDER | SWP_NOACTIVATE;
            if (!setSize)
            {
                if (!NativeMethods.GetWindowRect(hwnd, out NativeMethods.RECT current))
                {
                    return;
                }
                right = left + current.Right - current.Left;
                bottom = top + current.Bottom - current.Top;
                flags |= SWP_NOSIZE;
            }
            if (checkScreen)
            {
                CheckScreen(ref left, ref top, ref right, ref bottom);
            }
            SetWindowPos(hwnd, IntPtr.Zero, left, top, right - left, bottom - top, flags);
            // Only the position and a maximized state come back; a minimized window is shown normal.
            if (values[2] == SW_SHOWMAXIMIZED)
            {
                w.WindowState = WindowState.Maximized;
            }
        }
    }

    public static class DpiHelper
    {
        /// <summary>
        /// The work area (DIPs) of the monitor nearest to p (pixels), with that monitor's DPI put
        /// into dpi. Where Windows cannot tell, dpi is left as it was and SystemParameters.WorkArea
        /// is returned.
        /// </summary>
        public static Rect ScreenArea(Point p, ref DpiScale dpi)
        {
            NativeMethods.POINT point = new NativeMethods.POINT { X = (int)p.X, Y = (int)p.Y };
            IntPtr monitor = NativeMethods.MonitorFromPoint(point, NativeMethods.MONITOR_DEFAULTTONEAREST);
            if (!NativeMethods.TryGetMonitorInfo(monitor, out NativeMethods.MONITORINFO info))
            {
                return SystemParameters.WorkArea;
            }
            uint dpiX;
            uint dpiY;
            try
            {
                if (NativeMethods.GetDpiForMonitor(monitor, NativeMethods.MDT_EFFECTIVE_DPI, out dpiX, out dpiY) != 0
                    || dpiX == 0 || dpiY == 0)
                {
                    return SystemParameters.WorkArea;
                }
            }
            catch (DllNotFoundException)
            {
                return SystemParameters.WorkArea;
            }
            catch (EntryPointNotFoundException)
            {
                return SystemParameters.WorkArea;
            }
            dpi = new DpiScale(dpiX / 96.0, dpiY / 96.0);
            NativeMethods.RECT work = info.rcWork;
            return new Rect(work.Left / dpi.DpiScaleX, work.Top / dpi.DpiScaleY,
                (work.Right - work.Left) / dpi.DpiScaleX, (work.Bottom - work.Top) / dpi.DpiScaleY);
        }
    }

    internal static class NativeMethods
    {
        public const int MONITOR_DEFAULTTONEAREST = 2;
        public const int MDT_EFFECTIVE_DPI = 0;

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MONITORINFO
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public int dwFlags;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public POINT ptMinPosition;
            public POINT ptMaxPosition;
            public RECT rcNormalPosition;
        }

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromRect(ref RECT rect, int flags);

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromPoint(POINT pt, int flags);

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromWindow(IntPtr hwnd, int flags);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetMonitorInfo(IntPtr monitor, ref MONITORINFO info);

        [DllImport("shcore.dll")]
        public static extern int GetDpiForMonitor(IntPtr monitor, int dpiType, out uint dpiX, out uint dpiY);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(IntPtr hwnd, out RECT rect);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowPlacement(IntPtr hwnd, ref WINDOWPLACEMENT placement);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsIconic(IntPtr hwnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsZoomed(IntPtr hwnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShowWindow(IntPtr hwnd, int cmdShow);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hwnd, out uint processId);

        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentThreadId();

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool AttachThreadInput(uint attach, uint attachTo, [MarshalAs(UnmanagedType.Bool)] bool doAttach);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool BringWindowToTop(IntPtr hwnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hwnd);

        /// <summary>GetMonitorInfo with cbSize set; false where there is no monitor.</summary>
        public static bool TryGetMonitorInfo(IntPtr monitor, out MONITORINFO info)
        {
            info = new MONITORINFO();
            info.cbSize = Marshal.SizeOf<MONITORINFO>();
            return monitor != IntPtr.Zero && GetMonitorInfo(monitor, ref info);
        }
    }
}
