/*
 * Builds wave-pond animations, one per monitor or a single preview, each handed the factory's one
 * shared Random instance.
 */
using System;

namespace MystifyScreensaver
{
    internal sealed class WavePondAnimationFactory : IAnimationFactory
    {
        public IAnimation[] CreateForMonitors(int monitorCount)
        {
            // A monitor count of zero returns an empty array; a negative count throws here.
            var animations = new IAnimation[monitorCount];
            for (var index = 0; index < monitorCount; index++)
                animations[index] = new WavePondAnimation(random);

            return animations;
        }

        public IAnimation CreatePreview()
        {
            return new WavePondAnimation(random);
        }

        private readonly Random random = new Random();
    }
}
