/*
 * Draws a tunnel of nested regular polygon outlines whose radii shrink by a fixed ratio toward a
 * slowly wandering centre. Update only advances a phase. Render derives every ring's size, spin
 * and hue from that phase plus the interpolation fraction, so the rings expand outward
 * continuously and a new ring enters at the centre with each whole unit of phase.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace MystifyScreensaver
{
    internal sealed class FractalTunnelAnimation : IAnimation
    {
        private const double ZoomSpeedPerStep = 0.02;
        private const double RingRatio = 0.82;
        private const double RotationPerRing = 0.2;
        private const double HuePerRing = 16.0;
        private const double SpinPerPeriod = 0.55;
        private const double HueDriftPerPeriod = 24.0;
        private const double CullMinRadius = 0.75;
        private const double StrokeThickness = 2.0;
        private const double CenterDriftAmplitude = 0.18;
        private const double CenterDriftRateX = 0.23;
        private const double CenterDriftRateY = 0.31;

        private readonly Random random;
        private double phase;
        private double baseHue;
        private int sides;
        private double centerDriftPhaseX;
        private double centerDriftPhaseY;

        public FractalTunnelAnimation(Random random)
        {
            this.random = random;
        }

        public void Initialize(Size bounds)
        {
            phase = random.NextDouble();
            baseHue = random.NextDouble() * 360.0;
            // Random.Next(4) returns 0 to 3, so polygons have 3 to 6 sides until Initialize runs
            // again.
            sides = 3 + random.Next(4);
            centerDriftPhaseX = random.NextDouble() * 2.0 * Math.PI;
            centerDriftPhaseY = random.NextDouble() * 2.0 * Math.PI;
        }

        public void Update(Size bounds)
        {
            phase += ZoomSpeedPerStep;
        }

        public void Render(DrawingContext drawingContext, Size bounds, double interpolation)
        {
            double diagonal = Math.Sqrt(bounds.Width * bounds.Width + bounds.Height * bounds.Height);
            // Adds the fraction of a step elapsed since the last Update, so the motion stays
            // smooth between updates.
            double renderPhase = phase + interpolation * ZoomSpeedPerStep;
            // The centre wanders up to 18% of each dimension away from the middle, at different
            // rates per axis, so its path is not a straight line.
            double originX = bounds.Width * (0.5 + CenterDriftAmplitude * Math.Sin(renderPhase * CenterDriftRateX + centerDriftPhaseX));
            double originY = bounds.Height * (0.5 + CenterDriftAmplitude * Math.Sin(renderPhase * CenterDriftRateY + centerDriftPhaseY));
            double frac = renderPhase - Math.Floor(renderPhase);
            double spinBase = renderPhase * SpinPerPeriod;
            double hueDrift = renderPhase * HueDriftPerPeriod;
            double r0 = diagonal * 1.1;

            // Index of the first ring smaller than 0.75 px, plus three spare. At 1920 x 1080 the
            // diagonal is about 2203 and r0 about 2423; log(0.75 / 2423) / log(0.82) ≈ 40.7, so
            // maxIdx = 44.
            int maxIdx = (int)Math.Ceiling(Math.Log(CullMinRadius / r0) / Math.Log(RingRatio)) + 3;

            for (int i = -1; i <= maxIdx; i++)
            {
                double fracIdx = i - frac;
                // Radius depends on i - frac. When renderPhase crosses an integer and frac drops back to
                // 0, ring i takes over exactly where ring i-1 was. Rotation and hue also use
                // fracIdx, so the wrap is seamless. As renderPhase grows, every ring expands outward.
                double radius = r0 * Math.Pow(RingRatio, fracIdx);
                // Rings too small to see or further out than 1.7 diagonals are skipped.
                if (radius < CullMinRadius || radius > diagonal * 1.7)
                {
                    continue;
                }

                double rotation = spinBase + fracIdx * RotationPerRing;

                // Neighbouring rings step 16 degrees around the hue circle, and the whole tunnel
                // drifts 24 degrees per unit of phase.
                var pen = new Pen(
                    new SolidColorBrush(ColorHelper.FromHue((float)Mod360(baseHue + hueDrift + fracIdx * HuePerRing), 255)),
                    StrokeThickness);
                pen.Freeze();

                var polygon = BuildPolygon(radius, rotation, originX, originY);
                drawingContext.DrawGeometry(null, pen, polygon);
            }
        }

        private System.Windows.Media.Geometry BuildPolygon(double radius, double rotation, double centerX, double centerY)
        {
            var geometry = new StreamGeometry();
            double stepAngle = (2.0 * Math.PI) / sides;

            using (var context = geometry.Open())
            {
                var start = new Point(
                    centerX + Math.Cos(rotation) * radius,
                    centerY + Math.Sin(rotation) * radius);

                // Vertices sit on a circle of the given radius, starting at the rotation angle.
                // isClosed draws the last edge back to the start, so only sides − 1 LineTo calls
                // are needed.
                context.BeginFigure(start, isFilled: false, isClosed: true);

                for (int i = 1; i < sides; i++)
                {
                    double angle = rotation + stepAngle * i;
                    var point = new Point(
                        centerX + Math.Cos(angle) * radius,
                        centerY + Math.Sin(angle) * radius);
                    context.LineTo(point, isStroked: true, isSmoothJoin: false);
                }
            }

            geometry.Freeze();
            return geometry;
        }

        private static double Mod360(double value)
        {
            // The % operator keeps the sign of the dividend, so a negative hue needs 360 added:
            // -20 becomes 340.
            value %= 360.0;
            if (value < 0.0)
            {
                value += 360.0;
            }
            return value;
        }
    }
}
