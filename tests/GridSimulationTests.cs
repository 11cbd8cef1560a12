/*
 * Checks that a DLA cluster covers more cells as updates go on, and that a wave pond carries one
 * drop to its direct neighbours in a single step but no farther.
 */
using System;
using System.Linq;
using Xunit;

namespace MystifyScreensaver.Tests
{
    public class GridSimulationTests
    {
        [Fact]
        public void Dla_cluster_grows_beyond_its_seed()
        {
            var simulation = new DlaSimulation(120, 80, new Random(3), 600, 1.2);
            // The count after this first update is the baseline the later growth is measured
            // against.
            simulation.Update();
            int seedCells = simulation.Brightness.Count(value => value > 0f);

            for (int update = 0; update < 60; update++)
            {
                simulation.Update();
            }

            Assert.True(seedCells > 0);
            Assert.True(simulation.Brightness.Count(value => value > 0f) > seedCells);
        }

        [Fact]
        public void Wave_pond_drop_spreads_to_its_neighbours()
        {
            var simulation = new WaveRippleSimulation(21, 21, new Random(1), 0.992);
            simulation.AddDrop(10, 10, 1, 1.0);
            // Row-major index, row 10 times width 21 plus column 10; centre+1 is the cell to the
            // right and centre-21 the cell above.
            int centre = 10 * 21 + 10;
            Assert.True(Math.Abs(simulation.HeightField[centre + 1]) < 1e-9);

            simulation.Step();

            double[] field = simulation.HeightField;
            Assert.True(field[centre + 1] > 0.1);
            Assert.True(field[centre - 21] > 0.1);
            // Three cells away is beyond one step's reach, so it must still be exactly zero.
            Assert.Equal(0.0, field[centre + 3]);
        }
    }
}
