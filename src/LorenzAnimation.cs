using System;
using System.Windows;
using System.Windows.Media;

namespace MystifyScreensaver
{
    /// <summary>
    /// A handful of trajectories of the Lorenz system, each drawn as a fading trail in its own hue
    /// and seen from a view that turns slowly about the attractor's vertical (z) axis.
    /// </summary>
    internal sealed class LorenzAnimation : IAnimation
    {
        private const int TrajectoryCount = 5;
        // Two points a step over 300 points keep about five seconds, roughly two loops of a wing.
        private const int TrailLength = 300;
        private const int StepsPerUpdate = 2;
        // Steps run before the first point is kept, so trails start on the attractor.
        private const int WarmUpSteps = 300;
        // Radians per update: one full turn in about 105 seconds.
        private const double TurnPerStep = 0.002;
        // The view spans ±35 horizontally and z from -3 to 53; the attractor reaches about 32
        // from the z axis and z from 3 to 49.
        private const double ViewWidth = 70.0;
        private const double ViewHeight = 56.0;
        private const double ViewCenterZ = 25.0;

        private readonly Random random;
        private readonly PenPool penPool = new PenPool();
        private Trajectory[] trajectories;
        private double viewAngle;

        public LorenzAnimation(Random random)
        {
            this.random = random;
        }

        public void Initialize(Size bounds)
        {
            viewAngle = random.NextDouble() * 2.0 * Math.PI;
            // Hues are spread evenly round the wheel from a random start.
            double baseHue = random.NextDouble() * 360.0;
            trajectories = new Trajectory[TrajectoryCount];
            for (int index = 0; index < TrajectoryCount; index++)
            {
                var trajectory = new Trajectory
                {
                    X = random.NextDouble() * 30.0 - 15.0,
                    Y = random.NextDouble() * 30.0 - 15.0,
                    Z = 10.0 + random.NextDouble() * 30.0,
                    Hue = (float)((baseHue + index * 360.0 / TrajectoryCount) % 360.0),
                };
                for (int step = 0; step < WarmUpSteps; step++)
                {
                    LorenzSystem.Step(ref trajectory.X, ref trajectory.Y, ref trajectory.Z);
                }
                trajectories[index] = trajectory;
            }
        }

        public void Update(Size bounds)
        {
            viewAngle = (viewAngle + TurnPerStep) % (2.0 * Math.PI);
            foreach (Trajectory trajectory in trajectories)
            {
                for (int step = 0; step < StepsPerUpdate; step++)
                {
                    LorenzSystem.Step(ref trajectory.X, ref trajectory.Y, ref trajectory.Z);
                    trajectory.Push();
                }
            }
        }

        public void Render(DrawingContext drawingContext, Size bounds, double interpolation)
        {
            // The turn is carried on by the fraction of a step, so the view rotates smoothly.
            double angle = viewAngle + interpolation * TurnPerStep;
            double cos = Math.Cos(angle);
            double sin = Math.Sin(angle);
            double scale = Math.Min(bounds.Width / ViewWidth, bounds.Height / ViewHeight);
            double centerX = bounds.Width / 2.0;
            double centerY = bounds.Height / 2.0;

            foreach (Trajectory trajectory in trajectories)
            {
                // Oldest point first and faintest, as PolygonShape draws its trail; each newer
                // segment is a little more opaque, up to fully opaque at the head.
                int filled = trajectory.TrailFilled;
                int oldest = filled < TrailLength ? 0 : trajectory.TrailNext;
                Point previous = default;
                for (int frame = 0; frame < filled; frame++)
                {
                    int index = (oldest + frame) % TrailLength;
                    // Rotated about z; screen y grows downwards, so z is negated.
                    var current = new Point(
                        centerX + (trajectory.TrailX[index] * cos - trajectory.TrailY[index] * sin) * scale,
                        centerY - (trajectory.TrailZ[index] - ViewCenterZ) * scale);
                    if (frame > 0)
                    {
                        // The hue is fixed, so each trajectory needs at most 255 pooled pens.
                        byte opacity = (byte)Math.Round(255.0 * (frame + 1) / filled);
                        Pen pen = penPool.Acquire(ColorHelper.FromHue(trajectory.Hue, opacity));
                        drawingContext.DrawLine(pen, previous, current);
                    }
                    previous = current;
                }
            }
        }

        // One trajectory's state and a ring buffer of its recent points in attractor coordinates.
        private sealed class Trajectory
        {
            public double X;
            public double Y;
            public double Z;
            public float Hue;
            public readonly double[] TrailX = new double[TrailLength];
            public readonly double[] TrailY = new double[TrailLength];
            public readonly double[] TrailZ = new double[TrailLength];
            // The slot to overwrite next and, once the buffer is full, also the oldest one.
            public int TrailNext;
            public int TrailFilled;

            public void Push()
            {
                TrailX[TrailNext] = X;
                TrailY[TrailNext] = Y;
                TrailZ[TrailNext] = Z;
                TrailNext = (TrailNext + 1) % TrailLength;
                if (TrailFilled < TrailLength)
                {
                    TrailFilled++;
                }
            }
        }
    }

    // The Lorenz equations over plain doubles, advanced with a small fixed Euler step.
    internal static class LorenzSystem
    {
        private const double Sigma = 10.0;
        private const double Rho = 28.0;
        private const double Beta = 8.0 / 3.0;
        private const double TimeStep = 0.005;

        public static void Step(ref double x, ref double y, ref double z)
        {
            double dx = Sigma * (y - x);
            double dy = x * (Rho - z) - y;
            double dz = x * y - Beta * z;
            x += dx * TimeStep;
            y += dy * TimeStep;
            z += dz * TimeStep;
        }
    }
}
