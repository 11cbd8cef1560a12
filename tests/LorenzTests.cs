/*
 * Steps the Lorenz system 20,000 times from each of two starts and checks that every point after
 * the first 1000 stays inside a box around the attractor.
 */
using System;
using Xunit;

namespace MystifyScreensaver.Tests
{
    public class LorenzTests
    {
        [Fact]
        public void Trajectories_stay_on_the_attractor()
        {
            // One start near the origin and one far off-axis, so both approaches are covered.
            double[][] starts = { new[] { 1.0, 1.0, 1.0 }, new[] { -12.0, 9.0, 35.0 } };
            foreach (double[] start in starts)
            {
                double x = start[0];
                double y = start[1];
                double z = start[2];
                for (int step = 0; step < 20000; step++)
                {
                    LorenzSystem.Step(ref x, ref y, ref z);
                    // The first steps may still be on the way in from the start.
                    if (step >= 1000)
                    {
                        Assert.True(Math.Abs(x) < 30 && Math.Abs(y) < 30 && z > 0 && z < 55, $"left the attractor at step {step}: ({x}, {y}, {z})");
                    }
                }
            }
        }
    }
}
