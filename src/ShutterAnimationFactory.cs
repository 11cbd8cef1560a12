/*
 * Builds ShutterAnimation instances, one per monitor or a single one for the preview, and hands
 * every one of them the factory's single Random.
 */
using System;

namespace MystifyScreensaver
{
    internal sealed class ShutterAnimationFactory : IAnimationFactory
    {
        public IAnimation[] CreateForMonitors(int monitorCount)
        {
            var animations = new IAnimation[monitorCount];
            for (var index = 0; index < monitorCount; index++)
                animations[index] = new ShutterAnimation(random);

            return animations;
        }

        public IAnimation CreatePreview()
        {
            return new ShutterAnimation(random);
        }

        /// <summary>
        /// Created once per factory, so all animations from one factory draw from the same random
        /// sequence.
        /// </summary>
        private readonly Random random = new Random();
    }
}
