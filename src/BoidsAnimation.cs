/*
 * Simulates several colored flocks that wrap around the screen edges while fleeing one predator.
 * Each Update moves the predator, shifts every species hue, recomputes each species' centroid,
 * computes all steering accelerations from the same snapshot of positions, and only then moves the
 * boids. Steering mixes separation from any nearby boid with alignment and cohesion toward
 * same-species neighbors, a pull toward the species centroid and a push away from the predator,
 * each shaped by BoidSteering. Boids live for a random number of steps, fade in and out, and are
 * respawned at a random spot in the same species. Rendering interpolates between each boid's
 * previous and current position.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace MystifyScreensaver
{
    internal sealed class Boid
    {
        public Point Position;
        public Point PreviousPosition;
        public Vector Velocity;
        public int SpeciesIndex;
        /// <summary>
        /// Counts down once per Update; reaching zero triggers a respawn, and it drives the fade in
        /// ComputeAlpha together with MaxLife.
        /// </summary>
        public int RemainingLife;
        public int MaxLife;
    }

    internal sealed class BoidsAnimation : IAnimation
    {
        private const int MinimumSpecies = 4;
        private const int MaximumSpecies = 7;
        private const int MinimumBoidsPerSpecies = 14;
        private const int MaximumBoidsPerSpecies = 26;

        private const double NeighborRadius = 64.0;
        private const double SeparationRadius = 24.0;
        private const double SeparationWeight = 1.6;
        private const double AlignmentWeight = 1.0;
        private const double CohesionWeight = 1.0;
        private const double SpeciesSeekWeight = 0.5;
        private const double PredatorFleeRadius = 150.0;
        private const double PredatorWeight = 3.5;

        private const double MinSpeciesRadius = 6.0;
        private const double MaxSpeciesRadius = 14.0;
        private const double MinHueStep = 0.05;
        private const double MaxHueStep = 0.25;
        private const int MinimumLife = 300;
        private const int MaximumLife = 900;
        private const int FadeFrames = 45;

        private readonly Random random;
        private BoidSpecies[] species;
        private List<Boid> boids;
        /// <summary>
        /// Indexed like boids; the list never changes length after Initialize, since expired boids
        /// are reused rather than removed.
        /// </summary>
        private Vector[] accelerations;
        /// <summary>
        /// Scratch sums reused each step to avoid allocating per-species arrays in
        /// UpdateSpeciesCentroids.
        /// </summary>
        private double[] centroidSumX;
        private double[] centroidSumY;
        private int[] speciesCounts;
        private Predator predator;

        public BoidsAnimation(Random random)
        {
            this.random = random;
        }

        public void Initialize(Size bounds)
        {
            // The maximum is passed as max + 1 because Random.Next excludes its upper bound,
            // giving 4 to 7 species and 14 to 26 boids per species.
            int speciesCount = random.Next(MinimumSpecies, MaximumSpecies + 1);
            species = new BoidSpecies[speciesCount];
            centroidSumX = new double[speciesCount];
            centroidSumY = new double[speciesCount];
            speciesCounts = new int[speciesCount];
            boids = new List<Boid>();

            for (int speciesIndex = 0; speciesIndex < speciesCount; speciesIndex++)
            {
                double hue = random.NextDouble() * 360.0;
                double hueStep = MinHueStep + random.NextDouble() * (MaxHueStep - MinHueStep);
                double boidSize = MinSpeciesRadius + random.NextDouble() * (MaxSpeciesRadius - MinSpeciesRadius);
                species[speciesIndex] = new BoidSpecies(hue, hueStep, boidSize);

                int count = random.Next(MinimumBoidsPerSpecies, MaximumBoidsPerSpecies + 1);

                for (int boidIndex = 0; boidIndex < count; boidIndex++)
                {
                    Boid boid = new Boid { SpeciesIndex = speciesIndex };
                    RespawnBoid(boid, bounds);
                    // Replaces the full life set by RespawnBoid with a random remaining life, so
                    // the initial flock does not expire all at once; starting above FadeFrames
                    // keeps the fade-out ramp intact.
                    boid.RemainingLife = random.Next(FadeFrames + 1, boid.MaxLife);
                    boids.Add(boid);
                }
            }

            accelerations = new Vector[boids.Count];
            predator = new Predator(random, bounds);
        }

        public void Update(Size bounds)
        {
            predator.Move(bounds);

            foreach (BoidSpecies entry in species)
            {
                entry.Advance();
            }

            UpdateSpeciesCentroids();

            // All accelerations are computed before any boid moves, so every boid reacts to the
            // same positions regardless of list order.
            for (int index = 0; index < boids.Count; index++)
            {
                accelerations[index] = ComputeSteering(index);
            }

            for (int index = 0; index < boids.Count; index++)
            {
                Boid boid = boids[index];

                boid.PreviousPosition = boid.Position;
                // Acceleration is added first and the result then clamped between MinSpeed and
                // MaxSpeed.
                boid.Velocity = BoidSteering.ClampSpeed(boid.Velocity + accelerations[index]);
                boid.Position = boid.Position + boid.Velocity;

                WrapBoid(boid, bounds);

                boid.RemainingLife--;
                if (boid.RemainingLife <= 0)
                {
                    RespawnBoid(boid, bounds);
                }
            }
        }

        /// <summary>
        /// Shifts PreviousPosition by the same amount as Position so interpolation in Render stays
        /// a short step instead of sweeping across the whole screen. Only one wrap per axis is
        /// applied, which is enough because a step moves at most MaxSpeed, far less than the screen
        /// size.
        /// </summary>
        private static void WrapBoid(Boid boid, Size bounds)
        {
            double x = boid.Position.X;
            double y = boid.Position.Y;
            double previousX = boid.PreviousPosition.X;
            double previousY = boid.PreviousPosition.Y;

            if (x < 0.0)
            {
                x += bounds.Width;
                previousX += bounds.Width;
            }
            else if (x >= bounds.Width)
            {
                x -= bounds.Width;
                previousX -= bounds.Width;
            }

            if (y < 0.0)
            {
                y += bounds.Height;
                previousY += bounds.Height;
            }
            else if (y >= bounds.Height)
            {
                y -= bounds.Height;
                previousY -= bounds.Height;
            }

            boid.Position = new Point(x, y);
            boid.PreviousPosition = new Point(previousX, previousY);
        }

        private void UpdateSpeciesCentroids()
        {
            for (int index = 0; index < species.Length; index++)
            {
                centroidSumX[index] = 0.0;
                centroidSumY[index] = 0.0;
                speciesCounts[index] = 0;
            }

            foreach (Boid boid in boids)
            {
                centroidSumX[boid.SpeciesIndex] += boid.Position.X;
                centroidSumY[boid.SpeciesIndex] += boid.Position.Y;
                speciesCounts[boid.SpeciesIndex]++;
            }

            for (int index = 0; index < species.Length; index++)
            {
                int count = speciesCounts[index];
                // The count is never zero: each species starts with at least 14 boids, and
                // respawning keeps a boid's SpeciesIndex.
                species[index].Centroid = new Point(centroidSumX[index] / count, centroidSumY[index] / count);
            }
        }

        /// <summary>
        /// Compares against every other boid, so cost grows with the square of the flock size,
        /// roughly 180 boids at most here.
        /// </summary>
        private Vector ComputeSteering(int index)
        {
            Boid boid = boids[index];

            Vector alignment = new Vector();
            Vector cohesion = new Vector();
            Vector separation = new Vector();
            int alignmentCount = 0;
            int separationCount = 0;

            for (int otherIndex = 0; otherIndex < boids.Count; otherIndex++)
            {
                if (otherIndex == index)
                {
                    continue;
                }

                Vector offset = boid.Position - boids[otherIndex].Position;
                double distance = offset.Length;

                if (distance <= 0.0 || distance >= NeighborRadius)
                {
                    continue;
                }

                if (distance < SeparationRadius)
                {
                    // Dividing by distance squared yields a vector of length 1 / distance pointing
                    // away, so closer neighbors push harder; for example 4 px apart contributes
                    // 0.25, 20 px contributes 0.05.
                    separation += offset / (distance * distance);
                    separationCount++;
                }

                // Separation counts neighbors of any species, while alignment and cohesion below
                // only use the boid's own species.
                if (boids[otherIndex].SpeciesIndex != boid.SpeciesIndex)
                {
                    continue;
                }

                alignment += boids[otherIndex].Velocity;
                // Accumulates positions as vectors so dividing by the count gives the average
                // neighbor position.
                cohesion += (Vector)boids[otherIndex].Position;
                alignmentCount++;
            }

            Vector acceleration = new Vector();

            if (alignmentCount > 0)
            {
                alignment /= alignmentCount;
                acceleration += BoidSteering.SteerToward(alignment, boid.Velocity) * AlignmentWeight;

                cohesion /= alignmentCount;
                acceleration += BoidSteering.SteerToward(cohesion - (Vector)boid.Position, boid.Velocity) * CohesionWeight;
            }

            if (separationCount > 0)
            {
                acceleration += BoidSteering.SteerToward(separation, boid.Velocity) * SeparationWeight;
            }

            // Pulls every boid toward its species' average position across the whole screen, not
            // just nearby neighbors, keeping each flock loosely together.
            Vector seek = species[boid.SpeciesIndex].Centroid - boid.Position;
            acceleration += BoidSteering.SteerToward(seek, boid.Velocity) * SpeciesSeekWeight;

            acceleration += AvoidPredator(boid);

            return acceleration;
        }

        /// <summary>
        /// Applies only within 150 px of the predator; its heavier weight lets fleeing outweigh the
        /// flocking forces.
        /// </summary>
        private Vector AvoidPredator(Boid boid)
        {
            Vector offset = boid.Position - predator.Position;
            double distance = offset.Length;

            if (distance <= 0.0 || distance >= PredatorFleeRadius)
            {
                return new Vector();
            }

            return BoidSteering.SteerToward(offset, boid.Velocity) * PredatorWeight;
        }

        /// <summary>
        /// Keeps SpeciesIndex and only resets position, velocity and lifetime; setting
        /// PreviousPosition equal to Position stops the respawn from drawing a jump.
        /// </summary>
        private void RespawnBoid(Boid boid, Size bounds)
        {
            boid.Position = new Point(random.NextDouble() * bounds.Width, random.NextDouble() * bounds.Height);
            boid.PreviousPosition = boid.Position;

            double angle = random.NextDouble() * Math.PI * 2.0;
            double speed = BoidSteering.MinSpeed + random.NextDouble() * (BoidSteering.MaxSpeed - BoidSteering.MinSpeed);
            boid.Velocity = new Vector(Math.Cos(angle) * speed, Math.Sin(angle) * speed);

            // Random.Next excludes its upper bound, so lives range from 300 to 899 steps.
            boid.MaxLife = random.Next(MinimumLife, MaximumLife);
            boid.RemainingLife = boid.MaxLife;
        }

        public void Render(DrawingContext drawingContext, Size bounds, double interpolation)
        {
            foreach (Boid boid in boids)
            {
                BoidSpecies entry = species[boid.SpeciesIndex];
                double alpha = ComputeAlpha(boid);
                Point position = new Point(
                    boid.PreviousPosition.X + (boid.Position.X - boid.PreviousPosition.X) * interpolation,
                    boid.PreviousPosition.Y + (boid.Position.Y - boid.PreviousPosition.Y) * interpolation);

                drawingContext.PushOpacity(alpha);
                drawingContext.DrawEllipse(entry.Brush, null, position, entry.Size, entry.Size);
                drawingContext.Pop();
            }

            predator.Draw(drawingContext, interpolation);
        }

        /// <summary>
        /// Takes the lower of the fade-in and fade-out ramps; for example MaxLife 300 and
        /// RemainingLife 20 give age 280, fade-in 1.0, fade-out 20/45 ≈ 0.44, so alpha ≈ 0.44.
        /// </summary>
        private static double ComputeAlpha(Boid boid)
        {
            int age = boid.MaxLife - boid.RemainingLife;
            double fadeInAlpha = age >= FadeFrames ? 1.0 : age / (double)FadeFrames;
            double fadeOutAlpha = boid.RemainingLife >= FadeFrames ? 1.0 : boid.RemainingLife / (double)FadeFrames;
            return Math.Min(fadeInAlpha, fadeOutAlpha);
        }
    }

    /// <summary>
    /// Holds one species' color, size and centroid, with a radial brush that is opaque at the
    /// center and fully transparent at the edge in the same hue, so boids appear as soft glowing
    /// dots.
    /// </summary>
    internal sealed class BoidSpecies
    {
        private readonly RadialGradientBrush brush;
        private readonly GradientStop coreStop;
        private readonly GradientStop edgeStop;

        public BoidSpecies(double hue, double hueStep, double size)
        {
            Hue = hue;
            HueStep = hueStep;
            Size = size;

            coreStop = new GradientStop { Offset = 0.0 };
            edgeStop = new GradientStop { Offset = 1.0 };

            brush = new RadialGradientBrush
            {
                GradientOrigin = new Point(0.5, 0.5),
                Center = new Point(0.5, 0.5),
                RadiusX = 0.5,
                RadiusY = 0.5
            };

            brush.GradientStops.Add(coreStop);
            brush.GradientStops.Add(edgeStop);
            UpdateBrush();
        }

        public double Hue { get; private set; }

        public double HueStep { get; }

        /// <summary>
        /// Used in Render as the ellipse radius, so boids are 12 to 28 px across.
        /// </summary>
        public double Size { get; }

        public Point Centroid { get; set; }

        public Brush Brush => brush;

        /// <summary>
        /// Called once per Update, shifting the hue by 0.05 to 0.25 degrees and wrapping it back
        /// into the range 0 to 360.
        /// </summary>
        public void Advance()
        {
            Hue += HueStep;
            if (Hue >= 360.0)
            {
                Hue -= 360.0;
            }

            UpdateBrush();
        }

        /// <summary>
        /// Mutates the existing gradient stops rather than building a new brush, so the same brush
        /// object keeps reflecting the current hue.
        /// </summary>
        private void UpdateBrush()
        {
            Color core = ColorHelper.FromHue((float)Hue, 255);

            coreStop.Color = core;
            edgeStop.Color = Color.FromArgb(0, core.R, core.G, core.B);
        }
    }

    internal static class BoidSteering
    {
        public const double MaxSpeed = 3.5;
        public const double MinSpeed = 1.8;
        public const double MaxForce = 0.18;

        /// <summary>
        /// Classic Reynolds steering: desired velocity minus current velocity, limited to the maximum steering force.
        /// </summary>
        public static Vector SteerToward(Vector desired, Vector velocity)
        {
            // A zero desired vector is left at zero, so the result becomes braking against the
            // current velocity, still limited to MaxForce.
            double length = desired.Length;
            if (length > 0.0)
            {
                desired = desired / length * MaxSpeed;
            }

            // Example: velocity (3, 0) and desired (0, 10) give desired (0, 3.5), a difference
            // (-3, 3.5) of length about 4.61, scaled down to length 0.18.
            return Limit(desired - velocity, MaxForce);
        }

        public static Vector Limit(Vector vector, double max)
        {
            double length = vector.Length;
            return length > max ? vector / length * max : vector;
        }

        /// <summary>
        /// Leaves a zero velocity unchanged, since it has no direction to scale along.
        /// </summary>
        public static Vector ClampSpeed(Vector velocity)
        {
            double speed = velocity.Length;

            if (speed > MaxSpeed)
            {
                return velocity / speed * MaxSpeed;
            }

            if (speed > 0.0 && speed < MinSpeed)
            {
                return velocity / speed * MinSpeed;
            }

            return velocity;
        }
    }
}
