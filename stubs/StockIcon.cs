// Stand-in for the maker's ControlLibrary (not available): shell stock icons through shell32 SHGetStockIconInfo.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace ControlLibrary
{
    /// <summary>Shell stock icon identifiers (SHSTOCKICONID); only those used are listed.</summary>
    public enum StockIconIdentifier
    {
        Warning = 78,
    }

    public class StockIcon
    {
        private const uint SHGSI_ICON = 0x000000100;
        private const uint SHGSI_LARGEICON = 0x000000000;
        private const uint SHGSI_SMALLICON = 0x000000001;
        private const uint SHGSI_LINKOVERLAY = 0x000008000;
        private const uint SHGSI_SELECTED = 0x000010000;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHSTOCKICONINFO
        {
            public uint cbSize;
            public IntPtr hIcon;
            public int iSysImageIndex;
            public int iIcon;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szPath;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHGetStockIconInfo(StockIconIdentifier siid, uint uFlags, ref SHSTOCKICONINFO psii);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DestroyIcon(IntPtr hIcon);

        public StockIconIdentifier Identifier { get; set; }

        public bool Small { get; set; }

        public bool LinkOverlay { get; set; }

        public bool Selected { get; set; }

        /// <summary>The stock icon as a bitmap, or null when the shell cannot give it.</summary>
        public BitmapSource Bitmap
        {
            get
            {
                uint flags = SHGSI_ICON | (Small ? SHGSI_SMALLICON : SHGSI_LARGEICON);
                if (LinkOverlay)
                {
                    flags |= SHGSI_LINKOVERLAY;
                }
                if (Selected)
                {
                    flags |= SHGSI_SELECTED;
                }
                var info = new SHSTOCKICONINFO();
                info.cbSize = (uint)Marshal.SizeOf<SHSTOCKICONINFO>();
                if (SHGetStockIconInfo(Identifier, flags, ref info) < 0 || info.hIcon == IntPtr.Zero)
                {
                    return null;
                }
                try
                {
                    return Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    DestroyIcon(info.hIcon);
                }
            }
        }
    }
}
