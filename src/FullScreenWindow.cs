/*
 * Shows one animation in a borderless, topmost, cursorless black window over a monitor whose
 * bounds are given in pixels, and raises ExitRequested when the user intervenes. The constructor
 * styles the window and hosts the animation. Once the native handle exists, OnSourceInitialized
 * places the window over those bounds, and OnLoaded activates and focuses it so key presses reach
 * it. Mouse moves, clicks and keys all lead to RequestExit, which stops the animation before
 * raising the event; with escapeOnlyExit set, only the Escape key does.
 */
using System;
using System.Windows;

namespace MystifyScreensaver
{
    internal sealed class FullScreenWindow : Window
    {
        public event EventHandler ExitRequested;

        // Ignores tiny accidental pointer motion; any real move ends the screensaver.
        private const double MouseMoveThreshold = 12.0;

        /// <summary>
        /// SWP_SHOWWINDOW for SetWindowPos: the window is shown as it is placed.
        /// </summary>
        private const uint SwpShowWindow = 0x0040;

        /// <summary>
        /// Applied through SetWindowPos, which takes pixels, rather than through WPF's
        /// Left/Top/Width/Height, which are in device-independent units.
        /// </summary>
        private readonly System.Drawing.Rectangle monitorPixelBounds;
        private readonly AnimationHost animationHost;
        private readonly bool escapeOnlyExit;
        /// <summary>
        /// The first MouseMove only records this reference point. Later moves are measured from it,
        /// not from the previous move, so slow drift adds up until it passes the threshold.
        /// </summary>
        private Point initialMousePosition;
        private bool mousePositionInitialized;

        public FullScreenWindow(System.Drawing.Rectangle monitorPixelBounds, IAnimation animation, bool escapeOnlyExit)
        {
            this.monitorPixelBounds = monitorPixelBounds;
            this.escapeOnlyExit = escapeOnlyExit;

            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Topmost = true;
            Background = System.Windows.Media.Brushes.Black;
            Cursor = System.Windows.Input.Cursors.None;
            WindowStartupLocation = WindowStartupLocation.Manual;

            animationHost = new AnimationHost(animation);
            Content = animationHost;

            SourceInitialized += OnSourceInitialized;
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Runs once the native window handle exists, so the handle is valid for SetWindowPos here.
        /// </summary>
        private void OnSourceInitialized(object sender, EventArgs eventArguments)
        {
            var helper = new System.Windows.Interop.WindowInteropHelper(this);
            NativeMethods.SetWindowPos(
                helper.Handle,
                NativeMethods.HwndTopmost,
                monitorPixelBounds.X,
                monitorPixelBounds.Y,
                monitorPixelBounds.Width,
                monitorPixelBounds.Height,
                SwpShowWindow);
        }

        private void OnLoaded(object sender, RoutedEventArgs eventArguments)
        {
            Activate();
            Focus();
        }

        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs eventArguments)
        {
            base.OnMouseMove(eventArguments);

            if (escapeOnlyExit)
            {
                return;
            }

            Point currentPosition = eventArguments.GetPosition(this);
            if (!mousePositionInitialized)
            {
                initialMousePosition = currentPosition;
                mousePositionInitialized = true;
                return;
            }

            double deltaX = Math.Abs(currentPosition.X - initialMousePosition.X);
            double deltaY = Math.Abs(currentPosition.Y - initialMousePosition.Y);

            // Each axis is checked on its own: a move from (100,100) to (110,113) gives deltaY 13
            // > 12 and exits, while (110,111) stays below the threshold.
            if (deltaX > MouseMoveThreshold || deltaY > MouseMoveThreshold)
            {
                RequestExit();
            }
        }

        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs eventArguments)
        {
            if (escapeOnlyExit)
            {
                return;
            }

            RequestExit();
        }

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs eventArguments)
        {
            if (escapeOnlyExit)
            {
                // In escape-only mode every other key is ignored.
                if (eventArguments.Key == System.Windows.Input.Key.Escape)
                {
                    RequestExit();
                }
                return;
            }

            RequestExit();
        }

        private void RequestExit()
        {
            // The animation is stopped before listeners react to the event.
            animationHost.Stop();
            ExitRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
