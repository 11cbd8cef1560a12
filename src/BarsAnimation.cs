/*
 * Draws translucent white vertical bars that fade in, stay solid, fade out and are replaced. The
 * animation keeps the summed widths of live bars at or above a quarter of the screen width,
 * creating new random bars after expired ones are removed. Initialize staggers the bars' ages so
 * they do not all fade in together. Bars never move, so rendering ignores the interpolation value.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace MystifyScreensaver
{
    internal sealed class VerticalBar
    {
        public double X;
        public double Width;
        public int Age;
        public int FadeInFrames;
        public int SolidFrames;
        public int FadeOutFrames;

        /// <summary>
        /// Lifetime in update steps; with the ranges used in CreateBar it lies between 210 and 687.
        /// </summary>
        public int TotalLife => FadeInFrames + SolidFrames + FadeOutFrames;

        /// <summary>
        /// Ramps linearly from 0 to 1 during fade-in, holds 1, then falls toward 0; for example
        /// with FadeInFrames 60, Age 30 gives 0.5.
        /// </summary>
        public double Alpha
        {
            get
            {
                if (Age < FadeInFrames)
                {
                    return (double)Age / FadeInFrames;
                }

                if (Age < FadeInFrames + SolidFrames)
                {
                    return 1.0;
                }

                int fadeOutElapsed = Age - FadeInFrames - SolidFrames;
                return 1.0 - (double)fadeOutElapsed / FadeOutFrames;
            }
        }
    }

    internal sealed class BarsAnimation : IAnimation
    {
        /// <summary>
        /// Measured as the sum of bar widths, so overlapping bars can leave less than a quarter of
        /// the screen visibly lit.
        /// </summary>
        private const double CoverageFraction = 0.25;
        private const double MinBarWidthFraction = 0.013;
        private const double MaxBarWidthFraction = 0.073;
        private const int MinFadeFrames = 45;
        private const int MaxFadeFrames = 120;
        private const int MinSolidFrames = 120;
        private const int MaxSolidFrames = 450;

        private readonly Random random;
        private List<VerticalBar> bars;

        public BarsAnimation(Random random)
        {
            this.random = random;
        }

        public void Initialize(Size bounds)
        {
            bars = new List<VerticalBar>();
            FillToCoverage(bounds);

            foreach (VerticalBar bar in bars)
            {
                // Random.Next excludes the upper bound, so every starting age is still alive and
                // some bars begin mid-fade.
                bar.Age = random.Next(0, bar.TotalLife);
            }
        }

        public void Update(Size bounds)
        {
            // Iterates backwards so RemoveAt does not shift bars that have not yet been visited.
            for (int index = bars.Count - 1; index >= 0; index--)
            {
                bars[index].Age++;

                if (bars[index].Age >= bars[index].TotalLife)
                {
                    bars.RemoveAt(index);
                }
            }

            FillToCoverage(bounds);
        }

        private void FillToCoverage(Size bounds)
        {
            double targetWidth = bounds.Width * CoverageFraction;
            double coveredWidth = 0.0;

            foreach (VerticalBar bar in bars)
            {
                coveredWidth += bar.Width;
            }

            // Keeps adding until the target is reached, so coverage usually ends slightly above
            // 25%; on 1920 px the target is 480 px and each bar is 24.96 to 140.16 px wide.
            while (coveredWidth < targetWidth)
            {
                VerticalBar newBar = CreateBar(bounds);
                bars.Add(newBar);
                coveredWidth += newBar.Width;
            }
        }

        private VerticalBar CreateBar(Size bounds)
        {
            double minWidth = bounds.Width * MinBarWidthFraction;
            double maxWidth = bounds.Width * MaxBarWidthFraction;
            double width = minWidth + random.NextDouble() * (maxWidth - minWidth);

            return new VerticalBar
            {
                Width = width,
                X = random.NextDouble() * Math.Max(0.0, bounds.Width - width),
                Age = 0,
                FadeInFrames = random.Next(MinFadeFrames, MaxFadeFrames),
                SolidFrames = random.Next(MinSolidFrames, MaxSolidFrames),
                FadeOutFrames = random.Next(MinFadeFrames, MaxFadeFrames)
            };
        }

        public void Render(DrawingContext drawingContext, Size bounds, double interpolation)
        {
            foreach (VerticalBar bar in bars)
            {
                drawingContext.PushOpacity(bar.Alpha);
                drawingContext.DrawRectangle(Brushes.White, null, new Rect(bar.X, 0.0, bar.Width, bounds.Height));
                drawingContext.Pop();
            }
        }
    }
}
