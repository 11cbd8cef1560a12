using System;
using System.Windows.Media;

namespace MystifyScreensaver
{
    internal static class FireworkPalette
    {
        public static readonly Color Red = Color.FromRgb(222, 28, 34);
        public static readonly Color Orange = Color.FromRgb(245, 110, 25);
        public static readonly Color Gold = Color.FromRgb(255, 180, 55);
        public static readonly Color Lemon = Color.FromRgb(250, 232, 70);
        public static readonly Color Green = Color.FromRgb(66, 200, 60);
        public static readonly Color Blue = Color.FromRgb(44, 96, 224);
        public static readonly Color Violet = Color.FromRgb(150, 66, 216);
        public static readonly Color Pink = Color.FromRgb(255, 120, 160);
        public static readonly Color Silver = Color.FromRgb(255, 255, 248);

        /// <summary>
        /// StarColors and StarWeights are parallel arrays and must keep the same length and order.
        /// </summary>
        private static readonly Color[] StarColors = { Red, Green, Blue, Gold, Silver, Orange, Violet, Pink, Lemon };

        /// <summary>
        ///     Relative odds for each entry of StarColors: red, green and gold lead, blue and
        ///     silver follow, and the remaining colors are rarer.
        /// </summary>
        private static readonly int[] StarWeights = { 5, 5, 4, 5, 4, 2, 2, 2, 2 };

        public static Color RandomStar(Random random)
        {
            int total = 0;
            for (int i = 0; i < StarWeights.Length; i += 1) total += StarWeights[i];
            // The roll is below the total, so the loop below always returns before the fallback.
            int roll = random.Next(total);
            for (int i = 0; i < StarWeights.Length; i += 1)
            {
                roll -= StarWeights[i];
                if (roll < 0) return StarColors[i];
            }
            return StarColors[0];
        }

        /// <summary>The single metallic a charcoal shell gives off: mostly gold with some silver in the mix.</summary>
        public static Color Charcoal(Random random)
        {
            // Gold 70% of the time, silver 30%.
            return random.NextDouble() < 0.7 ? Gold : Silver;
        }

        /// <summary>
        ///     The partner blaze beside a shell's own color: silver about half the time, otherwise
        ///     another star color and never the same one.
        /// </summary>
        public static Color Partner(Color color, Random random)
        {
            if (random.NextDouble() < 0.5) return Silver;
            Color partner = RandomStar(random);
            // A draw that matches the shell's own color falls back to silver, so silver's share is
            // a little above one half.
            return partner == color ? Silver : partner;
        }

        public static Color Dim(Color color, double factor)
        {
            // The factor should stay within 0 to 1 so each channel fits a byte. The cast
            // truncates, so red 222 at 0.5 becomes 111.
            return Color.FromRgb((byte)(color.R * factor), (byte)(color.G * factor), (byte)(color.B * factor));
        }
    }
}
