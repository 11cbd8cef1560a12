/*
 * Maps Windows screensaver command-line switches to a run mode and, for preview, the parent window
 * handle. The first argument is trimmed and compared case-insensitively, with the exact "/ss" and
 * "/gif" switches checked before a two-character prefix match. Anything unrecognized, including no
 * arguments at all, opens configuration.
 */
using System;
using System.Globalization;

namespace MystifyScreensaver
{
    internal static class CommandLineParser
    {
        public static ScreenSaverMode Parse(string[] arguments, out IntPtr previewWindowHandle)
        {
            previewWindowHandle = IntPtr.Zero;

            if (arguments.Length == 0)
            {
                return ScreenSaverMode.Configure;
            }

            string switchArgument = arguments[0].Trim();

            // Checked before the prefix match because "/ss" would otherwise be taken as "/s".
            if (switchArgument.ToLowerInvariant() == "/ss")
            {
                return ScreenSaverMode.Screenshot;
            }

            if (switchArgument.ToLowerInvariant() == "/gif")
            {
                return ScreenSaverMode.Gif;
            }

            // Only the first two characters decide the mode, so forms such as "/c:1234" or "/S"
            // are accepted.
            string normalized = switchArgument.Length >= 2
                ? switchArgument.Substring(0, 2).ToLowerInvariant()
                : switchArgument.ToLowerInvariant();

            switch (normalized)
            {
                case "/s":
                    return ScreenSaverMode.FullScreen;

                case "/p":
                    previewWindowHandle = ExtractWindowHandle(switchArgument, arguments);
                    return ScreenSaverMode.Preview;

                case "/c":
                default:
                    return ScreenSaverMode.Configure;
            }
        }

        /// <summary>
        /// Accepts both "/p:1234" and "/p 1234"; a colon with nothing after it falls back to the
        /// second argument, and no handle at all throws.
        /// </summary>
        private static IntPtr ExtractWindowHandle(string firstArgument, string[] arguments)
        {
            int colonIndex = firstArgument.IndexOf(':');

            if (colonIndex >= 0 && colonIndex < firstArgument.Length - 1)
            {
                return ParseHandle(firstArgument.Substring(colonIndex + 1));
            }

            if (arguments.Length > 1)
            {
                return ParseHandle(arguments[1]);
            }

            throw new ArgumentException("Preview mode requested without a target window handle.");
        }

        private static IntPtr ParseHandle(string value)
        {
            // Parses a signed decimal integer; non-numeric text makes long.Parse throw
            // FormatException.
            return new IntPtr(long.Parse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture));
        }
    }
}
