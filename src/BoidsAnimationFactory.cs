/*
 * Builds BoidsAnimation instances, one per monitor or a single preview, each handed this factory's
 * one Random.
 */
using System;

namespace MystifyScreensaver
{
    internal sealed class BoidsAnimationFactory : IAnimationFactory
    {
        private readonly Random random = new Random();

        public IAnimation[] CreateForMonitors(int monitorCount)
        {
            IAnimation[] animations = new IAnimation[monitorCount];
            for (int i = 0; i < monitorCount; i++)
            {
                // Each slot gets a new BoidsAnimation, so the array length and order match
                // monitorCount and its indices.
                animations[i] = new BoidsAnimation(random);
            }

            return animations;
        }

        public IAnimation CreatePreview()
        {
            return new BoidsAnimation(random);
        }
    }
}
