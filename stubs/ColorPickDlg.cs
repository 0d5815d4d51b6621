// Stand-in for the maker's ControlLibrary (not available): a modeless ARGB colour picker built in code with WPF.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ControlLibrary
{
    /// <summary>A colour and its name, shown in a combo box by the name or, without one, by #AARRGGBB.</summary>
    public class ColorData
    {
        private readonly string _name;

        public ColorData(Color code, string name)
        {
            Code = code;
            _name = name;
        }

        public Color Code { get; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(_name) ? Code.ToString() : _name;
        }
    }

    public class EventColorPickerArgs : EventArgs
    {
        public FrameworkElement element;
        public Color color;
    }

    public delegate void EventColorPickerHandler(object sender, EventColorPickerArgs e);

    public class ColorPickDlg : Window
    {
        private readonly Slider[] _sliders = new Slider[4];
        private readonly TextBox _code = new TextBox { Margin = new Thickness(4), MinWidth = 90 };
        private readonly Rectangle _preview = new Rectangle { Width = 48, Height = 48, Margin = new Thickness(4), Stroke = Brushes.Gray };
        private FrameworkElement _element;
        private Color _color = Colors.Black;
        private bool _updating;

        /// <summary>Raised by OK with the element set by setData and the chosen colour.</summary>
        public event EventColorPickerHandler EventColorOK;

        public ColorPickDlg(Window owner)
        {
            Owner = owner;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            Grid grid = new Grid { Margin = new Thickness(8) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200) });
            string[] names = { "A", "R", "G", "B" };
            for (int i = 0; i < names.Length; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Label label = new Label { Content = names[i] };
                Grid.SetRow(label, i);
                grid.Children.Add(label);

                Slider slider = new Slider
                {
                    Minimum = 0,
                    Maximum = 255,
                    SmallChange = 1,
                    LargeChange = 16,
                    TickFrequency = 1,
                    IsSnapToTickEnabled = true,
                    VerticalAlignment = VerticalAlignment.Center,
                };
                slider.ValueChanged += Slider_ValueChanged;
                Grid.SetRow(slider, i);
                Grid.SetColumn(slider, 1);
                grid.Children.Add(slider);
                _sliders[i] = slider;
            }

            _code.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    ApplyCode();
                    e.Handled = true;
                }
            };
            _code.LostFocus += (s, e) => ApplyCode();

            StackPanel codeRow = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            codeRow.Children.Add(_preview);
            codeRow.Children.Add(_code);

            Button ok = new Button { Content = "OK", MinWidth = 70, Margin = new Thickness(4) };
            ok.Click += (s, e) =>
            {
                ApplyCode();
                EventColorOK?.Invoke(this, new EventColorPickerArgs { element = _element, color = _color });
                Close();
            };
            Button cancel = new Button { Content = "Cancel", MinWidth = 70, Margin = new Thickness(4), IsCancel = true };
            cancel.Click += (s, e) => Close();

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);

            StackPanel root = new StackPanel();
            root.Children.Add(grid);
            root.Children.Add(codeRow);
            root.Children.Add(buttons);
            Content = root;

            SetColor(_color);
        }

        /// <summary>Sets the target element, the window title and the colour; also retargets an open picker.</summary>
        public void setData(FrameworkElement element, string title, Color color)
        {
            _element = element;
            Title = title;
            SetColor(color);
        }

        private void SetColor(Color color)
        {
            _color = color;
            _updating = true;
            _sliders[0].Value = color.A;
            _sliders[1].Value = color.R;
            _sliders[2].Value = color.G;
            _sliders[3].Value = color.B;
            _updating = false;
            _code.Text = color.ToString();
            _preview.Fill = new SolidColorBrush(color);
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_updating)
            {
                return;
            }
            SetColor(Color.FromArgb((byte)_sliders[0].Value, (byte)_sliders[1].Value, (byte)_sliders[2].Value, (byte)_sliders[3].Value));
        }

        // A valid code in the text box becomes the colour; an invalid one is replaced by the current code.
        private void ApplyCode()
        {
            SetColor(Libs.CheckValue(_code.Text, _color));
        }
    }
}
