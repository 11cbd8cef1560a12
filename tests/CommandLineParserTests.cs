/*
 * Checks how CommandLineParser turns screensaver switches into a ScreenSaverMode and, for preview,
 * returns the window handle through its out parameter.
 */
using System;
using Xunit;

namespace MystifyScreensaver.Tests
{
    public class CommandLineParserTests
    {
        [Fact]
        public void Mode_switches_pick_their_modes()
        {
            Assert.Equal(ScreenSaverMode.FullScreen, CommandLineParser.Parse(new[] { "/s" }, out _));
            // Switches are matched regardless of case.
            Assert.Equal(ScreenSaverMode.FullScreen, CommandLineParser.Parse(new[] { "/S" }, out _));
            Assert.Equal(ScreenSaverMode.Screenshot, CommandLineParser.Parse(new[] { "/ss" }, out _));
            Assert.Equal(ScreenSaverMode.Gif, CommandLineParser.Parse(new[] { "/gif" }, out _));
            Assert.Equal(ScreenSaverMode.Configure, CommandLineParser.Parse(new[] { "/c" }, out _));
            // An unrecognised switch and an empty argument list both fall back to Configure rather
            // than failing.
            Assert.Equal(ScreenSaverMode.Configure, CommandLineParser.Parse(new[] { "/x" }, out _));
            Assert.Equal(ScreenSaverMode.Configure, CommandLineParser.Parse(new string[0], out _));
        }

        [Fact]
        public void Preview_takes_its_handle_in_either_form()
        {
            // The handle may follow the switch after a colon or come as the next argument; both
            // forms yield 123.
            Assert.Equal(ScreenSaverMode.Preview, CommandLineParser.Parse(new[] { "/p:123" }, out IntPtr joined));
            Assert.Equal(new IntPtr(123), joined);
            Assert.Equal(ScreenSaverMode.Preview, CommandLineParser.Parse(new[] { "/p", "123" }, out IntPtr separate));
            Assert.Equal(new IntPtr(123), separate);
            // /p with no handle is the one case here that throws.
            Assert.Throws<ArgumentException>(() => CommandLineParser.Parse(new[] { "/p" }, out _));
        }
    }
}
