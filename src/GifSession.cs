/*
 * Records each animation in turn as an animated GIF of the primary screen. Start creates the
 * output folder and a borderless topmost window, then BeginAnimation hosts the current animation
 * and starts one DispatcherTimer for a one-minute warm-up. The first tick only switches the timer
 * to 50 ms; each later tick renders the host into a 350-pixel-wide bitmap. After 100 frames,
 * SaveGif writes them out and the session moves on to the next descriptor; after the last one it
 * closes the window and shuts the application down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace MystifyScreensaver
{
    internal sealed class GifSession
    {
        private const string OutputDirectory = @"C:\Temp\Screenshots";
        private const int TargetWidthPixels = 350;
        /// <summary>
        /// 100 frames at 50 ms apart make a five-second clip.
        /// </summary>
        private const int FrameCount = 100;
        private const int FrameIntervalMilliseconds = 50;

        // Fixed 50 ms cadence as 5-centisecond GIF delays for every animation.
        private const int FrameDelayCentiseconds = 5;

        private const uint SwpShowWindow = 0x0040;

        private static readonly TimeSpan WarmupDuration = TimeSpan.FromMinutes(1.0);

        private readonly System.Windows.Application application;
        private readonly IReadOnlyList<AnimationDescriptor> animations;
        private readonly System.Drawing.Rectangle monitorPixelBounds;
        private readonly DispatcherTimer timer;
        private readonly List<System.Windows.Media.Imaging.BitmapSource> frames =
            new List<System.Windows.Media.Imaging.BitmapSource>();

        /// <summary>
        /// Assigned in Start; OnSourceInitialized and BeginAnimation both use it, so Start must run
        /// before them.
        /// </summary>
        private System.Windows.Window window;
        private AnimationHost animationHost;
        private int currentIndex;
        /// <summary>
        /// False during the warm-up; the first tick after BeginAnimation sets it, and only later
        /// ticks capture.
        /// </summary>
        private bool capturing;

        public GifSession(
            System.Windows.Application application,
            IReadOnlyList<AnimationDescriptor> animations)
        {
            this.application = application;
            this.animations = animations;
            // Screen bounds are in pixels, matching what SetWindowPos expects.
            monitorPixelBounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            timer = new DispatcherTimer(DispatcherPriority.Normal);
            timer.Tick += OnTimerTick;
        }

        public void Start()
        {
            Directory.CreateDirectory(OutputDirectory);

            window = new System.Windows.Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                Topmost = true,
                Background = System.Windows.Media.Brushes.Black,
                WindowStartupLocation = WindowStartupLocation.Manual
            };

            // Subscribed before Show, because Show creates the handle and raises
            // SourceInitialized.
            window.SourceInitialized += OnSourceInitialized;
            window.Show();

            BeginAnimation();
        }

        private void OnSourceInitialized(object sender, EventArgs eventArguments)
        {
            var helper = new System.Windows.Interop.WindowInteropHelper(window);
            NativeMethods.SetWindowPos(
                helper.Handle,
                NativeMethods.HwndTopmost,
                monitorPixelBounds.X,
                monitorPixelBounds.Y,
                monitorPixelBounds.Width,
                monitorPixelBounds.Height,
                SwpShowWindow);
        }

        private void BeginAnimation()
        {
            // Resets the per-animation state, so frames from the previous animation never reach
            // the next GIF.
            capturing = false;
            frames.Clear();

            var factory = animations[currentIndex].CreateFactory();
            IAnimation animation = factory.CreateForMonitors(1)[0];

            animationHost = new AnimationHost(animation);
            window.Content = animationHost;

            // Each animation gets the full one-minute warm-up before capture starts.
            timer.Interval = WarmupDuration;
            timer.Start();
        }

        private void OnTimerTick(object sender, EventArgs eventArguments)
        {
            if (!capturing)
            {
                // This tick captures nothing; it only shortens the interval for the capture ticks
                // that follow.
                capturing = true;
                timer.Interval = TimeSpan.FromMilliseconds(FrameIntervalMilliseconds);
                return;
            }

            frames.Add(CaptureFrame());

            if (frames.Count < FrameCount)
            {
                return;
            }

            // The timer stays stopped until BeginAnimation restarts it with the warm-up interval.
            timer.Stop();
            SaveGif();

            currentIndex++;
            if (currentIndex >= animations.Count)
            {
                window.Close();
                application.Shutdown();
            }
            else
            {
                // The finished host is stopped before BeginAnimation replaces the window content
                // with a new host.
                animationHost.Stop();
                BeginAnimation();
            }
        }

        private System.Windows.Media.Imaging.BitmapSource CaptureFrame()
        {
            // Worked example: a 1920×1080 host gives scale 350/1920 ≈ 0.1823, a height of
            // Math.Round(196.875) = 197 and dpi ≈ 17.5, so the full-size visual is drawn shrunk
            // into a 350×197 bitmap.
            double scale = TargetWidthPixels / animationHost.ActualWidth;
            int pixelWidth = TargetWidthPixels;
            int pixelHeight = (int)Math.Round(animationHost.ActualHeight * scale);
            double dpi = 96.0 * scale;

            var bitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(
                pixelWidth,
                pixelHeight,
                dpi,
                dpi,
                System.Windows.Media.PixelFormats.Pbgra32);

            bitmap.Render(animationHost);
            // Frozen so the finished frame is immutable while it waits in the list until SaveGif.
            bitmap.Freeze();
            return bitmap;
        }

        private void SaveGif()
        {
            // The file is named after the animation's DisplayName; GifWriter opens it with
            // FileMode.Create, so a file of the same name is overwritten.
            string filePath = Path.Combine(
                OutputDirectory,
                animations[currentIndex].DisplayName + ".gif");

            GifWriter.Save(filePath, frames, FrameDelayCentiseconds);
        }
    }
}
