/*
 * Builds fireworks animations, one per monitor or a single preview, and every one shares the
 * factory's single random generator.
 */
using System;

namespace MystifyScreensaver
{
    internal sealed class FireworksAnimationFactory : IAnimationFactory
    {
        private readonly Random random = new Random();

        public IAnimation[] CreateForMonitors(int monitorCount)
        {
            // A zero count returns an empty array, and a negative count throws OverflowException.
            IAnimation[] animations = new IAnimation[monitorCount];
            for (int i = 0; i < monitorCount; i++)
            {
                animations[i] = new FireworksAnimation(random);
            }
            return animations;
        }

        public IAnimation CreatePreview()
        {
            return new FireworksAnimation(random);
        }
    }
}
