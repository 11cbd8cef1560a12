using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace MystifyScreensaver
{
    // A moving horizontal bar in the shutter effect.
    internal sealed class ShutterBar
    {
        public double Y;             // Current top edge Y
        public double PreviousY;     // Top edge Y last frame, for interpolation
        public double Height;        // Bar height in DIPs
        public double Speed;         // Downward pixels per frame
        public Brush Brush;          // Hue-derived color brush
    }

    /// <summary>
    /// Bars enter from above the top edge and fall until they are wholly below the bottom.
    /// </summary>
    internal sealed class ShutterAnimation : IAnimation
    {
        // Size range of the bars
        private const double MinHeight = 15.0;
        private const double MaxHeight = 90.0;

        // Speed range (downward pixels per frame)
        private const double MinSpeed = 2.0;
        private const double MaxSpeed = 8.0;

        // Frames between spawning new bars
        private const int MinSpawnInterval = 10;
        private const int MaxSpawnInterval = 35;

        // Number of bars pre-populated at start, spread vertically across the screen
        private const int InitialBarCount = 8;

        private readonly Random random;
        private List<ShutterBar> bars;
        private int framesUntilNextSpawn;

        public ShutterAnimation(Random random)
        {
            this.random = random;
        }

        public void Initialize(Size bounds)
        {
            bars = new List<ShutterBar>();
            // Zero makes the first Update spawn a bar straight away.
            framesUntilNextSpawn = 0;

            // Pre-populate the screen with bars at random vertical positions so the
            // saver is already moving on the first frame, not starting empty.
            for (int index = 0; index < InitialBarCount; index++)
            {
                ShutterBar bar = CreateBar();
                bar.Y = random.NextDouble() * bounds.Height;
                // Setting PreviousY to Y keeps the first rendered frame from interpolating from 0.
                bar.PreviousY = bar.Y;
                bars.Add(bar);
            }
        }

        public void Update(Size bounds)
        {
            // Move bars down, and remove any whose top edge has passed the bottom
            // edge. Iterate backwards so removal is safe.
            for (int index = bars.Count - 1; index >= 0; index--)
            {
                // The old position is recorded before moving, so Render can blend between the two.
                bars[index].PreviousY = bars[index].Y;
                bars[index].Y += bars[index].Speed;

                // Only the top edge is tested, so a bar is removed only once it is entirely off
                // screen.
                if (bars[index].Y > bounds.Height)
                {
                    bars.RemoveAt(index);
                }
            }

            // Spawn a new bar just above the top at random intervals
            framesUntilNextSpawn--;
            if (framesUntilNextSpawn <= 0)
            {
                ShutterBar bar = CreateBar();
                // The bar starts with its bottom edge at the top of the screen, so it slides in
                // rather than appearing.
                bar.Y = -bar.Height;
                bar.PreviousY = bar.Y;
                bars.Add(bar);

                // Random.Next excludes the upper bound, so the wait is 10 to 34 frames.
                framesUntilNextSpawn = random.Next(MinSpawnInterval, MaxSpawnInterval);
            }
        }

        private ShutterBar CreateBar()
        {
            SolidColorBrush brush = new SolidColorBrush(ColorHelper.FromHue((float)(random.NextDouble() * 360.0), 255));
            // A frozen brush cannot be modified, and WPF skips change tracking for it.
            brush.Freeze();
            return new ShutterBar
            {
                Height = MinHeight + random.NextDouble() * (MaxHeight - MinHeight),
                Speed = MinSpeed + random.NextDouble() * (MaxSpeed - MinSpeed),
                Brush = brush
            };
        }

        public void Render(DrawingContext drawingContext, Size bounds, double interpolation)
        {
            foreach (ShutterBar bar in bars)
            {
                // For example, PreviousY 100, Y 106 and interpolation 0.5 draw the bar at 103.
                double renderY = bar.PreviousY + (bar.Y - bar.PreviousY) * interpolation;
                drawingContext.DrawRectangle(
                    bar.Brush,
                    null,
                    new Rect(0, renderY, bounds.Width, bar.Height));
            }
        }
    }
}
