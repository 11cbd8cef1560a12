/*
 * Checks AnimationCatalog key lookups, including the fireworks fallback for null or unknown keys,
 * and that the two random entries lead the descriptor list but are left out of the selectable
 * list.
 */
using System.Linq;
using Xunit;

namespace MystifyScreensaver.Tests
{
    public class AnimationCatalogTests
    {
        [Fact]
        public void Keys_find_their_entries_and_anything_else_falls_back_to_fireworks()
        {
            var catalog = new AnimationCatalog();

            Assert.Equal("Lorenz Attractor", catalog.FindByKeyOrDefault("lorenz").DisplayName);
            Assert.Equal("Random (Different)", catalog.FindByKeyOrDefault("randomdifferent").DisplayName);
            // Null and an unknown key take the same fallback, so both end on fireworks.
            Assert.Equal("fireworks", catalog.FindByKeyOrDefault(null).Key);
            Assert.Equal("fireworks", catalog.FindByKeyOrDefault("no-such-animation").Key);
        }

        [Fact]
        public void Random_entries_head_the_list_but_are_never_selectable()
        {
            var catalog = new AnimationCatalog();

            Assert.Equal(new[] { "random", "randomdifferent" }, catalog.Descriptors.Take(2).Select(d => d.Key));
            // 15 counts only the non-random entries, so adding or removing an animation changes
            // it.
            Assert.Equal(15, catalog.SelectableAnimations.Count);
            Assert.DoesNotContain(catalog.SelectableAnimations, d => d.Key.StartsWith("random"));
        }
    }
}
