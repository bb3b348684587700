using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Newtonsoft.Json;
using YAWD.BL.Helpers;
using YAWD.Data;

namespace YAWD.Utils
{
    /// <summary>
    /// Shared helpers: durations, the error log, the desktop wallpaper, the provider folders and
    /// the calls to the program's web service.
    /// </summary>
    internal static class Util
    {
        private const int SpiSetDeskWallpaper = 0x0014;
        private const int SpifUpdateIniFile = 0x01;
        private const int SpifSendWinIniChange = 0x02;
        private static readonly object LogLock = new object();
        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png" };

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int SystemParametersInfo(int uAction, int uParam, string lpvParam, int fuWinIni);

        public static TimeSpan GetDuration(int value, Units unit)
        {
            switch (unit)
            {
                case Units.Seconds:
                    return TimeSpan.FromSeconds(value);
                case Units.Minutes:
                    return TimeSpan.FromMinutes(value);
                case Units.Hours:
                    return TimeSpan.FromHours(value);
                default:
                    return TimeSpan.FromDays(value);
            }
        }

        /// <summary>
        /// Appends the error and the parameters of the failed call to Documents\Yawd\Yawd.log.
        /// Logging never throws: a log that can't be written is given up.
        /// </summary>
        public static void LogException(this Exception ex, string parameters)
        {
            try
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Yawd");
                Directory.CreateDirectory(folder);
                lock (LogLock)
                    File.AppendAllText(Path.Combine(folder, "Yawd.log"),
                        DateTime.Now + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace +
                        Environment.NewLine + "Params : " + parameters + Environment.NewLine + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets the picture as desktop wallpaper in the style of MySettings.Layout and records it
        /// as MySettings.CurrentWallPaper. Returns false when the file can't be used, so that the
        /// caller picks another; an empty path (no picture at all) leaves the wallpaper as it is.
        /// </summary>
        public static bool ChangeWallPaper(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return true;
            if (!File.Exists(path)) return false;

            string style, tile;
            switch (MySettings.Layout)
            {
                case WallPaperLayout.Center:
                    style = "0"; tile = "0";
                    break;
                case WallPaperLayout.Tile:
                    style = "0"; tile = "1";
                    break;
                case WallPaperLayout.Stretch:
                    style = "2"; tile = "0";
                    break;
                case WallPaperLayout.Fit:
                    style = "6"; tile = "0";
                    break;
                default:
                    style = "10"; tile = "0";
                    break;
            }
            using (var key = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop", true))
            {
                if (key != null)
                {
                    key.SetValue("WallpaperStyle", style);
                    key.SetValue("TileWallpaper", tile);
                }
            }

            if (SystemParametersInfo(SpiSetDeskWallpaper, 0, path, SpifUpdateIniFile | SpifSendWinIniChange) == 0)
                return false;
            MySettings.CurrentWallPaper = path;
            return true;
        }

        /// <summary>
        /// The pictures of one provider, in its sub-folder of the download folder.
        /// </summary>
        public static IList<string> LoadImage(Providers provider, string folder)
        {
            var providerFolder = Path.Combine(folder, provider.ToString());
            if (!Directory.Exists(providerFolder)) return new List<string>();
            return Directory.GetFiles(providerFolder)
                .Where(file => ImageExtensions.Contains(Path.GetExtension(file).ToLowerInvariant()))
                .ToList();
        }

        /// <summary>
        /// Tells the web service that the event (a provider's update or get-all) happened.
        /// </summary>
        public static void NotifyEvent(string eventName)
        {
            var url = Properties.Settings.Default.NotifyEventUrl + "?event=" + Uri.EscapeDataString(eventName) +
                      "&ip=" + Uri.EscapeDataString(Dal.GetInstance.GetIp());
            Download(url);
        }

        /// <summary>
        /// The newest news after newsId, or null when there is none.
        /// </summary>
        internal static News GetLatestNews(int newsId)
        {
            var json = Download(Properties.Settings.Default.NewsServiceUrl + "?id=" + newsId);
            try
            {
                return string.IsNullOrWhiteSpace(json) ? null : JsonConvert.DeserializeObject<News>(json);
            }
            catch (JsonException ex)
            {
                ex.LogException(json);
                return null;
            }
        }

        /// <summary>
        /// This machine's address as the web service sees it, or an empty string.
        /// </summary>
        public static string GetExternalIp()
        {
            return Download(Properties.Settings.Default.IpServiceUrl).Trim();
        }

        public static Version GetAppVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>
        /// The file path of a "Data Source=path" connection string.
        /// </summary>
        public static string ParseConnectionString(this string connectionString)
        {
            return connectionString.Replace("Data Source=", "").Replace('"', ' ').Trim();
        }

        /// <summary>
        /// The answer of the web service, or an empty string when it fails (the failure is logged).
        /// </summary>
        private static string Download(string url)
        {
            try
            {
                using (var client = new WebClient())
                    return client.DownloadString(url);
            }
            catch (Exception ex)
            {
                ex.LogException(url);
                return string.Empty;
            }
        }
    }
}
