using System;
using System.Windows;
using System.Windows.Media;

namespace MystifyScreensaver
{
    // Wraps one animation (the one in use right now) so new ones can swap in without the screen-window code having to track which one is currently running.
    internal sealed class SwitchingAnimation : IAnimation, IDisposable
    {
        private IAnimation current;
        /// <summary>
        /// Stays at Size(0,0) until Initialize or Update runs. A SwapTo before then initializes the
        /// new animation with zero bounds.
        /// </summary>
        private Size lastBounds;

        public SwitchingAnimation(IAnimation initial)
        {
            current = initial;
        }

        public void Initialize(Size bounds)
        {
            lastBounds = bounds;
            current.Initialize(bounds);
        }

        public void Update(Size bounds)
        {
            lastBounds = bounds;
            current.Update(bounds);
        }

        public void Render(DrawingContext drawingContext, Size bounds, double interpolation)
        {
            // Render does not record bounds; only Initialize and Update update lastBounds.
            current.Render(drawingContext, bounds, interpolation);
        }

        // The replacement animation gets a fresh Initialize with the last bounds
        // seen, then takes over updating and rendering; the one it replaces is disposed.
        public void SwapTo(IAnimation next)
        {
            // The next animation is initialized before it becomes current, so it is never updated
            // or rendered without its state.
            next.Initialize(lastBounds);
            (current as IDisposable)?.Dispose();
            current = next;
        }

        // The host disposes only this wrapper, so the animation inside is disposed here.
        public void Dispose()
        {
            (current as IDisposable)?.Dispose();
        }
    }
}
