using System.Collections.Generic;
using System.Windows.Media;

namespace MystifyScreensaver
{
    // Hands out one frozen pen per colour, so trails drawn every frame reuse their pens instead of
    // building a new pen and brush for every line.
    internal sealed class PenPool
    {
        private const double StrokeThickness = 2.0;

        // Keyed by the packed ARGB bytes: Color's own hash comes from its float scRGB fields.
        private readonly Dictionary<uint, Pen> pens = new Dictionary<uint, Pen>();

        public Pen Acquire(Color color)
        {
            uint key = ((uint)color.A << 24) | ((uint)color.R << 16) | ((uint)color.G << 8) | color.B;
            if (!pens.TryGetValue(key, out Pen pen))
            {
                var brush = new SolidColorBrush(color);
                brush.Freeze();
                pen = new Pen(brush, StrokeThickness);
                pen.Freeze();
                pens.Add(key, pen);
            }
            return pen;
        }
    }
}
