using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace MystifyScreensaver
{
    // Every monitor gets its own instance of the same effect, all started at the same time,
    // and every ReshuffleMinutes a fresh effect kind is rolled - distinct from the one
    // currently running whenever there is more than one kind to choose from.
    internal sealed class RandomSameAnimationFactory : IAnimationFactory
    {
        private const int ReshuffleMinutes = 30;

        private readonly IReadOnlyList<AnimationDescriptor> realAnimations;

        private SwitchingAnimation[] switchingAnimations;
        private int currentIndex;
        private DispatcherTimer reshuffleTimer;
        private readonly Random random = new Random();

        public RandomSameAnimationFactory(IReadOnlyList<AnimationDescriptor> realAnimations)
        {
            this.realAnimations = realAnimations;
        }

        public IAnimation[] CreateForMonitors(int monitorCount)
        {
            // A single factory call builds every monitor's instance, so they all start together.
            currentIndex = random.Next(realAnimations.Count);
            IAnimation[] initialInnerAnimations = CreateInnerSet(currentIndex, monitorCount);

            switchingAnimations = new SwitchingAnimation[monitorCount];
            for (int monitorIndex = 0; monitorIndex < monitorCount; monitorIndex++)
            {
                switchingAnimations[monitorIndex]
                    = new SwitchingAnimation(initialInnerAnimations[monitorIndex]);
            }

            reshuffleTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(ReshuffleMinutes) };
            reshuffleTimer.Tick += OnReshuffleTick;
            reshuffleTimer.Start();

            return switchingAnimations;
        }

        public IAnimation CreatePreview()
        {
            return realAnimations[random.Next(realAnimations.Count)].CreateFactory().CreatePreview();
        }

        // Every monitor swaps its own inner instance, all together, so every monitor stays
        // on the same effect kind.
        private void OnReshuffleTick(object sender, EventArgs eventArguments)
        {
            currentIndex = PickDifferentIndex(currentIndex);
            IAnimation[] nextInnerAnimations = CreateInnerSet(currentIndex, switchingAnimations.Length);
            for (int monitorIndex = 0; monitorIndex < switchingAnimations.Length; monitorIndex++)
            {
                switchingAnimations[monitorIndex].SwapTo(nextInnerAnimations[monitorIndex]);
            }
        }

        private IAnimation[] CreateInnerSet(int realAnimationIndex, int monitorCount)
        {
            return realAnimations[realAnimationIndex].CreateFactory().CreateForMonitors(monitorCount);
        }

        private int PickDifferentIndex(int previousIndex)
        {
            // With a single kind it is kept, but each monitor still swaps to fresh instances.
            if (realAnimations.Count <= 1)
            {
                return previousIndex;
            }

            // Draws from Count - 1 values and skips past the previous one, uniformly over the
            // rest. For example, with 4 kinds and previous 2, the draws 0, 1, 2 map to 0, 1, 3.
            int candidateIndex = random.Next(realAnimations.Count - 1);
            if (candidateIndex >= previousIndex)
            {
                candidateIndex++;
            }
            return candidateIndex;
        }
    }
}
