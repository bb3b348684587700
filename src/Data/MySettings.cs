/*
 * Exposes the application's settings as properties backed by two stores. Most getters ask
 * Dal.GetInstance.GetConfiguration for a string stored under a key equal to the property name.
 * When that string is null, empty or whitespace, they return the matching
 * Properties.Settings.Default value instead. Setters write the new value back as text through
 * AddConfiguration, so typed values are converted to strings on the way in and parsed on the way
 * out, and the stored text must stay parseable. Height, Left, Top and Width skip the configuration
 * store and use Properties.Settings.Default directly.
 */
using System;
using System.Globalization;
using System.Windows;
using MahApps.Metro;
using YAWD.Utils;

namespace YAWD.Data
{
    /// <summary>
    /// Mixes static and instance properties. The instance ones (the four Display flags,
    /// ScreenSaverPassword, ScreenSaverTimeout and StpScreenSavMouseMove) keep no per-object state
    /// and read the same shared store, so every MySettings object sees the same values as every
    /// other.
    /// </summary>
    public class MySettings
    {
        public static String Accent
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("Accent");
                // Whitespace-only text counts as unset, so setting Accent to "" or " " does not
                // store an empty accent: later reads return Properties.Settings.Default.Accent
                // instead. The same holds for every string property below.
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.Accent : config;
            }
            set { Dal.GetInstance.AddConfiguration("Accent", value); }
        }

        public static bool AutoSart
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("AutoSart");
                // The setter stores bool.ToString(), which gives "True" or "False", and bool.Parse
                // reads either back regardless of case. Any other non-blank text, such as "yes",
                // throws FormatException here instead of falling back to the default.
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.AutoSart : bool.Parse(config);
            }
            set { Dal.GetInstance.AddConfiguration("AutoSart", value.ToString()); }
        }

        public static bool AutoUpdate
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("AutoUpdate");
                return string.IsNullOrWhiteSpace(config)
                    ? Properties.Settings.Default.AutoUpdate
                    : bool.Parse(config);
            }
            set { Dal.GetInstance.AddConfiguration("AutoUpdate", value.ToString()); }
        }

        public static bool Bing
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("Bing");
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.Bing : bool.Parse(config);
            }
            set { Dal.GetInstance.AddConfiguration("Bing", value.ToString()); }
        }

        public static string CurrentWallPaper
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("CurrentWallPaper");
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.CurrentWallPaper : config;
            }
            set { Dal.GetInstance.AddConfiguration("CurrentWallPaper", value); }
        }

        public static string DefaultLanguage
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("DefaultLanguage");
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.DefaultLanguage : config;
            }
            set { Dal.GetInstance.AddConfiguration("DefaultLanguage", value); }
        }

        /// <summary>
        /// Instance property: callers need a MySettings object, although the value comes from the
        /// same shared configuration store as the static properties.
        /// </summary>
        public bool DisplayCpu
        {
            get { var config = Dal.GetInstance.GetConfiguration("DisplayCpu");
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.DisplayCpu : bool.Parse(config);
            }
            set { Dal.GetInstance.AddConfiguration("DisplayCpu", value.ToString()); }
        }

        public bool DisplayMemory
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("DisplayMemory");
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.DisplayMemory : bool.Parse(config);
            }
            set { Dal.GetInstance.AddConfiguration("DisplayMemory", value.ToString()); }
        }

        public bool DisplayTime
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("DisplayTime");
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.DisplayTime : bool.Parse(config);
            }
            set { Dal.GetInstance.AddConfiguration("DisplayTime", value.ToString()); }
        }

        public bool DisplayDate
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("DisplayDate");
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.DisplayDate : bool.Parse(config);
            }
            set { Dal.GetInstance.AddConfiguration("DisplayDate", value.ToString()); }
        }

        public static bool EnableScreenSaver
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("EnableScreenSaver");
                // Follows the same pattern as the other flags. A stored "False" wins over a
                // default of true, and only a blank entry uses the default.
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.EnableScreenSaver : bool.Parse(config);
            }
            set { Dal.GetInstance.AddConfiguration("EnableScreenSaver", value.ToString()); }
        }

        public static bool GoodFon
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("GoodFon");
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.GoodFon : bool.Parse(config);
            }
            set { Dal.GetInstance.AddConfiguration("GoodFon", value.ToString()); }
        }

        /// <summary>
        /// Reads and writes Properties.Settings.Default only. Nothing passes through Dal, so this
        /// value is not in the configuration store.
        /// </summary>
        public static double Height
        {
            get { return Properties.Settings.Default.Height; }
            set { Properties.Settings.Default.Height = value; }
        }

        public static bool InterfaceLIFT
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("InterfaceLIFT");
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.InterfaceLIFT : bool.Parse(config);
            }
            set { Dal.GetInstance.AddConfiguration("InterfaceLIFT", value.ToString()); }
        }

        public static string LastMessage
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("LastMessage");
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.LastMessage : config;
            }
            set { Dal.GetInstance.AddConfiguration("LastMessage", value); }
        }

        public static DateTime LastRefresh
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("LastRefresh");
                // Stored and parsed with the invariant culture, so text written under one regional
                // format still parses under another. Text that DateTime.Parse cannot read throws
                // FormatException instead of falling back.
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.LastRefresh : DateTime.Parse(config, CultureInfo.InvariantCulture);
            }
            // With the invariant culture, DateTime.ToString writes month/day/year followed by
            // 24-hour time, which is the form the invariant parse in the getter expects.
            set { Dal.GetInstance.AddConfiguration("LastRefresh", value.ToString(CultureInfo.InvariantCulture)); }
        }

        public static DateTime LastUpdate
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("LastUpdate");
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.LastUpdate : DateTime.Parse(config, CultureInfo.InvariantCulture);
            }
            set { Dal.GetInstance.AddConfiguration("LastUpdate", value.ToString(CultureInfo.InvariantCulture)); }
        }

        public static WallPaperLayout Layout
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("Layout");
                // Both branches go through Enum.Parse, so the default setting must also be the
                // name or numeric text of a WallPaperLayout member. This case-sensitive overload
                // throws ArgumentException for any other text, including a blank default.
                return string.IsNullOrWhiteSpace(config) ? (WallPaperLayout)Enum.Parse(typeof(WallPaperLayout), Properties.Settings.Default.Layout) : (WallPaperLayout)Enum.Parse(typeof(WallPaperLayout), config);
            }
            // ToString stores the member name. A value with no named member is written as its
            // number, which Enum.Parse also accepts when reading it back.
            set { Dal.GetInstance.AddConfiguration("Layout", value.ToString()); }
        }

        public static double Left
        {
            get { return Properties.Settings.Default.Left; }
            set
            {
                Properties.Settings.Default.Left = value;
                // Unlike the Dal-backed properties, this saves the user settings file at once, so
                // a changed position persists without a separate Save call.
                Properties.Settings.Default.Save();
            }
        }

        public static string ProxyIp
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("ProxyIp");
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.ProxyIp : config;
            }
            set { Dal.GetInstance.AddConfiguration("ProxyIp", value); }
        }

        public static string ProxyLogin
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("ProxyLogin");
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.ProxyLogin : config;
            }
            set { Dal.GetInstance.AddConfiguration("ProxyLogin", value); }
        }

        /// <summary>
        /// Kept and returned as text. No numeric conversion or range check happens here.
        /// </summary>
        public static string ProxyPort
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("ProxyPort");
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.ProxyPort : config;
            }
            set { Dal.GetInstance.AddConfiguration("ProxyPort", value); }
        }

        public static string ProxyPwd
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("ProxyPwd");
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.ProxyPwd : config;
            }
            set { Dal.GetInstance.AddConfiguration("ProxyPwd", value); }
        }

        public static bool Randomizer
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("Randomizer");
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.Randomizer : bool.Parse(config);
            }
            set { Dal.GetInstance.AddConfiguration("Randomizer", value.ToString()); }
        }

        public static int RefreshIntervall
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("RefreshIntervall");
                // The setter writes digits with the invariant culture. int.Parse throws
                // FormatException for non-numeric text and OverflowException for values outside
                // Int32, for example "3000000000".
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.RefreshIntervall : int.Parse(config);
            }
            set { Dal.GetInstance.AddConfiguration("RefreshIntervall", value.ToString(CultureInfo.InvariantCulture)); }
        }

        public static string RefreshUnit
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("RefreshUnit");
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.RefreshUnit : config;
            }
            set { Dal.GetInstance.AddConfiguration("RefreshUnit", value); }
        }

        public static bool reWalls
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("reWalls");
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.reWalls : bool.Parse(config);
            }
            set { Dal.GetInstance.AddConfiguration("reWalls", value.ToString()); }
        }

        /// <summary>
        /// Instance property stored as plain text under its own key. A blank stored value falls
        /// back to the default password setting.
        /// </summary>
        public string ScreenSaverPassword
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("ScreenSaverPassword");
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.ScreenSaverPassword : config;
            }
            set { Dal.GetInstance.AddConfiguration("ScreenSaverPassword", value); }
        }

        public int ScreenSaverTimeout
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("ScreenSaverTimeout");
                // Instance counterpart of the interval properties. It parses the same way, so
                // non-numeric or out-of-range text throws instead of using the default.
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.ScreenSaverTimeout : int.Parse(config);
            }
            set { Dal.GetInstance.AddConfiguration("ScreenSaverTimeout", value.ToString(CultureInfo.InvariantCulture)); }
        }

        public static string ScreenSaverUnit
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("ScreenSaverUnit");
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.ScreenSaverUnit : config;
            }
            set { Dal.GetInstance.AddConfiguration("ScreenSaverUnit", value); }
        }

        public static bool SkinsBe
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("SkinsBe");
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.SkinsBe : bool.Parse(config);
            }
            set { Dal.GetInstance.AddConfiguration("SkinsBe", value.ToString()); }
        }

        public bool StpScreenSavMouseMove
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("StpScreenSavMouseMove");
                // Same bool round trip as the static flags, reached through an instance.
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.StpScreenSavMouseMove : bool.Parse(config);
            }
            set {
                Dal.GetInstance.AddConfiguration("StpScreenSavMouseMove", value.ToString());
            }
        }

        /// <summary>
        /// Normalises whatever is stored to one of two MahApps themes. A blank entry is replaced by
        /// the default setting first, so the default goes through the same mapping.
        /// </summary>
        public static AppTheme Theme
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("Theme");
                if (string.IsNullOrWhiteSpace(config))
                    config = Properties.Settings.Default.Theme;
                // The comparison is exact and case-sensitive. "Dark" and "BaseDark" give BaseDark,
                // while "dark", a misspelled name, or any other text gives BaseLight.
                if (config == "Dark" || config == "BaseDark")
                    return ThemeManager.GetAppTheme("BaseDark");
                return ThemeManager.GetAppTheme("BaseLight");
            }
            // Only the theme name is stored. Any theme other than BaseDark set here will read back
            // as BaseLight.
            set { Dal.GetInstance.AddConfiguration("Theme", value.Name); }
        }

        public static double Top
        {
            get { return Properties.Settings.Default.Top; }
            set
            {
                // Written and saved immediately, like Left and Width, so the value lasts across
                // restarts.
                Properties.Settings.Default.Top = value;
                Properties.Settings.Default.Save();
            }
        }

        public static int UpdateIntervall
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("UpdateIntervall");
                // Same round trip as RefreshIntervall. For example, setting 15 stores "15", and
                // the getter parses it back to 15.
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.UpdateIntervall : int.Parse(config);
            }
            set { Dal.GetInstance.AddConfiguration("UpdateIntervall", value.ToString(CultureInfo.InvariantCulture)); }
        }

        public static string UpdateUnit
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("UpdateUnit");
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.UpdateUnit : config;
            }
            set { Dal.GetInstance.AddConfiguration("UpdateUnit", value); }
        }

        public static bool UseProxy
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("UseProxy");
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.UseProxy : bool.Parse(config);
            }
            set { Dal.GetInstance.AddConfiguration("UseProxy", value.ToString()); }
        }

        public static bool wallBase
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("wallBase");
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.wallBase : bool.Parse(config);
            }
            set { Dal.GetInstance.AddConfiguration("wallBase", value.ToString()); }
        }

        public static string WallPapersPath
        {
            get
            {
                var config = Dal.GetInstance.GetConfiguration("WallPapersPath");
                // A blank stored path falls back to the default path setting. Nothing here checks
                // that the folder exists.
                return string.IsNullOrWhiteSpace(config) ? Properties.Settings.Default.WallPapersPath : config;
            }
            set { Dal.GetInstance.AddConfiguration("WallPapersPath", value); }
        }

        public static double Width
        {
            get { return Properties.Settings.Default.Width; }
            set
            {
                // Saves the settings file right after the assignment. Each change to Left, Top or
                // Width therefore writes the file once.
                Properties.Settings.Default.Width = value;
                Properties.Settings.Default.Save();
            }
        }
    }
}
