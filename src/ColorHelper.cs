/*
 * Converts a hue in degrees to a fully saturated, full-brightness color with a given alpha, using
 * the standard six-sector HSV hue wheel. The hue divided by 60 picks a sector, and the fractional
 * part rises or falls one channel between the pure primaries and secondaries.
 */
using System.Windows.Media;

namespace MystifyScreensaver
{
    internal static class ColorHelper
    {
        public static Color FromHue(float hueDegrees, byte alpha)
        {
            double scaled = hueDegrees / 60.0;
            // The modulo wraps 360 back to sector 0, so a hue of exactly 360 yields red like 0.
            int sector = (int)System.Math.Floor(scaled) % 6;
            double fractional = scaled - System.Math.Floor(scaled);

            double rising = fractional;
            double falling = 1.0 - fractional;

            double red;
            double green;
            double blue;

            switch (sector)
            {
                case 0:
                    red = 1.0;
                    green = rising;
                    blue = 0.0;
                    break;
                case 1:
                    red = falling;
                    green = 1.0;
                    blue = 0.0;
                    break;
                case 2:
                    red = 0.0;
                    green = 1.0;
                    blue = rising;
                    break;
                case 3:
                    red = 0.0;
                    green = falling;
                    blue = 1.0;
                    break;
                case 4:
                    red = rising;
                    green = 0.0;
                    blue = 1.0;
                    break;
                default:
                    red = 1.0;
                    green = 0.0;
                    blue = falling;
                    break;
            }

            return Color.FromArgb(
                alpha,
                (byte)System.Math.Round(red * 255.0),
                (byte)System.Math.Round(green * 255.0),
                (byte)System.Math.Round(blue * 255.0));
        }
    }
}
