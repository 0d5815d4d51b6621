// Stand-in for the maker's NotifyIconMsg library (not available): tray icon through Windows Forms NotifyIcon with a WPF menu.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using Forms = System.Windows.Forms;

namespace NotifyIconMsg
{
    public enum ToolTipIconEx
    {
        None,
        Info,
        Warning,
        Error,
    }

    public class NotifyIconEx : IDisposable
    {
        // Longest tooltip text Windows Forms NotifyIcon accepts.
        private const int MaxText = 127;

        private readonly Forms.NotifyIcon _icon = new Forms.NotifyIcon();

        public NotifyIconEx(Uri icon, string text, ContextMenu menu)
        {
            var info = Application.GetResourceStream(icon);
            if (info != null)
            {
                using (Stream stream = info.Stream)
                {
                    _icon.Icon = new System.Drawing.Icon(stream, Forms.SystemInformation.SmallIconSize);
                }
            }
            Text = text;
            ContextMenu = menu;
            _icon.MouseUp += Icon_MouseUp;
            _icon.Visible = true;
        }

        /// <summary>The WPF menu opened by a right click on the icon.</summary>
        public ContextMenu ContextMenu { get; set; }

        /// <summary>The icon's tooltip, cut to 127 characters.</summary>
        public string Text
        {
            get
            {
                return _icon.Text;
            }
            set
            {
                string s = value ?? string.Empty;
                _icon.Text = s.Length > MaxText ? s.Substring(0, MaxText) : s;
            }
        }

        public void ShowBalloonTip(int ms, string title, string text, ToolTipIconEx icon)
        {
            Forms.ToolTipIcon tip;
            switch (icon)
            {
                case ToolTipIconEx.Info:
                    tip = Forms.ToolTipIcon.Info;
                    break;
                case ToolTipIconEx.Warning:
                    tip = Forms.ToolTipIcon.Warning;
                    break;
                case ToolTipIconEx.Error:
                    tip = Forms.ToolTipIcon.Error;
                    break;
                default:
                    tip = Forms.ToolTipIcon.None;
                    break;
            }
            _icon.ShowBalloonTip(ms, title, text, tip);
        }

        public void Dispose()
        {
            _icon.Visible = false;
            _icon.Dispose();
        }

        private void Icon_MouseUp(object sender, Forms.MouseEventArgs e)
        {
            if (e.Button != Forms.MouseButtons.Right || ContextMenu == null)
            {
                return;
            }
            ContextMenu.Placement = PlacementMode.MousePoint;
            ContextMenu.IsOpen = true;
            // The menu's popup must be the foreground window, or a click elsewhere does not close it.
            if (PresentationSource.FromVisual(ContextMenu) is HwndSource source)
            {
                ControlLibrary.NativeMethods.SetForegroundWindow(source.Handle);
            }
        }
    }
}
