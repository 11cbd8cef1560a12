/*
 * Builds the opening sparks for each firework shell type. Every public method appends new
 * FireworkParticle objects to the caller's list and changes nothing already in it. Each spark
 * starts at the burst point (x, y), and its velocity is made from an angle and a speed as
 * (cos·speed, sin·speed). Every random choice is drawn from the caller's Random. Several patterns
 * are built from others: Pistil and Saturn call RadialBurst, SaluteCrackle runs Salute and then
 * CrackleComets, MultiBreak and ColorBreak share MultiBreakInternal and differ only in the colour
 * function they pass, and both fountain variants pass speed and life ranges to Fountain.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace MystifyScreensaver
{
    /// <summary>
    /// The spark-pattern catalog. Each method spawns the sparks of one shell type at the burst point.
    /// </summary>
    internal static class FireworkBursts
    {
        /// <summary>
        /// Spawns `count` sparks whose speeds come from points spread over a sphere seen from the side.
        /// </summary>
        public static void RadialBurst(double x, double y, Color color, Random random, List<FireworkParticle> particles,
            int count, double minSpeed, double maxSpeed, int minLife, int maxLife, double gravityScale, double dragScale, bool twinkle)
        {
            // A count of zero or less adds no sparks.
            for (int index = 0; index < count; index++)
            {
                // The angle sets the on-screen direction; the lines after it set the spark's
                // projected length from a random point on a sphere.
                double angle = random.NextDouble() * Math.PI * 2;
                // zRamp is a uniform height along the sphere's axis, and sqrt(1 - z²) is the
                // radius of the circle at that height. Uniform height gives uniform area on the
                // sphere, so projected speeds bunch toward maxSpeed. For example, z = 0 gives
                // speedRamp 1 and so maxSpeed, while z = ±0.8 gives 0.6 and so minSpeed +
                // 0.6·(maxSpeed - minSpeed).
                double zRamp = random.NextDouble() * 2 - 1;
                double speedRamp = Math.Sqrt(1 - zRamp * zRamp);
                double speed = minSpeed + (maxSpeed - minSpeed) * speedRamp;

                // Life is minLife plus Random.Next(maxLife - minLife), so it falls in
                // minLife..maxLife-1. Equal bounds give exactly minLife, and maxLife below minLife
                // makes Random.Next throw ArgumentOutOfRangeException.
                particles.Add(new FireworkParticle
                {
                    X = x,
                    Y = y,
                    VelocityX = Math.Cos(angle) * speed,
                    VelocityY = Math.Sin(angle) * speed,
                    Life = minLife + random.Next(maxLife - minLife),
                    Color = color,
                    GravityScale = gravityScale,
                    DragScale = dragScale,
                    Twinkle = twinkle,
                });
            }
        }

        public static void Ring(double x, double y, Color color, Random random, List<FireworkParticle> particles)
        {
            // An untilted ring spark moves at baseRadius times a 0.9–1.1 scale. squash, drawn from
            // 0.35 up to 0.75, shrinks the vertical part so the circle of velocities becomes an
            // ellipse before the tilt turns it.
            const double baseRadius = 2.9;
            const int particleCount = 76;
            double circleStep = Math.PI * 2 / particleCount;
            double tiltAngle = random.NextDouble() * Math.PI * 2;
            double squash = 0.35 + random.NextDouble() * 0.4;
            // Together tiltCosine and tiltSine rotate each flattened velocity by tiltAngle.
            double tiltCosine = Math.Cos(tiltAngle);
            double tiltSine = Math.Sin(tiltAngle);

            for (int index = 0; index < particleCount; index++)
            {
                // Each spark sits at its own slot, index·2π/76, moved by up to a quarter slot
                // either way. Adjacent ranges cannot overlap, so neighbouring sparks never swap
                // order around the ring.
                double angle = index * circleStep + (random.NextDouble() - 0.5) * circleStep * 0.5;
                double radiusScale = 0.9 + random.NextDouble() * 0.2;
                double flatX = Math.Cos(angle) * baseRadius * radiusScale;
                double flatY = Math.Sin(angle) * baseRadius * radiusScale * squash;

                // Standard 2D rotation of (flatX, flatY) by tiltAngle. For example, tiltAngle π/2
                // turns (2.9, 0) into (0, 2.9).
                particles.Add(new FireworkParticle
                {
                    X = x,
                    Y = y,
                    VelocityX = flatX * tiltCosine - flatY * tiltSine,
                    VelocityY = flatX * tiltSine + flatY * tiltCosine,
                    Life = 55 + random.Next(20),
                    Color = color,
                    GravityScale = 0.7,
                    DragScale = 1,
                });
            }
        }

        /// <summary>
        /// Twelve evenly spaced stars that each split into four, all sharing one split angle.
        /// </summary>
        public static void Crossette(double x, double y, Color color, Random random, List<FireworkParticle> particles)
        {
            // Drawn once before the loop and copied into every star's SplitAngle, so all twelve
            // stars carry the same value.
            double syncedAngle = random.NextDouble() * Math.PI * 2;
            const int particleCount = 12;

            for (int index = 0; index < particleCount; index++)
            {
                // Stars sit exactly 30° apart (index/12 of a full turn) with no angular jitter.
                // Only speed varies, from 3 up to 3.6.
                double angle = index / (double)particleCount * Math.PI * 2;
                double speed = 3 + random.NextDouble() * 0.6;

                // Life is fixed at 60, well above SplitCountdown 16. Each star asks for 4 children
                // at SplitSpeed 1.8 with CrossSplit set.
                particles.Add(new FireworkParticle
                {
                    X = x,
                    Y = y,
                    VelocityX = Math.Cos(angle) * speed,
                    VelocityY = Math.Sin(angle) * speed,
                    Life = 60,
                    Color = color,
                    GravityScale = 0.8,
                    DragScale = 1,
                    SplitChildren = 4,
                    SplitCountdown = 16,
                    SplitSpeed = 1.8,
                    CrossSplit = true,
                    SplitAngle = syncedAngle,
                });
            }
        }

        /// <summary>
        /// Makes a single slow spark rather than a burst. It has no horizontal speed, VelocityY 0.7
        /// toward positive Y, a tiny GravityScale and a life of 360–399.
        /// </summary>
        public static void Flare(double x, double y, Color color, Random random, List<FireworkParticle> particles)
        {
            // The sparkle offset (0..1023) and the sway settings are drawn per flare, so flares
            // launched together differ. The phase is 0..2π, the rate 0.04–0.07 and the amplitude
            // 0.06–0.10.
            particles.Add(new FireworkParticle
            {
                X = x,
                Y = y,
                VelocityX = 0,
                VelocityY = 0.7,
                Life = 360 + random.Next(40),
                Color = color,
                GravityScale = 0.06,
                DragScale = 1.5,
                Flare = true,
                Flicker = 0.3,
                SparkleOffset = random.Next(1024),
                SwayPhase = random.NextDouble() * Math.PI * 2,
                SwayRate = 0.04 + random.NextDouble() * 0.03,
                SwayAmplitude = 0.06 + random.NextDouble() * 0.04,
            });
        }

        public static void Palm(double x, double y, Random random, List<FireworkParticle> particles)
        {
            // One charcoal colour is drawn for the whole palm, so all strands match; this method
            // takes no shell colour.
            Color charcoal = FireworkPalette.Charcoal(random);
            // Gives 8 or 9 strands.
            int strandCount = 8 + random.Next(2);

            for (int strand = 0; strand < strandCount; strand++)
            {
                // Spreads the strands evenly from -0.5 to 0.5 across the count. With 8 strands,
                // strand 0 gets -0.5 and strand 7 gets 0.5. The strandCount > 1 test guards the
                // division, and the count here is at least 8.
                double jitter = strandCount > 1 ? strand / (double)(strandCount - 1) - 0.5 : 0;
                // The fan is centred on -π/2, where VelocityY = -speed, and opens ±0.475π,
                // stopping just short of horizontal at -0.975π and -0.025π.
                double angle = -Math.PI / 2 + jitter * (Math.PI * 0.95);
                double speed = 3.6 + random.NextDouble() * 1.4;

                particles.Add(new FireworkParticle
                {
                    X = x,
                    Y = y,
                    VelocityX = Math.Cos(angle) * speed,
                    VelocityY = Math.Sin(angle) * speed,
                    Life = 90 + random.Next(35),
                    Color = charcoal,
                    GravityScale = 1.5,
                    DragScale = 0.5,
                });
            }
        }

        /// <summary>
        /// Colours alternate by cluster index: even clusters take the shell colour and odd clusters
        /// take one partner colour. Of the 16 clusters, 8 get each colour.
        /// </summary>
        public static void MultiBreak(double x, double y, Color color, Random random, List<FireworkParticle> particles)
        {
            Color partnerColor = FireworkPalette.Partner(color, random);
            MultiBreakInternal(x, y, random, particles, index => index % 2 == 0 ? color : partnerColor);
        }

        public static void ColorBreak(double x, double y, Random random, List<FireworkParticle> particles)
        {
            // The lambda runs once per cluster in index order, so each of the 16 clusters draws
            // its own RandomStar colour.
            MultiBreakInternal(x, y, random, particles, _ => FireworkPalette.RandomStar(random));
        }

        /// <summary>
        /// Fires 16 randomly aimed stars at speeds from 2.5 up to 3.4, each with a fixed Life of
        /// 44, SplitChildren 22 and a split countdown of 20–29. colorForCluster receives the
        /// cluster index, 0..15.
        /// </summary>
        private static void MultiBreakInternal(double x, double y, Random random, List<FireworkParticle> particles, Func<int, Color> colorForCluster)
        {
            const int clusterCount = 16;

            for (int cluster = 0; cluster < clusterCount; cluster++)
            {
                double angle = random.NextDouble() * Math.PI * 2;
                double speed = 2.5 + random.NextDouble() * 0.9;

                particles.Add(new FireworkParticle
                {
                    X = x,
                    Y = y,
                    VelocityX = Math.Cos(angle) * speed,
                    VelocityY = Math.Sin(angle) * speed,
                    Life = 44,
                    Color = colorForCluster(cluster),
                    GravityScale = 1,
                    DragScale = 1,
                    SplitChildren = 22,
                    SplitCountdown = 20 + random.Next(10),
                    SplitSpeed = 2.2,
                });
            }
        }

        public static void Strobe(double x, double y, Color color, Random random, List<FireworkParticle> particles)
        {
            const int particleCount = 85;

            for (int index = 0; index < particleCount; index++)
            {
                double angle = random.NextDouble() * Math.PI * 2;
                // The square root of a uniform value skews speeds toward the top of the 1.5–3.2
                // range. Any draw u ≥ 0.25 gives sqrt(u) ≥ 0.5, so three quarters of the sparks
                // move faster than 2.35.
                double speed = 1.5 + Math.Sqrt(random.NextDouble()) * 1.7;

                // SwayPhase here is a whole number from Random.Next(64), 0..63, unlike the radian
                // phases drawn in Flare and Tourbillion.
                particles.Add(new FireworkParticle
                {
                    X = x,
                    Y = y,
                    VelocityX = Math.Cos(angle) * speed,
                    VelocityY = Math.Sin(angle) * speed,
                    Life = 90 + random.Next(60),
                    Color = color,
                    GravityScale = 0.8,
                    DragScale = 1,
                    Strobe = true,
                    SwayPhase = random.Next(64),
                });
            }
        }

        public static void Crackle(double x, double y, Random random, List<FireworkParticle> particles)
        {
            // Crackle makes 10–15 comets and takes no shell colour; every comet is Gold.
            CrackleComets(x, y, random, particles, 10 + random.Next(6));
        }

        /// <summary>
        /// A white salute burst together with a larger set of crackling comets.
        /// </summary>
        public static void SaluteCrackle(double x, double y, Random random, List<FireworkParticle> particles)
        {
            // Salute runs first, so its 170 white sparks come before the comets in the list. The
            // 22–31 comets that follow are roughly twice Crackle's count.
            Salute(x, y, random, particles);
            CrackleComets(x, y, random, particles, 22 + random.Next(10));
        }

        private static void CrackleComets(double x, double y, Random random, List<FireworkParticle> particles, int count)
        {
            for (int index = 0; index < count; index++)
            {
                double angle = random.NextDouble() * Math.PI * 2;
                double speed = 2.0 + random.NextDouble() * 2.8;
                // The split countdown is drawn first so Life can be built from it. Life =
                // countdown + 12..21, so each comet outlives its SplitCountdown by at least 12;
                // for example, countdown 30 gives a life of 42–51.
                int secondaryBurstCountdown = 16 + random.Next(30);

                // Each comet asks for 10–17 children at the low SplitSpeed 0.6, with
                // CrackleChildren set.
                particles.Add(new FireworkParticle
                {
                    X = x,
                    Y = y,
                    VelocityX = Math.Cos(angle) * speed,
                    VelocityY = Math.Sin(angle) * speed,
                    Life = secondaryBurstCountdown + 12 + random.Next(10),
                    Color = FireworkPalette.Gold,
                    GravityScale = 0.9,
                    DragScale = 1.1,
                    SplitChildren = 10 + random.Next(8),
                    SplitCountdown = secondaryBurstCountdown,
                    SplitSpeed = 0.6,
                    CrackleChildren = true,
                });
            }
        }

        public static void Spinner(double x, double y, Color color, Random random, List<FireworkParticle> particles)
        {
            // Spin direction is drawn once for the shell, so all 90 sparks turn the same way.
            int spinDirection = random.NextDouble() < 0.5 ? 1 : -1;
            const int particleCount = 90;

            for (int index = 0; index < particleCount; index++)
            {
                double angle = random.NextDouble() * Math.PI * 2;
                double drift = 0.5 + random.NextDouble() * 0.6;
                double spin = 2.6 * spinDirection;

                // Velocity is a radial drift of 0.5 up to 1.1 plus a tangential part of 2.6 along
                // (-sin, cos), a quarter turn from the radial direction, with its sign taken from
                // spinDirection. For example, angle 0, drift 1 and direction 1 give (1, 2.6);
                // direction -1 gives (1, -2.6).
                particles.Add(new FireworkParticle
                {
                    X = x,
                    Y = y,
                    VelocityX = Math.Cos(angle) * drift - Math.Sin(angle) * spin,
                    VelocityY = Math.Sin(angle) * drift + Math.Cos(angle) * spin,
                    Life = 60 + random.Next(20),
                    Color = color,
                    GravityScale = 0.5,
                    DragScale = 1.2,
                });
            }
        }

        public static void Bees(double x, double y, Color color, Random random, List<FireworkParticle> particles)
        {
            // Makes 44–65 sparks.
            int particleCount = 44 + random.Next(22);

            for (int index = 0; index < particleCount; index++)
            {
                double angle = random.NextDouble() * Math.PI * 2;
                double speed = 0.7 + random.NextDouble() * 1.5;

                // Each spark's colour is the shell colour passed through FireworkPalette.Dim with
                // its own factor from 0.8 up to 1.0, and Erratic is set.
                particles.Add(new FireworkParticle
                {
                    X = x,
                    Y = y,
                    VelocityX = Math.Cos(angle) * speed,
                    VelocityY = Math.Sin(angle) * speed,
                    Life = 45 + random.Next(35),
                    Color = FireworkPalette.Dim(color, 0.8 + random.NextDouble() * 0.2),
                    GravityScale = 0.35,
                    DragScale = 0.6,
                    Erratic = true,
                });
            }
        }

        public static void FallingLeaves(double x, double y, Random random, List<FireworkParticle> particles)
        {
            int particleCount = 60 + random.Next(30);

            for (int index = 0; index < particleCount; index++)
            {
                double angle = random.NextDouble() * Math.PI * 2;
                double speed = 0.6 + random.NextDouble() * 1.5;
                // Each leaf is Gold with 75% odds and Orange otherwise; this method takes no shell
                // colour.
                Color baseColor = random.NextDouble() < 0.75 ? FireworkPalette.Gold : FireworkPalette.Orange;

                // Heavy drag (2.4) and light gravity (0.3) with a life of 95–169, plus Twinkle on
                // every leaf.
                particles.Add(new FireworkParticle
                {
                    X = x,
                    Y = y,
                    VelocityX = Math.Cos(angle) * speed,
                    VelocityY = Math.Sin(angle) * speed,
                    Life = 95 + random.Next(75),
                    Color = FireworkPalette.Dim(baseColor, 0.8 + random.NextDouble() * 0.2),
                    GravityScale = 0.3,
                    DragScale = 2.4,
                    Twinkle = true,
                });
            }
        }

        public static void Comet(double x, double y, Random random, List<FireworkParticle> particles)
        {
            // Makes 6–9 streaks, each built from 4–6 sparks, so 24–54 sparks in all.
            int streakCount = 6 + random.Next(4);

            for (int streak = 0; streak < streakCount; streak++)
            {
                double angle = random.NextDouble() * Math.PI * 2;
                double speed = 2.2 + random.NextDouble() * 1.6;
                // A streak fixes one velocity, charcoal colour, life and spark count. Its sparks
                // copy these and add at most ±0.125 to each velocity component, so they leave
                // nearly together with identical Life.
                double streakVelocityX = Math.Cos(angle) * speed;
                double streakVelocityY = Math.Sin(angle) * speed;
                Color trailColor = FireworkPalette.Charcoal(random);
                int trailLife = 80 + random.Next(50);
                int trailCount = 4 + random.Next(3);

                for (int trail = 0; trail < trailCount; trail++)
                {
                    particles.Add(new FireworkParticle
                    {
                        X = x,
                        Y = y,
                        VelocityX = streakVelocityX + (random.NextDouble() - 0.5) * 0.25,
                        VelocityY = streakVelocityY + (random.NextDouble() - 0.5) * 0.25,
                        Life = trailLife,
                        Color = trailColor,
                        GravityScale = 0.8,
                        DragScale = 0.5,
                    });
                }
            }
        }

        /// <summary>
        /// A dim sphere that switches to a partner color part way through its life.
        /// </summary>
        public static void Ghost(double x, double y, Color color, Random random, List<FireworkParticle> particles)
        {
            // Sparks start at a 0.3 Dim of the shell colour and carry one partner colour, drawn
            // once, as SecondColor.
            Color dimColor = FireworkPalette.Dim(color, 0.3);
            Color secondColor = FireworkPalette.Partner(color, random);
            int particleCount = 80 + random.Next(30);

            for (int index = 0; index < particleCount; index++)
            {
                double angle = random.NextDouble() * Math.PI * 2;
                double speed = 1.5 + Math.Sqrt(random.NextDouble()) * 2.3;
                // life is drawn per spark so SwitchLife can be derived from it. The cast
                // truncates, so life 80 gives (int)33.6 = 33.
                int life = 70 + random.Next(30);

                particles.Add(new FireworkParticle
                {
                    X = x,
                    Y = y,
                    VelocityX = Math.Cos(angle) * speed,
                    VelocityY = Math.Sin(angle) * speed,
                    Life = life,
                    Color = dimColor,
                    SecondColor = secondColor,
                    SwitchLife = (int)(life * 0.42),
                    GravityScale = 0.9,
                    DragScale = 1,
                });
            }
        }

        public static void Pistil(double x, double y, Color color, Random random, List<FireworkParticle> particles)
        {
            // Two RadialBurst calls share the burst point. The first is an outer shell of 80
            // sparks at 2.2–3.9 in the shell colour. The second is an inner core of 46 slower
            // sparks (0.7–1.7) in a partner colour, with DragScale 1.2 and lives of 45–64; these
            // are appended after the outer sparks.
            RadialBurst(x, y, color, random, particles, 80, 2.2, 3.9, 55, 80, 1, 1, false);
            Color innerColor = FireworkPalette.Partner(color, random);
            RadialBurst(x, y, innerColor, random, particles, 46, 0.7, 1.7, 45, 65, 1, 1.2, false);
        }

        /// <summary>
        /// A sphere that switches to a partner color halfway through each spark's life.
        /// </summary>
        public static void ColorChange(double x, double y, Color color, Random random, List<FireworkParticle> particles)
        {
            Color firstColor = color;
            Color secondColor = FireworkPalette.Partner(color, random);

            const int particleCount = 92;
            for (int index = 0; index < particleCount; index++)
            {
                double angle = random.NextDouble() * Math.PI * 2;
                // Uses the same sphere projection as RadialBurst. Speed runs from 2 at height ±1
                // up to 3.8 at height 0.
                double height = random.NextDouble() * 2 - 1;
                double speed = 2 + 1.8 * Math.Sqrt(1 - height * height);
                // SwitchLife uses integer division, so life 63 switches at 31.
                int life = 62 + random.Next(30);

                particles.Add(new FireworkParticle
                {
                    X = x,
                    Y = y,
                    VelocityX = Math.Cos(angle) * speed,
                    VelocityY = Math.Sin(angle) * speed,
                    Life = life,
                    Color = firstColor,
                    SecondColor = secondColor,
                    SwitchLife = life / 2,
                    GravityScale = 1,
                    DragScale = 1,
                });
            }
        }

        public static void Salute(double x, double y, Random random, List<FireworkParticle> particles)
        {
            // Always white whatever the shell colour. Lives of only 6–11 and DragScale 2.6 make
            // these the shortest-lived sparks made here.
            Color whiteColor = Color.FromRgb(255, 255, 255);
            const int particleCount = 170;

            for (int index = 0; index < particleCount; index++)
            {
                double angle = random.NextDouble() * Math.PI * 2;
                // Speed runs from 0.5 up to 3.1 and is skewed toward the top of that range by the
                // square root.
                double speed = 0.5 + Math.Sqrt(random.NextDouble()) * 2.6;

                particles.Add(new FireworkParticle
                {
                    X = x,
                    Y = y,
                    VelocityX = Math.Cos(angle) * speed,
                    VelocityY = Math.Sin(angle) * speed,
                    Life = 6 + random.Next(6),
                    Color = whiteColor,
                    GravityScale = 0.4,
                    DragScale = 2.6,
                });
            }
        }

        public static void Horsetail(double x, double y, Random random, List<FireworkParticle> particles)
        {
            Color charcoalColor = FireworkPalette.Charcoal(random);
            const int particleCount = 84;

            for (int index = 0; index < particleCount; index++)
            {
                // No angle is used here. VelocityX is uniform within ±0.7, and VelocityY is always
                // negative, from -0.2 to -1.0. GravityScale (1.4–3.0) and DragScale (0.4–0.7) vary
                // per spark.
                double velocityX = (random.NextDouble() - 0.5) * 1.4;
                double velocityY = -(0.2 + random.NextDouble() * 0.8);

                particles.Add(new FireworkParticle
                {
                    X = x,
                    Y = y,
                    VelocityX = velocityX,
                    VelocityY = velocityY,
                    Life = 105 + random.Next(55),
                    Color = charcoalColor,
                    GravityScale = 1.4 + random.NextDouble() * 1.6,
                    DragScale = 0.4 + random.NextDouble() * 0.3,
                });
            }
        }

        public static void Kamuro(double x, double y, Random random, List<FireworkParticle> particles)
        {
            Color charcoalColor = FireworkPalette.Charcoal(random);
            const int particleCount = 112;

            for (int index = 0; index < particleCount; index++)
            {
                double angle = random.NextDouble() * Math.PI * 2;
                double height = random.NextDouble() * 2 - 1;
                // Speed runs from 1.4 at height ±1 up to 3.1 at height 0. All 112 sparks share one
                // charcoal colour, a life of 150–224, and Twinkle.
                double speed = 1.4 + 1.7 * Math.Sqrt(1 - height * height);

                particles.Add(new FireworkParticle
                {
                    X = x,
                    Y = y,
                    VelocityX = Math.Cos(angle) * speed,
                    VelocityY = Math.Sin(angle) * speed,
                    Life = 150 + random.Next(75),
                    Color = charcoalColor,
                    GravityScale = 1.8,
                    DragScale = 1.6,
                    Twinkle = true,
                });
            }
        }

        public static void Dahlia(double x, double y, Color color, Random random, List<FireworkParticle> particles)
        {
            // Only 34 sparks, but fast (2.8 up to 4.5) with low DragScale 0.35 and a life of
            // 85–114.
            const int particleCount = 34;

            for (int index = 0; index < particleCount; index++)
            {
                double angle = random.NextDouble() * Math.PI * 2;
                double height = random.NextDouble() * 2 - 1;
                double speed = 2.8 + 1.7 * Math.Sqrt(1 - height * height);

                particles.Add(new FireworkParticle
                {
                    X = x,
                    Y = y,
                    VelocityX = Math.Cos(angle) * speed,
                    VelocityY = Math.Sin(angle) * speed,
                    Life = 85 + random.Next(30),
                    Color = color,
                    GravityScale = 0.9,
                    DragScale = 0.35,
                });
            }
        }

        public static void Saturn(double x, double y, Color color, Random random, List<FireworkParticle> particles)
        {
            // The core sphere comes first: 74 sparks at 1.3–2.5 in the shell colour, added through
            // RadialBurst before the ring.
            RadialBurst(x, y, color, random, particles, 74, 1.3, 2.5, 55, 78, 0.9, 1, false);
            Color ringColor = FireworkPalette.Partner(color, random);

            const double majorRadius = 3.7;
            const double minorRadius = 1.15;
            // A jitterRange of 0.24 offsets each ring coordinate by at most ±0.12.
            const double jitterRange = 2 * 0.12;
            const int ringParticleCount = 96;

            // tilt lies from -0.9 up to -0.4 radians, so the ring is always turned the same way,
            // by roughly 23° to 52°.
            double tilt = -0.9 + random.NextDouble() * 0.5;
            double tiltCosine = Math.Cos(tilt);
            double tiltSine = Math.Sin(tilt);

            for (int index = 0; index < ringParticleCount; index++)
            {
                // Uses 96 evenly spaced angles with no angular jitter. The 3.7 by 1.15 ellipse is
                // rotated by tilt with the same formula Ring uses.
                double angle = index / (double)ringParticleCount * Math.PI * 2;

                double flatX = Math.Cos(angle) * majorRadius + (random.NextDouble() - 0.5) * jitterRange;
                double flatY = Math.Sin(angle) * minorRadius + (random.NextDouble() - 0.5) * jitterRange;

                particles.Add(new FireworkParticle
                {
                    X = x,
                    Y = y,
                    VelocityX = flatX * tiltCosine - flatY * tiltSine,
                    VelocityY = flatX * tiltSine + flatY * tiltCosine,
                    Life = 60 + random.Next(22),
                    Color = ringColor,
                    GravityScale = 0.55,
                    DragScale = 0.9,
                });
            }
        }

        /// <summary>
        /// Makes 42 sparks at 1.5–3.1 with per-spark Dim factors of 0.8–1.0 and Erratic set.
        /// GravityScale is 0.8 and the life is 45–69.
        /// </summary>
        public static void Fish(double x, double y, Color color, Random random, List<FireworkParticle> particles)
        {
            const int particleCount = 42;

            for (int index = 0; index < particleCount; index++)
            {
                double angle = random.NextDouble() * Math.PI * 2;
                double speed = 1.5 + random.NextDouble() * 1.6;

                particles.Add(new FireworkParticle
                {
                    X = x,
                    Y = y,
                    VelocityX = Math.Cos(angle) * speed,
                    VelocityY = Math.Sin(angle) * speed,
                    Life = 45 + random.Next(25),
                    Color = FireworkPalette.Dim(color, 0.8 + random.NextDouble() * 0.2),
                    GravityScale = 0.8,
                    DragScale = 1,
                    Erratic = true,
                });
            }
        }

        public static void CakeFan(double x, double y, Color color, Random random, List<FireworkParticle> particles)
        {
            int particleCount = 55 + random.Next(25);
            Color partnerColor = FireworkPalette.Partner(color, random);

            for (int index = 0; index < particleCount; index++)
            {
                // Angles fall within ±0.6 rad (about ±34°) of -π/2, three times Fountain's
                // half-width. Each star takes the shell or partner colour with even odds, and
                // Twinkle is set with 30% odds.
                double angle = -Math.PI / 2 + (random.NextDouble() - 0.5) * 1.2;
                double speed = 2.8 + random.NextDouble() * 1.6;
                Color starColor = random.NextDouble() < 0.5 ? color : partnerColor;

                particles.Add(new FireworkParticle
                {
                    X = x,
                    Y = y,
                    VelocityX = Math.Cos(angle) * speed,
                    VelocityY = Math.Sin(angle) * speed,
                    Life = 90 + random.Next(50),
                    Color = starColor,
                    GravityScale = 1,
                    DragScale = 0.5,
                    Twinkle = random.NextDouble() < 0.3,
                });
            }
        }

        public static void FountainSpark(double x, double y, Color color, Random random, List<FireworkParticle> particles)
        {
            // Speeds are 2.0–3.2 and lives 70–109.
            Fountain(x, y, color, random, particles, minSpeed: 2.0, maxSpeed: 3.2, minLife: 70, maxLife: 110);
        }

        // The same spray as FountainSpark, thrown higher and burning longer.
        public static void FountainPrice(double x, double y, Color color, Random random, List<FireworkParticle> particles)
        {
            Fountain(x, y, color, random, particles, minSpeed: 2.8, maxSpeed: 4.0, minLife: 110, maxLife: 160);
        }

        private static void Fountain(double x, double y, Color color, Random random, List<FireworkParticle> particles,
            double minSpeed, double maxSpeed, int minLife, int maxLife)
        {
            // Makes 60–89 sparks.
            int particleCount = 60 + random.Next(30);

            for (int index = 0; index < particleCount; index++)
            {
                // A narrower cone than CakeFan's, ±0.2 rad around straight up, in the shell
                // colour only; the sparks arc back down under full gravity.
                double angle = -Math.PI / 2 + (random.NextDouble() - 0.5) * 0.4;
                // Speed is uniform from minSpeed up to maxSpeed, and Life falls in
                // minLife..maxLife-1.
                double speed = minSpeed + random.NextDouble() * (maxSpeed - minSpeed);

                particles.Add(new FireworkParticle
                {
                    X = x,
                    Y = y,
                    VelocityX = Math.Cos(angle) * speed,
                    VelocityY = Math.Sin(angle) * speed,
                    Life = minLife + random.Next(maxLife - minLife),
                    Color = color,
                    GravityScale = 1,
                    DragScale = 1,
                });
            }
        }

        public static void Tourbillion(double x, double y, Color color, Random random, List<FireworkParticle> particles)
        {
            // Makes 5–8 pieces.
            int particleCount = 5 + random.Next(4);

            for (int index = 0; index < particleCount; index++)
            {
                double upAngle = -Math.PI / 2 + (random.NextDouble() - 0.5) * 0.5;
                double speed = 3 + random.NextDouble() * 1;
                int spinDirection = random.NextDouble() < 0.5 ? 1 : -1;

                // Each piece starts up to 3 units either side of x, and its horizontal speed is
                // cut to 40% of the cone value. Spin direction is drawn per piece and sets the
                // sign of SwayRate, so pieces in one shell can turn opposite ways.
                particles.Add(new FireworkParticle
                {
                    X = x + (random.NextDouble() - 0.5) * 6,
                    Y = y,
                    VelocityX = Math.Cos(upAngle) * speed * 0.4,
                    VelocityY = Math.Sin(upAngle) * speed,
                    Life = 70 + random.Next(40),
                    Color = color,
                    GravityScale = 0.8,
                    Twinkle = true,
                    Spiral = true,
                    SwayPhase = random.NextDouble() * Math.PI * 2,
                    SwayRate = (0.5 + random.NextDouble() * 0.4) * spinDirection,
                    SwayAmplitude = 0.8 + random.NextDouble() * 0.9,
                });
            }
        }
    }
}
