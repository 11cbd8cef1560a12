/*
 * Picks firework types in two ways, uniformly from a fixed list or by weight over every
 * FireworkType value, and gives per-type rocket glow radii and trail lengths. It also turns a type
 * into particles by passing a position, colour, Random and particle list to the burst and shape
 * builders. CreateSplit makes children for a parent particle that splits, and hands cross splits
 * to CreateCrossSplit. None of the methods here keeps state between calls; particle creation only
 * appends to the list the caller passes in.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace MystifyScreensaver
{
    /// <summary>
    /// Every firework type the noise finale is allowed to pick, each with the same chance.
    /// </summary>
    internal static class FireworkShell
    {
        /// <summary>
        /// Each of the 29 entries has a 1/29 chance. Unlike the weighted draw, Heart, Diamond, Club
        /// and Spade appear here at full odds. Flare, Smiley, CardSuits, CakeFan, Tourbillion,
        /// FountainSpark and FountainPrice never appear.
        /// </summary>
        private static readonly FireworkType[] NoiseFinaleTypes =
        {
            FireworkType.Peony,
            FireworkType.Chrysanthemum,
            FireworkType.Willow,
            FireworkType.Ring,
            FireworkType.Crossette,
            FireworkType.Palm,
            FireworkType.Strobe,
            FireworkType.MultiBreak,
            FireworkType.Spinner,
            FireworkType.Crackle,
            FireworkType.SaluteCrackle,
            FireworkType.ColorBreak,
            FireworkType.Pistil,
            FireworkType.ColorChange,
            FireworkType.Salute,
            FireworkType.Horsetail,
            FireworkType.Kamuro,
            FireworkType.Dahlia,
            FireworkType.Fish,
            FireworkType.Bees,
            FireworkType.FallingLeaves,
            FireworkType.Comet,
            FireworkType.Ghost,
            FireworkType.Heart,
            FireworkType.Diamond,
            FireworkType.Club,
            FireworkType.Spade,
            FireworkType.Saturn,
            FireworkType.Star,
        };

        /// <summary>
        /// Every crackle child from CreateSplit takes this warm near-white instead of its parent's
        /// colour.
        /// </summary>
        private static readonly Color CrackleColor = Color.FromRgb(255, 244, 214);

        public static FireworkType RandomNoiseFinaleType(Random random)
        {
            // random.Next(n) returns 0 to n - 1, so each of the 29 entries has the same chance on
            // every call.
            return NoiseFinaleTypes[random.Next(NoiseFinaleTypes.Length)];
        }

        /// <summary>
        /// How much each type counts in the weighted draw, relative to a standard shell at 1. Saturn and Star
        /// count a quarter, the card-suit burst an eighth, and Heart, Diamond, Club, Spade, Smiley and Flare
        /// are weighted to zero and never drawn.
        /// </summary>
        private const double ShapedWeight = 0.25;
        private const double CardSuitsWeight = 0.125;
        private const double StandardWeight = 1.0;

        /// <summary>
        /// Read once, in the enum's ascending numeric order. That order fixes which type each
        /// stretch of the cumulative walk in RandomType belongs to.
        /// </summary>
        private static readonly System.Array TypeValues = Enum.GetValues(typeof(FireworkType));

        /// <summary>
        /// Picks a type for the Combination finale with that weighting rather than uniformly.
        /// </summary>
        public static FireworkType RandomType(Random random)
        {
            // The sum is recomputed on every call. For example, if the only values were Peony (1),
            // Saturn (0.25) and Heart (0), total would be 1.25.
            double total = 0.0;
            foreach (FireworkType type in TypeValues)
            {
                total += Weight(type);
            }

            // pick lies in [0, total). In the three-value example a pick of 1.1 leaves 0.1 after
            // Peony and drops to -0.15 at Saturn, so Saturn is returned.
            double pick = random.NextDouble() * total;
            foreach (FireworkType type in TypeValues)
            {
                // A zero-weight type subtracts nothing, so pick can't turn negative on it, and
                // such a type is never returned.
                pick -= Weight(type);
                if (pick < 0.0)
                {
                    return type;
                }
            }

            // Reached only if every subtraction left pick at or above zero, which can happen when
            // floating-point rounding leaves a tiny remainder after the last type.
            return FireworkType.Peony;
        }

        /// <summary>
        /// Any value not named in this switch counts StandardWeight, so it enters the weighted draw
        /// at full odds.
        /// </summary>
        private static double Weight(FireworkType type)
        {
            switch (type)
            {
                case FireworkType.Heart:
                case FireworkType.Diamond:
                case FireworkType.Club:
                case FireworkType.Spade:
                case FireworkType.Smiley:
                case FireworkType.Flare:
                    return 0.0;
                case FireworkType.CardSuits:
                    return CardSuitsWeight;
                case FireworkType.Saturn:
                case FireworkType.Star:
                    return ShapedWeight;
                default:
                    return StandardWeight;
            }
        }

        /// <summary>
        /// The glow radius of the rising rocket for each type.
        /// </summary>
        public static int RocketGlowRadius(FireworkType type)
        {
            // The large radial shells get the widest glow (3), Salute and Flare the narrowest (1),
            // and every other type 2.
            switch (type)
            {
                case FireworkType.Peony:
                case FireworkType.Chrysanthemum:
                case FireworkType.Willow:
                case FireworkType.Kamuro:
                case FireworkType.Dahlia:
                case FireworkType.Saturn:
                    return 3;
                case FireworkType.Salute:
                case FireworkType.Flare:
                    return 1;
                default:
                    return 2;
            }
        }

        /// <summary>
        /// The longest trail a freshly burst particle of this type may draw. Streamer types carry the longest
        /// trails; most types carry none.
        /// </summary>
        public static int TrailLength(FireworkType type)
        {
            // Every value returned is at most MaxTrailLength (14). Only the four streamer types
            // reach that cap; the next group gets 9, then 5, then Flare's 3.
            switch (type)
            {
                case FireworkType.Willow:
                case FireworkType.Horsetail:
                case FireworkType.Kamuro:
                case FireworkType.Comet:
                    return MaxTrailLength;
                case FireworkType.Palm:
                case FireworkType.FallingLeaves:
                case FireworkType.Tourbillion:
                    return 9;
                case FireworkType.Chrysanthemum:
                case FireworkType.Dahlia:
                    return 5;
                case FireworkType.Flare:
                    return 3;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// The longest trail any particle can carry.
        /// </summary>
        public const int MaxTrailLength = 14;

        /// <summary>
        /// Lets a parent explode into smaller children. Children share some of the parent's velocity so the split
        /// stays on course, then get their own kick outward. Crackle children fall more slowly and are held back
        /// by more drag instead of arcing away.
        /// </summary>
        public static void CreateSplit(FireworkParticle parent, Random random, List<FireworkParticle> particles)
        {
            // A cross split takes precedence, so the crackle settings below never apply to it.
            if (parent.CrossSplit)
            {
                CreateCrossSplit(parent, random, particles);
                return;
            }

            bool crackle = parent.CrackleChildren;
            // Crackle children keep 15% of the parent's velocity and others 30%. Less inherited
            // motion lets crackle scatter hang nearer the break point.
            double parentShare = crackle ? 0.15 : 0.3;

            // With SplitChildren at zero or below, nothing is added.
            for (int i = 0; i < parent.SplitChildren; i++)
            {
                double angle = random.NextDouble() * Math.PI * 2.0;
                // The speed is 0.6 to 1.4 times SplitSpeed; a SplitSpeed of 2 gives 1.2 to 2.8.
                double speed = parent.SplitSpeed * (0.6 + random.NextDouble() * 0.8);

                // random.Next(30) gives 0 to 29, so crackle children live 40 to 69 frames and
                // others 24 to 37. Crackle children also lose the parent's trail and get a sway
                // phase from 0 to 63.
                particles.Add(new FireworkParticle
                {
                    X = parent.X,
                    Y = parent.Y,
                    VelocityX = Math.Cos(angle) * speed + parent.VelocityX * parentShare,
                    VelocityY = Math.Sin(angle) * speed + parent.VelocityY * parentShare,
                    Life = crackle ? 40 + random.Next(30) : 24 + random.Next(14),
                    Color = crackle ? CrackleColor : parent.Color,
                    GravityScale = crackle ? 0.5 : 1.0,
                    DragScale = crackle ? 4.0 : 1.0,
                    Crackle = crackle,
                    SwayPhase = crackle ? random.Next(64) : 0,
                    FloatOnDeath = parent.FloatOnDeath,
                    TrailLength = crackle ? 0 : parent.TrailLength,
                });
            }
        }

        /// <summary>
        /// Direction and speed are fixed here; only life is random (26 to 35). With SplitAngle 0
        /// and four children, the kicks point along +X, +Y, -X and -Y, each plus a quarter of the
        /// parent's velocity. More than four children repeat directions; fewer leave arms out.
        /// </summary>
        private static void CreateCrossSplit(FireworkParticle parent, Random random, List<FireworkParticle> particles)
        {
            for (int i = 0; i < parent.SplitChildren; i++)
            {
                // Arms a right angle apart, the whole set turned by the parent's split angle.
                double angle = parent.SplitAngle + i * (Math.PI / 2.0);
                double speed = parent.SplitSpeed;

                particles.Add(new FireworkParticle
                {
                    X = parent.X,
                    Y = parent.Y,
                    VelocityX = Math.Cos(angle) * speed + parent.VelocityX * 0.25,
                    VelocityY = Math.Sin(angle) * speed + parent.VelocityY * 0.25,
                    Life = 26 + random.Next(10),
                    Color = parent.Color,
                    GravityScale = 1.0,
                    DragScale = 1.0,
                    FloatOnDeath = parent.FloatOnDeath,
                    TrailLength = parent.TrailLength,
                });
            }
        }

        /// <summary>
        /// A type with no case below leaves the list unchanged. Only Star uses scale, so the
        /// default of 1.0 matters for no other type.
        /// </summary>
        public static void CreateBurst(FireworkType type, double x, double y, Color color, Random random,
            List<FireworkParticle> particles, double scale = 1.0)
        {
            switch (type)
            {
                case FireworkType.Peony:
                    // A plain radial burst: 90 particles, speed 2.0 to 3.8, life 45 to 70, normal
                    // gravity and drag.
                    FireworkBursts.RadialBurst(x, y, color, random, particles,
                        count: 90, minSpeed: 2.0, maxSpeed: 3.8,
                        minLife: 45, maxLife: 70,
                        gravityScale: 1.0, dragScale: 1.0, twinkle: false);
                    break;
                // Compared with Peony it has more particles, is slightly faster and lives longer,
                // with a dragScale of 0.55 in place of 1.0.
                case FireworkType.Chrysanthemum:
                    FireworkBursts.RadialBurst(x, y, color, random, particles,
                        count: 110, minSpeed: 2.2, maxSpeed: 4.0,
                        minLife: 75, maxLife: 100,
                        gravityScale: 1.0, dragScale: 0.55, twinkle: false);
                    break;
                case FireworkType.Willow:
                    // Willow ignores the colour passed in and draws a charcoal colour from the
                    // palette. It is slow (1.2 to 2.6) and long-lived (95 to 135), with 2.3 times
                    // gravity and 1.7 times drag, so its particles droop.
                    FireworkBursts.RadialBurst(x, y, FireworkPalette.Charcoal(random), random, particles,
                        count: 70, minSpeed: 1.2, maxSpeed: 2.6,
                        minLife: 95, maxLife: 135,
                        gravityScale: 2.3, dragScale: 1.7, twinkle: false);
                    break;
                case FireworkType.Ring:
                    FireworkBursts.Ring(x, y, color, random, particles);
                    break;
                case FireworkType.Crossette:
                    FireworkBursts.Crossette(x, y, color, random, particles);
                    break;
                // Palm, Crackle, SaluteCrackle, ColorBreak, Salute, Horsetail, Kamuro,
                // FallingLeaves, Comet and Smiley take no colour argument, so the caller's colour
                // has no effect on them.
                case FireworkType.Palm:
                    FireworkBursts.Palm(x, y, random, particles);
                    break;
                case FireworkType.Flare:
                    FireworkBursts.Flare(x, y, color, random, particles);
                    break;
                case FireworkType.Strobe:
                    // Strobe always uses the palette's silver, whatever colour the caller passes.
                    FireworkBursts.Strobe(x, y, FireworkPalette.Silver, random, particles);
                    break;
                case FireworkType.MultiBreak:
                    FireworkBursts.MultiBreak(x, y, color, random, particles);
                    break;
                case FireworkType.Spinner:
                    FireworkBursts.Spinner(x, y, color, random, particles);
                    break;
                case FireworkType.Crackle:
                    FireworkBursts.Crackle(x, y, random, particles);
                    break;
                case FireworkType.SaluteCrackle:
                    FireworkBursts.SaluteCrackle(x, y, random, particles);
                    break;
                case FireworkType.ColorBreak:
                    FireworkBursts.ColorBreak(x, y, random, particles);
                    break;
                case FireworkType.Pistil:
                    FireworkBursts.Pistil(x, y, color, random, particles);
                    break;
                case FireworkType.ColorChange:
                    FireworkBursts.ColorChange(x, y, color, random, particles);
                    break;
                case FireworkType.Salute:
                    FireworkBursts.Salute(x, y, random, particles);
                    break;
                case FireworkType.Horsetail:
                    FireworkBursts.Horsetail(x, y, random, particles);
                    break;
                case FireworkType.Kamuro:
                    FireworkBursts.Kamuro(x, y, random, particles);
                    break;
                case FireworkType.Dahlia:
                    FireworkBursts.Dahlia(x, y, color, random, particles);
                    break;
                case FireworkType.Fish:
                    FireworkBursts.Fish(x, y, color, random, particles);
                    break;
                case FireworkType.Bees:
                    FireworkBursts.Bees(x, y, color, random, particles);
                    break;
                case FireworkType.FallingLeaves:
                    FireworkBursts.FallingLeaves(x, y, random, particles);
                    break;
                case FireworkType.Comet:
                    FireworkBursts.Comet(x, y, random, particles);
                    break;
                case FireworkType.Ghost:
                    FireworkBursts.Ghost(x, y, color, random, particles);
                    break;
                case FireworkType.CakeFan:
                    FireworkBursts.CakeFan(x, y, color, random, particles);
                    break;
                case FireworkType.Tourbillion:
                    FireworkBursts.Tourbillion(x, y, color, random, particles);
                    break;
                case FireworkType.FountainSpark:
                    FireworkBursts.FountainSpark(x, y, color, random, particles);
                    break;
                case FireworkType.FountainPrice:
                    FireworkBursts.FountainPrice(x, y, color, random, particles);
                    break;
                case FireworkType.Saturn:
                    FireworkBursts.Saturn(x, y, color, random, particles);
                    break;
                case FireworkType.Star:
                    // Star is the only builder that receives scale.
                    FireworkShapes.Star(x, y, color, random, particles, scale);
                    break;
                case FireworkType.Heart:
                    FireworkShapes.Heart(x, y, color, random, particles);
                    break;
                case FireworkType.Diamond:
                    FireworkShapes.Diamond(x, y, color, random, particles);
                    break;
                case FireworkType.Club:
                    FireworkShapes.Club(x, y, color, random, particles);
                    break;
                case FireworkType.Spade:
                    FireworkShapes.Spade(x, y, color, random, particles);
                    break;
                case FireworkType.Smiley:
                    FireworkShapes.Smiley(x, y, random, particles);
                    break;
            }
        }
    }
}
