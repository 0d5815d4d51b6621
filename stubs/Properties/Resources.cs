// Stand-in for the maker's ControlLibrary (not available): tray menu labels in Japanese or English by the UI culture.
using System.Globalization;

namespace ControlLibrary.Properties
{
    public static class Resources
    {
        public static string M_Config => IsJapanese ? "設定" : "Settings";

        public static string M_Version => IsJapanese ? "バージョン情報" : "Version";

        public static string M_Close => IsJapanese ? "閉じる" : "Close";

        private static bool IsJapanese => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja";
    }
}
