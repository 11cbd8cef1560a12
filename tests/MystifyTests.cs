/*
 * Checks CreateSeparatedSeeds for one to eight seeds, fifty draws each from a fixed-seed Random:
 * each hue lies in [0, 360), neighbouring hues sit at least half an even spacing apart, and each
 * hue step has a magnitude in [0.4, 1.4).
 */
using System;
using System.Linq;
using Xunit;

namespace MystifyScreensaver.Tests
{
    public class MystifyTests
    {
        [Fact]
        public void Separated_seeds_spread_round_the_hue_wheel_with_bounded_hue_steps()
        {
            var random = new Random(7);
            for (int count = 1; count <= 8; count++)
            {
                for (int attempt = 0; attempt < 50; attempt++)
                {
                    ShapeSeed[] seeds = ShapeSeedFactory.CreateSeparatedSeeds(count, random);
                    Assert.Equal(count, seeds.Length);

                    double[] hues = seeds.Select(seed => (double)seed.StartHue).OrderBy(hue => hue).ToArray();
                    Assert.All(hues, hue => Assert.True(hue >= 0.0 && hue < 360.0, $"hue {hue}"));
                    // The gap from each hue to the next, wrapping from the last back to the first.
                    double spacing = 360.0 / count;
                    for (int index = 0; index < count; index++)
                    {
                        // With count 4 the spacing is 90, so each gap must reach 45 less 1e-3 for
                        // rounding; with one seed the only gap is a full 360.
                        double gap = index + 1 < count ? hues[index + 1] - hues[index] : hues[0] + 360.0 - hues[index];
                        Assert.True(gap >= spacing / 2.0 - 1e-3, $"count {count}: gap {gap} below half of {spacing}");
                    }

                    Assert.All(seeds, seed => Assert.True(Math.Abs(seed.HueStepPerStep) >= 0.4f && Math.Abs(seed.HueStepPerStep) < 1.4f, $"hue step {seed.HueStepPerStep}"));
                }
            }
        }
    }
}
