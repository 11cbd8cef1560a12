/*
 * Scans the assembly's manifest resource names for names that end in ".jpg" and contain
 * "flamingos-", ignoring case in both tests. It keeps the matching names in manifest order, with a
 * show counter beside each. PickNext is the only method that advances the counters, so it should
 * be called once per photograph actually shown. The index it returns is the one to pass to Load.
 * Load doesn't touch the counters and can decode any valid index any number of times.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;

namespace MystifyScreensaver
{
    /// <summary>
    /// Lists the photographs compiled into the executable, decodes one on demand, and keeps choosing the next one
    /// fairly over time: until a minimum number of distinct photographs has been shown only unseen photographs are
    /// picked, and from then on the least-shown photograph is always taken next.
    /// </summary>
    internal sealed class FlamingoPhotoLibrary
    {
        // How many distinct photographs are shown before any photograph may repeat; capped at the library size.
        private const int MinimumUniqueBeforeRepeat = 400;

        private readonly string[] resourceNames;
        private readonly int[] timesShown;

        public FlamingoPhotoLibrary()
        {
            // Two passes over the names, one to count and one to fill, size the array exactly to
            // the matches.
            string[] names = typeof(FlamingoPhotoLibrary).Assembly.GetManifestResourceNames();
            int count = 0;
            for (int i = 0; i < names.Length; i++)
            {
                string name = names[i];
                if (name.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) && name.IndexOf("flamingos-", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    count++;
                }
            }

            // Failing here guarantees Count is at least 1 for every later call.
            if (count == 0)
            {
                throw new InvalidOperationException("No embedded flamingo JPG resources were found.");
            }

            // This filter must stay identical to the counting one above. Otherwise writeIndex
            // would run past the array or leave null names at the end.
            resourceNames = new string[count];
            int writeIndex = 0;
            for (int readIndex = 0; readIndex < names.Length; readIndex++)
            {
                string name = names[readIndex];
                if (name.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) && name.IndexOf("flamingos-", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    resourceNames[writeIndex] = name;
                    writeIndex++;
                }
            }

            // All counters start at zero and share indexes with resourceNames.
            timesShown = new int[resourceNames.Length];
        }

        public int Count
        {
            get
            {
                return resourceNames.Length;
            }
        }

        /// <summary>
        /// excludedIndex is skipped by both pickers, and -1 excludes nothing. With 3 photographs
        /// the minimum caps to 3: the first three calls each return an unseen photo, and later
        /// calls return a least-shown one.
        /// </summary>
        public int PickNext(Random random, int excludedIndex)
        {
            int configuredMinimum = MinimumUniqueBeforeRepeat;
            if (configuredMinimum > resourceNames.Length)
            {
                configuredMinimum = resourceNames.Length;
            }

            int seenCount = CountUniqueSeen();
            int chosen;
            if (seenCount < configuredMinimum)
            {
                chosen = PickUnseen(random, excludedIndex);
            }
            else
            {
                chosen = PickLeastShown(random, excludedIndex);
            }

            // Recording the pick here is what moves later calls from the unseen phase to the
            // least-shown phase.
            timesShown[chosen]++;
            return chosen;
        }

        public BitmapSource Load(int index)
        {
            // The resource is copied into memory and decoded with OnLoad, so all pixels are read
            // during EndInit. Both streams can then be closed when the using blocks end. Freeze
            // makes the bitmap immutable and usable from any thread.
            using (Stream stream = typeof(FlamingoPhotoLibrary).Assembly.GetManifestResourceStream(resourceNames[index]))
            using (MemoryStream buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                buffer.Position = 0;

                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = buffer;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }

        /// <summary>
        /// A linear scan on every PickNext call; there is no cached running count.
        /// </summary>
        private int CountUniqueSeen()
        {
            int total = 0;
            for (int i = 0; i < timesShown.Length; i++)
            {
                if (timesShown[i] > 0)
                {
                    total++;
                }
            }

            return total;
        }

        /// <summary>
        /// Counts the eligible photos, draws a rank r, then walks again to return the r-th one. For
        /// counters [1,0,0,2,0] with index 2 excluded, the candidates are 1 and 4; r = 1 skips
        /// index 1 and returns 4.
        /// </summary>
        private int PickUnseen(Random random, int excludedIndex)
        {
            int candidates = 0;
            for (int i = 0; i < timesShown.Length; i++)
            {
                if (timesShown[i] == 0 && i != excludedIndex)
                {
                    candidates++;
                }
            }

            if (candidates == 0)
            {
                throw new InvalidOperationException("No unseen flamingo images remain before the unique minimum was met.");
            }

            int remaining = random.Next(candidates);
            for (int i = 0; i < timesShown.Length; i++)
            {
                if (timesShown[i] != 0 || i == excludedIndex)
                {
                    continue;
                }

                if (remaining == 0)
                {
                    return i;
                }

                remaining--;
            }

            throw new InvalidOperationException("Failed to pick an unseen flamingo image.");
        }

        /// <summary>
        /// First finds the lowest count among the non-excluded photos, then picks uniformly among
        /// the ties. For counts [2,1,1,3] with index 1 excluded, the minimum is 1 and only index 2
        /// qualifies, so the photo just shown can't come straight back.
        /// </summary>
        private int PickLeastShown(Random random, int excludedIndex)
        {
            int minimum = int.MaxValue;
            for (int i = 0; i < timesShown.Length; i++)
            {
                if (i != excludedIndex && timesShown[i] < minimum)
                {
                    minimum = timesShown[i];
                }
            }

            int candidates = 0;
            for (int i = 0; i < timesShown.Length; i++)
            {
                if (i != excludedIndex && timesShown[i] == minimum)
                {
                    candidates++;
                }
            }

            int remaining = random.Next(candidates);
            for (int i = 0; i < timesShown.Length; i++)
            {
                if (i == excludedIndex || timesShown[i] != minimum)
                {
                    continue;
                }

                if (remaining == 0)
                {
                    return i;
                }

                remaining--;
            }

            throw new InvalidOperationException("Failed to pick a least-shown flamingo image.");
        }
    }
}
