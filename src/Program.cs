/*
 * Entry point that decides how the program was started and runs one mode: full screen, preview
 * inside another window, configuration, screenshots or GIF. Each mode creates its own WPF
 * Application, starts the matching session or window against it, and then blocks in
 * Application.Run until the application shuts down.
 */
using System;
using System.Windows;

namespace MystifyScreensaver
{
    internal static class Program
    {
        /// <summary>
        /// Shared by the modes, so configuration and the animation modes read the same catalog and
        /// saved settings.
        /// </summary>
        private static readonly AnimationCatalog Catalog = new AnimationCatalog();
        private static readonly SettingsStore Settings = new SettingsStore();

        /// <summary>
        /// WPF requires its UI thread to be a single-threaded apartment.
        /// </summary>
        [STAThread]
        private static void Main(string[] commandLineArguments)
        {
            // Read before parsing because both the empty-command-line override and the exit flag
            // below depend on it.
            bool launchedAsScreenSaverFile = IsLaunchedAsScreenSaverFile();
            ScreenSaverMode mode = CommandLineParser.Parse(
                commandLineArguments,
                out IntPtr previewWindowHandle);

            // Started directly (not as a .scr) without any arguments: run full-screen
            // rather than whatever the parser chose for an empty command line.
            if (!launchedAsScreenSaverFile && commandLineArguments.Length == 0)
            {
                mode = ScreenSaverMode.FullScreen;
            }

            switch (mode)
            {
                case ScreenSaverMode.FullScreen:
                    // The flag is true exactly when the running file does not have the .scr
                    // extension.
                    RunFullScreen(escapeOnlyExit: !launchedAsScreenSaverFile);
                    break;
                case ScreenSaverMode.Preview:
                    RunPreview(previewWindowHandle);
                    break;
                case ScreenSaverMode.Configure:
                    RunConfigure();
                    break;
                case ScreenSaverMode.Screenshot:
                    RunScreenshot();
                    break;
                case ScreenSaverMode.Gif:
                    RunGif();
                    break;
            }
        }

        // True when the running file has the .scr extension, i.e. it was started as the
        // installed screen saver.
        private static bool IsLaunchedAsScreenSaverFile()
        {
            // Element 0 of GetCommandLineArgs is the program path; quotes are trimmed before
            // reading the extension, and the comparison ignores case, so .SCR also counts.
            string processPath = Environment.GetCommandLineArgs()[0].Trim('"');
            return System.IO.Path.GetExtension(processPath).Equals(".scr", StringComparison.OrdinalIgnoreCase);
        }

        private static void RunGif()
        {
            var application = new Application();
            var session = new GifSession(application, Catalog.SelectableAnimations);
            session.Start();
            application.Run();
        }

        private static void RunScreenshot()
        {
            var application = new Application();
            var session = new ScreenshotSession(application, Catalog.SelectableAnimations);
            session.Start();
            application.Run();
        }

        private static void RunFullScreen(bool escapeOnlyExit)
        {
            var application = new Application();
            var controller = new ScreenSaverController(application, ResolveAnimationFactory(), escapeOnlyExit);
            controller.Start();
            application.Run();
        }

        private static void RunPreview(IntPtr previewWindowHandle)
        {
            var application = new Application();
            var host = new PreviewHost(previewWindowHandle, application, ResolveAnimationFactory());
            host.Start();
            application.Run();
        }

        private static void RunConfigure()
        {
            var application = new Application();
            var configWindow = new ConfigWindow(Catalog, Settings);
            // Run(window) shows the configuration window and returns once the application shuts
            // down, which under WPF's default shutdown mode follows closing the last window.
            application.Run(configWindow);
        }

        // The saved selection, or the catalog's default when nothing usable is saved.
        private static IAnimationFactory ResolveAnimationFactory()
        {
            return Catalog.FindByKeyOrDefault(Settings.LoadSelectedAnimationKey()).CreateFactory();
        }
    }
}
