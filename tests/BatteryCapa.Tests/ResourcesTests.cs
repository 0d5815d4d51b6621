/*
 * Checks, for the invariant culture ("") and for "en", that every public static string property of
 * Resources returns non-empty text, and that each format string still shows every argument once
 * filled in.
 */
using System;
using System.Globalization;
using System.Reflection;
using Xunit;
using BatteryCapa.Properties;

namespace BatteryCapa.Tests
{
    public class ResourcesTests
    {
        // Each screen reads these strings; the formatted ones must keep every value their callers pass.
        [Theory]
        [InlineData("")]
        [InlineData("en")]
        public void EveryStringIsThereAndKeepsItsValues(string culture)
        {
            // Resources properties are read after this assignment, so each lookup uses the culture
            // under test.
            Resources.Culture = new CultureInfo(culture);

            foreach (PropertyInfo pi in typeof(Resources).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                // Non-string properties are skipped; the property name is passed as the failure
                // message to identify the missing string.
                if (pi.PropertyType == typeof(string))
                {
                    Assert.False(string.IsNullOrEmpty((string)pi.GetValue(null)), pi.Name);
                }
            }

            // MainWindow.GetStatus and TimeString
            Assert.Contains("75", string.Format(Resources.ChargPar, 75));
            Assert.Contains("100", string.Format(Resources.ChargeOK, 100));
            Assert.Contains("3", string.Format(Resources.Hours, 3));
            Assert.Contains("41", string.Format(Resources.Minutes, 41));
            Assert.Contains("3 h 41 m", string.Format(Resources.BatteryTime, "3 h 41 m"));
            Assert.Contains("0 h 9 m", string.Format(Resources.LifeTime, "0 h 9 m"));

            // SettingDlg.CheckLevel: the bound, then the entered value
            string hi = string.Format(Resources.E_LevelHi, 80, 95);
            Assert.Contains("80", hi);
            Assert.Contains("95", hi);
            string lo = string.Format(Resources.E_LevelLo, 30, 12);
            Assert.Contains("30", lo);
            Assert.Contains("12", lo);
        }
    }
}
