// Stand-in for the maker's ControlLibrary (not available): message boxes and timed popup tips through WPF.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace ControlLibrary
{
    public static class MsgBox
    {
        /// <summary>A WPF message box owned by the window.</summary>
        public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            return MessageBox.Show(owner, text, caption, button, image);
        }

        /// <summary>A tip in the system tooltip colours, closed after ms milliseconds.</summary>
        public static void PopupTip(UIElement target, string text, PlacementMode placement, int ms, int fontSize)
        {
            PopupTip(target, text, SystemColors.InfoTextColor, SystemColors.InfoColor, placement, ms, fontSize);
        }

        /// <summary>A tip in the given colours, closed after ms milliseconds.</summary>
        public static void PopupTip(UIElement target, string text, Color foreground, Color background, PlacementMode placement, int ms, int fontSize)
        {
            TextBlock block = new TextBlock
            {
                Text = text,
                FontSize = fontSize,
                Foreground = new SolidColorBrush(foreground),
                Margin = new Thickness(6, 3, 6, 3),
            };
            Border border = new Border
            {
                Child = block,
                Background = new SolidColorBrush(background),
                BorderBrush = new SolidColorBrush(foreground),
                BorderThickness = new Thickness(1),
            };
            Popup popup = new Popup
            {
                Child = border,
                PlacementTarget = target,
                Placement = placement,
                AllowsTransparency = true,
                StaysOpen = true,
            };
            popup.IsOpen = true;

            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(ms) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                popup.IsOpen = false;
            };
            timer.Start();
        }
    }
}
