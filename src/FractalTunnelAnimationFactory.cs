/*
 * Builds FractalTunnelAnimation instances, one per monitor or a single preview, all given the
 * factory's one Random.
 */
using System;

namespace MystifyScreensaver
{
    /// <summary>
    /// Factory for creating FractalTunnelAnimation instances.
    /// </summary>
    sealed class FractalTunnelAnimationFactory : IAnimationFactory
    {
        public IAnimation[] CreateForMonitors(int monitorCount)
        {
            // One slot per monitor; a count of zero yields an empty array.
            IAnimation[] animations = new IAnimation[monitorCount];
            for (int i = 0; i < monitorCount; i++)
            {
                animations[i] = new FractalTunnelAnimation(random);
            }
            return animations;
        }

        public IAnimation CreatePreview()
        {
            return new FractalTunnelAnimation(random);
        }

        /// <summary>
        /// Shared by every animation this factory creates.
        /// </summary>
        readonly Random random = new Random();
    }
}
