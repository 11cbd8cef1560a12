/*
 * Runs a frame loop with three phases: a fade-in of the first photograph, then alternating display
 * and transition phases. Update advances a frame counter and the pan amounts, and switches phase
 * when the counter reaches the phase's length. Render reads that state and adds a fractional
 * interpolation to both phase progress and pan. Initialize must run first, since it loads the
 * first slide. A transition picks, decodes and prepares the next photograph when it begins, and
 * promotes it to current when it ends.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MystifyScreensaver
{
    /// <summary>
    /// Shows one embedded flamingo photograph filling the screen, a slow pan, then a randomly chosen transition
    /// into the next photograph. Every duration below is in frames.
    /// </summary>
    internal sealed class FlamingosAnimation : IAnimation
    {
        private const int FadeInFrames = 60;
        // Each photograph is displayed for a random number of frames within this range.
        private const int MinimumDisplayFrames = 240;
        private const int MaximumDisplayFrames = 360;
        private const int MinimumTransitionFrames = 45;
        private const int MaximumTransitionFrames = 75;
        // Fraction of the pan travelled per frame.
        private const double PanUnitsPerFrame = 1.0 / 450;

        private readonly Random random;
        private readonly FlamingoPhotoLibrary library;

        private Phase phase;
        private int phaseFrame;
        private int phaseDurationFrames;
        private int currentIndex;
        private int nextIndex;
        private FlamingoSlide currentSlide;
        private FlamingoSlide nextSlide;
        private FlamingoTransitionChoice transitionChoice;
        private double currentPanAmount;
        private double nextPanAmount;

        public FlamingosAnimation(Random random)
        {
            this.random = random;
            this.library = new FlamingoPhotoLibrary();
        }

        public void Initialize(Size bounds)
        {
            // bounds is unused: each photograph's frame is derived from the viewport when it is drawn.
            currentIndex = library.PickNext(random, -1);
            currentSlide = FlamingoSlide.Create(library.Load(currentIndex), random);
            currentPanAmount = 0.0;
            nextPanAmount = 0.0;
            phase = Phase.FadeIn;
            phaseFrame = 0;
            phaseDurationFrames = FadeInFrames;
            nextSlide = null;
        }

        public void Update(Size bounds)
        {
            // Panning from one anchor to the other takes 450 updates.
            currentPanAmount += PanUnitsPerFrame;
            // The incoming pan advances only while a transition holds a next slide.
            if (nextSlide != null)
            {
                nextPanAmount += PanUnitsPerFrame;
            }

            phaseFrame++;
            // A phase ends after exactly phaseDurationFrames updates, and the counter resets for
            // the next phase.
            if (phaseFrame < phaseDurationFrames)
            {
                return;
            }

            phaseFrame = 0;
            if (phase == Phase.FadeIn)
            {
                BeginDisplay();
            }
            else if (phase == Phase.Display)
            {
                BeginTransition();
            }
            else
            {
                // The incoming slide keeps its accumulated pan, so its motion continues without a
                // jump. After a 60-frame transition it carries about 0.133.
                currentSlide = nextSlide;
                currentIndex = nextIndex;
                currentPanAmount = nextPanAmount;
                nextSlide = null;
                nextPanAmount = 0.0;
                BeginDisplay();
            }
        }

        public void Render(DrawingContext drawingContext, Size bounds, double interpolation)
        {
            // On frame 30 of a 60-frame phase, an interpolation of 0.5 gives progress of about
            // 0.508.
            double phaseProgress = (phaseFrame + interpolation) / phaseDurationFrames;
            double renderOutgoingPan = currentPanAmount + interpolation * PanUnitsPerFrame;
            double renderIncomingPan = nextPanAmount + interpolation * PanUnitsPerFrame;

            if (phase == Phase.FadeIn)
            {
                // Fade-in uses progress as opacity; Draw treats anything from 0.999 up as fully
                // opaque.
                currentSlide.Draw(drawingContext, bounds, renderOutgoingPan, phaseProgress);
                return;
            }

            if (phase == Phase.Display)
            {
                currentSlide.Draw(drawingContext, bounds, renderOutgoingPan, 1.0);
                return;
            }

            // Receives the choice made in BeginTransition, along with both render-time pan
            // amounts.
            FlamingoTransitions.Draw(drawingContext, bounds, currentSlide, nextSlide,
                renderOutgoingPan, renderIncomingPan, transitionChoice, phaseProgress);
        }

        private void BeginDisplay()
        {
            phase = Phase.Display;
            // Random.Next's upper bound is exclusive, so the +1 makes 360 reachable and the
            // display lasts 240 to 360 frames.
            phaseDurationFrames = random.Next(MinimumDisplayFrames, MaximumDisplayFrames + 1);
        }

        private void BeginTransition()
        {
            // Excluding the current index keeps the same photograph from following itself.
            nextIndex = library.PickNext(random, currentIndex);
            // Decoding happens within the update that starts the transition, before any transition
            // frame is drawn.
            BitmapSource image = library.Load(nextIndex);
            nextSlide = FlamingoSlide.Create(image, random);
            nextPanAmount = 0.0;
            transitionChoice = FlamingoTransitionChoice.Create(random);
            phase = Phase.Transition;
            phaseDurationFrames = random.Next(MinimumTransitionFrames, MaximumTransitionFrames + 1);
        }

        private enum Phase
        {
            FadeIn,
            Display,
            Transition,
        }
    }
}
