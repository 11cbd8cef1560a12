/*
 * Runs a 96-by-96 Gray-Scott simulation for 1500 steps and checks that V spreads out of its seeded
 * cells while U and V both stay between 0 and 1.
 */
using System;
using System.Linq;
using Xunit;

namespace MystifyScreensaver.Tests
{
    public class GrayScottTests
    {
        [Fact]
        public void Seed_patches_spread_while_concentrations_stay_between_zero_and_one()
        {
            var simulation = new GrayScottSimulation(96, 96, new Random(1), 0.037, 0.060);
            // Cells where V is exactly zero before any step count as unseeded; every other cell
            // counts as seeded.
            int[] zeroCells = Enumerable.Range(0, simulation.V.Length).Where(index => simulation.V[index] == 0.0).ToArray();
            int seededCount = simulation.V.Length - zeroCells.Length;
            for (int step = 0; step < 1500; step++)
            {
                simulation.Step();
            }

            // The pattern has grown beyond the seeds' own area into cells that started empty.
            int reached = zeroCells.Count(index => simulation.V[index] > 0.1);
            // Needing more newly reached cells than seeded ones rules out growth that stays in
            // place.
            Assert.True(reached > seededCount);
            Assert.All(simulation.U, value => Assert.InRange(value, 0.0, 1.0));
            Assert.All(simulation.V, value => Assert.InRange(value, 0.0, 1.0));
        }
    }
}
