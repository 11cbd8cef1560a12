/*
 * Applies a small per-instance distortion to 2D shape coordinates: each axis is scaled first, then
 * the point is rotated. The distortion is fixed when the struct is built, so every point passed
 * through one instance is bent the same way.
 */
using System;

namespace MystifyScreensaver
{
    // Each instance carries its own small random tilt + per-axis scale, picked once at construction.
    internal readonly struct ShapeProjection
    {
        private readonly double rotationCosine;
        private readonly double rotationSine;
        private readonly double scaleX;
        private readonly double scaleY;

        public ShapeProjection(System.Random random)
        {
            // The angle falls in (-0.3, 0.3) radians. Each scale falls in [0.5, 1.0), so shapes
            // only ever shrink. For example, with angle 0 and scaleX 0.5, the point (2, 4) becomes
            // (1, 4·scaleY).
            double rotationAngle = (random.NextDouble() - 0.5) * 0.6;
            rotationCosine = Math.Cos(rotationAngle);
            rotationSine = Math.Sin(rotationAngle);
            scaleX = 0.5 + random.NextDouble() * 0.5;
            scaleY = 0.5 + random.NextDouble() * 0.5;
        }

        public void Apply(double shapeX, double shapeY, out double projectedX, out double projectedY)
        {
            double scaledX = shapeX * scaleX;
            double scaledY = shapeY * scaleY;
            projectedX = scaledX * rotationCosine - scaledY * rotationSine;
            projectedY = scaledX * rotationSine + scaledY * rotationCosine;
        }
    }
}
