/*
 * Builds Mystify animations: one full-speed animation per monitor, or a single slowed preview.
 * Each animation gets two shape seeds from ShapeSeedFactory and shares this factory's one random
 * generator.
 */
using System;

namespace MystifyScreensaver
{
    internal sealed class MystifyAnimationFactory : IAnimationFactory
    {
        private readonly Random _random = new Random();
        private const int ShapesPerMonitor = 2;
        private const double FullScreenSpeedMultiplier = 1.0;
        private const double PreviewSpeedMultiplier = 0.2;

        public IAnimation[] CreateForMonitors(int monitorCount)
        {
            // All monitors' seeds come from a single call, so three monitors request six seeds at
            // once.
            ShapeSeed[] allSeeds = ShapeSeedFactory.CreateSeparatedSeeds(monitorCount * ShapesPerMonitor, _random);

            IAnimation[] animations = new IAnimation[monitorCount];

            for (int i = 0; i < monitorCount; i++)
            {
                ShapeSeed[] monitorSeeds = new ShapeSeed[ShapesPerMonitor];
                // Monitor i copies the two seeds starting at index i*2, so monitor 1 gets seeds 2
                // and 3 and no seed is shared.
                Array.Copy(allSeeds, i * ShapesPerMonitor, monitorSeeds, 0, ShapesPerMonitor);
                animations[i] = new MystifyAnimation(_random, FullScreenSpeedMultiplier, monitorSeeds);
            }

            return animations;
        }

        public IAnimation CreatePreview()
        {
            ShapeSeed[] seeds = ShapeSeedFactory.CreateSeparatedSeeds(ShapesPerMonitor, _random);
            // The preview moves at 0.2 times the full-screen speed.
            return new MystifyAnimation(_random, PreviewSpeedMultiplier, seeds);
        }
    }
}
