/*
 * Creates plasma animations, one per monitor or a single preview, each handed the same Random held
 * by the factory.
 */
using System;
namespace MystifyScreensaver
{
    internal sealed class PlasmaAnimationFactory : IAnimationFactory
    {
        public IAnimation[] CreateForMonitors(int monitorCount)
        {
            // A monitorCount of zero returns an empty array.
            IAnimation[] items = new IAnimation[monitorCount];
            for (int i = 0; i < monitorCount; i += 1)
            {
                items[i] = new PlasmaAnimation(random);
            }
            return items;
        }
        public IAnimation CreatePreview()
        {
            return new PlasmaAnimation(random);
        }
        private readonly Random random = new Random();
    }
}
