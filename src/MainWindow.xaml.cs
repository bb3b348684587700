/*
 * Shows and saves the program's options, keeps one panel for each enabled provider and a tray
 * icon, and at start shows the latest news and any new version found by a background task. The
 * constructor's order matters: the database is upgraded before it is read or written, and
 * LoadOptions sets _loading so that change handlers fired while it fills the controls return
 * without saving. Closing is turned into hiding unless BtnExit_Click has set _exiting, so the
 * program keeps running in the tray. Controller supplies the screensaver settings and does the
 * showing and final closing of the window.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using YAWD.BL.Helpers;
using YAWD.BL.Services;
using YAWD.Data;
using YAWD.UserControls;
using YAWD.Utils;
using YAWD.Windows;

namespace YAWD
{
    /// <summary>
    /// Main window: the providers, the wallpaper and screensaver options, the news and the donation.
    /// Closing it only hides it; the tray icon, Ctrl+Alt+O and Exit are the ways back and out.
    /// </summary>
    public partial class MainWindow
    {
        private readonly Controller _controller;
        private readonly System.Windows.Forms.NotifyIcon _notifyIcon;
        /// <summary>
        /// True only while LoadOptions runs; WallPaperOptions_Changed, CboLanguage_SelectionChanged
        /// and ScreenSaverOptions_Changed return at once while it is set.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// Set only by BtnExit_Click; it makes MainWindow_OnClosing let the window close instead of
        /// hiding it.
        /// </summary>
        private bool _exiting;

        public MainWindow(Controller controller)
        {
            InitializeComponent();
            _controller = controller;

            // Runs before the database is read or written below.
            DatabaseServices.Upgrade();
            // Adds one to the stored start count each time the window is built.
            DatabaseServices.UpdateCount(DatabaseServices.GetCount() + 1);
            ApplyLanguage(MySettings.DefaultLanguage);

            Left = MySettings.Left;
            Top = MySettings.Top;
            Width = MySettings.Width;
            Height = MySettings.Height;
            // Seeds the state to restore; MainWindow_OnStateChanged keeps it current afterwards.
            CurrentWindowState = WindowState;

            LoadOptions();
            LoadProviders();
            // The button is hidden once the database records a donation; BtnDonate_Click checks
            // again after its dialog.
            BtnDonate.Visibility = DatabaseServices.GetDonate() ? Visibility.Collapsed : Visibility.Visible;

            // The tray icon stays visible while the window is hidden and is disposed only in
            // BtnExit_Click.
            _notifyIcon = new System.Windows.Forms.NotifyIcon
            {
                Icon = System.Drawing.SystemIcons.Application,
                Text = Title,
                Visible = true
            };
            // Double-click runs the OpenApp command, whose handler asks Controller to show the
            // window.
            _notifyIcon.DoubleClick += (sender, e) => Commands.OpenApp.Execute(null, this);

            // The web calls run off the UI thread; ShowNews creates windows, so its call goes back
            // to the UI thread through Dispatcher.Invoke.
            Task.Factory.StartNew(() =>
            {
                var news = NewsService.GetLastNews(MySettings.LastMessage);
                var newVersion = NewsService.CheckVersion();
                Dispatcher.Invoke(() => ShowNews(news, newVersion));
            });
        }

        /// <summary>
        /// The last state that was not minimized, restored by Controller.ShowMainWindow.
        /// </summary>
        public WindowState CurrentWindowState { get; private set; }

        private void LoadOptions()
        {
            _loading = true;
            LstFolders.ItemsSource = WallPaperServices.GetIncludedFolders();
            LstScreenSaverFolders.ItemsSource = WallPaperServices.GetScreenSaverFolders();

            TxtRefreshIntervall.Text = MySettings.RefreshIntervall.ToString();
            CboRefreshUnit.ItemsSource = Enum.GetValues(typeof(Units));
            // RefreshUnit stores a Units name; Enum.Parse throws if the stored text is not one.
            CboRefreshUnit.SelectedItem = Enum.Parse(typeof(Units), MySettings.RefreshUnit);
            CboLayout.ItemsSource = Enum.GetValues(typeof(WallPaperLayout));
            CboLayout.SelectedItem = MySettings.Layout;
            TxtWallPapersPath.Text = MySettings.WallPapersPath;
            LstResolutions.ItemsSource = ResolutionServices.GetResolutions();
            CboLanguage.ItemsSource = new[] { "English", "French" };
            CboLanguage.SelectedItem = MySettings.DefaultLanguage;
            ChkBing.IsChecked = MySettings.Bing;

            // Screensaver values come partly from MySettings and partly from Controller's Settings
            // object; ScreenSaverOptions_Changed writes each back to the same place.
            var settings = _controller.Settings;
            ChkEnableScreenSaver.IsChecked = MySettings.EnableScreenSaver;
            TxtScreenSaverTimeout.Text = settings.ScreenSaverTimeout.ToString();
            CboScreenSaverUnit.ItemsSource = Enum.GetValues(typeof(Units));
            CboScreenSaverUnit.SelectedItem = Enum.Parse(typeof(Units), MySettings.ScreenSaverUnit);
            PwdScreenSaver.Password = settings.ScreenSaverPassword;
            ChkDisplayDate.IsChecked = settings.DisplayDate;
            ChkDisplayTime.IsChecked = settings.DisplayTime;
            ChkDisplayCpu.IsChecked = settings.DisplayCpu;
            ChkDisplayMemory.IsChecked = settings.DisplayMemory;
            ChkStpScreenSavMouseMove.IsChecked = settings.StpScreenSavMouseMove;
            _loading = false;
        }

        /// <summary>
        /// One panel for each provider whose option (the MySettings property of its name) is on.
        /// </summary>
        private void LoadProviders()
        {
            ProvidersPanel.Children.Clear();
            // Each Providers name must name a static bool property of MySettings; Bing reads
            // MySettings.Bing.
            foreach (Providers provider in Enum.GetValues(typeof(Providers)))
                if ((bool)typeof(MySettings).GetProperty(provider.ToString()).GetValue(null, null))
                    ProvidersPanel.Children.Add(new UcProvider { Name = provider.ToString(), GetAll = true });
        }

        private static void ApplyLanguage(string language)
        {
            ((App)Application.Current).ApplyLanguage(new Uri(@"Languages\" + language + ".xaml", UriKind.Relative));
        }

        private void ShowNews(News news, SyndicationItem newVersion)
        {
            // LastMessage advances only when a viewer opened, so news whose link is not an
            // absolute URI is fetched again at the next start.
            if (news != null && OpenNewsViewer(news.Title, news.Link))
                MySettings.LastMessage = news.Id.ToString();
            if (newVersion != null)
                OpenNewsViewer(newVersion.Title.Text, newVersion.Links.Select(link => link.Uri.ToString()).FirstOrDefault());
        }

        private static bool OpenNewsViewer(string title, string address)
        {
            Uri uri;
            // A null or relative address fails TryCreate, and no viewer is shown.
            if (!Uri.TryCreate(address, UriKind.Absolute, out uri)) return false;
            var viewer = new NewsViewer { Title = title };
            viewer.hylLink.Inlines.Add(title);
            viewer.hylLink.NavigateUri = uri;
            viewer.Show();
            return true;
        }

        private static string BrowseFolder()
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
                return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dialog.SelectedPath : null;
        }

        private void BtnAddFolder_Click(object sender, RoutedEventArgs e)
        {
            var folder = BrowseFolder();
            if (folder == null) return;
            WallPaperServices.AddIncludeFolder(folder);
            // The list is reloaded from the service, so it shows what was stored.
            LstFolders.ItemsSource = WallPaperServices.GetIncludedFolders();
        }

        private void BtnRemoveFolder_Click(object sender, RoutedEventArgs e)
        {
            if (LstFolders.SelectedItem == null) return;
            WallPaperServices.DeleteIncludedFolder(LstFolders.SelectedItem.ToString());
            LstFolders.ItemsSource = WallPaperServices.GetIncludedFolders();
        }

        private void BtnAddScreenSaverFolder_Click(object sender, RoutedEventArgs e)
        {
            var folder = BrowseFolder();
            if (folder == null) return;
            WallPaperServices.AddScreenSaverFolder(folder);
            LstScreenSaverFolders.ItemsSource = WallPaperServices.GetScreenSaverFolders();
        }

        private void BtnRemoveScreenSaverFolder_Click(object sender, RoutedEventArgs e)
        {
            if (LstScreenSaverFolders.SelectedItem == null) return;
            WallPaperServices.DeleteScreenSaverFolder(LstScreenSaverFolders.SelectedItem.ToString());
            LstScreenSaverFolders.ItemsSource = WallPaperServices.GetScreenSaverFolders();
        }

        /// <summary>
        /// Saves the refresh and layout options; the refresh timer follows at once and stays
        /// stopped for an interval of zero or less, as at start.
        /// </summary>
        private void WallPaperOptions_Changed(object sender, RoutedEventArgs e)
        {
            int interval;
            // Text that is not an integer saves nothing and leaves the timer as it was.
            if (_loading || !int.TryParse(TxtRefreshIntervall.Text, out interval)) return;
            MySettings.RefreshIntervall = interval;
            MySettings.RefreshUnit = CboRefreshUnit.SelectedItem.ToString();
            MySettings.Layout = (WallPaperLayout)CboLayout.SelectedItem;

            var timer = ((App)Application.Current).Timer;
            timer.Stop();
            if (interval <= 0) return;
            // GetDuration turns 15 with Minutes into 00:15:00.
            timer.Interval = Util.GetDuration(interval, (Units)CboRefreshUnit.SelectedItem);
            timer.Start();
        }

        private void BtnWallPapersPath_Click(object sender, RoutedEventArgs e)
        {
            var folder = BrowseFolder();
            if (folder == null) return;
            MySettings.WallPapersPath = folder;
            TxtWallPapersPath.Text = folder;
            // Panels are rebuilt after the path changes; Bing.Init reads WallPapersPath whenever
            // it runs.
            LoadProviders();
        }

        private void Resolution_Click(object sender, RoutedEventArgs e)
        {
            // The whole bound list is saved each time one resolution is clicked.
            ResolutionServices.UpdateResolutions((System.Collections.IList)LstResolutions.ItemsSource);
        }

        private void CboLanguage_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (_loading) return;
            MySettings.DefaultLanguage = CboLanguage.SelectedItem.ToString();
            ApplyLanguage(MySettings.DefaultLanguage);
        }

        private void ChkBing_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool; only true counts as on.
            MySettings.Bing = ChkBing.IsChecked == true;
            LoadProviders();
        }

        private void ScreenSaverOptions_Changed(object sender, RoutedEventArgs e)
        {
            int timeout;
            if (_loading || !int.TryParse(TxtScreenSaverTimeout.Text, out timeout)) return;
            var settings = _controller.Settings;
            MySettings.EnableScreenSaver = ChkEnableScreenSaver.IsChecked == true;
            settings.ScreenSaverTimeout = timeout;
            MySettings.ScreenSaverUnit = CboScreenSaverUnit.SelectedItem.ToString();
            settings.ScreenSaverPassword = PwdScreenSaver.Password;
            settings.DisplayDate = ChkDisplayDate.IsChecked == true;
            settings.DisplayTime = ChkDisplayTime.IsChecked == true;
            settings.DisplayCpu = ChkDisplayCpu.IsChecked == true;
            settings.DisplayMemory = ChkDisplayMemory.IsChecked == true;
            settings.StpScreenSavMouseMove = ChkStpScreenSavMouseMove.IsChecked == true;
        }

        private void BtnDonate_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the page closes, so GetDonate below sees any donation it
            // recorded.
            new DonatePage().ShowDialog();
            BtnDonate.Visibility = DatabaseServices.GetDonate() ? Visibility.Collapsed : Visibility.Visible;
        }

        private void BtnExit_Click(object sender, RoutedEventArgs e)
        {
            // Set before Shutdown closes the window, so that MainWindow_OnClosing lets the close
            // go ahead.
            _exiting = true;
            _controller.Close();
            // Disposing removes the icon from the tray.
            _notifyIcon.Dispose();
            Application.Current.Shutdown();
        }

        private void OpenApp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _controller.ShowMainWindow();
        }

        private void MainWindow_OnStateChanged(object sender, EventArgs e)
        {
            // Minimized is never stored, so restoring brings the window back Normal or Maximized.
            if (WindowState != WindowState.Minimized) CurrentWindowState = WindowState;
        }

        /// <summary>
        /// Saves the window's place; unless the program exits, the window is only hidden.
        /// </summary>
        private void MainWindow_OnClosing(object sender, CancelEventArgs e)
        {
            // When maximized or minimized, RestoreBounds gives the last normal rectangle, so the
            // saved size is never that of a maximized screen.
            var bounds = WindowState == WindowState.Normal ? new Rect(Left, Top, Width, Height) : RestoreBounds;
            // Height does not save the settings by itself; the setters after it do.
            MySettings.Height = bounds.Height;
            MySettings.Left = bounds.Left;
            MySettings.Top = bounds.Top;
            MySettings.Width = bounds.Width;
            if (_exiting) return;
            // Cancelling the close keeps the window and its state for the tray icon or Ctrl+Alt+O
            // to show again.
            e.Cancel = true;
            Hide();
        }
    }
}
