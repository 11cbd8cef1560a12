/*
 * Runs several overlapping clusters on one grid and merges them for display. One cluster starts at
 * construction; whenever the youngest reaches 60% of its dissolve radius, another starts at a
 * centre picked far from the living ones. A cluster that has faded out is restarted in place
 * instead of allocating a new one, so the list grows only when none is free. Each Update steps
 * every cluster, then writes the brightest cluster's values for each cell into the shared Hue and
 * Brightness arrays.
 */
using System;
using System.Collections.Generic;

namespace MystifyScreensaver
{
    internal sealed class DlaSimulation
    {
        /// <summary>
        /// Example: with a dissolve radius of 337.2 the next cluster starts once the youngest
        /// reaches 202.32 cells; a centre is the best of 12 random samples.
        /// </summary>
        private const double StartNextAtFraction = 0.6;
        private const int CenterCandidates = 12;

        private readonly int columns;
        private readonly int rows;
        private readonly Random random;
        private readonly int walkerCount;
        private readonly double dissolveRadiusFraction;
        private readonly List<DlaCluster> clusters;
        private readonly float[] hue;
        private readonly float[] brightness;

        /// <summary>
        /// Only this cluster is checked for starting the next one, so each run of a cluster starts
        /// at most one successor.
        /// </summary>
        private DlaCluster youngest;

        public DlaSimulation(
            int columns,
            int rows,
            Random random,
            int walkerCount,
            double dissolveRadiusFraction)
        {
            this.columns = columns;
            this.rows = rows;
            this.random = random;
            this.walkerCount = walkerCount;
            this.dissolveRadiusFraction = dissolveRadiusFraction;
            clusters = new List<DlaCluster>();
            hue = new float[columns * rows];
            brightness = new float[columns * rows];
            youngest = SpawnCluster();
        }

        public int Columns
        {
            get { return columns; }
        }

        public int Rows
        {
            get { return rows; }
        }

        public float[] Hue
        {
            get { return hue; }
        }

        public float[] Brightness
        {
            get { return brightness; }
        }

        /// <summary>
        /// Clusters step first, then a new cluster may start, then compositing runs, so a new
        /// cluster's seed shows in the same frame.
        /// </summary>
        public void Update()
        {
            for (int index = 0; index < clusters.Count; index++)
            {
                clusters[index].Update();
            }

            if (youngest.MaxRadius >= StartNextAtFraction * youngest.DissolveRadius)
            {
                youngest = SpawnCluster();
            }

            Composite();
        }

        /// <summary>
        /// The centre is chosen before a dead cluster is reused; dead clusters are ignored by the
        /// distance test, so the reused one does not affect its own placement.
        /// </summary>
        private DlaCluster SpawnCluster()
        {
            int centerX;
            int centerY;
            ChooseCenter(out centerX, out centerY);

            DlaCluster newCluster;
            for (int index = 0; index < clusters.Count; index++)
            {
                if (!clusters[index].Alive)
                {
                    clusters[index].Restart(centerX, centerY);
                    return clusters[index];
                }
            }

            newCluster = new DlaCluster(columns, rows, random, walkerCount, dissolveRadiusFraction);
            newCluster.Restart(centerX, centerY);
            clusters.Add(newCluster);
            return newCluster;
        }

        /// <summary>
        /// The random starting point is always replaced, since bestDistance starts at -1 and any
        /// candidate's distance is at least 0. With no living clusters every candidate scores
        /// double.MaxValue and the first one wins, since only a strictly larger value replaces the
        /// best.
        /// </summary>
        private void ChooseCenter(out int centerX, out int centerY)
        {
            int bestX = random.Next(columns);
            int bestY = random.Next(rows);
            double bestDistance = -1;
            for (int candidate = 0; candidate < CenterCandidates; candidate++)
            {
                int candidateX = random.Next(columns);
                int candidateY = random.Next(rows);
                double distance = NearestClusterDistanceSquared(candidateX, candidateY);
                if (distance > bestDistance)
                {
                    bestDistance = distance;
                    bestX = candidateX;
                    bestY = candidateY;
                }
            }
            centerX = bestX;
            centerY = bestY;
        }

        /// <summary>
        /// Returns squared wrap-around distance to the nearest living centre, or double.MaxValue
        /// when none are alive.
        /// </summary>
        private double NearestClusterDistanceSquared(int x, int y)
        {
            double nearest = double.MaxValue;
            for (int index = 0; index < clusters.Count; index++)
            {
                DlaCluster cluster = clusters[index];
                if (!cluster.Alive)
                {
                    continue;
                }
                double deltaX = ToroidalDelta(x, cluster.CenterX, columns);
                double deltaY = ToroidalDelta(y, cluster.CenterY, rows);
                double distance = deltaX * deltaX + deltaY * deltaY;
                if (distance < nearest)
                {
                    nearest = distance;
                }
            }
            return nearest;
        }

        private static double ToroidalDelta(int from, int to, int size)
        {
            double delta = from - to;
            double half = size * 0.5;
            if (delta > half)
            {
                delta -= size;
            }
            else if (delta < -half)
            {
                delta += size;
            }
            return delta;
        }

        /// <summary>
        /// Each cell takes the highest brightness among living clusters together with that
        /// cluster's hue; on ties the earlier cluster in the list keeps the cell. Hue is not
        /// cleared, but a stale hue does no harm because WriteFieldToPixelBuffer ignores hue where
        /// brightness is zero.
        /// </summary>
        private void Composite()
        {
            Array.Clear(brightness, 0, brightness.Length);
            for (int index = 0; index < clusters.Count; index++)
            {
                DlaCluster cluster = clusters[index];
                if (!cluster.Alive)
                {
                    continue;
                }
                float[] clusterBrightness = cluster.Brightness;
                float[] clusterHue = cluster.Hue;
                for (int cell = 0; cell < clusterBrightness.Length; cell++)
                {
                    if (clusterBrightness[cell] > brightness[cell])
                    {
                        brightness[cell] = clusterBrightness[cell];
                        hue[cell] = clusterHue[cell];
                    }
                }
            }
        }
    }
}
