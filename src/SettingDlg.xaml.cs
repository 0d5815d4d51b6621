/*
 * Edits the battery warning thresholds, display colours and voice options, previewing each change
 * on the main window and saving to Settings.Default only on OK. Thresholds and colours live in
 * working fields seeded from Settings.Default. The colour combos, the colour picker and the
 * threshold text box write into those fields, and Progress pushes them to MainWindow. CheckLevel
 * validates the single threshold text box against the other threshold and commits it, so it gates
 * mode switches, slider previews, colour previews and OK. Cancel, Escape and the close item put
 * the voice state back to the stored values.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Interop;
using ControlLibrary;
using BatteryCapa.Properties;

namespace BatteryCapa
{
    /// <summary>
    /// SettingDlg.xaml の相互作用ロジック
    /// </summary>
    public partial class SettingDlg : Window
    {
        /// <summary>
        /// The one non-modal colour picker; it is reset to null when it closes, so a label click
        /// either retargets the open picker or creates a new one.
        /// </summary>
        private ColorPickDlg _colorPick;
        /// <summary>
        /// False while code sets SelectedItem itself, so ColorCmb_SelectionChanged ignores those
        /// changes and only a user's pick updates a colour.
        /// </summary>
        private bool _selectChange;
        private ColorTheme _Theme = new ColorTheme();
        /// <summary>
        /// Read anew on each access; WindowInteropHelper gives zero until the native window exists,
        /// so it is used only from Loaded onward.
        /// </summary>
        private nint Handle { get { return new WindowInteropHelper(this).Handle; } }
        private ContextMenu SystemMenu { get { return Resources["systemMenu"] as ContextMenu; } }

        /// <summary>
        /// Working copies of the thresholds; only CheckLevel changes them, after validating, and OK
        /// saves them.
        /// </summary>
        private int minWarning = Settings.Default.MinLevel;
        private int maxWarning = Settings.Default.MaxLevel;
        /// <summary>
        /// Local copy of the speech recognition state; it is forced back to false when
        /// App.VListen.SetState fails.
        /// </summary>
        private bool Listen = App.VListen.Active;
        /// <summary>
        /// True while warLevel and warnColCmb edit the low threshold and WarningCL; false while
        /// they edit the high threshold and WarningCH.
        /// </summary>
        private bool LowMode = true;
        private Color RingColor = Settings.Default.RingColor;
        private Color WaveColor = Settings.Default.WaveColor;
        private Color TextColor = Settings.Default.TextColor;
        private Color WarningCL = Settings.Default.WarningCL;
        private Color WarningCH = Settings.Default.WarningCH;
        /// <summary>
        /// Shared ItemsSource of all four colour combos; it grows when UpdateCombo adds an unnamed
        /// entry for a custom colour, and that entry stays for the dialog's lifetime.
        /// </summary>
        private List<ColorData> _colorList = new List<ColorData>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SettingDlg(double progress)
        {
            InitializeComponent();
            Loaded += SettingDlg_Loaded;
            Title = Properties.Resources.Setting;

            // ウィンドウ移動
            MouseLeftButtonDown += (s, e) => { DragMove(); };
            // ウィンドウ位置確定
            SourceInitialized += (s, e) => { Win32API.SetWindowPosition(Settings.Default.SettingDlg, this, false, true); };
            // ウィンドウ位置保存
            Closing += (s, e) => { Settings.Default.SettingDlg = Win32API.GetWindowPosition(this, ""); };

            // 色一覧
            foreach (PropertyInfo pi in typeof(Colors).GetProperties())
            {
                if (pi.Name != "Transparent")
                {
                    // Colors properties are static, so GetValue takes a null target; each entry
                    // pairs the colour with its property name.
                    _colorList.Add(new ColorData((Color)pi.GetValue(null, null), pi.Name));
                }
            }
            
            // スライダー
            slider.Value = progress;

            // 音声出力ボタン
            App.VTalk.SetPopupMenu(speak, App.TalkList);
            // Anonymous object supplying the images the button shows when checked and unchecked.
            speak.DataContext = new
            {
                BtnCheckedSource = FindResource("VoiceOn"),
                BtnNotCheckedSource = FindResource("VoiceOff"),
            };
            // Hidden and disabled when speech output is unavailable; SetVoice then sets the
            // tooltip and look from the current Talk state.
            speak.IsCollapsed = !App.VTalk.Enable;
            speak.IsEnabled = App.VTalk.Enable;
            SetVoice();

            // 音声認識ボタン
            listen.DataContext = new
            {
                BtnCheckedSource = FindResource("MicOn"),
                BtnNotCheckedSource = FindResource("MicOff"),
            };
            // Same handling for the microphone button, driven by App.VListen.Enable and the local
            // Listen copy.
            listen.IsCollapsed = !App.VListen.Enable;
            listen.IsEnabled = App.VListen.Enable;
            SetListen();
        }

        private void SettingDlg_Loaded(object sender, RoutedEventArgs e)
        {
            // Theme setup and the message hook both need the native handle, so they run here
            // rather than in the constructor.
            _Theme.Setup(this, false, true, true);
            HwndSource.FromHwnd(Handle).AddHook(WndProc);

            // 警告値
            warLevel.Text = LowMode ? string.Format("{0}", minWarning) : string.Format("{0}", maxWarning);

            // ビジュアル
            Progress(Convert.ToInt32(slider.Value), minWarning, maxWarning);
        }

        private void Move_Click(object sender, RoutedEventArgs e)
        {
            // Sending SC_MOVE starts the keyboard-driven move, the same as the system menu's Move
            // item.
            Win32API.SendMessage(Handle, Win32API.WM_SYSCOMMAND, Win32API.SC_MOVE, IntPtr.Zero);
        }

        private void Version_Click(object sender, RoutedEventArgs e)
        {
            App.AboutDlg(Handle);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Routed through cancel so closing this way also restores the voice settings.
            CancelBtn_Click(sender, e);
        }

        /// <summary>
        /// Popup placement callback returning a single placement at the target's top-left corner,
        /// with the vertical axis as primary.
        /// </summary>
        public System.Windows.Controls.Primitives.CustomPopupPlacement[]
        placePopup(Size popupSize, Size targetSize, Point offset)
        {
            var placement = new System.Windows.Controls.Primitives.CustomPopupPlacement
            (new Point(0, 0), System.Windows.Controls.Primitives.PopupPrimaryAxis.Vertical);
            return new System.Windows.Controls.Primitives.CustomPopupPlacement[] { placement };
        }

        /// <summary>
        /// タイトルバー・コンテキストメニュー表示
        /// </summary>
        private void ShowContextMenu()
        {
            if (SystemMenu == null) return;
            SystemMenu.PlacementTarget = this;
            SystemMenu.IsOpen = true;
        }

        /// <summary>
        /// キー処理
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Alt+Space opens the window's own context menu in place of the system menu; the key
            // still goes through the switch below.
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.Space)
            {
                ShowContextMenu();
                e.Handled = true;
            }

            bool input = false;
            var focused = FocusManager.GetFocusedElement(this);
            // Exact type match, so N and M typed into a TextBox such as warLevel go into the text
            // instead of changing the tooltip size.
            if (focused?.GetType() == typeof(TextBox))
            {
                input = true;
            }
            switch (e.Key)
            {
                case Key.Escape:
                    CancelBtn_Click(this, new RoutedEventArgs());
                    e.Handled = true;
                    break;
                case Key.N:
                    // Changes the font size used by tooltips created later, in Level_Click and
                    // SetListen.
                    if (!input) Settings.Default.DlgTipSize++;
                    break;
                case Key.M:
                    if (!input) Settings.Default.DlgTipSize--;
                    break;
            }
            base.OnKeyDown(e);
        }

        private nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
        {
            // タイトルバー・コンテキストメニュー表示
            Win32API.SystemMenu(ShowContextMenu, msg, wParam, ref handled);

            // システムテーマに合わせて動的切り替え
            if (_Theme.CheckTheme(this, msg, lParam, true))
            {
                handled = true;
            }

            // Always zero; whether the message was consumed is reported through handled.
            return IntPtr.Zero;
        }

        private void ColorCmb_Loaded(object sender, RoutedEventArgs e)
        {
            ComboBox cmb = sender as ComboBox;
            if (cmb == null) return;

            // Cleared so that setting SelectedItem while loading does not run UpdateControl and a
            // preview.
            _selectChange = false;
            cmb.ItemsSource = _colorList;
            switch  (cmb.Name)
            {
                case "ringColCmb":
                    UpdateCombo(cmb, RingColor);
                    break;
                case "textColCmb":
                    UpdateCombo(cmb, TextColor);
                    break;
                case "waveColCmb":
                    UpdateCombo(cmb, WaveColor);
                    break;
                case "warnColCmb":
                    // The warning combo shows the colour of whichever threshold LowMode selects.
                    UpdateCombo(cmb, LowMode ? WarningCL : WarningCH);
                    break;
            }
            _selectChange = true;
        }

        private void UpdateCombo(ComboBox cmb, Color code)
        {
            // The first entry with the same ARGB wins; Aqua and Cyan share one value, for example,
            // so whichever comes first in the list is chosen.
            cmb.SelectedItem = _colorList.Find((s) => s.Code == code);
            if (cmb.SelectedItem != null) return;

            // 見つからない時は一時的に Code AARRGGBB の項目を作る
            _colorList.Add(new ColorData(code, ""));
            cmb.ItemsSource = null;
            cmb.ItemsSource = _colorList;
            // FindLast selects the entry just appended.
            cmb.SelectedItem = _colorList.FindLast((s) => s.Code == code);
        }

        private void UpdateControl(ComboBox cmb, Color code)
        {
            switch (cmb.Name)
            {
                case "ringColCmb":
                    RingColor = code;
                    break;
                case "textColCmb":
                    TextColor = code;
                    break;
                case "waveColCmb":
                    WaveColor = code;
                    break;
                case "warnColCmb":
                    if (LowMode)
                    {
                        WarningCL = code;
                    }
                    else
                    {
                        WarningCH = code;
                    }
                    break;
            }

            // The colour is kept even if the threshold text is invalid; in that case a message is
            // shown and only the preview is skipped.
            if (!CheckLevel(true)) return;

            // ビジュアル
            Progress(Convert.ToInt32(slider.Value), minWarning, maxWarning);
        }

        private void ColorCmb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_selectChange) return;

            // A direct pick in a combo closes an open picker so it does not go on editing an old
            // value.
            if (_colorPick != null && _colorPick.IsVisible)
            {
                _colorPick.Close();
            }

            ComboBox cmb = sender as ComboBox;
            if (cmb == null) return;

            ColorData item = cmb.SelectedItem as ColorData;
            if (item == null) return;

            // A user pick lands here: UpdateControl stores the colour under this combo's field and
            // refreshes the preview.
            UpdateControl(cmb, item.Code);
        }

        private void Label_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Label lbl = sender as Label;
            if (lbl == null) return;
            ComboBox cmb = lbl.Target as ComboBox;
            if (cmb == null) return;
            // The label's Target ties it to its combo; a click on a disabled combo or one with no
            // selection opens nothing.
            if (!cmb.IsEnabled) return;
            ColorData item = cmb.SelectedItem as ColorData;
            if (item == null) return;

            if (_colorPick != null && _colorPick.IsVisible)
            {
                // An open picker is retargeted to this combo, caption and colour instead of
                // opening a second one.
                _colorPick.setData(cmb, (string)lbl.Content, item.Code);
                return;
            }
            _colorPick = new ColorPickDlg(this);
            _colorPick.setData(cmb, (string)lbl.Content, item.Code);
            // Closed clears _colorPick; EventColorOK applies the chosen colour to the combo named
            // in setData.
            _colorPick.Closed += colorPick_Closed;
            _colorPick.EventColorOK += colorPick_EventColorOK;
            _colorPick.Show();
        }
        private void colorPick_EventColorOK(object sender, EventColorPickerArgs e)
        {
            if (e.element is not ComboBox cmb) return;

            // The combo is updated with notifications off, which may add a custom entry, and
            // UpdateControl is then called once directly.
            _selectChange = false;
            UpdateCombo(cmb, e.color);
            _selectChange = true;
            UpdateControl(cmb, e.color);
        }

        private void colorPick_Closed(object sender, EventArgs e)
        {
            _colorPick = null;
        }

        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // 警告値が正しくない時はスライダー動作無効
            if (!CheckLevel(false)) return;

            int val = Convert.ToInt32(e.NewValue);
            // Strict bounds: with min 20 and max 80, a value of 50 sets Warning, while 20 or 80
            // does not; nothing here sets it back to false.
            if (minWarning < val && val < maxWarning)
            {
                MainWindow.Warning = true;
            }
            // ビジュアル
            Progress(val, minWarning, maxWarning);
        }

        private void Progress(int per, int min, int max)
        {
            MainWindow mw = Application.Current.MainWindow as MainWindow;
            // Above min uses the high colour: with min 20, a value of 20 draws in WarningCL and 21
            // in WarningCH.
            Color clCode = (per > min) ? WarningCH : WarningCL;
            mw.Progress(per, min, max, clCode, WaveColor, RingColor, TextColor, true);
        }

        /// <summary>
        /// 警告値チェック
        /// </summary>
        /// <param name="msg">警告メッセージを表示する時 true、表示しない時 false</param>
        /// <returns>警告値が正しい時 true</returns>
        private bool CheckLevel(bool msg = true)
        {
            // The inclusive range is 1 to 100 for both thresholds; text that is not a number or
            // lies outside the range fails with the same message in either mode.
            if (!int.TryParse(warLevel.Text, out int val) || val < 1 || 100 < val)
            {
                if (msg)
                {
                    MsgBox.Show(this, Properties.Resources.E_MinLevel, Properties.Resources.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    warLevel.Focus();
                }
                return false;
            }
            if (LowMode)
            {
                // 低バッテリー量警告値
                if (maxWarning <= val)
                {
                    if (msg)
                    {
                        MsgBox.Show(this, string.Format(Properties.Resources.E_LevelHi, maxWarning, val), Properties.Resources.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                        warLevel.Focus();
                    }
                    return false;
                }
                else
                {
                    minWarning = val;
                }
            }
            else
            {
                // 高バッテリー量警告値
                if (val <= minWarning)
                {
                    if (msg)
                    {
                        MsgBox.Show(this, string.Format(Properties.Resources.E_LevelLo, minWarning, val), Properties.Resources.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                        warLevel.Focus();
                    }
                    return false;
                }
                else
                {
                    maxWarning = val;
                }
            }
            return true;
        }

        private void Level_Click(object sender, MouseButtonEventArgs e)
        {
            // Marked handled first so the click is not also processed by the window's drag
            // handler.
            e.Handled = true;
            // The value being left is validated and committed before switching, so switching modes
            // never drops an edit.
            if (!CheckLevel(true)) return;

            LowMode = !LowMode;
            Level.Content = (LowMode) ? Properties.Resources.L_MinLevel : Properties.Resources.L_MaxLevel;

            // ツールチップ
            ToolTip tt = new ToolTip();
            tt.Content = (LowMode) ? Properties.Resources.T_MinLevel : Properties.Resources.T_MaxLevel;
            tt.FontSize = Settings.Default.DlgTipSize;
            warLevel.ToolTip = tt;

            warLevel.Text = LowMode ? string.Format("{0}", minWarning) : string.Format("{0}", maxWarning);
            // Called with _selectChange still true, so SelectionChanged fires, writes the same
            // colour back for the new mode and refreshes the preview.
            UpdateCombo(warnColCmb, LowMode ? WarningCL : WarningCH);
        }

        private void SetVoice()
        {
            App.VTalk.SetVoiceTip(speak, App.TalkList);
            speak.IsDisable = !App.VTalk.Talk;
        }

        /// <summary>
        /// 音声出力ON・OFF
        /// </summary>
        private void VoiceButton_Click(object sender, RoutedEventArgs e)
        {
            // Takes effect at once on App.VTalk; Cancel puts back the stored value.
            App.VTalk.Talk = !App.VTalk.Talk;
            SetVoice();
        }

        private void SetListen()
        {
            ToolTip tt = new ToolTip();
            tt.Content = (Listen) ? Properties.Resources.T_MicOn : Properties.Resources.T_MicOff;
            tt.FontSize = Settings.Default.DlgTipSize;
            listen.ToolTip = tt;
            listen.IsDisable = !Listen;
        }

        /// <summary>
        /// 音声認識ON・OFF
        /// </summary>
        private void LisenButton_Click(object sender, RoutedEventArgs e)
        {
            Listen = !Listen;
            // If the recognizer cannot change state, the button shows it as off.
            if (!App.VListen.SetState(Listen))
            {
                Listen = false;
            }
            SetListen();
        }

        private void OKBtn_Click(object sender, RoutedEventArgs e)
        {
            // 警告値
            if (!CheckLevel(true)) return;

            // 音声
            Settings.Default.Talk = App.VTalk.Talk;
            Settings.Default.Talker = App.VTalk.AvatorNo;
            // Saved from App.VListen.Active, the real recognizer state, rather than from the local
            // Listen copy.
            Settings.Default.Listen = App.VListen.Active;

            // 警告値
            Settings.Default.MinLevel = minWarning;
            Settings.Default.MaxLevel = maxWarning;

            // 表示色等
            Settings.Default.RingColor = RingColor;
            Settings.Default.WaveColor = WaveColor;
            Settings.Default.TextColor = TextColor;
            Settings.Default.WarningCL = WarningCL;
            Settings.Default.WarningCH = WarningCH;

            // Setting DialogResult closes a window shown with ShowDialog.
            DialogResult = true;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // 音声
            if (App.VTalk.Talk != Settings.Default.Talk)
            {
                App.VTalk.Talk = Settings.Default.Talk;
            }
            if (App.VTalk.AvatorNo != Settings.Default.Talker)
            {
                App.VTalk.AvatorNo = Settings.Default.Talker;
            }
            if (App.VListen.Active != Settings.Default.Listen)
            {
                App.VListen.SetState(Settings.Default.Listen);
            }

            DialogResult = false;
        }
    }
}
