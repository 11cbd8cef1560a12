/*
 * Creates one full-screen window per monitor, pairing each monitor with the animation at the same
 * index in the factory's array, and treats an exit request from any window as the end of the whole
 * session.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Forms = System.Windows.Forms;

namespace MystifyScreensaver
{
    // Full-screen mode: one window per monitor, each showing its own animation from a single
    // factory-produced set. The first exit request from any window closes them all, then
    // calls Application.Shutdown once.
    internal sealed class ScreenSaverController
    {
        private readonly Application application;
        private readonly IAnimationFactory animationFactory;
        private readonly bool escapeOnlyExit;
        private readonly List<FullScreenWindow> windows = new List<FullScreenWindow>();
        private bool exitInProgress;

        public ScreenSaverController(Application application, IAnimationFactory animationFactory, bool escapeOnlyExit)
        {
            this.application = application;
            this.animationFactory = animationFactory;
            this.escapeOnlyExit = escapeOnlyExit;
        }

        public void Start()
        {
            Forms.Screen[] screens = Forms.Screen.AllScreens;
            // One call covers all monitors, so the factory can coordinate the set; the array is
            // read in Screen.AllScreens order.
            IAnimation[] animations = animationFactory.CreateForMonitors(screens.Length);

            for (int screenIndex = 0; screenIndex < screens.Length; screenIndex++)
            {
                var window = new FullScreenWindow(
                    screens[screenIndex].Bounds,
                    animations[screenIndex],
                    escapeOnlyExit);
                window.ExitRequested += OnExitRequested;
                windows.Add(window);
            }

            // All windows are built and subscribed before any is shown, so an exit request from
            // the first shown window already finds every window in the list.
            foreach (FullScreenWindow window in windows)
            {
                window.Show();
            }
        }

        private void OnExitRequested(object sender, EventArgs eventArguments)
        {
            // Any request after the first, including one raised while the windows are closing,
            // returns here.
            if (exitInProgress)
            {
                return;
            }

            exitInProgress = true;
            foreach (FullScreenWindow window in windows)
            {
                window.Close();
            }
            application.Shutdown();
        }
    }
}
