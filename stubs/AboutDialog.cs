// Stand-in for the maker's ControlLibrary (not available): version data and a version dialog built in code with WPF.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;

namespace ControlLibrary
{
    public class VersionInfo
    {
        public VersionInfo(Assembly a)
        {
            Version version = a.GetName().Version ?? new Version(0, 0, 0);
            int build = Math.Max(0, version.Build);
            VersionStr = $"{version.Major}.{version.Minor}.{build}";
            VersionNum = version.Major * 10000 + version.Minor * 100 + build;
        }

        /// <summary>"major.minor.build" of the assembly's version.</summary>
        public string VersionStr { get; }

        /// <summary>The version as major*10000 + minor*100 + build.</summary>
        public int VersionNum { get; }

        public string Title { get; set; } = string.Empty;
        public string VectorUrl { get; set; } = string.Empty;
        public string Copyright { get; set; } = string.Empty;
        public ImageSource IconImage { get; set; }
    }

    public class AboutDialog : Window
    {
        public AboutDialog(VersionInfo info)
        {
            Title = info.Title;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            StackPanel text = new StackPanel { Margin = new Thickness(12, 0, 0, 0) };
            text.Children.Add(new TextBlock { Text = info.Title, FontWeight = FontWeights.Bold });
            text.Children.Add(new TextBlock { Text = info.Copyright, Margin = new Thickness(0, 4, 0, 0) });
            TextBlock link = new TextBlock { Margin = new Thickness(0, 4, 0, 0) };
            if (Uri.TryCreate(info.VectorUrl, UriKind.Absolute, out Uri uri))
            {
                Hyperlink hyperlink = new Hyperlink(new Run(info.VectorUrl)) { NavigateUri = uri };
                hyperlink.RequestNavigate += (s, e) =>
                {
                    OpenBrowser(e.Uri.AbsoluteUri);
                    e.Handled = true;
                };
                link.Inlines.Add(hyperlink);
            }
            else
            {
                link.Text = info.VectorUrl;
            }
            text.Children.Add(link);

            StackPanel top = new StackPanel { Orientation = Orientation.Horizontal };
            top.Children.Add(new Image { Source = info.IconImage, Width = 48, Height = 48, VerticalAlignment = VerticalAlignment.Top });
            top.Children.Add(text);

            Button ok = new Button
            {
                Content = "OK",
                MinWidth = 80,
                Margin = new Thickness(0, 12, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                IsDefault = true,
                IsCancel = true,
            };
            ok.Click += (s, e) => Close();

            StackPanel root = new StackPanel { Margin = new Thickness(12) };
            root.Children.Add(top);
            root.Children.Add(ok);
            Content = root;
        }

        /// <summary>Shows the dialog modally, owned by the window handle.</summary>
        public void Show3(IntPtr owner)
        {
            new WindowInteropHelper(this).Owner = owner;
            ShowDialog();
        }

        // Opens the URL in the default browser; where no browser is registered nothing happens.
        private static void OpenBrowser(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Win32Exception)
            {
            }
        }
    }
}
