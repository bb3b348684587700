/*
 * Runs the tray-style wallpaper application: startup keeps a single instance, loads settings and
 * the language resources, starts the controller and an optional timer for periodic wallpaper
 * changes. A process-wide low-level keyboard hook, installed in the constructor and removed on
 * exit, turns Ctrl+Alt shortcuts into controller commands. While the controller reports the screen
 * saver as running, the hook swallows every key event and forwards key-downs to it. Unhandled
 * errors are logged in the background and shown in a dialog instead of ending the process.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using YAWD.BL.Services;
using YAWD.Data;
using YAWD.Utils;
using YAWD.Windows;
using MessageBox = System.Windows.MessageBox;

namespace YAWD {
    /// <summary>
    ///     Logique d'interaction pour App.xaml
    /// </summary>
    public partial class App {
        /// <summary>
        /// Held for the life of the app so the named mutex stays owned and later launches see it.
        /// </summary>
        private Mutex _mutex;
        private ResourceDictionary _loadedLanguageResourceDictionary;
        #region Public And Protected Methods
        public string Ip { get; set; }
        public DispatcherTimer Timer { get; set; } = new DispatcherTimer();
        /// <summary>
        /// Keeping the hook delegate in a static field keeps it reachable while native code still
        /// calls it.
        /// </summary>
        private static readonly InterceptKeys.LowLevelKeyboardProc Proc = HookCallback;
        private static IntPtr _hookId = IntPtr.Zero;
        private static readonly Controller Controller = new Controller();
        public App() {
            // Closing windows must not end the process, because the hook and timer work without
            // any window open; only an explicit Shutdown ends it.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            try {
                // If installing fails, the error is swallowed and the app runs without global
                // shortcuts.
                _hookId = InterceptKeys.SetHook(Proc);
            } catch {
                if (_hookId != IntPtr.Zero) InterceptKeys.UnhookWindowsHookEx(_hookId);
            }
        }
        public static IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam) {
            if (nCode >= 0) {
                // Modifier state is read from the current keyboard state, not from the hook data.
                var isAltPressed = (Control.ModifierKeys & (Keys.Alt)) != 0;
                var isCtrlPressed = (Control.ModifierKeys & (Keys.Control)) != 0;
                // lParam points to the low-level hook structure, whose first 32-bit field is the
                // virtual-key code.
                var vkCode = Marshal.ReadInt32(lParam);
                var key = (Keys) vkCode;

                // Each shortcut fires only on key-down and only when the screen saver is off;
                // returning 1 stops the key from reaching other applications.
                if (isAltPressed && isCtrlPressed && key == Keys.V && !Controller.IsScreenSaverRunning && (int) wParam == InterceptKeys.WmKeydown) {
                    Controller.StartScreenSaver();
                    return (IntPtr) 1;
                }

                if (isAltPressed && isCtrlPressed && key == Keys.O && !Controller.IsScreenSaverRunning && (int) wParam == InterceptKeys.WmKeydown) {
                    Controller.ShowMainWindow();
                    return (IntPtr) 1;
                }

                if (isAltPressed && isCtrlPressed && key == Keys.C && !Controller.IsScreenSaverRunning && (int) wParam == InterceptKeys.WmKeydown) {
                    Controller.ChangeWallpaper();
                    return (IntPtr) 1;
                }

                if (isAltPressed && isCtrlPressed && key == Keys.E && !Controller.IsScreenSaverRunning && (int) wParam == InterceptKeys.WmKeydown) {
                    Controller.ExcludeWallpaper();
                    return (IntPtr) 1;
                }

                if (isAltPressed && isCtrlPressed && key == Keys.D && !Controller.IsScreenSaverRunning && (int) wParam == InterceptKeys.WmKeydown) {
                    Controller.DeleteWallpaper();
                    return (IntPtr) 1;
                }

                // In screen saver mode no key event ever reaches other programs: system
                // combinations and special keys are dropped outright, and the rest go to the
                // controller on key-down only.
                if (Controller.IsScreenSaverRunning) {
                    if (key == Keys.LWin || key == Keys.RWin) return (IntPtr) 1;

                    if (isAltPressed && key == Keys.Tab) return (IntPtr) 1;
                    if (isAltPressed && key == Keys.Space) return (IntPtr) 1;
                    if (isCtrlPressed && key == Keys.Escape) return (IntPtr) 1;

                    if (key == Keys.None) return (IntPtr) 1;
                    // Keys.Back is 8, so codes 0 to 8 are dropped, which covers the mouse-button
                    // codes, Cancel and Backspace.
                    if (key <= Keys.Back) return (IntPtr) 1;
                    if (key == Keys.Menu) return (IntPtr) 1;
                    if (key == Keys.Pause) return (IntPtr) 1;
                    if (key == Keys.Help) return (IntPtr) 1;
                    if (key == Keys.Sleep) return (IntPtr) 1;
                    if (key == Keys.Apps) return (IntPtr) 1;
                    if (key >= Keys.KanaMode && key <= Keys.HanjaMode) return (IntPtr) 1;
                    if (key >= Keys.IMEConvert && key <= Keys.IMEModeChange) return (IntPtr) 1;
                    if (key >= Keys.BrowserBack && key <= Keys.BrowserHome) return (IntPtr) 1;
                    if (key >= Keys.MediaNextTrack && key <= Keys.OemClear) return (IntPtr) 1;

                    if ((int) wParam == InterceptKeys.WmKeydown) Controller.ProcessKey(key); // swallow keyUp ant keyDown   

                    return (IntPtr) 1;
                }
            }
            // Negative nCode values, and keys not handled above, must be passed on to the next
            // hook unchanged.
            return InterceptKeys.CallNextHookEx(_hookId, nCode, wParam, lParam);
        }

        #endregion

        private Collection<ResourceDictionary> MergedDictionaries => Resources.MergedDictionaries;

        public ResourceDictionary LoadedLanguageResourceDictionary => _loadedLanguageResourceDictionary;

        protected override void OnStartup(StartupEventArgs e) {
            try {
                bool firstPass;
                // Asking for initial ownership makes firstPass false when another instance already
                // owns the name.
                _mutex = new Mutex(true, "YAWD.Singleton", out firstPass);
                if (!firstPass) {
                    Current.Shutdown();
                    return;
                }
                Ip = string.Empty;
                base.OnStartup(e);
            } catch (Exception ex) {
                CatchException(ex);
            }
        }

        private void Application_Startup(object sender, StartupEventArgs e) {
            try {
                Timer.Tick += ChangeWallPaper;
                Ip = DatabaseServices.GetIp();

                // Several language dictionaries may be merged; the loop keeps the last one, which
                // wins resource lookups.
                foreach (ResourceDictionary dictionary in MergedDictionaries) {
                    if (dictionary.Source != null && dictionary.Source.OriginalString.Contains("Languages\\"))
                        // Toujours définir la dernière langue ressources 
                        _loadedLanguageResourceDictionary = dictionary;
                }
                Controller.Launch();
                // A zero or negative interval leaves the timer stopped, so wallpapers change only
                // by shortcut; the unit text must parse as a Units name or startup reports an
                // error.
                if (MySettings.RefreshIntervall > 0) {
                    Timer.Interval = Util.GetDuration(MySettings.RefreshIntervall, (Units) Enum.Parse(typeof(Units), MySettings.RefreshUnit));
                    Timer.Start();
                }
            } catch (Exception ex) {
                CatchException(ex);
            }
        }

        public void ApplyLanguage(Uri objLanguageDictionaryUri) {
            // Si URI est valide...
            if (!string.IsNullOrEmpty(objLanguageDictionaryUri.OriginalString)) {
                // Charge le resouce dictionary en mémore
                ResourceDictionary objLanguageResourceDictionary = (ResourceDictionary) LoadComponent(objLanguageDictionaryUri);

                // Si ok...
                if (objLanguageResourceDictionary != null) {
                    // The old language dictionary is removed before the new one is added, so
                    // lookups resolve only to the new language.
                    MergedDictionaries.Remove(_loadedLanguageResourceDictionary);
                    _loadedLanguageResourceDictionary = objLanguageResourceDictionary;

                    MergedDictionaries.Add(objLanguageResourceDictionary);
                }
            }
        }

        private void ChangeWallPaper(object sender, EventArgs e) {
            Controller.ChangeWallpaper();
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) {
            CatchException(e.Exception);
            // Marking the exception handled keeps the application running after the dialog.
            e.Handled = true;
        }

        private static void CatchException(Exception ex) {
            // Logging runs on a background task so the modal dialog is not delayed by it.
            Task.Factory.StartNew(() => Util.LogException(ex, "NoParams"));
            new MessageBoxYesNo(ex.Message, false, true).ShowDialog();
        }

        private void App_OnExit(object sender, ExitEventArgs e) {
            // The hook is removed only if installing it produced a handle.
            if (_hookId != IntPtr.Zero) InterceptKeys.UnhookWindowsHookEx(_hookId);
        }
    }
}
