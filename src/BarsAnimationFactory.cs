/*
 * Builds BarsAnimation instances, one per monitor or a single preview, each handed this factory's
 * one Random.
 */
using System;

namespace MystifyScreensaver
{
    internal sealed class BarsAnimationFactory : IAnimationFactory
    {
        private readonly Random random = new Random();

        public IAnimation[] CreateForMonitors(int monitorCount)
        {
            IAnimation[] animations = new IAnimation[monitorCount];
            for (int i = 0; i < monitorCount; i++)
            {
                // All instances share one Random rather than separate seeds; a monitorCount of
                // zero returns an empty array.
                animations[i] = new BarsAnimation(random);
            }

            return animations;
        }

        public IAnimation CreatePreview()
        {
            return new BarsAnimation(random);
        }
    }
}
