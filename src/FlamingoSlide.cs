using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MystifyScreensaver
{
    /// <summary>
    /// One flamingo photograph, oversized so it overflows the viewport (the overflow lets the pan amount move
    /// the photo around instead of leaving an empty border at the edge) and given a randomly chosen pan direction
    /// per photograph.
    /// </summary>
    internal sealed class FlamingoSlide
    {
        // Scale beyond the minimum fill, so the photograph overflows the viewport on both axes and has room to pan.
        private const double Overscan = 1.22;
        private readonly BitmapSource image;
        private readonly Point panStart;
        private readonly Point panEnd;

        public FlamingoSlide(BitmapSource image, Point panStart, Point panEnd)
        {
            this.image = image;
            this.panStart = panStart;
            this.panEnd = panEnd;
        }

        public BitmapSource Image
        {
            get
            {
                return image;
            }
        }

        public static FlamingoSlide Create(BitmapSource image, Random random)
        {
            Point panStart = RandomAnchor(random);
            Point panEnd = RandomAnchor(random);
            // Anchors come from a 3×3 grid. Equal anchors (a 1-in-9 chance) are redrawn so every
            // photo moves.
            while (panEnd.X == panStart.X && panEnd.Y == panStart.Y)
            {
                panEnd = RandomAnchor(random);
            }

            return new FlamingoSlide(image, panStart, panEnd);
        }

        public Rect DestinationRect(Size bounds, double panAmount)
        {
            // Example: a 4000×3000 photo on a 1920×1080 screen scales by max(0.48, 0.36) × 1.22 ≈
            // 0.586. It is drawn at 2342×1757, leaving about 422 by 677 pixels of overflow.
            double scale = Math.Max(bounds.Width / image.PixelWidth, bounds.Height / image.PixelHeight) * Overscan;
            double drawnWidth = image.PixelWidth * scale;
            double drawnHeight = image.PixelHeight * scale;
            // The drawn rectangle moves across its overflow on each axis, between the two pan anchors.
            double panX = -(drawnWidth - bounds.Width);
            double panY = -(drawnHeight - bounds.Height);
            // The pan runs on through the incoming transition, the display and the outgoing one,
            // up to about 1.13. Past 1 the photo would slide beyond its overflow and bare an
            // edge, so it stops at the end anchor.
            panAmount = Math.Min(panAmount, 1.0);
            double x = panStart.X + (panEnd.X - panStart.X) * panAmount;
            double y = panStart.Y + (panEnd.Y - panStart.Y) * panAmount;
            // An anchor of 0 aligns the left or top edges, 1 the right or bottom edges, and 0.5
            // centres the photo. In the example above, x = 0.5 puts the left edge at about -211.
            return new Rect(panX * x, panY * y, drawnWidth, drawnHeight);
        }

        public void Draw(DrawingContext drawingContext, Size bounds, double panAmount, double opacity)
        {
            Rect destination = DestinationRect(bounds, panAmount);
            // Near-opaque slides skip the opacity push.
            if (opacity >= 0.999)
            {
                drawingContext.DrawImage(image, destination);
            }
            else
            {
                drawingContext.PushOpacity(opacity);
                drawingContext.DrawImage(image, destination);
                drawingContext.Pop();
            }
        }

        private static Point RandomAnchor(Random random)
        {
            double[] positions = { 0.0, 0.5, 1.0 };
            double x = positions[random.Next(positions.Length)];
            double y = positions[random.Next(positions.Length)];
            return new Point(x, y);
        }
    }
}
