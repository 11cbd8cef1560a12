/*
 * Draws the frames of four transitions for a progress value, given the outgoing and incoming
 * slides and their separate pan amounts. Each method paints the outgoing photo and then limits
 * where the incoming one shows. The iris uses a radial opacity mask, the blinds a clip of slat
 * rectangles, the dissolve a clip of seeded grid cells, and the blur a blend of two downscaled
 * renders. For the iris, blinds and dissolve, progress at or past 0 or 1 reduces to plain drawing.
 * Nothing is cached: masks, geometry and blur bitmaps are rebuilt on every call.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MystifyScreensaver
{
    /// <summary>
    /// Four photo-to-photo transitions, each revealing the incoming slide over the outgoing one: an iris grown
    /// from a chosen point, venetian blinds opening slat by slat, a per-cell pixelate dissolve, and a blur
    /// handoff. The two photographs' pan positions stay independent throughout.
    /// </summary>
    internal static class FlamingoTransitionExtras
    {
        /// <summary>
        /// Width of the iris's soft edge as a fraction of the viewport's longer side; on a 1920 by
        /// 1080 viewport that is 153.6.
        /// </summary>
        private const double IrisFeather = 0.08;

        private const int VenetianSlatCount = 14;

        /// <summary>
        /// Rows aren't fixed; DrawPixelateDissolve derives them from the viewport's aspect ratio.
        /// </summary>
        private const int PixelateColumns = 20;

        private const double BlurSoftnessMaximum = 12.0;

        /// <summary>
        /// Unlike the other two masked transitions, the outgoing photo is drawn even at progress 1
        /// and the incoming one is painted over it.
        /// </summary>
        public static void DrawIris(DrawingContext drawingContext, Size bounds, FlamingoSlide outgoing,
            FlamingoSlide incoming, double outgoingPan, double incomingPan, Point irisCenterRelative, double progress)
        {
            outgoing.Draw(drawingContext, bounds, outgoingPan, 1.0);
            if (progress <= 0.0)
            {
                return;
            }

            if (progress >= 1.0)
            {
                incoming.Draw(drawingContext, bounds, incomingPan, 1.0);
                return;
            }

            double centerX = irisCenterRelative.X * bounds.Width;
            double centerY = irisCenterRelative.Y * bounds.Height;
            // Measuring to the farthest corner lets the circle cover the whole viewport wherever
            // the centre lies.
            double coverageRadius = MaxCornerDistance(centerX, centerY, bounds.Width, bounds.Height);
            double feather = Math.Max(bounds.Width, bounds.Height) * IrisFeather;
            // Growing to coverage plus feather pushes the soft band past the farthest corner by
            // progress 1. Centred on 1920 by 1080, the coverage is about 1101.5, so the radius at
            // progress 0.5 is about 627.5.
            double revealRadius = progress * (coverageRadius + feather);

            RadialGradientBrush mask = new RadialGradientBrush();
            // Absolute mapping puts the centre and radii in drawing units rather than fractions of
            // the brush's bounds.
            mask.MappingMode = BrushMappingMode.Absolute;
            mask.Center = new Point(centerX, centerY);
            mask.GradientOrigin = new Point(centerX, centerY);
            mask.RadiusX = revealRadius;
            mask.RadiusY = revealRadius;
            // innerStop marks where full opacity ends. At progress 0.5 in the example above it is
            // 1 - 153.6 / 627.5, about 0.755. Early on the radius is smaller than the feather, the
            // value goes negative and is clamped to 0, so the mask fades from the centre outward.
            double innerStop = 1.0 - feather / revealRadius;
            if (innerStop < 0.0)
            {
                innerStop = 0.0;
            }

            mask.GradientStops.Add(new GradientStop(Color.FromArgb(255, 255, 255, 255), 0.0));
            mask.GradientStops.Add(new GradientStop(Color.FromArgb(255, 255, 255, 255), innerStop));
            mask.GradientStops.Add(new GradientStop(Color.FromArgb(0, 255, 255, 255), 1.0));
            mask.Freeze();

            // The mask affects only what is drawn until the matching Pop, which here is the
            // incoming slide.
            drawingContext.PushOpacityMask(mask);
            incoming.Draw(drawingContext, bounds, incomingPan, 1.0);
            drawingContext.Pop();
        }

        public static void DrawVenetianBlinds(DrawingContext drawingContext, Size bounds, FlamingoSlide outgoing,
            FlamingoSlide incoming, double outgoingPan, double incomingPan, bool horizontalSlats, double progress)
        {
            // At completion only the incoming photo is drawn, skipping the hidden outgoing one.
            if (progress >= 1.0)
            {
                incoming.Draw(drawingContext, bounds, incomingPan, 1.0);
                return;
            }

            outgoing.Draw(drawingContext, bounds, outgoingPan, 1.0);
            if (progress <= 0.0)
            {
                return;
            }

            GeometryGroup reveal = new GeometryGroup();
            reveal.FillRule = FillRule.Nonzero;
            if (horizontalSlats)
            {
                // Each slat shows the top fraction of its band given by progress. With a height of
                // 1080 the band is about 77.1, and at progress 0.25 each slat reveals about 19.3.
                double slatPeriod = bounds.Height / VenetianSlatCount;
                double visibleHeight = progress * slatPeriod;
                for (int slat = 0; slat < VenetianSlatCount; slat++)
                {
                    double top = slat * slatPeriod;
                    reveal.Children.Add(new RectangleGeometry(new Rect(0.0, top, bounds.Width, visibleHeight)));
                }
            }
            else
            {
                // Vertical slats do the same across the width, each revealing its band's left
                // part.
                double slatPeriod = bounds.Width / VenetianSlatCount;
                double visibleWidth = progress * slatPeriod;
                for (int slat = 0; slat < VenetianSlatCount; slat++)
                {
                    double left = slat * slatPeriod;
                    reveal.Children.Add(new RectangleGeometry(new Rect(left, 0.0, visibleWidth, bounds.Height)));
                }
            }

            drawingContext.PushClip(reveal);
            incoming.Draw(drawingContext, bounds, incomingPan, 1.0);
            drawingContext.Pop();
        }

        public static void DrawPixelateDissolve(DrawingContext drawingContext, Size bounds, FlamingoSlide outgoing,
            FlamingoSlide incoming, double outgoingPan, double incomingPan, int pixelSeed, double progress)
        {
            if (progress >= 1.0)
            {
                incoming.Draw(drawingContext, bounds, incomingPan, 1.0);
                return;
            }

            outgoing.Draw(drawingContext, bounds, outgoingPan, 1.0);
            if (progress <= 0.0)
            {
                return;
            }

            // On a 1920 by 1080 viewport this rounds 11.25 to 11 rows, giving cells 96 wide and
            // about 98.2 tall.
            int rows = (int)Math.Round(PixelateColumns * bounds.Height / bounds.Width);
            if (rows < 1)
            {
                // Throws when the rows round to zero, as they do on a viewport about 40 or more
                // times wider than it is tall.
                throw new InvalidOperationException("Pixelate dissolve row count became " + rows.ToString() + " for bounds " + bounds.Width.ToString() + "x" + bounds.Height.ToString());
            }

            double cellWidth = bounds.Width / PixelateColumns;
            double cellHeight = bounds.Height / rows;

            GeometryGroup revealed = new GeometryGroup();
            revealed.FillRule = FillRule.Nonzero;
            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < PixelateColumns; column++)
                {
                    // Each cell's threshold depends only on seed, column and row, so a revealed
                    // cell stays revealed as progress rises and the pattern holds steady from
                    // frame to frame.
                    double threshold = CellThreshold(pixelSeed, column, row);
                    if (progress >= threshold)
                    {
                        // The half-pixel overlap keeps seams from showing between neighbouring cells.
                        revealed.Children.Add(new RectangleGeometry(
                            new Rect(column * cellWidth, row * cellHeight, cellWidth + 0.5, cellHeight + 0.5)));
                    }
                }
            }

            // Skips the clip and the incoming draw while no cell has reached its threshold.
            if (revealed.Children.Count == 0)
            {
                return;
            }

            drawingContext.PushClip(revealed);
            incoming.Draw(drawingContext, bounds, incomingPan, 1.0);
            drawingContext.Pop();
        }

        public static void DrawBlur(DrawingContext drawingContext, Size bounds, FlamingoSlide outgoing,
            FlamingoSlide incoming, double outgoingPan, double incomingPan, double progress)
        {
            // Blur rises from 0 to 12 on the outgoing photo while the incoming one sharpens from
            // 12 to 0 and fades in over it. The outgoing photo stays opaque underneath so the
            // picture never dims: at progress 0.5 both sit at softness 6 and incoming at opacity
            // 0.5.
            double outgoingBlur = progress * BlurSoftnessMaximum;
            double incomingBlur = (1.0 - progress) * BlurSoftnessMaximum;

            // The outgoing photo is drawn first and fully opaque, so the incoming one blends on
            // top of it.
            DrawSoftenedSlide(drawingContext, bounds, outgoing, outgoingPan, 1.0, outgoingBlur);
            DrawSoftenedSlide(drawingContext, bounds, incoming, incomingPan, progress, incomingBlur);
        }

        private static void DrawSoftenedSlide(DrawingContext drawingContext, Size bounds, FlamingoSlide slide,
            double panAmount, double opacity, double softness)
        {
            // Skips the incoming photo at progress 0.
            if (opacity <= 0.0)
            {
                return;
            }

            // Below softness 0.75 the slide is drawn sharp. For the incoming photo that happens
            // once progress passes 0.9375, and for the outgoing one up to progress 0.0625.
            if (softness < 0.75)
            {
                slide.Draw(drawingContext, bounds, panAmount, opacity);
                return;
            }

            // The slide is rendered at a reduced size and stretched back over the viewport, which softens it.
            double scaleFactor = 1.0 / (1.0 + softness * 0.35);
            // The floor of 8 pixels keeps the bitmap from becoming empty on a tiny viewport.
            int targetWidth = Math.Max(8, (int)Math.Round(bounds.Width * scaleFactor));
            int targetHeight = Math.Max(8, (int)Math.Round(bounds.Height * scaleFactor));

            DrawingVisual buffer = new DrawingVisual();
            using (DrawingContext bufferContext = buffer.RenderOpen())
            {
                // The transform shrinks the full-size drawing to fit the small target. Anything
                // beyond the target's size is cropped when it is rendered.
                bufferContext.PushTransform(new ScaleTransform(scaleFactor, scaleFactor));
                slide.Draw(bufferContext, bounds, panAmount, 1.0);
                bufferContext.Pop();
            }

            // At 96 dpi one pixel equals one device-independent unit. Pbgra32 is the premultiplied
            // format that RenderTargetBitmap requires.
            RenderTargetBitmap target = new RenderTargetBitmap(targetWidth, targetHeight, 96.0, 96.0, PixelFormats.Pbgra32);
            target.Render(buffer);
            target.Freeze();

            drawingContext.PushOpacity(opacity);
            // Stretching the small bitmap back over the viewport is what blurs it. A new bitmap is
            // allocated each frame for each softened slide.
            drawingContext.DrawImage(target, new Rect(0.0, 0.0, bounds.Width, bounds.Height));
            drawingContext.Pop();
        }

        /// <summary>
        /// From the top-left corner of 1920 by 1080 the farthest corner is bottom-right, at about
        /// 2202.9.
        /// </summary>
        private static double MaxCornerDistance(double centerX, double centerY, double width, double height)
        {
            double topLeftDistance = Hypotenuse(centerX, centerY);
            double topRightDistance = Hypotenuse(centerX - width, centerY);
            double bottomLeftDistance = Hypotenuse(centerX, centerY - height);
            double bottomRightDistance = Hypotenuse(centerX - width, centerY - height);
            double farthest = topLeftDistance;
            if (topRightDistance > farthest)
            {
                farthest = topRightDistance;
            }
            if (bottomLeftDistance > farthest)
            {
                farthest = bottomLeftDistance;
            }
            if (bottomRightDistance > farthest)
            {
                farthest = bottomRightDistance;
            }

            return farthest;
        }

        private static double Hypotenuse(double deltaX, double deltaY)
        {
            return Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
        }

        private static double CellThreshold(int pixelSeed, int column, int row)
        {
            // Multiplication binds tighter than ^, so the seed is multiplied by 397 and then xored
            // with the column. The product overflows with wraparound under C#'s default unchecked
            // arithmetic.
            int mixed = (pixelSeed * 397 ^ column) * 397 ^ row;

            // xorshift-style mixing, scaled into the range 0 to 1.
            int state = mixed ^ (mixed << 13);
            state ^= state >> 17;
            state ^= state << 5;
            // Masking off the sign bit gives 0 to int.MaxValue, so the threshold falls in [0, 1].
            // The >> on an int is an arithmetic shift.
            return (double)(state & int.MaxValue) / int.MaxValue;
        }
    }
}
