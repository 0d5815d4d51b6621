// Stand-in for the maker's ControlLibrary (not available): a WPF button showing one of two bound images.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ControlLibrary
{
    /// <summary>
    /// Button whose content is an image bound to the DataContext's BtnCheckedSource
    /// (IsDisable false) or BtnNotCheckedSource (IsDisable true).
    /// </summary>
    public class ImageButton : Button
    {
        private readonly Image _image = new Image();
        private bool _isDisable;

        public ImageButton()
        {
            _image.Width = 24;
            _image.Height = 24;
            Content = _image;
            SetSource();
        }

        /// <summary>True collapses the button, false shows it.</summary>
        public bool IsCollapsed
        {
            get
            {
                return Visibility == Visibility.Collapsed;
            }
            set
            {
                Visibility = value ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>True shows BtnNotCheckedSource, false BtnCheckedSource.</summary>
        public bool IsDisable
        {
            get
            {
                return _isDisable;
            }
            set
            {
                _isDisable = value;
                SetSource();
            }
        }

        private void SetSource()
        {
            _image.SetBinding(Image.SourceProperty, new Binding(_isDisable ? "BtnNotCheckedSource" : "BtnCheckedSource"));
        }
    }
}
