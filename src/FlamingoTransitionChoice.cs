/*
 * Holds one randomly chosen photo transition: its kind, an iris centre given as fractions of the
 * viewport, and a seed for the pixelate dissolve. Create first picks one of six categories, then a
 * wipe direction, an iris centre or a blind orientation within it. Kinds that don't use the centre
 * or the seed get the neutral values (0.5, 0.5) and 0.
 */
using System;
using System.Windows;

namespace MystifyScreensaver
{
    internal sealed class FlamingoTransitionChoice
    {
        public FlamingoTransitionKind Kind
        {
            get;
        }

        public Point IrisCenter
        {
            get;
        }

        public int PixelSeed
        {
            get;
        }

        public FlamingoTransitionChoice(FlamingoTransitionKind kind, Point irisCenter, int pixelSeed)
        {
            this.Kind = kind;
            this.IrisCenter = irisCenter;
            this.PixelSeed = pixelSeed;
        }

        public static FlamingoTransitionChoice Create(Random random)
        {
            // Each category has a 1/6 chance, so one wipe direction comes up 1 time in 36 and each
            // blind orientation 1 time in 12.
            int category = random.Next(6);
            if (category == 0)
            {
                return new FlamingoTransitionChoice(FlamingoTransitionKind.Crossfade, new Point(0.5, 0.5), 0);
            }

            if (category == 1)
            {
                FlamingoTransitionKind[] wipes =
                {
                    FlamingoTransitionKind.WipeLeft,
                    FlamingoTransitionKind.WipeRight,
                    FlamingoTransitionKind.WipeUp,
                    FlamingoTransitionKind.WipeDown,
                    FlamingoTransitionKind.WipeDiagonalTopLeft,
                    FlamingoTransitionKind.WipeDiagonalTopRight,
                };
                return new FlamingoTransitionChoice(wipes[random.Next(wipes.Length)], new Point(0.5, 0.5), 0);
            }

            if (category == 2)
            {
                Point center;
                if (random.Next(2) == 0)
                {
                    center = new Point(0.5, 0.5);
                }
                else
                {
                    // Half the time the iris opens from a random point anywhere in the viewport,
                    // corners included, because both coordinates are drawn from [0, 1).
                    center = new Point(random.NextDouble(), random.NextDouble());
                }

                return new FlamingoTransitionChoice(FlamingoTransitionKind.Iris, center, 0);
            }

            if (category == 3)
            {
                // random.Next() is never negative, so the seed is 0 to int.MaxValue - 1.
                return new FlamingoTransitionChoice(FlamingoTransitionKind.PixelateDissolve, new Point(0.5, 0.5), random.Next());
            }

            if (category == 4)
            {
                return new FlamingoTransitionChoice(FlamingoTransitionKind.Blur, new Point(0.5, 0.5), 0);
            }

            return new FlamingoTransitionChoice((random.Next(2) == 0) ? FlamingoTransitionKind.VenetianBlindsHorizontal : FlamingoTransitionKind.VenetianBlindsVertical, new Point(0.5, 0.5), 0);
        }
    }
}
