/*
 * Builds FlamingosAnimation instances, one per monitor or a single preview, and passes every one
 * the same Random held by this factory.
 */
using System;

namespace MystifyScreensaver
{
    internal sealed class FlamingosAnimationFactory : IAnimationFactory
    {
        private readonly Random random = new Random();

        public IAnimation[] CreateForMonitors(int monitorCount)
        {
            // A monitorCount of zero returns an empty array, while a negative count throws when
            // the array is allocated.
            var animations = new IAnimation[monitorCount];
            for (int i = 0; i < monitorCount; i++)
            {
                animations[i] = new FlamingosAnimation(random);
            }
            return animations;
        }

        public IAnimation CreatePreview()
        {
            return new FlamingosAnimation(random);
        }
    }
}
