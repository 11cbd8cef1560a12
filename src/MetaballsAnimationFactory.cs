using System;
using System.Drawing.Drawing2D;

namespace MystifyScreensaver
{
    /// <summary>
    /// Factory that creates per-monitor instances and a preview instance
    /// for the MetaBalls animation.
    /// </summary>
    internal sealed class MetaballsAnimationFactory : IAnimationFactory
    {
        #region Fields / Properties

        /// <summary>
        /// Shared by every instance, because separate Random objects created in quick succession on
        /// .NET Framework get the same time-based seed and would animate identically.
        /// </summary>
        private readonly Random random = new Random();

        #endregion Fields / Properties

        #region Methods

        /// <summary>
        /// Creates one <see cref="MetaballsAnimation"/> per monitor.
        /// </summary>
        public IAnimation[] CreateForMonitors(int monitorCount)
        {
            // A count of zero yields an empty array; a negative count throws.
            IAnimation[] animations = new IAnimation[monitorCount];
            for (int i = 0; i < monitorCount; i++)
            {
                animations[i] = new MetaballsAnimation(this.random);
            }

            return animations;
        }

        /// <summary>
        /// Creates a preview animation instance for the configuration dialog.
        /// </summary>
        public IAnimation CreatePreview()
        {
            return new MetaballsAnimation(this.random);
        }

        #endregion Methods
    }
}
