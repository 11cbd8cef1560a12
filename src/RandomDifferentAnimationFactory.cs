using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace MystifyScreensaver
{
    // Every monitor gets its own randomly chosen effect, spread over as many different kinds
    // as there are, and every ReshuffleMinutes each monitor swaps to a new one, preferring an
    // assignment in which no monitor keeps the kind it had before.
    internal sealed class RandomDifferentAnimationFactory : IAnimationFactory
    {
        private const int ReshuffleMinutes = 30;
        /// <summary>
        /// Caps the retries, since a fully different assignment can be impossible, for example when
        /// there is only one kind.
        /// </summary>
        private const int MaxAssignmentAttempts = 25;

        private readonly IReadOnlyList<AnimationDescriptor> realAnimations;

        private SwitchingAnimation[] switchingAnimations;
        private int[] currentAssignment;
        private DispatcherTimer reshuffleTimer;
        private readonly Random random = new Random();

        public RandomDifferentAnimationFactory(IReadOnlyList<AnimationDescriptor> realAnimations)
        {
            this.realAnimations = realAnimations;
        }

        public IAnimation[] CreateForMonitors(int monitorCount)
        {
            // With no previous assignment, the first candidate is accepted.
            currentAssignment = PickDistinctAssignment(monitorCount, null);

            switchingAnimations = new SwitchingAnimation[monitorCount];
            for (int monitorIndex = 0; monitorIndex < monitorCount; monitorIndex++)
            {
                switchingAnimations[monitorIndex]
                    = new SwitchingAnimation(CreateInner(currentAssignment[monitorIndex]));
            }

            reshuffleTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(ReshuffleMinutes) };
            reshuffleTimer.Tick += OnReshuffleTick;
            reshuffleTimer.Start();

            return switchingAnimations;
        }

        public IAnimation CreatePreview()
        {
            // The preview shows one random kind with no switching and no timer.
            return CreateInner(random.Next(realAnimations.Count));
        }

        private void OnReshuffleTick(object sender, EventArgs eventArguments)
        {
            currentAssignment = PickDistinctAssignment(switchingAnimations.Length, currentAssignment);
            for (int monitorIndex = 0; monitorIndex < switchingAnimations.Length; monitorIndex++)
            {
                switchingAnimations[monitorIndex].SwapTo(CreateInner(currentAssignment[monitorIndex]));
            }
        }

        private IAnimation CreateInner(int realAnimationIndex)
        {
            // Each monitor's instance comes from its own single-monitor factory.
            return realAnimations[realAnimationIndex].CreateFactory().CreateForMonitors(1)[0];
        }

        // Retries a limited number of times for a candidate that shares no monitor's kind
        // with the previous assignment; after that the latest candidate is taken as it is.
        private int[] PickDistinctAssignment(int monitorCount, int[] previousAssignment)
        {
            int[] candidate = BuildCandidate(monitorCount);
            // Up to 25 candidates are checked. The 26th one built is returned unchecked.
            for (int attempt = 0; attempt < MaxAssignmentAttempts; attempt++)
            {
                if (previousAssignment == null || !SharesAnyPosition(candidate, previousAssignment))
                {
                    return candidate;
                }

                candidate = BuildCandidate(monitorCount);
            }
            return candidate;
        }

        // Deals kinds from a shuffled pool, refilling it only when it runs out, so no kind
        // repeats until every kind has been used once.
        private int[] BuildCandidate(int monitorCount)
        {
            int[] candidate = new int[monitorCount];
            var pool = new List<int>();
            for (int monitorIndex = 0; monitorIndex < monitorCount; monitorIndex++)
            {
                // For example, with 3 kinds and 5 monitors, the first 3 monitors get all three
                // kinds, and the last 2 draw from a fresh shuffle, so they may repeat.
                if (pool.Count == 0)
                {
                    for (int realAnimationIndex = 0; realAnimationIndex < realAnimations.Count; realAnimationIndex++)
                    {
                        pool.Add(realAnimationIndex);
                    }
                    Shuffle(pool);
                }

                // Taking from the end makes the removal O(1).
                candidate[monitorIndex] = pool[pool.Count - 1];
                pool.RemoveAt(pool.Count - 1);
            }
            return candidate;
        }

        private void Shuffle(List<int> values)
        {
            for (int index = values.Count - 1; index > 0; index--)
            {
                // The range includes index itself, so an element may stay where it is, as a
                // uniform shuffle requires.
                int swapIndex = random.Next(index + 1);
                int swap = values[index];
                values[index] = values[swapIndex];
                values[swapIndex] = swap;
            }
        }

        private static bool SharesAnyPosition(int[] candidate, int[] previousAssignment)
        {
            for (int index = 0; index < candidate.Length; index++)
            {
                // Only the same kind on the same monitor counts; kinds that move to other monitors
                // are allowed.
                if (candidate[index] == previousAssignment[index])
                {
                    return true;
                }
            }
            return false;
        }
    }
}
