using System;
using System.Linq;
using Xunit;

namespace MystifyScreensaver.Tests
{
    public class PhysarumTests
    {
        [Fact]
        public void Agents_lay_a_trail_that_gathers_into_bodies_and_veins()
        {
            var simulation = new PhysarumSimulation(90, 60, new Random(1), 1800, 3);
            for (int step = 0; step < 300; step++)
            {
                simulation.Step();
            }

            double[] trail = simulation.Trail;
            double mean = trail.Average();
            Assert.True(mean > 0.0);
            // Agents that ignore the trail leave the maximum at two to four times the mean; following
            // it piles the trail up to seven to ten times.
            Assert.True(trail.Max() > 5.0 * mean);
        }
    }
}
