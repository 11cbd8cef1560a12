/*
 * Checks PerlinNoise and the first FlowFieldPalette. Noise from two equally seeded generators must
 * match at every sampled point, stay within -1 to 1, change little over a small step and still
 * spread widely; the palette must hit its end stops exactly and blend in the middle.
 */
using System;
using Xunit;

namespace MystifyScreensaver.Tests
{
    public class FlowFieldTests
    {
        [Fact]
        public void Perlin_noise_is_seeded_bounded_smooth_and_zero_on_the_lattice()
        {
            var noise = new PerlinNoise(new Random(42));
            var twin = new PerlinNoise(new Random(42));
            double minimum = double.MaxValue;
            double maximum = double.MinValue;

            // z runs far past the 256-cell table, as the painter's time does through a night.
            for (double x = 0.05; x < 12.0; x += 0.37)
            {
                for (double y = 0.05; y < 12.0; y += 0.41)
                {
                    // At the far corner z passes 140,000, well beyond one table cycle.
                    double z = x * y * 997.3;
                    double value = noise.Noise(x, y, z);
                    Assert.Equal(value, twin.Noise(x, y, z));
                    Assert.InRange(value, -1.0, 1.0);
                    // A 0.001 step in x must move the value by less than 0.01.
                    Assert.True(Math.Abs(noise.Noise(x + 0.001, y, z) - value) < 0.01);
                    minimum = Math.Min(minimum, value);
                    maximum = Math.Max(maximum, value);
                }
            }

            // Without this, a generator returning a constant would pass every check above.
            Assert.True(maximum - minimum > 0.5);
            // Integer coordinates sit on the lattice, where Perlin noise is zero; 12 is the
            // decimal places compared.
            Assert.Equal(0.0, noise.Noise(3, 7, 123456), 12);
        }

        [Fact]
        public void Palette_samples_its_end_stops_and_blends_between_the_middle_ones()
        {
            FlowFieldPalette sunset = FlowFieldPalette.CreateAll()[0];

            sunset.Sample(0.0, out double red, out double green, out double blue);
            Assert.Equal((25.0, 10.0, 40.0), (red, green, blue));
            sunset.Sample(1.0, out red, out green, out blue);
            Assert.Equal((255.0, 200.0, 90.0), (red, green, blue));
            sunset.Sample(0.5, out red, out green, out blue);
            // 0.5 falls between the middle stops, so its colour is a mix of them, not any stop's
            // own colour.
            Assert.Equal((175.0, 55.0, 60.0), (red, green, blue));
        }
    }
}
