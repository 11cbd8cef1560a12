/*
 * Grows one cluster on a wrap-around grid by random walks. Restart clears the arrays, freezes a
 * small disc at the chosen centre and places every walker on a circle just outside it. Each Update
 * moves walkers in turn, freezing those that end beside the cluster, and allows more stuck walkers
 * per frame as the cluster ages. When the cluster reaches its dissolve radius it stops growing and
 * fades by 0.9 per frame until no cell is visible, then reports not alive. Alive is false until
 * the first Restart, so Update does nothing before it.
 */
using System;

namespace MystifyScreensaver
{
    internal sealed class DlaCluster
    {
        /// <summary>
        /// Stuck walkers per frame are 6 + (int)(age * 0.5), capped at 500: age 100 allows 56, and
        /// the cap is reached at age 988. Each allowed stick gets at most 60 walker steps.
        /// </summary>
        private const int SeedRadius = 3;
        private const int BaseSticksPerFrame = 6;
        private const double SticksPerAgeFrame = 0.5;
        private const int MaxSticksPerFrame = 500;
        private const int MaxStepsPerStick = 60;
        /// <summary>
        /// Walkers start 5 cells beyond the current radius and are respawned once more than 5 + 26
        /// = 31 cells beyond it.
        /// </summary>
        private const double SpawnMargin = 5;
        private const double KillMargin = 26;
        /// <summary>
        /// Hue shifts by up to 130 degrees from the centre out to the dissolve radius.
        /// </summary>
        private const float HueSpan = 130f;
        /// <summary>
        /// Brightness is multiplied by 0.9 per faded frame and zeroed below 0.02; a cell at 1.0
        /// reaches zero on the 38th frame, since 0.9^37 ≈ 0.0203 but 0.9^38 ≈ 0.0183.
        /// </summary>
        private const float DissolveFade = 0.9f;
        private const float BrightnessThreshold = 0.02f;

        private readonly int columns;
        private readonly int rows;
        private readonly Random random;
        private readonly double dissolveRadiusCells;

        /// <summary>
        /// Per-cell arrays, all indexed y * columns + x; occupied marks frozen cells with 1.
        /// </summary>
        private readonly byte[] occupied;
        private readonly float[] hue;
        private readonly float[] brightness;

        private readonly int[] walkerX;
        private readonly int[] walkerY;

        private int centerX;
        private int centerY;
        /// <summary>
        /// Largest wrap-around distance from the centre to any frozen cell; spawn and kill radii
        /// follow it.
        /// </summary>
        private double maxRadius;
        private float baseHue;
        private int growthAge;
        /// <summary>
        /// retired means growth has ended and the cells are fading.
        /// </summary>
        private bool retired;
        private bool alive;

        public DlaCluster(
            int columns,
            int rows,
            Random random,
            int walkerCount,
            double dissolveRadiusFraction)
        {
            this.columns = columns;
            this.rows = rows;
            this.random = random;
            occupied = new byte[columns * rows];
            hue = new float[columns * rows];
            brightness = new float[columns * rows];
            walkerX = new int[walkerCount];
            walkerY = new int[walkerCount];
            // Example: a 1000x562 grid with fraction 1.2 gives 562 * 0.5 * 1.2 = 337.2 cells.
            dissolveRadiusCells = Math.Min(columns, rows) * 0.5 * dissolveRadiusFraction;
        }

        public bool Alive
        {
            get { return alive; }
        }

        public int CenterX
        {
            get { return centerX; }
        }

        public int CenterY
        {
            get { return centerY; }
        }

        public double MaxRadius
        {
            get { return maxRadius; }
        }

        public double DissolveRadius
        {
            get { return dissolveRadiusCells; }
        }

        /// <summary>
        /// Both properties return the live arrays, so a reader sees changes in place without
        /// copying.
        /// </summary>
        public float[] Hue
        {
            get { return hue; }
        }

        public float[] Brightness
        {
            get { return brightness; }
        }

        public void Restart(int centerX, int centerY)
        {
            Array.Clear(occupied, 0, occupied.Length);
            Array.Clear(hue, 0, hue.Length);
            Array.Clear(brightness, 0, brightness.Length);
            maxRadius = 0;
            growthAge = 0;
            retired = false;
            alive = true;
            baseHue = (float)(random.NextDouble() * 360.0);
            this.centerX = centerX;
            this.centerY = centerY;

            // The seed must come before spawning, because SpawnWalker reads maxRadius, which the
            // seed raises to 3; walkers then start 8 cells out.
            SeedDisc();
            for (int walker = 0; walker < walkerX.Length; walker++)
            {
                SpawnWalker(walker);
            }
        }

        public void Update()
        {
            if (!alive)
            {
                return;
            }

            if (retired)
            {
                FadeAll();
                return;
            }

            growthAge++;
            int stickTarget = BaseSticksPerFrame + (int)(growthAge * SticksPerAgeFrame);
            if (stickTarget > MaxSticksPerFrame)
            {
                stickTarget = MaxSticksPerFrame;
            }
            GrowCluster(stickTarget);

            // Checked after growing, so the frame that crosses the dissolve radius still freezes
            // its cells and fading starts on the next Update.
            if (maxRadius >= dissolveRadiusCells)
            {
                retired = true;
            }
        }

        /// <summary>
        /// Cells already at zero are skipped. If no cell stays at or above the threshold, including
        /// when none is lit, the cluster becomes not alive and can be reused.
        /// </summary>
        private void FadeAll()
        {
            bool stillVisible = false;
            for (int index = 0; index < brightness.Length; index++)
            {
                if (brightness[index] <= 0f)
                {
                    continue;
                }

                brightness[index] *= DissolveFade;
                if (brightness[index] < BrightnessThreshold)
                {
                    brightness[index] = 0f;
                }
                else
                {
                    stillVisible = true;
                }
            }

            if (!stillVisible)
            {
                alive = false;
            }
        }

        /// <summary>
        /// Walkers move round-robin, one step each, until enough have stuck or the step budget runs
        /// out. The kill radius is recomputed every step because a Freeze can raise maxRadius.
        /// </summary>
        private void GrowCluster(int stickTarget)
        {
            int settled = 0;
            // Example: a target of 56 allows 3360 steps; if walkers keep missing, the frame ends
            // with fewer sticks.
            int stepBudget = stickTarget * MaxStepsPerStick;
            int walker = 0;
            for (int step = 0; settled < stickTarget && step < stepBudget; step++)
            {
                double killRadius = maxRadius + SpawnMargin + KillMargin;
                if (AdvanceWalker(walker, killRadius * killRadius))
                {
                    settled++;
                }

                walker++;
                if (walker >= walkerX.Length)
                {
                    walker = 0;
                }
            }
        }

        /// <summary>
        /// gap is how far the walker is outside the cluster's radius. A walker within 2 cells of it
        /// takes a one-cell step in any of eight directions or stays put. A farther one jumps gap -
        /// 1 cells in a random direction: at 20 cells from the centre with radius 10 it jumps 9
        /// cells and lands 11 to 29 cells out. Returns true only when the walker freezes.
        /// </summary>
        private bool AdvanceWalker(int walker, double killRadiusSquared)
        {
            double offsetX = ToroidalDelta(walkerX[walker], centerX, columns);
            double offsetY = ToroidalDelta(walkerY[walker], centerY, rows);
            double gap = Math.Sqrt(offsetX * offsetX + offsetY * offsetY) - maxRadius;
            bool nearCluster = gap <= 2;
            int nextX;
            int nextY;
            if (nearCluster)
            {
                nextX = walkerX[walker] + random.Next(-1, 2);
                nextY = walkerY[walker] + random.Next(-1, 2);
            }
            else
            {
                double jumpAngle = random.NextDouble() * Math.PI * 2.0;
                double jumpDistance = gap - 1;
                nextX = walkerX[walker] + (int)Math.Round(Math.Cos(jumpAngle) * jumpDistance);
                nextY = walkerY[walker] + (int)Math.Round(Math.Sin(jumpAngle) * jumpDistance);
            }

            nextX = WrapIndex(nextX, columns);
            nextY = WrapIndex(nextY, rows);

            double deltaX = ToroidalDelta(nextX, centerX, columns);
            double deltaY = ToroidalDelta(nextY, centerY, rows);
            // Squared distances avoid a square root. A walker beyond the kill radius is respawned
            // without moving and does not count as settled.
            if (deltaX * deltaX + deltaY * deltaY > killRadiusSquared)
            {
                SpawnWalker(walker);
                return false;
            }

            walkerX[walker] = nextX;
            walkerY[walker] = nextY;

            // Only a small step can stick, so a long jump never freezes a walker on landing; a
            // stuck walker is replaced at once by a new one.
            if (nearCluster && TouchesFrozen(nextX, nextY))
            {
                Freeze(nextX, nextY);
                SpawnWalker(walker);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks the eight surrounding cells, wrapping across grid edges; the cell itself is
        /// skipped.
        /// </summary>
        private bool TouchesFrozen(int x, int y)
        {
            for (int deltaY = -1; deltaY <= 1; deltaY++)
            {
                int rowOffset = WrapIndex(y + deltaY, rows) * columns;
                for (int deltaX = -1; deltaX <= 1; deltaX++)
                {
                    if (deltaX == 0 && deltaY == 0)
                    {
                        continue;
                    }
                    if (occupied[rowOffset + WrapIndex(x + deltaX, columns)] != 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void Freeze(int x, int y)
        {
            // Coordinates are wrapped here because SeedDisc passes raw centre offsets that may
            // fall off the grid.
            int freezeX = WrapIndex(x, columns);
            int freezeY = WrapIndex(y, rows);
            int cellIndex = freezeY * columns + freezeX;
            occupied[cellIndex] = 1;
            brightness[cellIndex] = 1f;

            double deltaX = ToroidalDelta(freezeX, centerX, columns);
            double deltaY = ToroidalDelta(freezeY, centerY, rows);
            double radius = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
            if (radius > maxRadius)
            {
                maxRadius = radius;
            }

            float hueFraction = (float)(radius / dissolveRadiusCells);
            if (hueFraction > 1f)
            {
                hueFraction = 1f;
            }
            // Hue grows with distance from the centre and wraps at 360: base 300 at half the
            // dissolve radius gives (300 + 65) % 360 = 5.
            hue[cellIndex] = (baseHue + hueFraction * HueSpan) % 360f;
        }

        /// <summary>
        /// Freezes every cell within radius 3 of the centre, which is 29 cells.
        /// </summary>
        private void SeedDisc()
        {
            for (int deltaY = -SeedRadius; deltaY <= SeedRadius; deltaY++)
            {
                for (int deltaX = -SeedRadius; deltaX <= SeedRadius; deltaX++)
                {
                    if (deltaX * deltaX + deltaY * deltaY <= SeedRadius * SeedRadius)
                    {
                        Freeze(centerX + deltaX, centerY + deltaY);
                    }
                }
            }
        }

        /// <summary>
        /// Places the walker at a random angle on a circle maxRadius + 5 from the centre, wrapped
        /// onto the grid.
        /// </summary>
        private void SpawnWalker(int walker)
        {
            double spawnRadius = maxRadius + SpawnMargin;
            double angle = random.NextDouble() * Math.PI * 2.0;
            int anchorX = centerX + (int)Math.Round(Math.Cos(angle) * spawnRadius);
            int anchorY = centerY + (int)Math.Round(Math.Sin(angle) * spawnRadius);
            walkerX[walker] = WrapIndex(anchorX, columns);
            walkerY[walker] = WrapIndex(anchorY, rows);
        }

        /// <summary>
        /// C# % keeps the sign of the left operand, so negatives are shifted up: -3 with size 1000
        /// becomes -3, then 997.
        /// </summary>
        private int WrapIndex(int value, int size)
        {
            value %= size;
            if (value < 0)
            {
                value += size;
            }
            return value;
        }

        /// <summary>
        /// Shortest signed offset on a wrap-around axis: from 990 to 10 with size 1000 the raw 980
        /// exceeds 500, giving -20.
        /// </summary>
        private double ToroidalDelta(int from, int to, int size)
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
    }
}
