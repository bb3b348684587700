/*
 * A full-screen slideshow window for the screen saver. Each window starts with a random image from
 * WallPaperServices and, on a timer, crossfades to another random one. The primary window also
 * shows the date, time, free memory and CPU load as the controller's settings select. It refreshes
 * them every second and pulls itself back to the foreground with keyboard focus. Mouse movement
 * beyond 50 pixels can stop the screen saver through the controller.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using YAWD.BL.Services;
using Point = System.Windows.Point;

namespace YAWD.Windows
{
    public partial class ScreenSaver
    {
        #region DLL imports

        /// <summary>
        /// Win32 calls used by the primary window's one-second timer to keep the foreground and
        /// keyboard focus.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr SetFocus(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        #endregion

        /// <summary>
        /// Slide interval bounds in seconds. Random.Next excludes the upper bound, so the interval
        /// is 10 to 13 seconds.
        /// </summary>
        const int MinTransitionTime = 10;
        const int MaxTransitionTime = 14;
        /// <summary>
        /// Crossfade bounds in seconds. With the upper bound excluded, each fade lasts 3, 4 or 5
        /// seconds.
        /// </summary>
        const int MinCrossFadeTime = 3;
        const int MaxCrossFadeTime = 6;
        /// <summary>
        /// Created only for the primary window and null otherwise, which is why Window_Closing
        /// stops it with ?.
        /// </summary>
        readonly DispatcherTimer _focusDispatcherTimer;
        readonly DispatcherTimer _timer = new DispatcherTimer();
        readonly DoubleAnimation _fadeOut = new DoubleAnimation();
        readonly DoubleAnimation _fadeIn = new DoubleAnimation();
        /// <summary>
        /// True while a crossfade runs, so timer ticks during a fade start nothing.
        /// </summary>
        bool _animating;
        /// <summary>
        /// Picks which image ZoomIn scales. Fade_Completed sets it to false and nothing sets it
        /// back.
        /// </summary>
        bool _isFirstImageVisible = true;
        /// <summary>
        /// Path of the image faded into SecondImg. Fade_Completed reloads the same path into
        /// FirstImg.
        /// </summary>
        string _secondImage;
        readonly bool _isPrimary = true;
        private readonly Controller _controller;
        /// <summary>
        /// Set only on the primary window, where EnsureHandle supplies it.
        /// </summary>
        private readonly IntPtr _windowHandle;
        bool _isActive;
        /// <summary>
        /// Reference point taken from the first mouse move and used for the 50-pixel test.
        /// </summary>
        Point _mousePosition;
        /// <summary>
        /// Total CPU percentage across all processors and available memory in megabytes. They are
        /// created for every window but read only on the primary one.
        /// </summary>
        readonly PerformanceCounter _cpuUsage = new PerformanceCounter("Processor", "% Processor Time", "_Total");
        readonly PerformanceCounter _memoryUsage = new PerformanceCounter("Memory", "Available MBytes");

        public Controller Controller
        {
            get { return _controller; }
        }

        /// <summary>
        /// Every window loads a first image. Non-primary windows return early, leaving the handle,
        /// focus timer and overlay text unset.
        /// </summary>
        public ScreenSaver(Controller controller, bool isPrimary)
        {
            InitializeComponent();

            _isPrimary = isPrimary;
            _controller = controller;
            DataContext = _controller;
            // The crossfade animations are reused for every slide, so their handlers are added once.
            _fadeOut.Completed += Fade_Completed;
            _fadeIn.Completed += Fade_Completed;
            var first = WallPaperServices.GetRandomScreenSaver();
            FirstImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(first, UriKind.RelativeOrAbsolute));
            FirstImg.Stretch = System.Windows.Media.Stretch.Fill;

            if (!_isPrimary) return;

            // EnsureHandle creates the Win32 handle before the window is shown, so the first focus
            // tick has a valid handle.
            _windowHandle = new System.Windows.Interop.WindowInteropHelper(this).EnsureHandle();
            _focusDispatcherTimer = new DispatcherTimer();

            DateTime now = DateTime.Now;
            if(_controller.Settings.DisplayDate) DisplayDate.Text = now.ToLongDateString();
            if(_controller.Settings.DisplayTime) DisplayTime.Text = now.ToString("T");
            // Megabytes divided by 1024 gives gigabytes, for example 8192 MB shows as 8 Gb. The
            // float is printed unrounded.
            if (_controller.Settings.DisplayMemory) TopLeftText.Text = $"Free Ram : {_memoryUsage.NextValue() / 1024f} Gb";
            // The cast truncates, so 37.8 shows as 37.
            if (_controller.Settings.DisplayCpu) TopRightText.Text = $"Cpu : {(int)_cpuUsage.NextValue() } %";
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.None;

            // The interval is drawn once per load and stays fixed, so every slide in this window
            // waits the same time.
            _timer.Interval = TimeSpan.FromSeconds(new Random().Next(MinTransitionTime, MaxTransitionTime));

            _timer.Tick += _timer_Tick;
            _timer.Start();

            // Only the primary window refreshes the overlay and forces focus.
            if (_isPrimary)
            {
                _focusDispatcherTimer.Interval = new TimeSpan(0, 0, 0, 1);
                _focusDispatcherTimer.Tick += focusDispatcherTimer_Tick;
                _focusDispatcherTimer.Start();
            }

            // Maximised and topmost so the window covers its screen above other windows.
            WindowState = WindowState.Maximized;
            Topmost = true;
        }

        void _timer_Tick(object sender, EventArgs e)
        {
            SlideShow();
        }

        /// <summary>
        /// Gestion du timer permettant de garder le focus lors des sauvegarde d'écran
        /// </summary>
        void focusDispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Same readouts as the constructor, refreshed once a second.
            DateTime now = DateTime.Now;
            if (_controller.Settings.DisplayTime) DisplayTime.Text = now.ToString("T");
            if (_controller.Settings.DisplayDate) DisplayDate.Text = now.ToLongDateString();
            if (_controller.Settings.DisplayMemory) TopLeftText.Text = $"Free Ram : {_memoryUsage.NextValue() / 1024f} Gb";
            if (_controller.Settings.DisplayCpu) TopRightText.Text = $"Cpu : {(int)_cpuUsage.NextValue()} %";
            // Reclaims the foreground and focus each second so input keeps reaching this window.
            SetForegroundWindow(_windowHandle);
            SetFocus(_windowHandle);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Detach the slide timer so no image swap starts on a closing window, stop the focus
            // timer and release the counters.
            _timer.Stop();
            _timer.Tick -= _timer_Tick;
            _focusDispatcherTimer?.Stop();
            _cpuUsage.Dispose();
            _memoryUsage.Dispose();
        }

        private void SlideShow()
        {
            // A tick that arrives mid-fade is dropped, not queued.
            if (_animating) return;

            _animating = true;

            Fading();
        }

        /// <summary>
        /// Both fade animations use this handler, so it runs twice per crossfade and loads the same
        /// _secondImage each time.
        /// </summary>
        private void Fade_Completed(object sender, EventArgs e)
        {
            // swap the images...
            FirstImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(_secondImage, UriKind.RelativeOrAbsolute));
            FirstImg.Stretch = System.Windows.Media.Stretch.Fill;

            _isFirstImageVisible = false;
            _animating = false;
        }

        /// <summary>
        /// Scales the image chosen by _isFirstImageVisible from 1.0 to 1.1 over 13 seconds, then
        /// hands over to ZoomIn_Completed.
        /// </summary>
        private void ZoomIn()
        {
            var transform = new System.Windows.Media.ScaleTransform();
            var da = new DoubleAnimation(1.0, 1.1, TimeSpan.FromMilliseconds(13000));
            da.Completed += ZoomIn_Completed;

            if (_isFirstImageVisible)
            {
                FirstImg.RenderTransform = transform;
            }
            else
            {
                SecondImg.RenderTransform = transform;
            }
            transform.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleXProperty, da);
            transform.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty, da);
        }

        private void Fading()
        {
            // A new random fade length is drawn for each crossfade.
            int crossFadeTime = new Random().Next(MinCrossFadeTime, MaxCrossFadeTime);

            // crossfade the images
            _fadeOut.From = 1.0;
            _fadeOut.To = 0.0;
            _fadeOut.Duration = TimeSpan.FromSeconds(crossFadeTime);

            _fadeIn.From = 0.0;
            _fadeIn.To = 1.0;
            _fadeIn.Duration = TimeSpan.FromSeconds(crossFadeTime);

            // set the image source...
            _secondImage = WallPaperServices.GetRandomScreenSaver();
            SecondImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(_secondImage, UriKind.RelativeOrAbsolute));
            SecondImg.Stretch = System.Windows.Media.Stretch.Fill;

            // set the animation...
            FirstImg.BeginAnimation(OpacityProperty, _fadeOut, HandoffBehavior.SnapshotAndReplace);
            SecondImg.BeginAnimation(OpacityProperty, _fadeIn, HandoffBehavior.SnapshotAndReplace);
        }

        private void ZoomIn_Completed(object sender, EventArgs e)
        {
            // setup and start the zoom-out
            var transform = new System.Windows.Media.ScaleTransform();
            // A zero-length animation that ends on 1.0 and holds it, resetting SecondImg's scale
            // at once before the next crossfade.
            var da = new DoubleAnimation(1.2, 1.0, TimeSpan.FromMilliseconds(0));
            SecondImg.RenderTransform = transform;

            transform.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleXProperty, da);
            transform.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty, da);

            Fading();
        }

        void ScreenSaver_OnMouseMove(object sender, MouseEventArgs e)
        {
            Point position = e.MouseDevice.GetPosition(this);
            // The first move only records a reference point, so that event alone never stops the
            // screen saver.
            if (!_isActive)
            {
                _mousePosition = position;
                _isActive = true;
                return;
            }
            // For example, from (100,100) to (140,160) Y differs by 60 > 50, so the saver stops if
            // StpScreenSavMouseMove is on.
            if ((Math.Abs(_mousePosition.X - position.X) > 50 || Math.Abs(_mousePosition.Y - position.Y) > 50) && _controller.Settings.StpScreenSavMouseMove)
                _controller.StopScreenSaver();
        }
    }
}
