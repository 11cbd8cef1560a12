using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace MystifyScreensaver
{
    // Hosts the preview animation as a child window inside the Screen Saver Settings
    // dialog's preview area. A periodic poll checks that the parent window still exists and
    // shuts the application down once it is gone. Input is not watched in this mode.
    internal sealed class PreviewHost
    {
        private const int ParentWatchIntervalMilliseconds = 500;

        private readonly IntPtr parentWindowHandle;
        private readonly Application application;
        private readonly IAnimationFactory animationFactory;
        private HwndSource hwndSource;
        private AnimationHost animationHost;
        private DispatcherTimer parentWatchTimer;
        private bool stopped;

        public PreviewHost(IntPtr parentWindowHandle, Application application, IAnimationFactory animationFactory)
        {
            this.parentWindowHandle = parentWindowHandle;
            this.application = application;
            this.animationFactory = animationFactory;
        }

        public void Start()
        {
            // The child window covers the whole client area of the preview control, starting at
            // its origin.
            NativeMethods.GetClientRect(parentWindowHandle, out NativeMethods.NativeRectangle clientRectangle);
            int width = clientRectangle.Right - clientRectangle.Left;
            int height = clientRectangle.Bottom - clientRectangle.Top;

            var parameters = new HwndSourceParameters("MystifyPreview")
            {
                ParentWindow = parentWindowHandle,
                WindowStyle = (int)(NativeMethods.WsChild | NativeMethods.WsVisible),
                Width = width,
                Height = height,
                PositionX = 0,
                PositionY = 0
            };

            IAnimation animation = animationFactory.CreatePreview();
            animationHost = new AnimationHost(animation);
            hwndSource = new HwndSource(parameters);

            // HwndSource's RootVisual coordinates are DIPs, not the raw pixel
            // width/height the window itself was actually created at: size the root
            // visual to the DIP equivalent so it completely fills the window at any
            // display scale.
            Matrix dipScale = hwndSource.CompositionTarget.TransformToDevice;
            animationHost.HorizontalAlignment = HorizontalAlignment.Left;
            animationHost.VerticalAlignment = VerticalAlignment.Top;
            // For example, at 150% scale M11 is 1.5, so a 152-pixel-wide preview becomes 101.33
            // DIPs.
            animationHost.Width = width / dipScale.M11;
            animationHost.Height = height / dipScale.M22;

            hwndSource.RootVisual = animationHost;

            // NoActivate, so the child window doesn't take activation from the settings dialog.
            NativeMethods.SetWindowPos(
                hwndSource.Handle,
                IntPtr.Zero,
                0,
                0,
                width,
                height,
                NativeMethods.SwpNoZorder | NativeMethods.SwpNoActivate);

            parentWatchTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(ParentWatchIntervalMilliseconds)
            };
            parentWatchTimer.Tick += OnParentWatchTick;
            parentWatchTimer.Start();
        }

        private void OnParentWatchTick(object sender, EventArgs eventArguments)
        {
            // Input isn't watched in this mode, so the parent window's destruction is the only
            // stop signal.
            if (!NativeMethods.IsWindow(parentWindowHandle))
            {
                Stop();
            }
        }

        private void Stop()
        {
            // Stop does its work only once, even if another tick arrives.
            if (stopped)
            {
                return;
            }

            stopped = true;
            // The timer is stopped first so no further tick can call Stop, and the animation is
            // stopped before its window is disposed.
            parentWatchTimer.Stop();
            parentWatchTimer.Tick -= OnParentWatchTick;
            animationHost.Stop();
            hwndSource.Dispose();
            application.Shutdown();
        }
    }
}
