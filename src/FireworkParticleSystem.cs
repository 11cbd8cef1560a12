using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace MystifyScreensaver;

/// <summary>The live particles: motion, trail segments and the ember trunk. Keeping this
/// per-particle work out of <see cref="FireworksAnimation"/> leaves that class holding just the
/// grid, the canvas and the timing.</summary>
internal sealed class FireworkParticleSystem
{
    // Gravity and drag are applied once per simulated step.
    public const double Gravity = 0.035;
    private const double BaseDrag = 0.012;
    private const int FadeTail = 22;
    private const double ErraticKick = 0.35;
    private const double SwayJitter = 0.12;
    /// <summary>
    /// Checked only before a burst or ember is added, so one burst can push the count past this.
    /// SpawnHeadroom is the slack above it.
    /// </summary>
    private const int MaxParticles = 30000;
    private const int SpawnHeadroom = 2048;
    /// <summary>
    /// One trail set for each particle slot up to MaxParticles plus SpawnHeadroom.
    /// </summary>
    private const int PoolCapacity = MaxParticles + SpawnHeadroom;
    private readonly Random random;
    private readonly int columns;
    private readonly int rows;
    private readonly FireworkCanvas canvas;
    private readonly List<FireworkParticle> particles = new(MaxParticles + SpawnHeadroom);
    private readonly List<FireworkParticle> spawnBuffer = new(SpawnHeadroom);

    // The trail arrays live in a pool instead of being allocated per particle: they are handed
    // out on first use and returned when the particle is removed. The pool holds PoolCapacity sets.
    private readonly Stack<(double[] X, double[] Y, double[] Brightness)> trailPool = new(PoolCapacity);

    // The glow radius a particle deposits with; floating glitter uses a smaller one.
    private const int ParticleGlowRadius = 3;
    private const int FloatGlowRadius = 1;

    // A crackle reads as a point light; it is lit for one frame in each period so the burst stays
    // crisp.
    private const int CrackleGlowRadius = 1;
    private const double CrackleBrightness = 2.2;
    private const int CracklePeriod = 9;
    private const int CrackleOnFrames = 1;

    // Strobe particles blink once per period. GlitterBrightness is the deposit-weight multiplier
    // for floating glitter.
    private const double GlitterBrightness = 2.2;
    private const double StrobeBrightness = 1.2;
    private const int StrobePeriod = 7;
    private const int StrobeOnFrames = 1;
    private const int FlareSparklePeriod = 7;
    private const int FlareSparkleOnFrames = 4;

    public FireworkParticleSystem(Random random, int columns, int rows, FireworkCanvas canvas)
    {
        this.random = random;
        this.columns = columns;
        this.rows = rows;
        this.canvas = canvas;
        for (int i = 0; i < PoolCapacity; i++)
        {
            // Each set holds MaxTrailLength samples. TrailNext wraps at TrailLength, so a longer
            // TrailLength would index past these arrays.
            trailPool.Push((new double[FireworkShell.MaxTrailLength], new double[FireworkShell.MaxTrailLength], new double[FireworkShell.MaxTrailLength]));
        }
    }

    /// <summary>Spawns a burst, stamping every particle with this firework's trail length.</summary>
    public void Spawn(FireworkType type, double x, double y, Color color, bool floaty, double scale = 1)
    {
        // The particle ceiling: once it is reached, a new burst is skipped whole.
        if (particles.Count >= MaxParticles)
        {
            return;
        }

        // Only the particles CreateBurst appends after start belong to this burst and take its
        // trail length.
        int start = particles.Count;
        FireworkShell.CreateBurst(type, x, y, color, random, particles, scale);
        int trailLength = FireworkShell.TrailLength(type);
        for (int index = start; index < particles.Count; index++)
        {
            FireworkParticle particle = particles[index];
            particle.TrailLength = trailLength;
            if (floaty)
            {
                particle.FloatOnDeath = true;
            }

            particles[index] = particle;
        }

        if (type == FireworkType.Flare)
        {
            SpawnFlareSparks(x, y);
        }
    }

    /// <summary>A few short-lived bright sparks shooting off in all directions where a flare
    /// lights.</summary>
    private void SpawnFlareSparks(double x, double y)
    {
        Color sparkColor = Color.FromRgb(255, 240, 205);
        // Makes 5 to 7 sparks at 0.6 to 1.9 cells per frame, each living 6 to 11 frames. The
        // ceiling is checked per spark, so a full list cuts the spray short. With a drag of 0.03
        // per frame and 0.4 of gravity, they stay close to the light.
        int sparks = 5 + random.Next(3);
        for (int i = 0; i < sparks; i++)
        {
            if (particles.Count >= MaxParticles)
            {
                return;
            }

            double angle = random.NextDouble() * Math.PI * 2;
            double speed = 0.6 + (random.NextDouble() * 1.3);
            int life = 6 + random.Next(6);
            particles.Add(new FireworkParticle
            {
                X = x,
                Y = y,
                VelocityX = Math.Cos(angle) * speed,
                VelocityY = Math.Sin(angle) * speed,
                Life = life,
                Color = sparkColor,
                GravityScale = 0.4,
                DragScale = 2.5,
                TrailLength = 0
            });
        }
    }

    public void Update()
    {
        int index = 0;

        // RemoveParticle moves the last particle into the current slot. So after a removal, index
        // stays put and the moved particle is handled next. Count is read again on every pass.
        while (index < particles.Count)
        {
            FireworkParticle particle = particles[index];

            if (particle.Floating)
            {
                AdvanceFloating(ref particle);
            }
            else if (particle.Spiral)
            {
                AdvanceSpiral(ref particle);
            }
            else if (particle.Flare)
            {
                AdvanceFlare(ref particle);
            }
            else
            {
                AdvanceNormal(ref particle);
            }

            // Only the bottom and the sides count. A particle above the top stays alive and can
            // fall back into view.
            bool offscreen = particle.Y >= rows || particle.X < 0 || particle.X >= columns;

            if (!particle.Floating
                && !offscreen
                && particle.SplitChildren > 0)
            {
                // The countdown pauses while the parent is floating or off screen. Split children
                // wait in spawnBuffer, so the loop never walks particles added this frame.
                particle.SplitCountdown--;
                if (particle.SplitCountdown <= 0)
                {
                    // Only a parent still on screen splits.
                    FireworkShell.CreateSplit(particle, random, spawnBuffer);
                    RemoveParticle(index);
                    continue;
                }
            }

            // Its trail keeps recording off-screen positions. So it is dropped once its last
            // on-screen sample has rolled out of the ring.
            if (offscreen)
            {
                // Particles exit by the bottom or the edges - a floating one, or one whose trail
                // no longer touches the screen, is dropped.
                if (particle.Floating || !HasOnScreenTrail(particle))
                {
                    RemoveParticle(index);
                    continue;
                }
            }

            if (particle.Life <= 0)
            {
                // A particle marked to float on death turns into a slowly falling glitter ball.
                if (!particle.Floating && particle.FloatOnDeath)
                {
                    // The particle stays in the list with a fresh life and is still recorded and
                    // drawn this frame.
                    BeginFloating(ref particle);
                }
                else
                {
                    RemoveParticle(index);
                    continue;
                }
            }

            // RecordTrail must run before DepositParticle. The deposit writes this frame's
            // brightness into the head slot that RecordTrail just filled.
            RecordTrail(ref particle);
            DepositParticle(particle);
            particles[index] = particle;
            index++;
        }

        if (spawnBuffer.Count > 0)
        {
            // Admit no more than the pool's capacity allows.
            int room = PoolCapacity - particles.Count;
            int admit = spawnBuffer.Count < room ? spawnBuffer.Count : room;
            for (int i = 0; i < admit; i++)
            {
                particles.Add(spawnBuffer[i]);
            }

            spawnBuffer.Clear();
        }
    }

    private void AdvanceNormal(ref FireworkParticle particle)
    {
        particle.VelocityY += Gravity * particle.GravityScale;
        // Gravity is added before drag, so speed settles where the two balance. At both scales 1
        // that is 0.035 × 0.988 / 0.012 ≈ 2.9 cells/frame downward.
        double drag = BaseDrag * particle.DragScale;
        particle.VelocityX -= particle.VelocityX * drag;
        particle.VelocityY -= particle.VelocityY * drag;
        if (particle.Erratic)
        {
            // An erratic spark gets a little random kick every frame on top of the drag, so it
            // drifts unevenly.
            double angle = random.NextDouble() * Math.PI * 2;
            particle.VelocityX += Math.Cos(angle) * ErraticKick;
            particle.VelocityY += Math.Sin(angle) * ErraticKick;
        }

        particle.X += particle.VelocityX;
        particle.Y += particle.VelocityY;
        particle.Life--;
    }

    // The glitter float's fall uses 15% of a burst's gravity (0.035 → 0.00525) and is capped at
    // 0.5 cell/frame, so a glitter ball hangs in view while it sways.
    private const double FloatGravityScale = 0.15;
    private const double FloatTerminalVelocity = 0.5;
    private const int FloatMinLife = 70;
    private const int FloatMaxLife = 140;

    private void AdvanceFloating(ref FireworkParticle particle)
    {
        particle.SwayPhase += particle.SwayRate;
        double swayX = Math.Sin(particle.SwayPhase) * particle.SwayAmplitude;
        double jitter = (random.NextDouble() - 0.5) * SwayJitter;
        // Sideways velocity is replaced each frame, not accumulated. So it stays within
        // ±(SwayAmplitude + 0.06) cells/frame.
        particle.VelocityX = swayX + jitter;
        // Starting from the 0.3 set by BeginFloating, the fall reaches the 0.5 cap after about 38
        // frames (0.2 / 0.00525).
        particle.VelocityY += Gravity * FloatGravityScale;
        if (particle.VelocityY > FloatTerminalVelocity)
        {
            particle.VelocityY = FloatTerminalVelocity;
        }

        particle.X += particle.VelocityX;
        particle.Y += particle.VelocityY;
        particle.Life--;
    }

    /// <summary>The flare's fall and its flame: gravity and the light drag with none of the normal
    /// burst's random kicks, plus a sideways sway, while the brightness walks in small random
    /// steps so the flame dances rather than lighting evenly.</summary>
    private void AdvanceFlare(ref FireworkParticle particle)
    {
        particle.SwayPhase += particle.SwayRate;
        particle.VelocityY += Gravity * particle.GravityScale;
        double drag = BaseDrag * particle.DragScale;
        // Only the vertical speed feels drag. VelocityX stays as launched.
        particle.VelocityY -= particle.VelocityY * drag;
        double swayX = Math.Cos(particle.SwayPhase) * particle.SwayAmplitude;
        // The sway moves the position, not the velocity, so it swings about the drift line without
        // building up.
        particle.X += particle.VelocityX + swayX;
        particle.Y += particle.VelocityY;

        // Flicker walks around the full range (0.25..1.5): a smooth random walk for the breathing,
        // with an occasional jump to the top so the flame also flares. DepositParticle multiplies
        // it into the deposit weight.
        particle.Flicker += (random.NextDouble() - 0.5) * 0.4;
        if (random.NextDouble() < 0.08)
        {
            particle.Flicker = 1.5;
        }

        if (particle.Flicker < 0.25)
        {
            particle.Flicker = 0.25;
        }
        else if (particle.Flicker > 1.5)
        {
            particle.Flicker = 1.5;
        }

        particle.Life--;
    }

    /// <summary>A spiral particle's travel: gravity and a sideways sway with no drag of its own.
    /// The colour switch happens in <see cref="DepositParticle"/>, keyed off the particle's
    /// remaining life.</summary>
    private void AdvanceSpiral(ref FireworkParticle particle)
    {
        particle.SwayPhase += particle.SwayRate;
        particle.VelocityY += Gravity * particle.GravityScale;
        double swayX = Math.Cos(particle.SwayPhase) * particle.SwayAmplitude;
        // As in AdvanceFlare, the sway moves only the position, and nothing slows VelocityX or
        // VelocityY.
        particle.X += particle.VelocityX + swayX;
        particle.Y += particle.VelocityY;
        particle.Life--;
    }

    private void BeginFloating(ref FireworkParticle particle)
    {
        particle.Floating = true;
        particle.Twinkle = true;
        particle.VelocityX = 0;
        particle.VelocityY = 0.3;
        // Float life is 70 to 139 frames.
        particle.Life = FloatMinLife + random.Next(FloatMaxLife - FloatMinLife);
        particle.SwayPhase = random.NextDouble() * Math.PI * 2;

        // A slow, gentle sway.
        particle.SwayRate = 0.08 + (random.NextDouble() * 0.07);
        particle.SwayAmplitude = 0.18 + (random.NextDouble() * 0.22);
    }

    private void RemoveParticle(int index)
    {
        FireworkParticle removed = particles[index];
        if (removed.TrailX != null)
        {
            // The set goes back to the pool before the slot is overwritten. A particle that never
            // recorded a trail has no set to return.
            trailPool.Push((removed.TrailX, removed.TrailY!, removed.TrailBrightness!));
        }

        // Swap-remove takes constant time but changes the list order, which Update allows for.
        particles[index] = particles[particles.Count - 1];
        particles.RemoveAt(particles.Count - 1);
    }

    private void DepositParticle(FireworkParticle particle)
    {
        if (particle.Crackle)
        {
            DepositCrackle(particle);
            return;
        }

        if (particle.Strobe)
        {
            DepositStrobe(particle);
            return;
        }

        if (particle.Trunk)
        {
            DepositTrunk(particle);
            return;
        }

        // The last 22 frames fade linearly: Life 11 gives 0.5, and Life 0 gives 0.
        double fade = particle.Life < FadeTail
            ? particle.Life / (double)FadeTail
            : 1.0;
        // On about half of the frames, a twinkling particle drops to 0.15 of its brightness.
        double twinkle = particle.Twinkle && random.NextDouble() < 0.5
            ? 0.15
            : 1.0;
        if (particle.Flare)
        {
            // The torch sparkles: a 7-frame cycle shows 4 frames lit and 3 dark, and
            // SparkleOffset staggers the particles.
            if ((particle.Life + particle.SparkleOffset) % FlareSparklePeriod
                >= FlareSparkleOnFrames)
            {
                return;
            }

            twinkle = particle.Flicker;
        }

        int radius = ParticleGlowRadius;
        double brightness = fade * twinkle;
        if (particle.Floating)
        {
            brightness *= GlitterBrightness;
            radius = FloatGlowRadius;
        }

        // Once Life falls to SwitchLife, the particle shows SecondColor. A SwitchLife of 0 never
        // switches.
        Color color = particle.SwitchLife > 0 && particle.Life <= particle.SwitchLife
            ? particle.SecondColor
            : particle.Color;
        int trailLength = particle.TrailLength;

        // The latest trail sample takes this frame's brightness before the segments below are
        // drawn.
        if (particle.TrailBrightness != null && particle.TrailCount > 0)
        {
            // This is the slot RecordTrail wrote last. The write lands in the pooled array itself,
            // so it outlasts this call.
            int head = (particle.TrailNext - 1 + trailLength) % trailLength;
            particle.TrailBrightness[head] = twinkle;
        }

        if (particle.Floating || particle.TrailCount < 2)
        {
            canvas.Deposit(particle.X, particle.Y, color.R * brightness, color.G * brightness,
                color.B * brightness, radius);
            return;
        }

        // Each segment fades along its length, from dim at the oldest sample to full at the head,
        // weighted by the brightness stored with each sample.
        double trailRed = color.R * fade;
        double trailGreen = color.G * fade;
        double trailBlue = color.B * fade;
        int trailCount = particle.TrailCount;
        // Finds the oldest sample. For example, TrailNext 2, count 5 and length 8 give slot 5.
        int trailStart = (particle.TrailNext - trailCount + trailLength) % trailLength;
        double segmentCount = trailCount - 1;
        for (int s = 0; s < trailCount - 1; s++)
        {
            int fromSlot = (trailStart + s) % trailLength;
            int toSlot = (trailStart + s + 1) % trailLength;
            // With five samples, the four segments run 0→0.25, …, 0.75→1, so the oldest end is
            // dark and the head end is full.
            double fromT = s / segmentCount;
            double toT = (s + 1) / segmentCount;
            canvas.DepositTrail(particle.TrailX![fromSlot], particle.TrailY![fromSlot],
                particle.TrailX[toSlot], particle.TrailY[toSlot],
                trailRed, trailGreen, trailBlue, radius, fromT, toT,
                fromT * particle.TrailBrightness![fromSlot],
                toT * particle.TrailBrightness![toSlot]);
        }

        canvas.Deposit(particle.X, particle.Y, color.R * brightness, color.G * brightness,
            color.B * brightness, radius);
    }

    private bool HasOnScreenTrail(FireworkParticle particle)
    {
        if (particle.TrailX == null || particle.TrailCount == 0)
        {
            return false;
        }

        int cap = particle.TrailLength;
        // Walks the ring from oldest to newest. Unlike the off-screen test in Update, a sample
        // above the top counts as off screen here.
        int start = (particle.TrailNext - particle.TrailCount + cap) % cap;
        for (int i = 0; i < particle.TrailCount; i++)
        {
            int slot = (start + i) % cap;
            double px = particle.TrailX[slot];
            double py = particle.TrailY![slot];
            if (px >= 0 && px < columns && py >= 0 && py < rows)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The trail is stored as a small ring of world-space positions per particle. It is drawn
    /// later as straight-line segments with the same glow radius as the head.
    /// TrailBrightness keeps each recorded position's own brightness so the segments fade
    /// along their length.
    /// </summary>
    private void RecordTrail(ref FireworkParticle particle)
    {
        if (particle.TrailLength <= 0 || particle.Floating)
        {
            return;
        }

        // A set is taken on the first recorded frame only. TrailCount restarts at 0, so positions
        // left in a reused set are never read.
        if (particle.TrailX == null)
        {
            (double[] x, double[] y, double[] brightness) = trailPool.Pop();
            particle.TrailX = x;
            particle.TrailY = y;
            particle.TrailBrightness = brightness;
            particle.TrailCount = 0;
            particle.TrailNext = 0;
        }

        particle.TrailX[particle.TrailNext] = particle.X;
        particle.TrailY![particle.TrailNext] = particle.Y;
        // Once TrailCount reaches TrailLength, each new sample overwrites the oldest.
        particle.TrailNext = (particle.TrailNext + 1) % particle.TrailLength;
        if (particle.TrailCount < particle.TrailLength)
        {
            particle.TrailCount++;
        }
    }

    private void DepositCrackle(FireworkParticle particle)
    {
        // The whole part of SwayPhase shifts each particle's lit frame. A crackle is lit on 1
        // frame in 9.
        if ((particle.Life + (int)particle.SwayPhase) % CracklePeriod >= CrackleOnFrames)
        {
            return;
        }

        double fade = particle.Life < FadeTail
            ? particle.Life / (double)FadeTail
            : 1.0;
        double brightness = fade * CrackleBrightness;
        canvas.Deposit(particle.X, particle.Y, particle.Color.R * brightness,
            particle.Color.G * brightness, particle.Color.B * brightness, CrackleGlowRadius);
    }

    // The ember trunk is deposited as one segment from tail to head, not as a line of particle
    // stamps, so it reads as a clean stroke rather than a string of beads.
    private void DepositTrunk(FireworkParticle particle)
    {
        double fade = particle.Life < FadeTail
            ? particle.Life / (double)FadeTail
            : 1.0;
        canvas.DepositTrail(particle.TailX, particle.TailY, particle.X, particle.Y,
            particle.Color.R * fade, particle.Color.G * fade, particle.Color.B * fade,
            ParticleGlowRadius, 1.0, 1.0, 1.0, 1.0);
    }

    private void DepositStrobe(FireworkParticle particle)
    {
        // Lit on 1 frame in 7, shifted per particle by SwayPhase as in DepositCrackle.
        if ((particle.Life + (int)particle.SwayPhase) % StrobePeriod >= StrobeOnFrames)
        {
            return;
        }

        double fade = particle.Life < FadeTail
            ? particle.Life / (double)FadeTail
            : 1.0;
        double brightness = fade * StrobeBrightness;
        canvas.Deposit(particle.X, particle.Y, particle.Color.R * brightness,
            particle.Color.G * brightness, particle.Color.B * brightness, ParticleGlowRadius);
    }

    /// <summary>A fixed-length ember trunk: a short line from the tail to the head position the
    /// caller computed. Deposited as a DepositTrail segment rather than a line of particle stamps
    /// so the trunk reads as a clean stroke, not a string of beads.</summary>
    public void SpawnEmber(double tailX, double tailY, double headX, double headY, Color color,
        int life)
    {
        if (particles.Count >= MaxParticles)
        {
            return;
        }

        // With zero velocity, gravity and drag, AdvanceNormal leaves the stroke in place. Only
        // Life counts down, fading it over the last 22 frames.
        particles.Add(new FireworkParticle
        {
            X = headX,
            Y = headY,
            TailX = tailX,
            TailY = tailY,
            VelocityX = 0,
            VelocityY = 0,
            Life = life,
            Color = color,
            GravityScale = 0,
            DragScale = 0,
            Trunk = true,
            TrailLength = 0
        });
    }
}
