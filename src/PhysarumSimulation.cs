using System;

namespace MystifyScreensaver
{
    // One body of slime: maintains the trail field and a swarm of agents that look ahead,
    // steer to the brightest neighbour, and lay down new trail as they move.
    // Trail diffuses (3x3 average) and decays each microstep, so unreinforced regions fade away.
    //
    // Food is a second scalar field with no agents of its own. A fixed number of food sources
    // sit at known places, each with a remaining energy that drains only while an agent is
    // within its radius. As a source drains its peak shrinks, until it reaches zero and
    // respawns somewhere new, chosen at random. The food field is rebuilt from the sources
    // each microstep since sources can appear or vanish at any position from one step to the
    // next. Each step, each agent samples trail + food ahead of it together as one combined
    // value, but deposits only into trail.
    //
    // Most steps an agent samples left/centre/right and follows the brightest reading, back
    // toward whatever slime is already there. A small fraction of steps (RandomSteerChance) it
    // skips sampling entirely and takes a wide random turn instead - "scouting" - which is what
    // pulls apart from an existing body and reaches food elsewhere on screen; roughly 1 in
    // (1 / RandomSteerChance) steps. A little per-step noise is added regardless, so even a
    // committed agent doesn't trace a perfectly smooth path.
    internal sealed class PhysarumSimulation
    {
        /// <summary>
        /// Angles in this class are in radians and distances are in grid cells. A positive turn
        /// rotates toward the right sensor.
        /// </summary>
        private const double SensorAngle = 0.6;
        private const double SensorDistance = 9.0;
        private const double TurnAngle = 0.45;
        private const double MoveDistance = 1.0;
        private const double DepositAmount = 5.0;
        private const double DecayFactor = 0.85;
        private const double RandomSteerChance = 0.12;
        private const double ScoutTurnAngle = 0.9;
        private const double WanderAngle = 0.2;
        private const int MinimumAgentLife = 90;
        private const int MaximumAgentLife = 300;
        private const double FoodPeak = 40.0;
        private const int FoodRadius = 5;
        private const double ConsumeRate = 0.004;

        private readonly int columns;
        private readonly int rows;
        private readonly Random random;

        private double[] trail;
        private double[] trailNext;
        private double[] food;
        private PhysarumAgent[] agents;
        private FoodSource[] foodSources;

        public PhysarumSimulation(int columns, int rows, Random random, int agentCount, int foodSourceCount)
        {
            this.columns = columns;
            this.rows = rows;
            this.random = random;
            // All three fields are flat row-major arrays, indexed as row * columns + column. trail
            // and trailNext must stay the same size because DiffuseAndDecay swaps them.
            trail = new double[columns * rows];
            trailNext = new double[columns * rows];
            food = new double[columns * rows];

            agents = new PhysarumAgent[agentCount];
            for (int index = 0; index < agentCount; index++)
            {
                RespawnAgent(ref agents[index]);
            }

            foodSources = new FoodSource[foodSourceCount];
            for (int index = 0; index < foodSourceCount; index++)
            {
                RespawnFoodSource(ref foodSources[index]);
            }
        }

        public int Columns { get { return columns; } }
        public int Rows { get { return rows; } }
        public double[] Trail { get { return trail; } }

        public void Step()
        {
            // Food is rebuilt first so agents sense the sources as they stand after last step's
            // respawns. Diffusion runs last, so this step's deposits are already spread when Trail
            // is read.
            RebuildFoodField();
            MoveAgents();
            DiffuseAndDecay();
        }

        private void RespawnFoodSource(ref FoodSource source)
        {
            source.X = random.Next(columns);
            source.Y = random.Next(rows);
            // A full source peaks at FoodPeak * 1.0 = 40.
            source.Amount = 1.0;
        }

        // Cleared and re-stamped from the current set of sources at the start of every
        // microstep, so a brand-new respawned source never has to coexist with a stale
        // leftover one at its previous position.
        private void RebuildFoodField()
        {
            Array.Clear(food, 0, food.Length);
            for (int index = 0; index < foodSources.Length; index++)
            {
                StampFoodSource(foodSources[index]);
            }
        }

        private void StampFoodSource(FoodSource source)
        {
            int centerX = (int)source.X;
            int centerY = (int)source.Y;
            double peak = FoodPeak * source.Amount;

            for (int deltaY = -FoodRadius; deltaY <= FoodRadius; deltaY++)
            {
                for (int deltaX = -FoodRadius; deltaX <= FoodRadius; deltaX++)
                {
                    double distance = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
                    // Skips the corners of the 11x11 square so the stamp is a disc of radius 5.
                    if (distance > FoodRadius)
                    {
                        continue;
                    }

                    int column = WrapIndex(centerX + deltaX, columns);
                    int row = WrapIndex(centerY + deltaY, rows);
                    // Falloff is linear, from 1 at the centre to 0 at the rim. For example, a full
                    // source contributes 40 * 0.5 = 20 at distance 2.5. Overlapping sources add
                    // together.
                    double falloff = 1.0 - (distance / FoodRadius);
                    food[row * columns + column] += peak * falloff;
                }
            }
        }

        private void MoveAgents()
        {
            for (int index = 0; index < agents.Length; index++)
            {
                // Life is counted down before the check, so a respawned agent still steers and
                // deposits in this same step.
                agents[index].RemainingLife--;
                if (agents[index].RemainingLife <= 0)
                {
                    RespawnAgent(ref agents[index]);
                }

                SteerAgent(ref agents[index]);
                ConsumeFoodAt(agents[index]);
            }
        }

        private void RespawnAgent(ref PhysarumAgent agent)
        {
            agent.X = random.Next(columns);
            agent.Y = random.Next(rows);
            agent.Heading = random.NextDouble() * Math.PI * 2.0;
            // The upper bound of Next is exclusive, so life falls in 90..299 steps.
            agent.RemainingLife = random.Next(MinimumAgentLife, MaximumAgentLife);
        }

        private void SteerAgent(ref PhysarumAgent agent)
        {
            if (random.NextDouble() < RandomSteerChance)
            {
                // The scouting turn is uniform in [-0.9, 0.9) radians, twice the normal TurnAngle.
                agent.Heading += (random.NextDouble() - 0.5) * 2.0 * ScoutTurnAngle;
            }
            else
            {
                double ahead = Sense(agent, 0.0);
                double left = Sense(agent, -SensorAngle);
                double right = Sense(agent, SensorAngle);

                // Ties fall through these branches. If left equals right and ahead is neither
                // strictly best nor strictly worst, the heading is left unchanged.
                if (ahead > left && ahead > right)
                {
                    // Keep going straight.
                }
                else if (ahead < left && ahead < right)
                {
                    agent.Heading += random.NextDouble() < 0.5 ? -TurnAngle : TurnAngle;
                }
                else if (left < right)
                {
                    // Left reads weaker, so the agent turns toward the right sensor at
                    // +SensorAngle.
                    agent.Heading += TurnAngle;
                }
                else if (right < left)
                {
                    agent.Heading -= TurnAngle;
                }
            }

            // Wander adds up to ±0.1 rad every step, including scouting steps.
            agent.Heading += (random.NextDouble() - 0.5) * WanderAngle;

            agent.X = Wrap(agent.X + Math.Cos(agent.Heading) * MoveDistance, columns);
            agent.Y = Wrap(agent.Y + Math.Sin(agent.Heading) * MoveDistance, rows);
            // Deposits add up, so several agents landing on one cell stack their 5.0 each.
            trail[(int)agent.Y * columns + (int)agent.X] += DepositAmount;
        }

        private double Sense(PhysarumAgent agent, double angleOffset)
        {
            double angle = agent.Heading + angleOffset;
            // The cast truncates toward zero and may give a negative or out-of-range cell, which
            // WrapIndex folds back onto the grid.
            int column = WrapIndex((int)(agent.X + Math.Cos(angle) * SensorDistance), columns);
            int row = WrapIndex((int)(agent.Y + Math.Sin(angle) * SensorDistance), rows);
            int index = row * columns + column;
            return trail[index] + food[index];
        }

        private void ConsumeFoodAt(PhysarumAgent agent)
        {
            for (int index = 0; index < foodSources.Length; index++)
            {
                // This is the straight-line distance, not wrapped across the edges the way
                // StampFoodSource wraps.
                double deltaX = agent.X - foodSources[index].X;
                double deltaY = agent.Y - foodSources[index].Y;
                if (deltaX * deltaX + deltaY * deltaY > FoodRadius * FoodRadius)
                {
                    continue;
                }

                // Each agent inside the radius drains 0.004 per step. One agent alone empties a
                // full source in 250 steps; ten agents empty it in 25.
                foodSources[index].Amount -= ConsumeRate;
                if (foodSources[index].Amount <= 0)
                {
                    // The food field still shows the old position until the next RebuildFoodField.
                    RespawnFoodSource(ref foodSources[index]);
                }
            }
        }

        // Each cell becomes the average of its 3x3 neighbourhood (toroidal), scaled by DecayFactor.
        private void DiffuseAndDecay()
        {
            for (int y = 0; y < rows; y++)
            {
                int topRow = WrapIndex(y - 1, rows) * columns;
                int midRow = y * columns;
                int bottomRow = WrapIndex(y + 1, rows) * columns;

                for (int x = 0; x < columns; x++)
                {
                    int left = WrapIndex(x - 1, columns);
                    int right = WrapIndex(x + 1, columns);

                    double sum = trail[topRow + left] + trail[topRow + x] + trail[topRow + right]
                               + trail[midRow + left] + trail[midRow + x] + trail[midRow + right]
                               + trail[bottomRow + left] + trail[bottomRow + x] + trail[bottomRow + right];

                    // A lone value of 9 leaves 9 / 9 * 0.85 = 0.85 in each of the nine cells. A
                    // uniform field loses 15% per step.
                    trailNext[midRow + x] = (sum / 9.0) * DecayFactor;
                }
            }

            // Every cell of trailNext is overwritten on the next pass, so its stale contents never
            // matter. Trail returns whichever array is current, so it should be re-read after each
            // Step.
            double[] swap = trail;
            trail = trailNext;
            trailNext = swap;
        }

        private static int WrapIndex(int value, int size)
        {
            // C# % keeps the sign of the dividend: -1 % 10 is -1, which becomes 9. size must be
            // positive.
            value %= size;
            if (value < 0) value += size;
            return value;
        }

        private static double Wrap(double value, int size)
        {
            value %= size;
            if (value < 0) value += size;
            return value;
        }
    }
}
