using System;
using System.Windows.Media;
using System.IO;
using System.Xml;
using ControlLibrary;

namespace BatteryCapa.Properties
{
    internal sealed class Settings : ViewModelBase
    {
        private const int MaxTipSize = 100;                 // ツールチップフォントサイズ上限
        private const int MinTipSize = 10;                  // ツールチップフォントサイズ下限
        private const string _strFileName = "Setting.xml";  // 保存ファイル名

        private static Settings defaultInstance = new Settings();

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        // 共通設定 --------------------------------------------------------
        public bool TopMost { get; set; }                   // 常に前面に表示
        public bool Listen { get; set; }
        public bool Talk { get; set; }
        public int Talker { get; set; }

        // ツールヒント表示設定
        private int tipSize = 12;                           // 標準ツールチップフォントサイズ
        private int dlgtipSize = 12;                        // モードレスダイアログのツールチップフォントサイズ

        public int TipSize
        {
            get { return tipSize; }
            set
            {
                if (value <= MaxTipSize && MinTipSize <= value)
                {
                    SetProperty(ref tipSize, value);
                }
            }
        }

        public int DlgTipSize
        {
            get { return dlgtipSize; }
            set
            {
                if (value <= MaxTipSize && MinTipSize <= value)
                {
                    SetProperty(ref dlgtipSize, value);
                }
            }
        }

        //ヒントに代わる固定テキスト
        private string tipText = string.Empty;

        public string TipText
        {
            get { return tipText; }
            set
            {
                SetProperty(ref tipText, value);
            }
        }

        private int Version = 0;

        public string MainWindow { get; set; } = string.Empty;
        public string SettingDlg { get; set; } = string.Empty;
        public string CommandDlg { get; set; } = string.Empty;
        public double Scale { get; set; } = 1;

        //----------------------------  設定 ダイアログ　設定
        public int MinLevel { get; set; } = 30;                                 // 下限
        public int MaxLevel { get; set; } = 100;                                // 上限

        // 表示設定
        public Color RingColor { get; set; } = Colors.DarkRed;                  // リング　色
        public Color WaveColor { get; set; } = Colors.Bisque;                   // 波紋　色
        public Color TextColor { get; set; } = Colors.DarkBlue;                 // 文字　色
        public Color WarningCL { get; set; } = Colors.Red;                      // 停止　色　充電中
        public Color WarningCH { get; set; } = Colors.Blue;                     // 停止　色　充電中満値

        //-----------------------------  設定 ダイアログ　コマンド
        public string Command1 { get; set; } = string.Empty;
        public string Command2 { get; set; } = string.Empty;
        public string Command3 { get; set; } = string.Empty;

        public string Command4 { get; set; } = string.Empty;
        public string Command5 { get; set; } = string.Empty;

        //-----------------------------  設定 ダイアログ　他
        public string WarningMS { get; set; } = string.Empty;                   // 警告　文字　最小値以下
        public string WarningCS { get; set; } = string.Empty;                   //       文字　充電中満値

        public bool WaveBoard { get; set; } = true;                             // 波紋
        public bool RingBoard { get; set; } = true;                             // リング
        public bool Attention { get; set; } = true;                             // 停止時ポップアップ

        public Settings()
        {
        }


        // ① 保存 設定
        public void SaveSetting()
        {
            // XmlWriterオブジェクト作成
            System.Xml.XmlWriterSettings xwSettings = new System.Xml.XmlWriterSettings();
            xwSettings.Indent = true;
            xwSettings.IndentChars = "    ";
            string strPath = System.IO.Path.Combine(App.WorkPath, _strFileName);

            try
            {
                using (System.Xml.XmlWriter xwWriter = System.Xml.XmlWriter.Create(strPath, xwSettings))
                {
                    xwWriter.WriteStartElement("Settings");

                    xwWriter.WriteElementString("Version", $"{App.VerInfo.VersionNum}");

                    xwWriter.WriteElementString("MainWindow", MainWindow);
                    xwWriter.WriteElementString("SettingDlg", SettingDlg);
                    xwWriter.WriteElementString("CommandDlg", CommandDlg);

                    // 共通項目
                    xwWriter.WriteElementString("TopMost", $"{TopMost}");
                    xwWriter.WriteElementString("Listen", $"{Listen}");
                    xwWriter.WriteElementString("Talk", $"{Talk}");
                    xwWriter.WriteElementString("Talker", $"{Talker}");

                    xwWriter.WriteElementString("Scale", $"{Scale}");                                        // 拡大率

                    xwWriter.WriteElementString("MinLevel", $"{MinLevel}");                                  // バッテリー　値の最小限

                    xwWriter.WriteElementString("MaxLevel", $"{MaxLevel}");                                  // バッテリー　値の最大限

                    xwWriter.WriteElementString("RingColor", $"{RingColor}");                                // リング色
                    xwWriter.WriteElementString("WaveColor", $"{WaveColor}");                                // 波紋色
                    xwWriter.WriteElementString("TextColor", $"{TextColor}");                                // 文字色
                    xwWriter.WriteElementString("WarningCL", $"{WarningCL}");                                // 警告色　充電中
                    xwWriter.WriteElementString("WarningCH", $"{WarningCH}");                                // 警告色　充電中満値

                    xwWriter.WriteElementString("Command1", Command1);
                    xwWriter.WriteElementString("Command2", Command2);
                    xwWriter.WriteElementString("Command3", Command3);

                    xwWriter.WriteElementString("Command4", Command4);
                    xwWriter.WriteElementString("Command5", Command5);

                    xwWriter.WriteElementString("WarningMS", WarningMS);                // 警告　文字　最小値以下
                    xwWriter.WriteElementString("WarningCS", WarningCS);                // バッテリー　充電中満値

                    xwWriter.WriteElementString("WaveBord", WaveBoard.ToString());      // バッテリー　波紋
                    xwWriter.WriteElementString("RingBord", $"{RingBoard}");            // バッテリー　りんぐ
                    xwWriter.WriteElementString("Attention", $"{Attention}");

                    // ツールヒント表示設定
                    xwWriter.WriteElementString("TipSize", $"{TipSize}");
                    xwWriter.WriteElementString("DlgTipSize", $"{DlgTipSize}");

                    // 終了＆保存
                    xwWriter.WriteEndElement();
                }
            }
            catch (Exception ex)
            {
                MsgBox.Show(App.Current.MainWindow, ex.Message, Resources.Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        // ① 読込 設定
        public void LoadSetting()
        {
            string strPath = System.IO.Path.Combine(App.WorkPath, _strFileName);

            try
            {
                using (System.Xml.XmlReader xrReader = System.Xml.XmlReader.Create(strPath))
                {
                    while (xrReader.Read())
                    {
                        if (xrReader.NodeType == System.Xml.XmlNodeType.Element)
                        {
                            GetSettings(xrReader);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        // 実際の取り込み
        private void GetSettings(System.Xml.XmlReader reader)
        {
            while (reader.Read())
            {
                //タグの名前がendなら終わる
                if (reader.NodeType == System.Xml.XmlNodeType.EndElement)
                {
                    if (reader.Name == "Settings")
                    {
                        break;
                    }
                }
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    //バージョン情報
                    if (reader.Name == "Version")
                    {
                        Version = ControlLibrary.Libs.CheckValue(reader.ReadString(), Version);
                        continue;
                    }
                    else if (reader.Name == "MainWindow")
                    {
                        MainWindow = ControlLibrary.Libs.CheckValue(reader.ReadString(), MainWindow);
                        continue;
                    }
                    else if (reader.Name == "SettingDlg")
                    {
                        SettingDlg = ControlLibrary.Libs.CheckValue(reader.ReadString(), SettingDlg);
                        continue;
                    }
                    else if (reader.Name == "CommandDlg")
                    {
                        CommandDlg = ControlLibrary.Libs.CheckValue(reader.ReadString(), CommandDlg);
                        continue;
                    }

                    //共通設定
                    else if (reader.Name == "TopMost")
                    {
                        TopMost = ControlLibrary.Libs.CheckValue(reader.ReadString(), TopMost);
                        continue;
                    }
                    else if (reader.Name == "Listen")
                    {
                        Listen = ControlLibrary.Libs.CheckValue(reader.ReadString(), Listen);
                        continue;
                    }
                    else if (reader.Name == "Talk")
                    {
                        Talk = ControlLibrary.Libs.CheckValue(reader.ReadString(), Talk);
                        continue;
                    }
                    else if (reader.Name == "Talker")
                    {
                        Talker = ControlLibrary.Libs.CheckValue(reader.ReadString(), Talker);
                        continue;
                    }

                    else if (reader.Name == "Scale")                                        // 拡大率
                    {
                        Scale = ControlLibrary.Libs.CheckValue(reader.ReadString(), Scale);
                        continue;
                    }
                    else if (reader.Name == "MinLevel")                                     // レベル　値　最小値
                    {
                        MinLevel = ControlLibrary.Libs.CheckValue(reader.ReadString(), MinLevel);
                        continue;
                    }
                    else if (reader.Name == "MaxLevel")                                     // レベル　値　最大値
                    {
                        MaxLevel = ControlLibrary.Libs.CheckValue(reader.ReadString(), MaxLevel);
                        continue;
                    }
                    else if (reader.Name == "RingColor")                                    // リング色
                    {
                        RingColor = ControlLibrary.Libs.CheckValue(reader.ReadString(), RingColor);
                        continue;
                    }
                    else if (reader.Name == "WaveColor")                                    // 波紋色
                    {
                        WaveColor = ControlLibrary.Libs.CheckValue(reader.ReadString(), WaveColor);
                        continue;
                    }
                    else if (reader.Name == "TextColor")                                    // 文字色
                    {
                        TextColor = ControlLibrary.Libs.CheckValue(reader.ReadString(), TextColor);
                        continue;
                    }
                    else if (reader.Name == "WarningCL")                                    // 警告色
                    {
                        WarningCL = ControlLibrary.Libs.CheckValue(reader.ReadString(), WarningCL);
                        continue;
                    }
                    else if (reader.Name == "WarningCH")                                    // 警告色
                    {
                        WarningCH = ControlLibrary.Libs.CheckValue(reader.ReadString(), WarningCH);
                        continue;
                    }

                    else if (reader.Name == "Command1")
                    {
                        Command1 = ControlLibrary.Libs.CheckValue(reader.ReadString(), string.Empty);
                        continue;
                    }
                    else if (reader.Name == "Command2")
                    {
                        Command2 = ControlLibrary.Libs.CheckValue(reader.ReadString(), string.Empty);
                        continue;
                    }
                    else if (reader.Name == "Command3")
                    {
                        Command3 = ControlLibrary.Libs.CheckValue(reader.ReadString(), string.Empty);
                        continue;
                    }

                    else if (reader.Name == "Command4")
                    {
                        Command4 = ControlLibrary.Libs.CheckValue(reader.ReadString(), string.Empty);
                        continue;
                    }
                    else if (reader.Name == "Command5")
                    {
                        Command5 = ControlLibrary.Libs.CheckValue(reader.ReadString(), string.Empty);
                        continue;
                    }

                    else if (reader.Name == "WarningMS")                                 // 警告　文字　最小値以下
                    {
                        WarningMS = ControlLibrary.Libs.CheckValue(reader.ReadString(), WarningMS);
                        continue;
                    }
                    else if (reader.Name == "WarningCS")                                 // 警告　文字　充電中満値
                    {
                        WarningCS = ControlLibrary.Libs.CheckValue(reader.ReadString(), WarningCS);
                        continue;
                    }

                    else if (reader.Name == "WaveBord")
                    {
                        WaveBoard = ControlLibrary.Libs.CheckValue(reader.ReadString(), WaveBoard);
                        continue;
                    }
                    else if (reader.Name == "RingBord")
                    {
                        RingBoard = ControlLibrary.Libs.CheckValue(reader.ReadString(), RingBoard);
                        continue;
                    }
                    else if (reader.Name == "Attention")
                    {
                        Attention = ControlLibrary.Libs.CheckValue(reader.ReadString(), Attention);
                        continue;
                    }

                    //ツールヒント表示設定
                    else if (reader.Name == "TipSize")
                    {
                        TipSize = ControlLibrary.Libs.CheckValue(reader.ReadString(), TipSize);
                        continue;
                    }
                    else if (reader.Name == "DlgTipSize")
                    {
                        DlgTipSize = ControlLibrary.Libs.CheckValue(reader.ReadString(), DlgTipSize);
                        continue;
                    }
                }
            }
        }
    }
}
