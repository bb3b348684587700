/*
 * Hosts one wallpaper provider inside an expander. On load, the control's Name is parsed as a
 * Providers value, and the class of the same name in YAWD.BL.Providers is created and initialised.
 * Its progress, current-image and image-list events are then re-raised as property changes for the
 * bound properties. Update and get-all each run the provider's update or getAll on a background
 * worker, with the progress bar showing until that worker completes, and the shared _updateWorker
 * field allows one such run at a time. Alongside each run, a second worker passes the provider
 * name to Util.NotifyEvent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using YAWD.BL.Helpers;
using YAWD.BL.Providers;
using YAWD.BL.Services;
using YAWD.Data;
using YAWD.Utils;
using YAWD.Windows;

namespace YAWD.UserControls
{
    /// <summary>
    /// Interaction logic for UcProvider.xaml
    /// </summary>
    public partial class UcProvider : INotifyPropertyChanged
    {
        /// <summary>
        /// Set once in UserControl_Loaded from Name. Both the image loading and the notify worker
        /// use it.
        /// </summary>
        private Providers _providerName;
        /// <summary>
        /// Null until UserControl_Loaded creates the provider; the bound getters return defaults
        /// while it is null.
        /// </summary>
        private IProvider _provider;
        private readonly string _initPath = string.Empty;

        #region Ctor
        public UcProvider()
        {

            // A blank or whitespace setting falls back to the Personal folder, and the choice is
            // fixed for the control's lifetime.
            if (string.IsNullOrWhiteSpace(MySettings.WallPapersPath))
                _initPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            else
                _initPath = MySettings.WallPapersPath;
            InitializeComponent();

            // This worker is reused for every run. RunWorkerAsync throws while it is still busy,
            // and the callers swallow that so the run still starts.
            _backgroundActivity.DoWork += _backgroundActivity_DoWork;
        }

        #endregion



        private void provider_ProgressChanged(object sender, EventArgs e)
        {

            // The bound progress bar re-reads PbarCurrent, which reads _provider.Current.
            OnPropertyChanged("PbarCurrent");
        }

        public double PbarCurrent
        {
            get
            {
                if (_provider != null)
                    return _provider.Current;
                else
                    return 0;
            }
        }

        private void provider_CurrentImageChanged(object sender, EventArgs e)
        {

            OnPropertyChanged("LblCurrentImage");
        }

        public string LblCurrentImage
        {
            get
            {
                // Falls back to the last downloaded image while no current image is set.
                if (_provider != null)
                    if (string.IsNullOrWhiteSpace(_provider.CurrentImage))
                        return _provider.LastDwImage;
                    else
                        return _provider.CurrentImage;
                else
                    return string.Empty;
            }
        }

        private void provider_ImagesChanged(object sender, EventArgs e)
        {

            OnPropertyChanged("LstImages");
        }

        public IList<string> LstImages
        {
            get
            {
                // Images are supplied only while the expander is open, so a collapsed control
                // binds an empty list and decodes no thumbnails.
                if (_provider != null)
                    if (IsExpanded)
                    {
                        if (_provider.Images != null)
                            return _provider.Images;
                        // With no list yet on the provider, the list is loaded from disk for this
                        // provider and _initPath but not stored.
                        return Util.LoadImage(_providerName, _initPath);
                    }
                    else
                        return new List<string>();
                return new List<string>();
            }
        }


        /// <summary>
        /// When false, the get-all button stays collapsed, both on load and after each run.
        /// </summary>
        public bool GetAll { private get; set; }

        /// <summary>
        /// Starts from the XAML value, is then tracked by the expand and collapse handlers, and is
        /// read by LstImages.
        /// </summary>
        public bool IsExpanded { private get; set; }

        readonly BackgroundWorker _backgroundActivity = new BackgroundWorker();

        /// <summary>
        /// Non-null while an update or get-all runs. Both start paths check it, and the completion
        /// handlers clear it.
        /// </summary>
        private BackgroundWorker _updateWorker;

        #region Events

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            if (!GetAll)
                BtnGetAll.Visibility = Visibility.Collapsed;

            // Enum.Parse throws unless Name matches a Providers member.
            _providerName = (Providers)Enum.Parse(typeof(Providers), Name);

            // Type.GetType without an assembly name searches only the calling assembly and
            // mscorlib. If the class is not found there, the control stays empty.
            var providerType = Type.GetType("YAWD.BL.Providers." + _providerName);
            if (providerType != null)
            {
                // The provider class needs a public parameterless constructor and must implement
                // IProvider, or the cast throws.
                _provider = (IProvider)Activator.CreateInstance(providerType);

                if (_provider != null)
                {
                    _provider.Init();

                    _provider.ProgressChanged += provider_ProgressChanged;
                    _provider.CurrentImageChanged += provider_CurrentImageChanged;
                    _provider.ImagesChanged += provider_ImagesChanged;
                    _provider.CurrentImage = _provider.LastDwImage;

                    LblLastUpdated.Text = _provider.LastUpdated.ToString("d");
                    LblUrl.Text = _provider.URL;
                    // Raised explicitly so the label shows the image even if setting CurrentImage
                    // raised no event.
                    OnPropertyChanged("LblCurrentImage");

                    ExpExpander.Header = _providerName.ToString().ToUpperInvariant();
                    // Setting this to true raises Expanded, so Expander_Expanded loads the images
                    // now that _provider exists.
                    ExpExpander.IsExpanded = IsExpanded;
                }
            }

        }

        #endregion


        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void btnGetAll_Click(object sender, RoutedEventArgs e)
        {
            var win = new MessageBoxYesNo("Do you really want to get all the image ?", true, false);
            var res = win.ShowDialog();
            // Only a true result, with no run in progress, starts the get-all.
            if (res != null)
                if ((bool)res && _updateWorker == null)
                {
                    try
                    {
                        // Throws if the previous notification is still running. That is ignored,
                        // so the get-all starts regardless.
                        _backgroundActivity.RunWorkerAsync(_providerName.ToString());
                    }
                    catch (Exception) { }
                    ShowProgressBar();
                    _updateWorker = new BackgroundWorker();
                    _updateWorker.DoWork += worker_DoWork;
                    _updateWorker.RunWorkerCompleted += worker_RunWorkerCompleted;
                    _updateWorker.RunWorkerAsync();
                }
        }

        /// <summary>
        /// Runs on the UI thread because the worker was started from it. It restores the buttons,
        /// frees the single-run slot and shows any exception thrown by getAll.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            HideProgressbar();
            _updateWorker = null;
            if (e.Error != null) new MessageBoxYesNo(e.Error.Message, false, true).ShowDialog();
        }

        /// <summary>
        /// Called by both Cancel and completion, so it can run twice for one run.
        /// </summary>
        private void HideProgressbar()
        {

            ProgressBar.Visibility = Visibility.Collapsed;
            BtnCancel.Visibility = Visibility.Collapsed;
            if (GetAll)
                BtnGetAll.Visibility = Visibility.Visible;
            BtnUpdate.Visibility = Visibility.Visible;
            _provider.Current = 0;

            // The "d" format gives the short date in the current culture.
            LblLastUpdated.Text = _provider.LastUpdated.ToString("d");
        }


        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {

            // Runs on a pool thread, and an exception here reaches worker_RunWorkerCompleted as
            // e.Error.
            _provider.getAll();
        }

        private void _backgroundActivity_DoWork(object sender, DoWorkEventArgs e)
        {

            // Any failure, including a null argument, is swallowed so the notification never
            // affects the run.
            try
            {
                var arg = e.Argument.ToString();
                if (!string.IsNullOrWhiteSpace(arg))
                    Util.NotifyEvent(arg);
            }
            catch (Exception) { }

        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            Update();
        }

        public void Update()
        {
            // A non-null _updateWorker means an update or a get-all is running, so a second call
            // does nothing. The field is cleared when that worker completes, even after a cancel.
            if (_updateWorker == null)
            {
                try
                {
                    _backgroundActivity.RunWorkerAsync(_providerName.ToString());
                }
                catch (Exception) { }

                ShowProgressBar();

                _updateWorker = new BackgroundWorker();
                _updateWorker.DoWork += updateWorker_DoWork;
                _updateWorker.RunWorkerCompleted += updateWorker_RunWorkerCompleted;
                _updateWorker.RunWorkerAsync();
            }

        }

        private void ShowProgressBar()
        {
            ProgressBar.Visibility = Visibility.Visible;
            BtnCancel.Visibility = Visibility.Visible;
            BtnGetAll.Visibility = Visibility.Collapsed;
            BtnUpdate.Visibility = Visibility.Collapsed;
            // Reset so the bar starts empty for each run.
            _provider.Current = 0;
        }

        private void updateWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            HideProgressbar();
            _updateWorker = null;
            // Mirrors worker_RunWorkerCompleted, but for the update path.
            if (e.Error != null) new MessageBoxYesNo(e.Error.Message, false, true).ShowDialog();
        }

        private void updateWorker_DoWork(object sender, DoWorkEventArgs e)
        {

            _provider.update();
        }

        private void OnSetWallPaper(object sender, ExecutedRoutedEventArgs args)
        {
            // The command parameter is used as the image's file path.
            Util.ChangeWallPaper(args.Parameter.ToString());
        }

        private void OnExclude(object sender, ExecutedRoutedEventArgs args)
        {
            WallPaperServices.AddExcludeWallPaper(args.Parameter.ToString());
        }

        private void OnDelete(object sender, ExecutedRoutedEventArgs args)
        {
            File.Delete(args.Parameter.ToString());
            // Reloading from disk, rather than editing the list, keeps it matching the folder.
            _provider.Images = Util.LoadImage(_providerName, _initPath);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            HideProgressbar();
            // The buttons are restored right away. The worker's completion handler runs
            // HideProgressbar again later, and only then can a new run start.
            _provider.CancelAsync();
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            IsExpanded = true;

            // Reloads on every expand, so files added or removed while the expander was collapsed
            // show up.
            if (_provider != null)
                _provider.Images = Util.LoadImage(_providerName, _initPath);

        }

        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            IsExpanded = false;
            if (_provider != null)
                if (_provider.Images != null)
                    OnPropertyChanged("LstImages");
        }

        private void ImgPhoto_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // On a left double-click, the item's path string, taken from DataContext, is opened by
            // the shell's default program.
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
            {
                var image = sender as Image;
                if (image != null)

                    Process.Start(image.DataContext.ToString());
            }
        }
    }
}
