/*
 * Lets the user edit the five voice command phrases and two warning texts, test them by voice,
 * pick a talker and then keep or discard the changes. While it is open it subscribes to
 * App.EventListen, so recognized phrases are graded OK or NG against the text boxes instead of
 * acting on the main window. The Listen button applies the box texts as a live rule without saving
 * them, and Cancel reloads the saved phrases in that case. OK writes the settings and rebuilds the
 * rule from them. Both OK and Cancel return listening to the saved Listen setting, and closing
 * detaches the handler.
 */
using System;
using System.Linq;
using System.Windows;

using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using ControlLibrary;


namespace BatteryCapa
{
    /// <summary>
    /// Interaction logic for CommandDlg.xaml
    /// </summary>
    public partial class CommandDlg : Window
    {
        private IntPtr Handle => new WindowInteropHelper(this).Handle;
        private ContextMenu SystemMenu => Resources["systemMenu"] as ContextMenu;
        /// <summary>
        /// Set once the Listen button has applied the unsaved phrases, so Cancel knows it must
        /// reload the saved ones.
        /// </summary>
        private bool _update = false;
        private ColorTheme _Theme = new ColorTheme();
        /// <summary>
        /// Working copies of the two warning texts. MsMode chooses which one warnBox shows and
        /// which one OK writes back.
        /// </summary>
        private string msWarning = Properties.Settings.Default.WarningMS;
        private string csWarning = Properties.Settings.Default.WarningCS;
        private bool MsMode = true;

        public CommandDlg()
        {
            InitializeComponent();

            Loaded += CommandDlg_Loaded;
            Title = Properties.Resources.Command;

            MouseLeftButtonDown += (s, e) =>
            {
                DragMove();
            };
            // The saved position is applied before the window first shows. Closing stores it
            // again.
            SourceInitialized += (s, e) =>
            {
                Win32API.SetWindowPosition(Properties.Settings.Default.CommandDlg, this);
            };
            // Runs on every close path. It restores the saved Talk flag and detaches the listener,
            // so the App returns recognized phrases to main window commands.
            Closing += (s, e) =>
            {
                App.VTalk.Talk = Properties.Settings.Default.Talk;
                Properties.Settings.Default.CommandDlg = Win32API.GetWindowPosition(this);
                App.EventListen -= App_EventListen;
            };
            cmdBox1.Text = Properties.Settings.Default.Command1;
            cmdBox2.Text = Properties.Settings.Default.Command2;
            cmdBox3.Text = Properties.Settings.Default.Command3;
            cmdBox4.Text = Properties.Settings.Default.Command4;
            cmdBox5.Text = Properties.Settings.Default.Command5;

            warnBox.Text = MsMode ? msWarning : csWarning;

            // Talking is forced on while the dialog is open, so the read-aloud test speaks even
            // when talking is off. Closing restores the flag.
            App.VTalk.SetPopupMenu(speak, App.TalkList);
            App.VTalk.Talk = true;

            var stSpeak = new ToolTip();
            stSpeak.Content = Properties.Resources.T_Message;
            stSpeak.FontSize = Properties.Settings.Default.DlgTipSize;
            speak.ToolTip = stSpeak;
            // The anonymous object gives the toggle its checked and unchecked images.
            speak.DataContext = new { BtnCheckedSource = FindResource("VoiceOn"), BtnNotCheckedSource = FindResource("VoiceOff") };
            // Each toggle is hidden and disabled when its speech feature is unavailable.
            speak.IsCollapsed = !App.VTalk.Enable;
            speak.IsEnabled = App.VTalk.Enable;

            var stListen = new ToolTip();
            stListen.Content = Properties.Resources.T_Update;
            stListen.FontSize = Properties.Settings.Default.DlgTipSize;
            listen.ToolTip = stListen;
            listen.DataContext = new { BtnCheckedSource = FindResource("MicOn"), BtnNotCheckedSource = FindResource("MicOff") };
            listen.IsCollapsed = !App.VListen.Enable;
            listen.IsEnabled = App.VListen.Enable;

            // Subscribing routes recognized phrases to App_EventListen for as long as the dialog
            // stays open.
            App.EventListen += App_EventListen;
        }

        private void CommandDlg_Loaded(object sender, RoutedEventArgs e)
        {
            _Theme.Setup(this, false, true, true);
            // The hook is added on Loaded, when the window handle exists.
            HwndSource.FromHwnd(Handle).AddHook(WndProc);

            // Turn voice commands back on
            if (!App.VListen.Active)
            {
                // Listening is turned on so phrases can be tested even if the saved setting is
                // off. OK and Cancel set it back to the saved setting.
                App.VListen.SetState(true);
            }
        }

        private void Move_Click(object sender, RoutedEventArgs e)
        {
            Win32API.SendMessage(Handle, Win32API.WM_SYSCOMMAND, new IntPtr(0xf012), IntPtr.Zero);
        }
        private void Version_Click(object sender, RoutedEventArgs e)
        {
            App.AboutDlg(Handle);
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // The close button goes through Cancel so the same restores happen.
            CancelBtn_Click(sender, e);
        }

        /// <summary>
        /// Always returns one placement at the target's origin with a vertical primary axis,
        /// whatever the sizes are.
        /// </summary>
        public CustomPopupPlacement[] placePopup(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement placement = new CustomPopupPlacement(new Point(0, 0), PopupPrimaryAxis.Vertical);
            return new CustomPopupPlacement[] { placement };
        }

        private void ShowContextMenu()
        {
            if (SystemMenu == null)
            {
                return;
            }
            SystemMenu.PlacementTarget = this;
            SystemMenu.IsOpen = true;
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Alt+Space opens the custom context menu in place of the system menu.
            if ((Keyboard.Modifiers == ModifierKeys.Alt) && (e.SystemKey == Key.Space))
            {
                ShowContextMenu();
                e.Handled = true;
            }
            // N and M change the tip font size only when the focus is not on an exact TextBox, so
            // typing those letters into a phrase box works normally.
            bool bTbox = false;
            var vTbox = FocusManager.GetFocusedElement(this);
            if (vTbox != null)
            {
                if (vTbox.GetType() == typeof(TextBox))
                {
                    bTbox = true;
                }
            }

            switch (e.Key)
            {
                case Key.Escape:
                    CancelBtn_Click(this, new RoutedEventArgs());
                    e.Handled = true;
                    break;
                case Key.N:
                    if (!bTbox)
                    {
                        Properties.Settings.Default.DlgTipSize++;
                    }
                    break;
                case Key.M:
                    if (!bTbox)
                    {
                        Properties.Settings.Default.DlgTipSize--;
                    }
                    break;
            }
            base.OnKeyDown(e);
        }
        /// <summary>
        /// SystemMenu may open the custom menu, and theme messages are handled by _Theme. The
        /// return value is always zero.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            Win32API.SystemMenu(ShowContextMenu, msg, wParam, ref handled);

            if (_Theme.CheckTheme(this, msg, lParam))
            {
                handled = true;
            }
            return IntPtr.Zero;
        }

        // Read the warning text aloud
        private void VoiceButton_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).Readaloud(warnBox.Text);
        }

        // Update list of voice commands
        private void LisenButton_Click(object sender, RoutedEventArgs e)
        {
            // Applies the current box texts as the live rule without saving them. _update is set
            // only after a successful update.
            var vCmd = new string[] { cmdBox1.Text, cmdBox2.Text , cmdBox3.Text , cmdBox4.Text , cmdBox5.Text };
            if (!App.UpdateCommand(vCmd))
            {
                MsgBox.Show(this, Properties.Resources.E_Command, Properties.Resources.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            _update = true;
        }

        // Voice command event processing
        private void App_EventListen(object sender, string text)
        {
            // The phrase must first be in the live rule in ComdList, otherwise the dialog shows
            // NG.
            var entry = App.ComdList.FirstOrDefault(s => s.Value == text);
            if (string.IsNullOrEmpty(entry.Value))
            {
                MsgBox.PopupTip(this, "NG", Colors.Red, Colors.AntiqueWhite, PlacementMode.Center, 2000, Properties.Settings.Default.DlgTipSize);
                return;
            }
            TextBox cBox = null;
            // Later matches overwrite earlier ones, so the last box with that text gets the OK
            // tip. A phrase that is in the rule but no longer in any box, for example after
            // editing a box, gets NG.
            if (text == cmdBox1.Text) { cBox = cmdBox1; }
            if (text == cmdBox2.Text) { cBox = cmdBox2; }
            if (text == cmdBox3.Text) { cBox = cmdBox3; }
            if (text == cmdBox4.Text) { cBox = cmdBox4; }
            if (text == cmdBox5.Text) { cBox = cmdBox5; }
            if (cBox != null)
            {
                MsgBox.PopupTip(cBox, "OK", Colors.Blue, Colors.AntiqueWhite, PlacementMode.Center, 2000, Properties.Settings.Default.DlgTipSize);
                return;
            }
            MsgBox.PopupTip(this, "NG", Colors.Red, Colors.AntiqueWhite, PlacementMode.Center, 2000, Properties.Settings.Default.DlgTipSize);
        }

        private void warMsg_Click(object sender, MouseButtonEventArgs e)
        {
            // Switches between the two warnings and shows the stored copy for the newly chosen
            // one.
            MsMode = !MsMode;
            lblMsg.Content = MsMode ? Properties.Resources.L_WarningMS : Properties.Resources.L_WarningCS;
            warnBox.Text = MsMode ? msWarning : csWarning;
        }

        // To [OK]
        private void OKBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only the warning shown at the moment is taken from warnBox.
            if(MsMode)
            {
                msWarning = warnBox.Text;
            }
            else
            {
                csWarning = warnBox.Text;
            }
            // Holding Ctrl while pressing OK resets all commands and warnings to the resource
            // defaults and ignores the edits.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                Properties.Settings.Default.Command1 = Properties.Resources.Command1;
                Properties.Settings.Default.Command2 = Properties.Resources.Command2;
                Properties.Settings.Default.Command3 = Properties.Resources.Command3;
                Properties.Settings.Default.Command4 = Properties.Resources.Command4;
                Properties.Settings.Default.Command5 = Properties.Resources.Command5;
                Properties.Settings.Default.WarningMS = Properties.Resources.WarningMS;
                Properties.Settings.Default.WarningCS = Properties.Resources.WarningCS;
            }
            else
            {
                Properties.Settings.Default.Command1 = cmdBox1.Text;
                Properties.Settings.Default.Command2 = cmdBox2.Text;
                Properties.Settings.Default.Command3 = cmdBox3.Text;
                Properties.Settings.Default.Command4 = cmdBox4.Text;
                Properties.Settings.Default.Command5 = cmdBox5.Text;
                Properties.Settings.Default.WarningMS = msWarning;
                Properties.Settings.Default.WarningCS = csWarning;
            }
            // The rule is rebuilt from the settings just written. On failure an error shows and
            // the dialog stays open.
            var vCmd = new string[] { Properties.Settings.Default.Command1, Properties.Settings.Default.Command2, Properties.Settings.Default.Command3, Properties.Settings.Default.Command4, Properties.Settings.Default.Command5 };
            if (!App.UpdateCommand(vCmd))
            {
                MsgBox.Show(this, Properties.Resources.E_Command, Properties.Resources.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Listening may have been forced on in Loaded, so it is set back to the saved setting.
            if (App.VListen.Active != Properties.Settings.Default.Listen)
            {
                App.VListen.SetState(Properties.Settings.Default.Listen);
            }
            // Saves the talker currently chosen in the speech popup menu.
            Properties.Settings.Default.Talker = App.VTalk.AvatorNo;
            DialogResult = true;
        }

        // To [Cancel]
        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Back to previous command
            if (_update)
            {
                // Reloads the saved phrases to replace the unsaved rule applied by the Listen
                // button.
                var vCmd = new string[] { Properties.Settings.Default.Command1, Properties.Settings.Default.Command2, Properties.Settings.Default.Command3, Properties.Settings.Default.Command4, Properties.Settings.Default.Command5 };
                App.UpdateCommand(vCmd);
            }
            if (App.VListen.Active != Properties.Settings.Default.Listen)
            {
                App.VListen.SetState(Properties.Settings.Default.Listen);
            }
            // Reverts any talker chosen from the popup menu to the saved talker.
            if (App.VTalk.AvatorNo != Properties.Settings.Default.Talker)
            {
                App.VTalk.AvatorNo = Properties.Settings.Default.Talker;
            }
            DialogResult = false;
        }
    }
}
