/*
 * Checks that FlamingoPhotoLibrary finds at least three photos and that PickNext never returns the
 * previous index and shows each photo once before any repeat.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace MystifyScreensaver.Tests
{
    public class FlamingoPhotoLibraryTests
    {
        [Fact]
        public void Shipped_photos_are_found_and_each_is_shown_once_before_any_repeats()
        {
            var library = new FlamingoPhotoLibrary();
            Assert.True(library.Count >= 3);

            var random = new Random(7);
            var shown = new HashSet<int>();
            int previous = -1;
            // Three passes' worth of picks checks the no-immediate-repeat rule after the first
            // pass too; only the first Count picks must be distinct.
            for (int pick = 0; pick < library.Count * 3; pick++)
            {
                int chosen = library.PickNext(random, previous);
                Assert.NotEqual(previous, chosen);
                if (pick < library.Count)
                {
                    Assert.True(shown.Add(chosen));
                }

                previous = chosen;
            }
        }
    }
}
