/*
 * Runs a wallpaper changer and a screen saver locked by a password. Launch starts a dispatcher
 * timer that polls idle time. Once the idle time reaches the configured timeout, StartScreenSaver
 * stops the timer and opens one topmost window per screen. Keys passed to ProcessKey build up in
 * AllKeys until the password sequence appears, and then StopScreenSaver closes the windows, clears
 * the buffer and restarts the timer. Deleting or excluding a wallpaper acts on the current one and
 * then picks a new random wallpaper.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using YAWD.BL.Services;
using YAWD.Data;
using YAWD.Exceptions;
using YAWD.Utils;
using YAWD.Windows;

namespace YAWD {
    public class Controller {
        private readonly DispatcherTimer _screenSaverTimer = new DispatcherTimer();
        private MainWindow _mainWindow;
        private List<ScreenSaver> _screenSaverWindows = new List<ScreenSaver>();

        public bool IsScreenSaverRunning { get; set; }

        public StringBuilder AllKeys { get; set; }

        public MySettings Settings { get; set; }

        public void Launch() {
            _screenSaverTimer.Tick += ScreenSaverTimer_Tick;
            // A two millisecond interval means idle time is checked almost continuously on the UI
            // thread.
            _screenSaverTimer.Interval = new TimeSpan(0, 0, 0, 0, 2);
            _screenSaverTimer.Start();
            Settings = new MySettings();

            _mainWindow = new MainWindow(this);
            _mainWindow.Show();
        }

        public void ChangeWallpaper() {
            try {
                var change = false;
                // Retries with a new random pick until Util.ChangeWallPaper reports success.
                while (!change)
                    change = Util.ChangeWallPaper(WallPaperServices.GetRandomWallpaper());
            }
            catch (NoPictureFolderException ex) {
                new MessageBoxYesNo(ex.Message, false, true).ShowDialog();
            }
            catch (Exception ex) {
                CatchException(ex);
            }
        }

        public void Close() {
            _screenSaverTimer.Stop();
            _screenSaverTimer.Tick -= ScreenSaverTimer_Tick;
        }

        public void DeleteWallpaper() {
            // The current path is used here, before ChangeWallpaper sets a different wallpaper.
            System.IO.File.Delete(MySettings.CurrentWallPaper);
            ChangeWallpaper();
        }

        public void ExcludeWallpaper() {
            WallPaperServices.AddExcludeWallPaper(MySettings.CurrentWallPaper);
            ChangeWallpaper();
        }

        private void ScreenSaverTimer_Tick(object sender, EventArgs e) {
            if (MySettings.EnableScreenSaver) {
                var lastInput = IdleTimeFinder.GetLastInputTime();
                // Idle seconds are compared with the timeout converted to seconds, using the unit
                // name parsed into Units.
                if (lastInput >= Util.GetDuration(Settings.ScreenSaverTimeout,
                    (Units) Enum.Parse(typeof (Units), MySettings.ScreenSaverUnit)).TotalSeconds)
                    StartScreenSaver();
            }
        }

        public void ShowMainWindow() {
            _mainWindow.Show();
            _mainWindow.Activate();
            _mainWindow.WindowState = _mainWindow.CurrentWindowState;
        }

        public void StartScreenSaver() {
            AllKeys = new StringBuilder();
            // The timer is stopped first so that later ticks cannot open a second set of windows
            // while these are shown.
            _screenSaverTimer.Stop();
            foreach (var screen in Screen.AllScreens) {
                var win = new ScreenSaver(this, screen.Primary) {
                    Left = screen.WorkingArea.Left,
                    Top = screen.WorkingArea.Top,
                    WindowStyle = WindowStyle.None,
                    Topmost = true
                };
                win.Show();
                _screenSaverWindows.Add(win);
            }
            IsScreenSaverRunning = true;
        }

        public void StopScreenSaver() {
            foreach (var window in _screenSaverWindows)
                window.Close();

            // A fresh list drops the closed windows before the next start adds new ones.
            _screenSaverWindows = new List<ScreenSaver>();

            IsScreenSaverRunning = false;
            AllKeys = new StringBuilder();
            // Restarting the timer resumes idle polling for the next activation.
            _screenSaverTimer.Start();
        }

        public void ProcessKey(Keys key) {
            // Each key is appended as the character it types without Shift, uppercase for letters,
            // and the password is read key by key in the same form, so digits, spaces and
            // punctuation match. Contains lets wrong keystrokes come before the password.
            var keyChar = InterceptKeys.KeyChar((int) key);
            if (keyChar != '\0') AllKeys.Append(keyChar);
            if (AllKeys.ToString().Contains(InterceptKeys.KeyChars(Settings.ScreenSaverPassword)))
                StopScreenSaver();
        }

        private static void CatchException(Exception ex) {
            // Logging runs on a background task, so the dialog opens without waiting for it.
            Task.Factory.StartNew(() => Util.LogException(ex, "NoParams"));
            new MessageBoxYesNo(ex.Message, false, true).ShowDialog();
        }
    }
}
