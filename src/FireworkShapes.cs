/*
 * Builds firework bursts whose particles trace a figure: a heart, the four card suits, a
 * five-pointed star and a smiley. Each public method walks an outline in its own shape
 * coordinates, with y pointing up, and hands every point to AddShapePoint. That method jitters the
 * point, turns it with the one ShapeProjection shared by the whole figure, and adds a particle at
 * the burst centre whose velocity is that point scaled down. Because all particles start together
 * and move at speeds proportional to their outline points, the figure appears by growing outward
 * from the centre. Club and Spade add a triangular stem through AddStem, and Club builds its lobes
 * with AddCircle.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace MystifyScreensaver;

/// <summary>Shaped bursts: the card suits, a star and a smiley, each traced as an outline of
/// particles and turned by a random projection.</summary>
internal static class FireworkShapes
{
    /// <summary>
    /// Converts shape units into launch speed in cells per frame: a point 16 units out launches at
    /// 16 × 0.22 = 3.52, or 2.112 once SuitScale also applies.
    /// </summary>
    private const double ShapeScale = 0.22;

    // The size multiplier for the card suits.
    private const double SuitScale = 0.6;
    /// <summary>
    /// Jitter is uniform within ±0.25 shape units on each axis, so the outline looks loose rather
    /// than exact.
    /// </summary>
    private const double ShapeJitter = 0.25;

    public static void Heart(double x, double y, Color color, Random random,
        List<FireworkParticle> particles)
    {
        // One projection per burst, so every point is turned the same way and the figure stays
        // whole.
        ShapeProjection projection = new(random);
        int count = 100;
        for (int i = 0; i < count; i++)
        {
            double angle = (double)i / count * Math.PI * 2;
            // The parametric heart: angle 0 gives (0, 5), the notch between the lobes, and angle π
            // gives (0, −17), the bottom tip; 100 samples trace the closed curve once.
            double xPart = 16 * Math.Pow(Math.Sin(angle), 3);
            double yPart = 13 * Math.Cos(angle)
                - 5 * Math.Cos(2 * angle)
                - 2 * Math.Cos(3 * angle)
                - Math.Cos(4 * angle);

            AddShapePoint(x, y, xPart, yPart, color, projection, random, particles,
                scale: SuitScale);
        }
    }

    public static void Diamond(double x, double y, Color color, Random random,
        List<FireworkParticle> particles)
    {
        ShapeProjection projection = new(random);
        int count = 88;
        for (int i = 0; i < count; i++)
        {
            double angle = (double)i / count * Math.PI * 2;
            double cos = Math.Cos(angle);
            double sin = Math.Sin(angle);
            // This sum is never below 1, so the division cannot hit zero. Dividing by it maps the
            // circle onto a square turned 45°: angle π/4 gives (7.5, 7.5), which the 1.25 vertical
            // stretch makes (7.5, 9.375), and the vertices land at (±15, 0) and (0, ±18.75).
            double denom = Math.Abs(cos) + Math.Abs(sin);
            double baseX = cos / denom * 15;
            double baseY = sin / denom * 15 * 1.25;
            AddShapePoint(x, y, baseX, baseY, color, projection, random, particles,
                scale: SuitScale);
        }
    }

    public static void Club(double x, double y, Color color, Random random,
        List<FireworkParticle> particles)
    {
        ShapeProjection projection = new(random);
        int petalCount = 26;
        // Three lobes, one on top and two side by side below it, with the stem hanging from the
        // lower pair.
        double petalRadius = 6;
        // The top lobe at y 7 and the lower pair at (±6.5, −2.5), each of radius 6, overlap so the
        // three circles read as one club; 3 × 26 + 18 = 96 particles.
        double topY = 7;
        double bottomY = -2.5;
        AddCircle(x, y, 0, topY, petalRadius, petalCount, color, projection, random, particles,
            scale: SuitScale);
        AddCircle(x, y, -6.5, bottomY, petalRadius, petalCount, color, projection, random, particles,
            scale: SuitScale);
        AddCircle(x, y, 6.5, bottomY, petalRadius, petalCount, color, projection, random, particles,
            scale: SuitScale);
        // The stem apex sits on the lower lobes' centre line, so the 11-unit triangle hangs down
        // to y −13.5.
        AddStem(x, y, color, projection, random, particles, apexY: bottomY,
            scale: SuitScale);
    }

    public static void Spade(double x, double y, Color color, Random random,
        List<FireworkParticle> particles)
    {
        ShapeProjection projection = new(random);
        int count = 82;
        for (int i = 0; i < count; i++)
        {
            double angle = (double)i / count * Math.PI * 2;
            // The heart mirrored vertically so the lobes sit at the top.
            double xPart = 16 * Math.Pow(Math.Sin(angle), 3);
            double yPart = 13 * Math.Cos(angle)
                - 5 * Math.Cos(2 * angle)
                - 2 * Math.Cos(3 * angle)
                - Math.Cos(4 * angle);
            // Negating y puts the heart's tip at y +15.3 and its notch at −4.5, both after the 0.9
            // shrink.
            AddShapePoint(x, y, xPart * 0.9, -yPart * 0.9, color, projection, random, particles,
                scale: SuitScale);
        }

        // The stem apex at −8 sits 3.5 units beyond the notch, so the stem's base reaches y −19.
        AddStem(x, y, color, projection, random, particles, apexY: -8,
            scale: SuitScale);
    }

    public static void Star(double x, double y, Color color, Random random,
        List<FireworkParticle> particles, double scale = 1)
    {
        ShapeProjection projection = new(random);
        int points = 10;
        int steps = 10;
        for (int i = 0; i < points; i++)
        {
            // Ten vertices 36° apart, starting straight up, alternate between radius 16 and the
            // inner radius 6.4, giving five points.
            double startAngle = Math.PI / 2 + (i * Math.PI / 5);
            double endAngle = Math.PI / 2 + ((i + 1) * Math.PI / 5);
            double startRadius = i % 2 == 0 ? 16 : 16 * 0.4;
            double endRadius = (i + 1) % 2 == 0 ? 16 : 16 * 0.4;

            double startX = Math.Cos(startAngle) * startRadius;
            double startY = Math.Sin(startAngle) * startRadius;
            double endX = Math.Cos(endAngle) * endRadius;
            double endY = Math.Sin(endAngle) * endRadius;

            for (int s = 0; s < steps; s++)
            {
                // t runs from 0 to 0.9 and never reaches 1, so each vertex is emitted once, as the
                // start of the next edge; 10 × 10 = 100 particles.
                double t = (double)s / steps;
                double px = startX + (endX - startX) * t;
                double py = startY + (endY - startY) * t;
                // Star passes its own scale straight through, while the suits use SuitScale.
                AddShapePoint(x, y, px, py, color, projection, random, particles, scale);
            }
        }
    }

    private static void AddCircle(double x, double y, double centerX, double centerY, double radius,
        int count, Color color, ShapeProjection projection, Random random,
        List<FireworkParticle> particles, double scale)
    {
        for (int i = 0; i < count; i++)
        {
            // Spaces count points evenly around a circle of the given radius centred at (centerX,
            // centerY) in shape units.
            double angle = (double)i / count * Math.PI * 2;
            double px = centerX + (Math.Cos(angle) * radius);
            double py = centerY + (Math.Sin(angle) * radius);
            AddShapePoint(x, y, px, py, color, projection, random, particles, scale);
        }
    }

    private static void AddStem(double x, double y, Color color, ShapeProjection projection,
        Random random, List<FireworkParticle> particles, double apexY, double scale)
    {
        double apexX = 0;
        double baseLeftX = -4.5;
        // The triangle's base lies 11 units below the apex and is 9 units wide.
        double baseLeftY = apexY - 11;
        double baseRightX = 4.5;
        double baseRightY = apexY - 11;

        int steps = 18;
        for (int i = 0; i < steps; i++)
        {
            // t steps from 0 to 17/6 by 1/6, so its integer part picks one of the three edges and
            // each edge gets 6 points. For example, i = 7 gives t ≈ 1.167, segment 1 and localT ≈
            // 0.167, so px = −4.5 + 9 × 0.167 = −3 on the base.
            double t = (double)i / steps * 3.0;
            int segment = (int)t;
            double localT = t - segment;
            double px, py;

            if (segment == 0)
            {
                px = apexX + (baseLeftX - apexX) * localT;
                py = apexY + (baseLeftY - apexY) * localT;
            }
            else if (segment == 1)
            {
                px = baseLeftX + (baseRightX - baseLeftX) * localT;
                py = baseLeftY + (baseRightY - baseLeftY) * localT;
            }
            else
            {
                px = baseRightX + (apexX - baseRightX) * localT;
                py = baseRightY + (apexY - baseRightY) * localT;
            }

            AddShapePoint(x, y, px, py, color, projection, random, particles, scale);
        }
    }

    /// <summary>Adds one particle of a shape: the shape point, jittered a little and turned by
    /// the projection, becomes the particle's launch velocity from the burst centre.</summary>
    private static void AddShapePoint(double x, double y, double shapeX, double shapeY,
        Color color, ShapeProjection projection, Random random, List<FireworkParticle> particles,
        double scale = 1)
    {
        double jitteredX = shapeX + (random.NextDouble() - 0.5) * 2 * ShapeJitter;
        double jitteredY = shapeY + (random.NextDouble() - 0.5) * 2 * ShapeJitter;
        projection.Apply(jitteredX, jitteredY, out double projectedX, out double projectedY);
        // Shape y points up while screen y grows downward, the way gravity pushes, so the
        // projected y is negated. Every particle here gets the same gravity and drag, so the
        // figure keeps its form as it grows and falls; each lives 60 to 84 frames.
        particles.Add(new FireworkParticle
        {
            X = x,
            Y = y,
            VelocityX = projectedX * ShapeScale * scale,
            VelocityY = -projectedY * ShapeScale * scale,
            Life = 60 + random.Next(25),
            Color = color,
            GravityScale = 0.7,
            DragScale = 1
        });
    }

    /// <summary>A smiley: a yellow rim, two eye dots and a smile arc.</summary>
    public static void Smiley(double x, double y, Random random, List<FireworkParticle> particles)
    {
        ShapeProjection projection = new(random);
        Color ink = Color.FromRgb(255, 224, 40);

        int count = 84;
        for (int i = 0; i < count; i++)
        {
            double angle = i / (double)count * Math.PI * 2;
            // The rim is a circle of radius 16 drawn with 84 particles.
            AddShapePoint(x, y, Math.Cos(angle) * 16, Math.Sin(angle) * 16, ink, projection,
                random, particles);
        }

        // Two eye dots and one smile arc, all in the same colour as the rim.
        AddDot(x, y, -6, 5.5, ink, projection, random, particles);
        AddDot(x, y, 6, 5.5, ink, projection, random, particles);

        const int arcSteps = 28;
        // The inclusive bound draws both ends of the smile: 29 points sweep from 207° to 333° at
        // radius 9.5, shifted down 1. The lowest point is (0, −10.5) and the ends sit near (±8.46,
        // −5.3), giving 84 + 30 + 29 = 143 particles in all.
        for (int i = 0; i <= arcSteps; i++)
        {
            double t = i / (double)arcSteps;
            double angle = Math.PI * (1.15 + (0.7 * t));

            AddShapePoint(x, y, Math.Cos(angle) * 9.5, Math.Sin(angle) * 9.5 - 1, ink,
                projection, random, particles);
        }
    }

    private static void AddDot(double x, double y, double centerX, double centerY, Color color,
        ShapeProjection projection, Random random, List<FireworkParticle> particles)
    {
        // Each eye is a ring of 15 particles with radius 2.2.
        int count = 15;
        for (int i = 0; i < count; i++)
        {
            double angle = i / (double)count * Math.PI * 2;
            AddShapePoint(x, y, centerX + (Math.Cos(angle) * 2.2),
                centerY + (Math.Sin(angle) * 2.2), color, projection, random, particles);
        }
    }
}
