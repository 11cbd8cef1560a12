/*
 * Cycles through the animation list one entry at a time: each is loaded into the same window, left
 * running for RunDuration, rendered to a PNG, then stopped and replaced by the next. A single
 * timer drives the cycle; it is stopped for each capture and restarted afterwards, and after the
 * last capture the window closes and the application shuts down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Forms = System.Windows.Forms;

namespace MystifyScreensaver
{
    // Runs every selectable animation in turn for RunDuration in a borderless topmost window
    // covering the primary monitor, and writes a still of each to a PNG under OutputDirectory
    // (created on demand), named by the animation's display name.
    internal sealed class ScreenshotSession
    {
        private const string OutputDirectory = "C:\\Temp\\Screenshots";
        private const uint SwpShowWindow = 0x0040;

        private readonly Application application;
        private readonly IReadOnlyList<AnimationDescriptor> animations;
        /// <summary>
        /// Physical pixel bounds of the primary monitor, read once here and used to place the
        /// window.
        /// </summary>
        private readonly System.Drawing.Rectangle monitorPixelBounds;
        private readonly DispatcherTimer timer;

        private Window window;
        private AnimationHost animationHost;
        private int currentIndex;

        public ScreenshotSession(
            Application application,
            IReadOnlyList<AnimationDescriptor> animations)
        {
            this.application = application;
            this.animations = animations;

            monitorPixelBounds = Forms.Screen.PrimaryScreen.Bounds;

            // RunDuration is static, so it is already set when this instance constructor reads it
            // even though it is declared last.
            timer = new DispatcherTimer(DispatcherPriority.Normal) { Interval = RunDuration };
            timer.Tick += OnTimerTick;
        }

        public void Start()
        {
            // Does nothing when the directory already exists.
            Directory.CreateDirectory(OutputDirectory);

            window = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                Topmost = true,
                Background = Brushes.Black,
                WindowStartupLocation = WindowStartupLocation.Manual
            };
            // The window handle exists from SourceInitialized on, so placement in physical pixels
            // happens there instead of through WPF's DIP-based size and position.
            window.SourceInitialized += OnSourceInitialized;
            window.Show();

            LoadCurrentAnimation();
            timer.Start();
        }

        private void OnSourceInitialized(object sender, EventArgs eventArguments)
        {
            var interopHelper = new WindowInteropHelper(window);
            NativeMethods.SetWindowPos(
                interopHelper.Handle,
                NativeMethods.HwndTopmost,
                monitorPixelBounds.X,
                monitorPixelBounds.Y,
                monitorPixelBounds.Width,
                monitorPixelBounds.Height,
                SwpShowWindow);
        }

        private void LoadCurrentAnimation()
        {
            IAnimationFactory factory = animations[currentIndex].CreateFactory();
            IAnimation animation = factory.CreateForMonitors(1)[0];
            animationHost = new AnimationHost(animation);
            window.Content = animationHost;
        }

        private void OnTimerTick(object sender, EventArgs eventArguments)
        {
            // Stopped first so no further tick fires during capture and loading; restarting
            // afterwards gives the next animation a full RunDuration.
            timer.Stop();
            CaptureCurrentAnimation();
            currentIndex++;
            if (currentIndex >= animations.Count)
            {
                window.Close();
                application.Shutdown();
                return;
            }

            // Stopped only after the capture, so the still shows the animation that just ran.
            animationHost.Stop();
            LoadCurrentAnimation();
            timer.Start();
        }

        // Rendered at the monitor's device scale, so the PNG has the window's physical pixel size.
        private void CaptureCurrentAnimation()
        {
            PresentationSource presentationSource = PresentationSource.FromVisual(animationHost);
            double scaleX = presentationSource.CompositionTarget.TransformToDevice.M11;
            double scaleY = presentationSource.CompositionTarget.TransformToDevice.M22;
            // At 150% scaling a host 1280 DIPs wide becomes 1920 pixels, and a bitmap DPI of 144
            // renders it at that device scale.
            int pixelWidth = (int)Math.Round(animationHost.ActualWidth * scaleX);
            int pixelHeight = (int)Math.Round(animationHost.ActualHeight * scaleY);

            var renderTarget = new RenderTargetBitmap(
                pixelWidth, pixelHeight, 96.0 * scaleX, 96.0 * scaleY, PixelFormats.Pbgra32);
            renderTarget.Render(animationHost);

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(renderTarget));

            string path = Path.Combine(OutputDirectory, animations[currentIndex].DisplayName + ".png");
            // FileMode.Create overwrites any existing file of the same name, so a rerun replaces
            // earlier stills.
            using (var stream = new FileStream(path, FileMode.Create))
            {
                encoder.Save(stream);
            }
        }

        private static readonly TimeSpan RunDuration = TimeSpan.FromMinutes(1);
    }
}
