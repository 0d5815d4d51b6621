/*
 * Sets up and runs a speech-driven app: it finds out whether it runs as a store package, enforces
 * a single instance, picks the display language from /ja or /en, loads settings, and prepares
 * speech output and recognition before showing MainWindow. Recognized phrases arrive in
 * VListen_EventRecognition, which looks them up in ComdList and acts on the main window, unless a
 * subscriber to EventListen takes them. UpdateCommand rebuilds ComdList and the recognizer rule
 * from five phrases and is shared with the command dialog. The static helpers manage the startup
 * shortcut and the About dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using System.IO;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;

using ControlLibrary;


namespace BatteryCapa
{
    public partial class App : Application
    {
        /// <summary>
        /// Maps fixed command ids to spoken phrases: 0, 10, 11, 20 and 21 for the five command
        /// settings, or 99 with a placeholder phrase when all five are empty. UpdateCommand
        /// rebuilds it, and recognition searches it by phrase.
        /// </summary>
        public static Dictionary<int, string> ComdList { get; private set; } = new Dictionary<int, string>();
        public static SapiListen VListen { get; private set; } = new SapiListen();
        public static SapiTalk VTalk { get; private set; } = new SapiTalk();
        public static string WorkPath { get; private set; } = string.Empty;
        public static bool StoreApp { get; private set; } = false;
        public static VersionInfo VerInfo { get; private set; } = new VersionInfo(System.Reflection.Assembly.GetExecutingAssembly());
        public delegate void EventListenHandler(object sender, string text);
        /// <summary>
        /// While a handler is attached, recognized text goes to that handler instead of triggering
        /// main window commands.
        /// </summary>
        public static event EventListenHandler EventListen;
        /// <summary>
        /// Only assigned when speech synthesis is enabled, so it stays null otherwise and
        /// UpdateCommand then refuses every update.
        /// </summary>
        public static Dictionary<int, ControlLibrary.SapiTalk.TalkInfo> TalkList { get; private set; }


        public const string _moduleIcon = @"pack://application:,,,/Resources/BatteryCapa.ico";
        /// <summary>
        /// Prefix used both when parsing startup arguments and when building the store-app startup
        /// shortcut.
        /// </summary>
        public const string ArgsURL = "batterycapa-args:";
        private const string MxKey = "ExampleVendor.BatteryCapa";

        private CurrentApp _currentApp = new CurrentApp();

        public static string StartupFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), "BatteryCapa.lnk");
        /// <summary>
        /// Depends on WorkPath, so it is only meaningful after OnStartup has set WorkPath.
        /// </summary>
        public static string ModuleIcon => Path.Combine(WorkPath, "BatteryCapa.ico");

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // To distinguish launcher/Msix by args. and Workpath
            string workD;
            // Store detection and WorkPath come first, because ModuleIcon and the later startup
            // steps read WorkPath.
            StoreApp = Libs.GetStoreLocal(Environment.GetCommandLineArgs()[0], "PACKAGE_FAMILY_NAME_PLACEHOLDER", out workD);
            WorkPath = AssemblyData.GetFilePath(System.Reflection.Assembly.GetExecutingAssembly(), workD);

            // Prevent multiple instances
            if (!_currentApp.CheckCurrent(MxKey, "", true))
            {
                // A second instance returns right after Shutdown, so no window or speech setup
                // happens in it.
                Shutdown();
                return;
            }

            ColorTheme.DllHook(false, true);

            // To distinguish the form of operation depending on whether arguments are there or not
            var CLang = string.Empty;
            var uArgs = Libs.ArgumentSplit(e.Args, ArgsURL, out string cmd);

            // Each recognized switch overwrites CLang, so the last /ja or /en wins. Other tokens
            // are ignored, and with no switch CLang stays empty for SetCultureInfo.
            foreach (var U in uArgs)
            {
                switch (U.ToLower())
                {
                    case "/ja":
                        CLang = "ja-JP";
                        break;
                    case "/en":
                        CLang = "en-US";
                        break;
                    default:
                        break;
                }
            }

            // Set the display language
            BatteryCapa.Properties.Resources.Culture = Lang.SetCultureInfo(CLang);

            if (StoreApp)
            {
                Libs.CopyModuleIcon(ModuleIcon, _moduleIcon);
            }
            // Default command phrases and warning texts are read from resources after Culture is
            // set, so they come in the chosen language. LoadSetting runs afterwards.
            BatteryCapa.Properties.Settings.Default.Command1 = BatteryCapa.Properties.Resources.Command1;
            BatteryCapa.Properties.Settings.Default.Command2 = BatteryCapa.Properties.Resources.Command2;
            BatteryCapa.Properties.Settings.Default.Command3 = BatteryCapa.Properties.Resources.Command3;
            BatteryCapa.Properties.Settings.Default.Command4 = BatteryCapa.Properties.Resources.Command4;
            BatteryCapa.Properties.Settings.Default.Command5 = BatteryCapa.Properties.Resources.Command5;
            BatteryCapa.Properties.Settings.Default.WarningMS = BatteryCapa.Properties.Resources.WarningMS;
            BatteryCapa.Properties.Settings.Default.WarningCS = BatteryCapa.Properties.Resources.WarningCS;

            BatteryCapa.Properties.Settings.Default.LoadSetting();

            // Speech synthesis and speech recognition
            if (VTalk.Enable)
            {
                var LCID = BatteryCapa.Properties.Resources.Culture.LCID;

                if (1041 != LCID)                   // Other than Japanese
                {
                    VTalk.Tag = "Voice";            // Voice model only
                }

                // Set the list of voice commands
                var vCmd = new string[] { BatteryCapa.Properties.Settings.Default.Command1, BatteryCapa.Properties.Settings.Default.Command2, BatteryCapa.Properties.Settings.Default.Command3, BatteryCapa.Properties.Settings.Default.Command4, BatteryCapa.Properties.Settings.Default.Command5 };

                // Select one of the voice talker
                CLang = $"{LCID:X}";
                VTalk.Talk = BatteryCapa.Properties.Settings.Default.Talk;
                // CLang now holds the LCID in hexadecimal, for example 1041 gives "411". Both
                // Talkers and VListen.Initialize receive it in that form.
                TalkList = VTalk.Talkers(CLang, BatteryCapa.Properties.Settings.Default.Talker);

                // Start voice commanding
                if (VListen.Initialize(CLang))
                {
                    // The handler is attached only if the recognizer initialized. UpdateCommand
                    // then loads the phrase rule and applies the saved Listen state.
                    VListen.EventRecognition += VListen_EventRecognition;
                    UpdateCommand(vCmd);
                }
            }
            // The main window is created last, so settings and speech objects are ready when it
            // shows.
            MainWindow main = new MainWindow();
            main.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Releases the single-instance hold and the theme hook taken in OnStartup.
            _currentApp.Close();
            ColorTheme.DllFree();
            base.OnExit(e);
        }

        // Voice command event processing
        private void VListen_EventRecognition(object sender, ListenArgs e)
        {
            // A subscriber such as the command dialog gets the text and the main window is not
            // touched.
            if (EventListen != null)
            {
                // Internal command request for setting screen dialog
                EventListen(sender, e.Text);
                return;
            }
            // A phrase not found yields the default pair with a null Value, so nothing happens. If
            // two ids share a phrase, only the first one found is used.
            var entry = ComdList.FirstOrDefault(s => s.Value == e.Text);
            if (string.IsNullOrEmpty(entry.Value))
            {
                return;
            }
            var KeyValue = entry.Key;
            var BaseText = e.Text;

            if (!(Current.MainWindow is MainWindow main))
            {
                return;
            }
            // Id 0 ends the animation, 20 minimizes and 21 calls OnSetForce. Ids 10, 11 and the
            // placeholder 99 all go to OnSpeaking with their id.
            switch (KeyValue)
            {
                case 0:
                    // Stop the commanding
                    main.EndAnimation();
                    break;
                case 20:
                    main.Minimize();
                    break;
                case 21:
                    main.OnSetForce();
                    break;
                default:
                    // Voice response from target screen
                    main.OnSpeaking(KeyValue);

                    // With talking off, the tip adds a notice to the recognized text. The tip
                    // shows above the main window for 2000 ms.
                    if (!VTalk.Talk)
                    {
                        BaseText = $"{BaseText}\n{BatteryCapa.Properties.Resources.T_VoiceOff}";
                    }
                    MsgBox.PopupTip(main, BaseText, PlacementMode.Top, 2000, BatteryCapa.Properties.Settings.Default.TipSize);
                    break;
            }
        }

        // Update list of voice commands
        public static bool UpdateCommand(string[] vCmd)
        {
            // Returns false without touching ComdList if no talkers were found or the array is not
            // exactly five entries long. Callers show E_Command on false.
            if (null == TalkList || 0 == TalkList.Count)
            {
                return false;
            }
            if (5 != vCmd.Length)
            {
                return false;
            }
            ComdList.Clear();
            // Empty phrases are skipped, so their ids are absent and cannot be triggered.
            if (!string.IsNullOrEmpty(vCmd[0])) { ComdList.Add(0, vCmd[0]); }
            if (!string.IsNullOrEmpty(vCmd[1])) { ComdList.Add(10, vCmd[1]); }
            if (!string.IsNullOrEmpty(vCmd[2])) { ComdList.Add(11, vCmd[2]); }
            if (!string.IsNullOrEmpty(vCmd[3])) { ComdList.Add(20, vCmd[3]); }
            if (!string.IsNullOrEmpty(vCmd[4])) { ComdList.Add(21, vCmd[4]); }
            // The placeholder keeps the recognizer rule from being empty when every phrase is
            // blank.
            if (ComdList.Count == 0) { ComdList.Add(99, "xdummy"); }

            List<string> list = new List<string>();
            foreach (var item in ComdList)
            {
                list.Add(item.Value);
            }

            // The rule is swapped while recognition is paused. SetState then returns listening to
            // the saved Listen setting, whatever state it had before.
            VListen.Pause();
            VListen.SetRule(list);
            VListen.Resume();
            VListen.SetState(BatteryCapa.Properties.Settings.Default.Listen);

            return true;
        }

        public static void StartupShortcut(bool fDel)
        {
            // Deletion is best effort: a missing file is skipped and delete errors are ignored.
            if (fDel)
            {
                if (File.Exists(StartupFile))
                {
                    try
                    {
                        File.Delete(StartupFile);
                    }
                    catch (Exception) { }
                }
                return;
            }
            // The shortcut passes /ja or /en to match the current culture, so the next launch
            // keeps the language through the switch parsing in OnStartup.
            string CmLang = 1041 == BatteryCapa.Properties.Resources.Culture.LCID ? "/ja" : "/en";

            var param = new ShortCut.Param
            {
                description = BatteryCapa.Properties.Resources.Title
            };
            // A store app is started through cmd.exe with the protocol prefix, for example "/c
            // start batterycapa-args:/ja", minimized, using the icon copied to WorkPath at
            // startup.
            if (StoreApp)
            {
                param.targetPath = "cmd.exe";
                param.arguments = $"/c start {ArgsURL}{CmLang}";
                param.iconpath = ModuleIcon;
                param.style = ShortCut.Param.Style.Minimized;
            }
            else
            {
                param.arguments = CmLang;
            }
            ShortCut.Create(StartupFile, param);
        }

        public static void AboutDlg(IntPtr hwnd)
        {
            // The information link depends on whether the app runs as a store package.
            var VUrl = StoreApp ? "https://batterycapa.example/article/BatteryCapa.html" : "https://downloads.example/soft/BatteryCapa.html";

            // VerInfo is a shared static, so these fields are overwritten on every call.
            VerInfo.Title = BatteryCapa.Properties.Resources.Title + " Version " + VerInfo.VersionStr;
            VerInfo.VectorUrl = VUrl;
            VerInfo.Copyright = "Copyright 2022-2025.";
            VerInfo.IconImage = new BitmapImage(new Uri(_moduleIcon));

            var dlg = new AboutDialog(VerInfo);
            dlg.Show3(hwnd);
        }
    }
}
