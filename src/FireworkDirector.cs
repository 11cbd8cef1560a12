/*
 * Runs a fireworks show one frame at a time. Each Update call counts down a launch timer and a
 * finale timer, releases queued launches whose delay has run out, and moves rockets in flight
 * until they burst into the particle system. Regular launches pick a random shell type. Ground
 * effects spawn at once on the bottom row, single shells fly straight away, and salute batteries
 * and card-suit groups are queued in pendingRockets with frame delays. A finale queues a large
 * timed batch and sets finaleQuietFrames, which blocks regular launches but not rockets already
 * queued. Rockets fall under a fixed downward acceleration of 0.035 per frame, and launch speeds
 * are solved from it so shells peak at their target height.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace MystifyScreensaver
{
    /// <summary>
    ///     The show director: decides what launches and when, schedules salute batteries and
    ///     card-suit groups, and stages the finales.
    /// </summary>
    internal sealed class FireworkDirector
    {
        /// <summary>
        /// random.Next(MinLaunchInterval, MaxLaunchInterval) excludes the upper bound, so regular
        /// launches are 28 to 69 frames apart.
        /// </summary>
        private const int MinLaunchInterval = 28;
        private const int MaxLaunchInterval = 70;
        /// <summary>
        /// Background color of the flag finale's canton cells.
        /// </summary>
        private static readonly Color FlagNavy = Color.FromRgb(40, 50, 120);

        /// <summary>Chance that a burst floats, for shells whose float mode is left to chance.</summary>
        private const double FloatChance = 0.05;
        /// <summary>
        /// Because random.Next(1) always returns 0, the gap between finales is always exactly 3600
        /// frames.
        /// </summary>
        private const int FinaleIntervalMinFrames = 3600;
        private const int FinaleIntervalRangeFrames = 1;
        /// <summary>
        /// Ground effects and shell origins use the band from 33.5% to 66.5% of the width, for
        /// example columns 67 to 133 when columns is 200.
        /// </summary>
        private const double LaunchOriginMin = 0.335;
        private const double LaunchOriginSpan = 0.33;
        /// <summary>
        /// Flash amount passed to canvas.AddFlash when a salute or crackling salute bursts.
        /// </summary>
        private const double SaluteFlash = 0.1375;
        /// <summary>
        /// Height in rows that a flare climbs above its target before it falls back onto it.
        /// </summary>
        private const double FlareArcHeight = 8.0;
        /// <summary>
        /// UpdateRockets also adds this value to every rocket's vertical speed each frame, so it
        /// serves as gravity as well as the flare's sideways drift range.
        /// </summary>
        private const double FlareArcDrift = 0.035;

        /// <summary>
        /// ScheduleCardSuits places index i a quarter turn further round the circle, so this order
        /// sets the suits' relative positions.
        /// </summary>
        private static readonly FireworkType[] SuitTypes =
        {
            FireworkType.Heart, FireworkType.Diamond, FireworkType.Club, FireworkType.Spade,
        };

        private readonly Random random;
        private readonly FireworkCanvas canvas;
        private readonly FireworkParticleSystem particleSystem;
        private readonly int columns;
        private readonly int rows;
        /// <summary>
        /// Rockets in flight. They are removed by swapping with the last entry, so their order is
        /// not stable.
        /// </summary>
        private readonly List<Rocket> rockets = new List<Rocket>();
        /// <summary>
        /// Launches waiting on a frame countdown. UpdatePendingRockets moves them into rockets when
        /// the countdown runs out.
        /// </summary>
        private readonly List<PendingRocket> pendingRockets = new List<PendingRocket>();
        /// <summary>
        /// Starts at zero, so the first Update call already makes a regular launch.
        /// </summary>
        private int framesUntilNextLaunch;
        private int framesUntilFinale;

        /// <summary>Frames of finale quiet left: no new launches while a centerpiece is rising.</summary>
        private int finaleQuietFrames;

        /// <summary>
        /// Sets only the finale countdown; the launch timer keeps its default of zero. The column
        /// and row counts set every position in this class, with y growing downward and row rows-1
        /// as the ground.
        /// </summary>
        public FireworkDirector(Random random, FireworkCanvas canvas, FireworkParticleSystem particleSystem, int columns, int rows)
        {
            this.random = random;
            this.canvas = canvas;
            this.particleSystem = particleSystem;
            this.columns = columns;
            this.rows = rows;
            this.framesUntilFinale = FinaleIntervalMinFrames + random.Next(FinaleIntervalRangeFrames);
        }

        /// <summary>
        /// The order matters. Quiet frames are counted down first, so a finale that fires this
        /// frame blocks this frame's regular launch. Queued launches are released before rockets
        /// move, so a freshly released rocket takes its first step in the same call.
        /// </summary>
        public void Update()
        {
            if (this.finaleQuietFrames > 0)
            {
                this.finaleQuietFrames -= 1;
            }

            this.framesUntilFinale -= 1;
            if (this.framesUntilFinale <= 0)
            {
                // A finale only queues rockets, so it does not stop the regular launch timer below
                // from running.
                this.TriggerFinale();
                this.framesUntilFinale = FinaleIntervalMinFrames + this.random.Next(FinaleIntervalRangeFrames);
            }

            this.framesUntilNextLaunch -= 1;
            if (this.framesUntilNextLaunch <= 0)
            {
                // During quiet frames the launch is skipped but the timer still resets, so skipped
                // launches are not made up later.
                if (this.finaleQuietFrames <= 0)
                {
                    this.LaunchRocket();
                }

                this.framesUntilNextLaunch = this.random.Next(MinLaunchInterval, MaxLaunchInterval);
            }

            this.UpdatePendingRockets();
            this.UpdateRockets();
        }

        private void LaunchRocket()
        {
            // A salute or card-suit roll becomes a queued group, a fountain roll spawns directly,
            // and every other type flies as one aimed rocket.
            FireworkType type = FireworkShell.RandomType(this.random);
            switch (type)
            {
                case FireworkType.Salute:
                    this.ScheduleSaluteBattery();
                    break;
                case FireworkType.FountainSpark:
                case FireworkType.FountainPrice:
                    // Ground effect: spawned directly on the bottom row.
                    this.LaunchGroundEffect(type);
                    break;
                case FireworkType.CardSuits:
                    this.ScheduleCardSuits();
                    break;
                default:
                    this.LaunchGroundRocket(type);
                    break;
            }
        }

        private void LaunchGroundEffect(FireworkType type)
        {
            // Ground effects get no rocket: the particle system spawns them straight onto the
            // bottom row, never floating and at scale 1.
            double launchX = this.columns * (LaunchOriginMin + (this.random.NextDouble() * LaunchOriginSpan));
            this.particleSystem.Spawn(type, launchX, this.rows - 1, this.RandomColor(), false, 1.0);
        }

        private void LaunchGroundRocket(FireworkType type)
        {
            // Targets span 10% to 90% of the width and 12% to 45% of the height, measured from the
            // top.
            double targetX = this.columns * (0.1 + (this.random.NextDouble() * 0.8));
            double targetY = this.rows * (0.12 + (this.random.NextDouble() * LaunchOriginSpan));
            this.LaunchAimedRocket(targetX, targetY, type, this.RandomColor(), 1.0);
        }

        /// <summary>
        ///     Launches a rocket that bursts at (targetX, targetY). Ordinary shells rise from row
        ///     rows-1 along an arc from a chosen origin and burst at the apex; flares rise from
        ///     straight below their target and burst on the way back down.
        /// </summary>
        private void LaunchAimedRocket(double targetX, double targetY, FireworkType type, Color color, double scale, FloatMode floatMode = FloatMode.Random)
        {
            // Every flare goes up the same distance above its target: a shared, shallow arc.
            if (type == FireworkType.Flare)
            {
                this.LaunchFlareRocket(targetX, targetY, color, scale, floatMode);
                return;
            }

            double launchX = this.ChooseOrigin(targetX);
            // For example, with rows 100 and targetY 30 the climb is 69 and the launch speed is
            // sqrt(0.07 * 69), about 2.20. The peak is then about 2.20 / 0.035, roughly 63 frames
            // away, and the horizontal speed is the run divided by that time, so the peak lands on
            // targetX.
            double climb = (this.rows - 1) - targetY;
            const double TwiceGravity = 0.07;
            double launchSpeed = Math.Sqrt(TwiceGravity * climb);
            double flightTime = launchSpeed / (TwiceGravity / 2);
            double velocityX = (targetX - launchX) / flightTime;

            this.rockets.Add(new Rocket
            {
                X = launchX,
                Y = this.rows - 1,
                VelocityX = velocityX,
                VelocityY = -launchSpeed,
                Type = type,
                Color = color,
                GlowRadius = FireworkShell.RocketGlowRadius(type),
                Scale = scale,
                FloatMode = floatMode,
            });
        }

        private void LaunchFlareRocket(double targetX, double targetY, Color color, double scale, FloatMode floatMode)
        {
            // The flare rises FlareArcHeight above its target. Using the launch-speed formula of
            // ordinary shells, with rows 100 and targetY 30 the climb becomes 77, giving a speed
            // of about 2.32.
            double climb = (this.rows - 1) - targetY + FlareArcHeight;
            const double TwiceGravity = 0.07;
            double launchSpeed = Math.Sqrt(TwiceGravity * climb);
            // Drift is uniform within ±0.0175 columns per frame, so the flare lands close to
            // straight above its launch point.
            double velocityX = (this.random.NextDouble() - 0.5) * FlareArcDrift;

            this.rockets.Add(new Rocket
            {
                X = targetX,
                Y = this.rows - 1,
                VelocityX = velocityX,
                VelocityY = -launchSpeed,
                Type = FireworkType.Flare,
                Color = color,
                GlowRadius = FireworkShell.RocketGlowRadius(FireworkType.Flare),
                Scale = scale,
                FloatMode = floatMode,
                DetonateY = targetY,
            });
        }

        /// <summary>
        ///     Picks a launch origin between the screen center and the target, with the target
        ///     clamped into the central launch band. The horizontal velocity simply absorbs the
        ///     run, so only the launch speed depends on the climb.
        /// </summary>
        private double ChooseOrigin(double targetX)
        {
            // With columns 200 the band is 67 to 133 and the center is 100. A target at 40 is
            // clamped to 67, giving an origin in [67, 100). A target at 150 is clamped to 133,
            // giving an origin in [100, 133).
            double minOrigin = this.columns * LaunchOriginMin;
            double maxOrigin = this.columns * (LaunchOriginMin + LaunchOriginSpan);
            double center = this.columns * 0.5;
            // The target is clamped into the launch band on its own side of the center, and the
            // origin lands between it and the center, so a shell never crosses the center.
            if (targetX <= center)
            {
                double minimum = Math.Min(Math.Max(targetX, minOrigin), center);
                return minimum + (this.random.NextDouble() * (center - minimum));
            }

            double maximum = Math.Max(Math.Min(targetX, maxOrigin), center);
            return center + (this.random.NextDouble() * (maximum - center));
        }

        /// <summary>
        /// UpdatePendingRockets subtracts one before it tests the countdown, so delays of 0 and 1
        /// both launch on the next call.
        /// </summary>
        private void ScheduleRocket(int delay, double targetX, double targetY, FireworkType type, Color color, double scale, FloatMode floatMode = FloatMode.Random)
        {
            this.pendingRockets.Add(new PendingRocket
            {
                FramesUntilLaunch = delay,
                TargetX = targetX,
                TargetY = targetY,
                Type = type,
                Color = color,
                Scale = scale,
                FloatMode = floatMode,
            });
        }

        private void UpdatePendingRockets()
        {
            // The loop runs backward because a finished entry is replaced by the last entry, which
            // has already been counted down this frame. No entry is counted twice or skipped.
            for (int i = this.pendingRockets.Count - 1; i >= 0; i -= 1)
            {
                PendingRocket pending = this.pendingRockets[i];
                pending.FramesUntilLaunch -= 1;
                if (pending.FramesUntilLaunch <= 0)
                {
                    this.LaunchAimedRocket(pending.TargetX, pending.TargetY, pending.Type, pending.Color, pending.Scale, pending.FloatMode);
                    this.pendingRockets[i] = this.pendingRockets[this.pendingRockets.Count - 1];
                    this.pendingRockets.RemoveAt(this.pendingRockets.Count - 1);
                }
                else
                {
                    // The decremented countdown is stored back into the list, because the change
                    // was made on the local variable.
                    this.pendingRockets[i] = pending;
                }
            }
        }

        private void UpdateRockets()
        {
            int i = 0;
            // The loop runs forward and index i stays put after a removal, so the entry swapped in
            // from the end is still stepped this frame.
            while (i < this.rockets.Count)
            {
                Rocket rocket = this.rockets[i];
                double previousX = rocket.X;
                double previousY = rocket.Y;
                // Speed is updated before position, so the first step already includes gravity.
                rocket.VelocityY += FlareArcDrift;
                rocket.X += rocket.VelocityX;
                rocket.Y += rocket.VelocityY;
                // The trail from the old position to the new one uses a fixed warm white, whatever
                // the rocket's star color.
                this.canvas.DepositTrail(previousX, previousY, rocket.X, rocket.Y, 255, 235, 170, rocket.GlowRadius, 1.0, 1.0, 1.0, 1.0);
                if (rocket.Type == FireworkType.Palm)
                {
                    // Palm shells also shed gold embers along the same segment while they rise.
                    this.particleSystem.SpawnEmber(previousX, previousY, rocket.X, rocket.Y, FireworkPalette.Gold, 34);
                }

                // Ordinary shells burst at the peak, once their upward speed has run out. Flares
                // burst only when falling and at or below their target row, which puts their burst
                // after the FlareArcHeight overshoot.
                bool detonates = rocket.Type == FireworkType.Flare
                    ? rocket.VelocityY > 0 && rocket.Y >= rocket.DetonateY
                    : rocket.VelocityY >= 0;
                if (detonates)
                {
                    this.Detonate(rocket);
                    this.rockets[i] = this.rockets[this.rockets.Count - 1];
                    this.rockets.RemoveAt(this.rockets.Count - 1);
                }
                else
                {
                    this.rockets[i] = rocket;
                    i += 1;
                }
            }
        }

        private void Detonate(Rocket rocket)
        {
            // In Random mode a salute never floats, and any other shell floats with a 5% chance.
            // Always and Never override the roll.
            bool floats;
            if (rocket.FloatMode == FloatMode.Always)
            {
                floats = true;
            }
            else if (rocket.FloatMode == FloatMode.Never)
            {
                floats = false;
            }
            else
            {
                floats = rocket.Type != FireworkType.Salute
                    && this.random.NextDouble() < FloatChance;
            }

            // Both salute kinds also flash the whole canvas in addition to spawning their burst.
            if (rocket.Type == FireworkType.Salute || rocket.Type == FireworkType.SaluteCrackle)
            {
                this.canvas.AddFlash(SaluteFlash);
            }

            this.particleSystem.Spawn(rocket.Type, rocket.X, rocket.Y, rocket.Color, floats, rocket.Scale);
        }

        private Color RandomColor()
        {
            return FireworkPalette.RandomStar(this.random);
        }

        /// <summary>A battery of five to fifteen salutes, staggered by up to fourteen frames.</summary>
        private void ScheduleSaluteBattery()
        {
            const int MinSaluteCount = 5;
            const int MaxSaluteCount = 15;
            const int SaluteStaggerFrames = 14;
            // random.Next(11) yields 0 to 10, so a battery has 5 to 15 salutes.
            int count = MinSaluteCount + this.random.Next(MaxSaluteCount - MinSaluteCount + 1);
            for (int i = 0; i < count; i += 1)
            {
                // Every salute is silver. Targets span 12% to 88% of the width and 12% to 46% of
                // the height.
                double targetX = this.columns * (0.12 + (this.random.NextDouble() * 0.76));
                double targetY = this.rows * (0.12 + (this.random.NextDouble() * 0.34));
                int delay = this.random.Next(SaluteStaggerFrames);
                this.ScheduleRocket(delay, targetX, targetY, FireworkType.Salute, FireworkPalette.Silver, 1.0);
            }
        }

        private void ScheduleCardSuits()
        {
            const int SuitStaggerFrames = 12;
            // The group center is placed within the middle half of the width and 18% to 40% of the
            // height.
            double centerX = this.columns * (0.25 + (this.random.NextDouble() * 0.5));
            double centerY = this.rows * (0.18 + (this.random.NextDouble() * 0.22));
            double angle = this.random.NextDouble() * Math.PI * 2;
            for (int i = 0; i < SuitTypes.Length; i += 1)
            {
                double jitter = (this.random.NextDouble() - 0.5) * 0.9;
                // The suits sit a quarter turn apart from a random starting angle, each shifted by
                // up to ±0.45 radians.
                double suitAngle = angle + (i * (Math.PI / 2)) + jitter;
                // The radius is 55 to 125 cells. Near an edge this can overshoot, so the clamps
                // below pull the point back inside.
                double radius = 55 + (this.random.NextDouble() * 70);
                double x = ClampX(centerX + (Math.Cos(suitAngle) * radius));
                double y = ClampY(centerY + (Math.Sin(suitAngle) * radius));
                int delay = this.random.Next(SuitStaggerFrames);
                this.ScheduleRocket(delay, x, y, SuitTypes[i], this.RandomColor(), 1.0);
            }
        }

        private void TriggerFinale()
        {
            // Each of the four finales has a 1 in 4 chance.
            switch (this.random.Next(4))
            {
                case 0:
                    this.FlagFinale();
                    break;
                case 1:
                    this.NoiseFinale();
                    break;
                case 2:
                    this.SmilesFinale();
                    break;
                default:
                    this.WaveFinale();
                    break;
            }
        }

        /// <summary>
        ///     A flag of 26x13 flare cells: alternating red and white bars beside a navy canton
        ///     dotted with white stars. Launch delays are offset by each row's climb so the cells
        ///     bloom together, with a few frames of slack per cell; crackling salutes and small
        ///     stars follow, and a bigger star closes the show near the center.
        /// </summary>
        private void FlagFinale()
        {
            const double FlagBottomFraction = 0.48;
            const double FlagWidthFraction = 0.462;
            const int FlagGridRows = 13;
            const int FlagGridColumns = 26;
            const double FlagRowPitchScale = 1.15;

            // Regular launches stay blocked for 580 frames, which covers the flag, the accents and
            // the big star at accentFrame + 105.
            this.finaleQuietFrames = 580;
            // One pitch spans the grid across 46.2% of the width, and rows are 15% taller. With
            // columns 200 and rows 120 the pitch is about 3.55, pitchY is about 4.09, topY is
            // about 4.5 and leftX is 53.8.
            double pitch = (this.columns * FlagWidthFraction) / FlagGridColumns;
            double pitchX = pitch;
            double pitchY = pitch * FlagRowPitchScale;
            double topY = (this.rows * FlagBottomFraction) - (FlagGridRows * pitchY);
            double leftX = (this.columns * 0.5) - ((FlagGridColumns * pitchX) * 0.5);
            // This climb is measured to the center of grid row 0, the highest cell. Its flight is
            // the longest, so every row delay below is zero or positive.
            double topRowClimb = (this.rows - 1) - (topY + pitchY * 0.5);
            double detonationAnchor = FlareDetonationTime(topRowClimb);
            for (int row = 0; row < FlagGridRows; row += 1)
            {
                double cellY = topY + ((row + 0.5) * pitchY);
                double climb = (this.rows - 1) - cellY;
                // With the sizes above the top row's flight lasts about 104.4 frames and the
                // bottom row's about 85.3, so the bottom row waits about 19 frames and all rows
                // burst together.
                int rowDelay = (int)Math.Round(detonationAnchor - FlareDetonationTime(climb));
                for (int column = 0; column < FlagGridColumns; column += 1)
                {
                    double x = leftX + ((column + 0.5) * pitchX);
                    // Each cell's aim height varies by up to ±15% of a pitch so the flag does not
                    // look perfectly rigid.
                    double aim = cellY + ((this.random.NextDouble() - 0.5) * pitchX * 0.3);
                    // Adds 0 to 6 frames of per-cell slack on top of the row delay.
                    int delay = rowDelay + this.random.Next(7);
                    Color color = this.FlagCellColor(row, column);
                    this.ScheduleRocket(delay, x, aim, FireworkType.Flare, color, 1.0, FloatMode.Never);
                }
            }

            // The accents start 30 frames after the flag bursts, for example at frame 135 when the
            // anchor is about 104.4.
            int accentFrame = (int)Math.Ceiling(detonationAnchor) + 30;
            {
                const int MinFinaleSalutes = 40;
                const int MaxFinaleSalutes = 70;
                const int FinaleSaluteWindow = 210;
                // 40 to 70 crackling salutes, spread over 210 frames from accentFrame.
                int count = MinFinaleSalutes + this.random.Next(MaxFinaleSalutes - MinFinaleSalutes + 1);
                for (int i = 0; i < count; i += 1)
                {
                    double x = this.columns * (0.08 + (this.random.NextDouble() * 0.84));
                    double y = this.rows * (0.1 + (this.random.NextDouble() * 0.34));
                    int delay = accentFrame + this.random.Next(FinaleSaluteWindow);
                    this.ScheduleRocket(delay, x, y, FireworkType.SaluteCrackle, FireworkPalette.Silver, 1.0);
                }
            }
            const int MinFinaleStars = 6;
            const int FinaleStarRange = 5;
            const int FinaleStarWindow = 210;
            {
                // 6 to 10 small stars at scale 0.6, never floating, over the same window.
                int count = MinFinaleStars + this.random.Next(FinaleStarRange);
                for (int i = 0; i < count; i += 1)
                {
                    double x = this.columns * (0.15 + (this.random.NextDouble() * 0.7));
                    double y = this.rows * (0.12 + (this.random.NextDouble() * 0.22));
                    int delay = accentFrame + this.random.Next(FinaleStarWindow);
                    this.ScheduleRocket(delay, x, y, FireworkType.Star, this.RandomColor(), 0.6, FloatMode.Never);
                }
            }

            const double BigStarScale = 1.8;
            double bigStarX = this.columns * (0.5 + ((this.random.NextDouble() - 0.5) * 0.06));
            double bigStarY = this.rows * (0.32 + (this.random.NextDouble() * 0.06));
            // The big star is queued 105 frames after accentFrame, near the middle of the accent
            // window.
            this.ScheduleRocket(accentFrame + 105, bigStarX, bigStarY, FireworkType.Star, this.RandomColor(), BigStarScale, FloatMode.Never);
        }

        /// <summary>
        ///     Frames from launch until a flare bursts: rising climb + FlareArcHeight, then falling
        ///     FlareArcHeight back down to its target.
        /// </summary>
        private static double FlareDetonationTime(double climb)
        {
            // This matches the per-frame speed step in UpdateRockets. The closed-form fall times
            // only approximate the discrete steps, which is why callers round the result.
            const double Gravity = 0.035;

            double reach = climb + FlareArcHeight;
            // For example, a climb of 112.5 gives sqrt(2 * 120.5 / 0.035) ≈ 83.0 frames up plus
            // sqrt(2 * 8 / 0.035) ≈ 21.4 frames down, about 104.4 frames in all.
            return Math.Sqrt(2 * reach / Gravity) + Math.Sqrt(2 * FlareArcHeight / Gravity);
        }

        private Color FlagCellColor(int row, int column)
        {
            const int FlagCantonColumns = 10;
            const int FlagCantonRows = 7;

            // The canton covers the top-left 10 columns by 7 rows. Cells at even rows and even
            // columns are white stars, giving 5 by 4 stars on navy.
            if (column < FlagCantonColumns && row < FlagCantonRows)
            {
                bool isCantonStar = row % 2 == 0 && column % 2 == 0;
                return isCantonStar ? FireworkPalette.Silver : FlagNavy;
            }

            // Outside the canton, even rows are red and odd rows are white, so rows 0 and 12 are
            // both red: 7 red bars and 6 white.
            bool isWhiteBar = row % 2 != 0;
            return isWhiteBar ? FireworkPalette.Silver : FireworkPalette.Red;
        }

        /// <summary>
        ///     Eighty to 130 random finale shells scattered across the upper sky within 240 frames.
        /// </summary>
        private void NoiseFinale()
        {
            const int MinNoiseShells = 80;
            const int MaxNoiseShells = 130;
            const int NoiseWindowFrames = 240;
            // Regular launches stay blocked for 620 frames, 380 more than the 240-frame launch
            // window.
            this.finaleQuietFrames = 620;
            // random.Next(51) yields 0 to 50, so the count is 80 to 130.
            int count = MinNoiseShells + this.random.Next(MaxNoiseShells - MinNoiseShells + 1);
            for (int i = 0; i < count; i += 1)
            {
                double x = this.columns * (0.08 + (this.random.NextDouble() * 0.84));
                double y = this.rows * (0.1 + (this.random.NextDouble() * 0.42));
                int delay = this.random.Next(NoiseWindowFrames);
                // The shell type comes from FireworkShell's own finale table, with float mode left
                // to chance.
                this.ScheduleRocket(delay, x, y, FireworkShell.RandomNoiseFinaleType(this.random), this.RandomColor(), 1.0);
            }
        }

        private void SmilesFinale()
        {
            const int MinSmileShells = 45;
            const int MaxSmileShells = 75;
            const int SmileWindowFrames = 240;
            const int SmilesFinaleEndDelay = 340;

            // 45 to 75 shells within 240 frames, then one gold smiley 340 frames in. Quiet lasts
            // 560 frames.
            this.finaleQuietFrames = 560;
            int count = MinSmileShells + this.random.Next(MaxSmileShells - MinSmileShells + 1);
            for (int i = 0; i < count; i += 1)
            {
                double x = this.columns * (0.08 + (this.random.NextDouble() * 0.84));
                double y = this.rows * (0.1 + (this.random.NextDouble() * 0.42));
                int delay = this.random.Next(SmileWindowFrames);
                this.ScheduleRocket(delay, x, y, this.RandomSmileType(), this.RandomColor(), 1.0);
            }

            double finishX = this.columns * (0.5 + ((this.random.NextDouble() - 0.5) * 0.05));
            double finishY = this.rows * (0.3 + (this.random.NextDouble() * 0.05));
            // The closing smiley always floats and aims near the center, within ±2.5% of the
            // width.
            this.ScheduleRocket(SmilesFinaleEndDelay, finishX, finishY, FireworkType.Smiley, FireworkPalette.Gold, 1.0, FloatMode.Always);
        }

        private void WaveFinale()
        {
            const int WaveSweeps = 3;
            const int WaveShellsPerSweep = 14;
            const int WaveSweepDuration = 80;
            const int WaveFinaleEndDelay = 360;
            const int WaveSweepGap = 120;
            this.finaleQuietFrames = 620;
            for (int sweep = 0; sweep < WaveSweeps; sweep += 1)
            {
                // Sweeps start at frames 0, 120 and 240. Each sweep keeps one color and a height
                // between 18% and 32% of the screen.
                int sweepStart = sweep * WaveSweepGap;
                double sweepY = 0.18 + (this.random.NextDouble() * 0.14);
                Color sweepColor = FireworkPalette.RandomStar(this.random);
                for (int shell = 0; shell < WaveShellsPerSweep; shell += 1)
                {
                    // Phase runs from 1/28 to 27/28, which spreads the 14 shells evenly across 5%
                    // to 95% of the width.
                    double phase = (shell + 0.5) / WaveShellsPerSweep;
                    double x = this.columns * (0.05 + (phase * 0.9));
                    double y = this.rows * (sweepY + ((this.random.NextDouble() - 0.5) * 0.06));
                    // The delay grows with x, so each sweep travels left to right. For example
                    // shell 0 waits 2 frames and shell 13 waits 77 frames after its sweep starts.
                    int delay = sweepStart + (int)(phase * WaveSweepDuration);
                    // Even shells are stars, and odd shells are picked at random from
                    // WaveNonShapeTypes.
                    FireworkType type = shell % 2 == 0 ? FireworkType.Star : WaveNonShapeTypes[this.random.Next(WaveNonShapeTypes.Length)];
                    this.ScheduleRocket(delay, x, y, type, sweepColor, 1.0);
                }
            }

            double closingStarX = this.columns * (0.5 + ((this.random.NextDouble() - 0.5) * 0.05));
            double closingStarY = this.rows * (0.28 + (this.random.NextDouble() * 0.05));
            // The closing star at frame 360 comes after the last sweep's final shell at frame 317,
            // and it always floats.
            this.ScheduleRocket(WaveFinaleEndDelay, closingStarX, closingStarY, FireworkType.Star, this.RandomColor(), 1.0, FloatMode.Always);
        }

        private FireworkType RandomSmileType()
        {
            double roll = this.random.NextDouble();
            // One roll gives the odds: under 0.6 is a smiley (60%), under 0.8 is Saturn (20%), and
            // the rest is Crackle (20%).
            return roll < 0.6 ? FireworkType.Smiley : roll < 0.8 ? FireworkType.Saturn : FireworkType.Crackle;
        }

        /// <summary>Keeps suit shapes clear of the screen edges.</summary>
        private double ClampX(double value)
        {
            // For example, with columns 200 values are held between 12 and 188.
            return Math.Max(this.columns * 0.06, Math.Min(this.columns * 0.94, value));
        }

        private double ClampY(double value)
        {
            // Keeps suit targets between 10% and 55% of the height, in the upper half of the sky.
            return Math.Max(this.rows * 0.1, Math.Min(this.rows * 0.55, value));
        }

        /// <summary>
        /// The burst types used for the odd-numbered shells of a wave sweep.
        /// </summary>
        private static readonly FireworkType[] WaveNonShapeTypes =
        {
            FireworkType.Peony, FireworkType.Chrysanthemum, FireworkType.Ring, FireworkType.Crossette,
            FireworkType.Palm, FireworkType.Dahlia, FireworkType.Pistil,
        };
    }
}
