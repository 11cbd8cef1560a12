/*
 * Hosts one animation inside a WPF element and drives it from the composition rendering event
 * using a fixed 30 Hz simulation step. Each frame measures real elapsed time, runs as many whole
 * Update steps as that time covers (capped per frame), and keeps the leftover fraction as an
 * interpolation weight for Render. Initialization waits until the element has a non-zero size.
 * Subscription follows Loaded, and unsubscribing plus disposing the animation follows Unloaded or
 * an explicit Stop.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace MystifyScreensaver
{
    internal sealed class AnimationHost : FrameworkElement
    {
        private const double FixedStepSeconds = 1.0 / 30.0;
        /// <summary>
        /// Caps catch-up work after a long stall so one frame never runs more than five updates.
        /// </summary>
        private const int MaxStepsPerFrame = 5;

        private readonly IAnimation animation;
        private TimeSpan lastRenderTime;
        private bool hasLastRenderTime;
        private bool initialized;
        private double stepAccumulatorSeconds;
        private double interpolation;
        private bool subscribedToRendering;

        public AnimationHost(IAnimation animation)
        {
            this.animation = animation;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs eventArguments)
        {
            Subscribe();
        }

        private void OnUnloaded(object sender, RoutedEventArgs eventArguments)
        {
            Stop();
        }

        /// <summary>
        /// Safe to call more than once for the unsubscribe part, since the flag prevents a second
        /// removal; the animation is disposed each time if it implements IDisposable.
        /// </summary>
        public void Stop()
        {
            if (subscribedToRendering)
            {
                CompositionTarget.Rendering -= OnRendering;
                subscribedToRendering = false;
            }

            if (animation is IDisposable disposable)
            {
                disposable.Dispose();
            }
        }

        private void Subscribe()
        {
            if (!subscribedToRendering)
            {
                CompositionTarget.Rendering += OnRendering;
                subscribedToRendering = true;
            }
        }

        private void OnRendering(object sender, EventArgs eventArguments)
        {
            TimeSpan renderingTime = ((RenderingEventArgs)eventArguments).RenderingTime;

            // The first event only records a time base; there is no earlier timestamp to measure
            // from.
            if (!hasLastRenderTime)
            {
                lastRenderTime = renderingTime;
                hasLastRenderTime = true;
                return;
            }

            double elapsedSeconds = (renderingTime - lastRenderTime).TotalSeconds;
            // WPF can raise Rendering more than once with the same RenderingTime, so a zero
            // interval is ignored rather than counted.
            if (elapsedSeconds <= 0.0)
            {
                return;
            }

            // Updated before the size check, so time spent with a zero-size layout is not banked
            // and released as a burst later.
            lastRenderTime = renderingTime;

            double width = ActualWidth;
            double height = ActualHeight;
            if (width <= 0.0 || height <= 0.0)
            {
                return;
            }

            Size bounds = new Size(width, height);

            // Initialization is deferred to the first frame with real bounds, because animations
            // size their state from those bounds.
            if (!initialized)
            {
                animation.Initialize(bounds);
                initialized = true;
            }

            stepAccumulatorSeconds += elapsedSeconds;

            int steps = 0;
            while (stepAccumulatorSeconds >= FixedStepSeconds && steps < MaxStepsPerFrame)
            {
                animation.Update(bounds);
                stepAccumulatorSeconds -= FixedStepSeconds;
                steps++;
            }

            // Example: 50 ms elapsed runs one 33.3 ms step and leaves 16.7 ms, giving an
            // interpolation of 0.5 between the previous and current step.
            interpolation = Math.Min(1.0, stepAccumulatorSeconds / FixedStepSeconds);

            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Painting black first means the element shows a blank screen until the animation has
            // been initialized.
            drawingContext.DrawRectangle(Brushes.Black, null, new Rect(new Point(0, 0), RenderSize));

            if (!initialized)
            {
                return;
            }

            animation.Render(drawingContext, RenderSize, interpolation);
        }
    }
}
