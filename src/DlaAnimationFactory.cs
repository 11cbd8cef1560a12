/*
 * Creates DlaAnimation instances, one per monitor or a single preview, and passes each the same
 * Random that the factory holds.
 */
using System;

namespace MystifyScreensaver
{
    internal sealed class DlaAnimationFactory : IAnimationFactory
    {
        private readonly Random random = new Random();

        public IAnimation[] CreateForMonitors(int monitorCount)
        {
            // A monitor count of zero returns an empty array.
            var animations = new IAnimation[monitorCount];
            for (int i = 0; i < monitorCount; i++)
            {
                animations[i] = new DlaAnimation(random);
            }
            return animations;
        }

        public IAnimation CreatePreview()
        {
            return new DlaAnimation(random);
        }
    }
}
