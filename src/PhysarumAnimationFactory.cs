/*
 * Builds Physarum animations, one per monitor or one preview, all sharing one random generator.
 * Monitor and preview instances are constructed identically, and a monitor count of zero gives an
 * empty array.
 */
using System;

namespace MystifyScreensaver
{
    internal sealed class PhysarumAnimationFactory : IAnimationFactory
    {
        private readonly Random _random = new Random();

        public IAnimation[] CreateForMonitors(int monitorCount)
        {
            IAnimation[] animations = new IAnimation[monitorCount];

            for (int i = 0; i < monitorCount; i++)
            {
                animations[i] = new PhysarumAnimation(_random);
            }

            return animations;
        }

        public IAnimation CreatePreview()
        {
            return new PhysarumAnimation(_random);
        }
    }
}
