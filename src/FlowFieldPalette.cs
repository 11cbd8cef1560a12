/*
 * Holds colour gradients for the flow-field painter. Each palette is an ordered array of RGB
 * stops, and Sample interpolates linearly between the two stops around a position. CreateAll
 * builds the fixed set of palettes that the painter cycles through.
 */
namespace MystifyScreensaver
{
    internal struct PaletteColor
    {
        /// <summary>
        /// Channels use a 0 to 255 scale, matching how the painter adds them to its canvas and
        /// clamps the result at 255.
        /// </summary>
        public double Red;
        public double Green;
        public double Blue;

        public PaletteColor(double red, double green, double blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }
    }

    internal sealed class FlowFieldPalette
    {
        private readonly PaletteColor[] stops;

        public FlowFieldPalette(PaletteColor[] stops)
        {
            // Keeps the caller's array itself rather than a copy.
            this.stops = stops;
        }

        public void Sample(double position, out double red, out double green, out double blue)
        {
            // position is expected in 0..1, and there must be at least two stops. With four
            // stops, 0.5 scales to 1.5, halfway between stops 1 and 2. The clamp lets 1.0 land
            // exactly on the last stop instead of indexing past it.
            double scaled = position * (stops.Length - 1);
            // Truncation picks the stop at or below the scaled position for non-negative input.
            int segment = (int)scaled;
            if (segment > stops.Length - 2)
            {
                segment = stops.Length - 2;
            }
            int next = segment + 1;
            double fraction = scaled - segment;

            // Each channel moves linearly from one stop to the next. Example, the sunset palette
            // at 0.5: scaled = 1.5, segment 1 and fraction 0.5 give (120 + 110 × 0.5, 20 + 70 ×
            // 0.5, 80 − 40 × 0.5) = (175, 55, 60).
            red = stops[segment].Red + (stops[next].Red - stops[segment].Red) * fraction;
            green = stops[segment].Green + (stops[next].Green - stops[segment].Green) * fraction;
            blue = stops[segment].Blue + (stops[next].Blue - stops[segment].Blue) * fraction;
        }

        /// <summary>
        /// Returns new instances on each call. Every palette here has four stops, and this order is
        /// the index order the painter moves through, wrapping to the first after the last.
        /// </summary>
        public static FlowFieldPalette[] CreateAll()
        {
            return new[]
            {
                // sunset
                new FlowFieldPalette(new[]
                {
                    new PaletteColor(25.0, 10.0, 40.0),
                    new PaletteColor(120.0, 20.0, 80.0),
                    new PaletteColor(230.0, 90.0, 40.0),
                    new PaletteColor(255.0, 200.0, 90.0)
                }),
                // ocean
                new FlowFieldPalette(new[]
                {
                    new PaletteColor(5.0, 20.0, 55.0),
                    new PaletteColor(10.0, 80.0, 110.0),
                    new PaletteColor(20.0, 170.0, 180.0),
                    new PaletteColor(150.0, 240.0, 230.0)
                }),
                // forest neon
                new FlowFieldPalette(new[]
                {
                    new PaletteColor(10.0, 30.0, 15.0),
                    new PaletteColor(30.0, 80.0, 25.0),
                    new PaletteColor(120.0, 170.0, 40.0),
                    new PaletteColor(220.0, 240.0, 140.0)
                }),
                // ember
                new FlowFieldPalette(new[]
                {
                    new PaletteColor(10.0, 5.0, 5.0),
                    new PaletteColor(120.0, 15.0, 10.0),
                    new PaletteColor(230.0, 80.0, 20.0),
                    new PaletteColor(255.0, 220.0, 120.0)
                }),
                // cyan dusk
                new FlowFieldPalette(new[]
                {
                    new PaletteColor(20.0, 15.0, 70.0),
                    new PaletteColor(30.0, 80.0, 180.0),
                    new PaletteColor(80.0, 180.0, 240.0),
                    new PaletteColor(210.0, 245.0, 255.0)
                }),
                // magenta storm
                new FlowFieldPalette(new[]
                {
                    new PaletteColor(60.0, 10.0, 80.0),
                    new PaletteColor(200.0, 20.0, 160.0),
                    new PaletteColor(40.0, 220.0, 200.0),
                    new PaletteColor(180.0, 255.0, 120.0)
                })
            };
        }
    }
}
