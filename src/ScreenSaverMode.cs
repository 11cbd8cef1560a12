/*
 * Enumerates the five modes the screensaver program distinguishes when run.
 */
namespace MystifyScreensaver
{
    public enum ScreenSaverMode
    {
        FullScreen,
        Preview,
        Configure,
        Screenshot,
        Gif
    }
}
