/*
 * Animates a closed four-sided outline: each Update moves every corner by its own velocity, clamps
 * it to the bounds and turns its velocity inward on contact, advances the hue, then copies the
 * corner positions and hue into a fixed-size ring of snapshots. Render draws only those snapshots,
 * oldest and faintest first, so nothing appears until at least one Update has run.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace MystifyScreensaver
{
    // A four-cornered shape whose corners bounce independently off the screen edges, drawn
    // together with a fading trail of its recent positions, each in its own hue.
    internal sealed class PolygonShape
    {
        private const int VertexCount = 4;
        private const int TrailLength = 45;
        private const double MinimumSpeed = 2.0;
        private const double MaximumSpeed = 4.5;

        private readonly Point[] positions;
        private readonly Vector[] velocities;
        /// <summary>
        /// Ring of TrailLength snapshots; trailNext is the slot written next and trailFilled counts
        /// valid slots, capped at TrailLength.
        /// </summary>
        private readonly Point[][] trailPositions;
        private readonly float[] trailHues;

        private int trailFilled;
        private int trailNext;
        private readonly float hueStepPerStep;
        private float currentHue;

        public PolygonShape(
            Size bounds, Random random, double speedMultiplier, float startHue, float hueStep)
        {
            positions = new Point[VertexCount];
            velocities = new Vector[VertexCount];
            trailHues = new float[TrailLength];
            trailPositions = new Point[TrailLength][];
            for (int trailSlot = 0; trailSlot < TrailLength; trailSlot++)
            {
                trailPositions[trailSlot] = new Point[VertexCount];
            }
            hueStepPerStep = hueStep;
            currentHue = startHue;

            for (int vertex = 0; vertex < VertexCount; vertex++)
            {
                positions[vertex] = new Point(
                    random.NextDouble() * bounds.Width,
                    random.NextDouble() * bounds.Height);
                velocities[vertex] = new Vector(
                    CreateRandomSpeed(random, speedMultiplier),
                    CreateRandomSpeed(random, speedMultiplier));
            }
        }

        private static double CreateRandomSpeed(Random random, double speedMultiplier)
        {
            // Each axis gets a magnitude in [2, 4.5) times speedMultiplier and an independent
            // random sign.
            double speed = (MinimumSpeed + random.NextDouble() * (MaximumSpeed - MinimumSpeed))
                         * speedMultiplier;
            return random.NextDouble() < 0.5 ? -speed : speed;
        }

        public void Update(Size bounds)
        {
            for (int vertex = 0; vertex < VertexCount; vertex++)
            {
                double x = positions[vertex].X + velocities[vertex].X;
                double y = positions[vertex].Y + velocities[vertex].Y;

                // Clamping to the edge and using Math.Abs rather than negating always points the
                // velocity back inside, so a corner already moving inward when the bounds shrink
                // doesn't get flipped outward again.
                if (x < 0)
                {
                    x = 0;
                    velocities[vertex].X = Math.Abs(velocities[vertex].X);
                }
                else if (x > bounds.Width)
                {
                    x = bounds.Width;
                    velocities[vertex].X = -Math.Abs(velocities[vertex].X);
                }

                if (y < 0)
                {
                    y = 0;
                    velocities[vertex].Y = Math.Abs(velocities[vertex].Y);
                }
                else if (y > bounds.Height)
                {
                    y = bounds.Height;
                    velocities[vertex].Y = -Math.Abs(velocities[vertex].Y);
                }

                positions[vertex] = new Point(x, y);
            }

            // Advanced once per stepping-loop step - the same rate the trail is pushed.
            currentHue = ((currentHue + hueStepPerStep) % 360f + 360f) % 360f;

            Point[] trailSlot = trailPositions[trailNext];
            // Point is a struct, so this copies values; later moves of the corners leave the
            // stored snapshot unchanged.
            Array.Copy(positions, trailSlot, VertexCount);
            trailHues[trailNext] = currentHue;
            trailNext = (trailNext + 1) % TrailLength;
            if (trailFilled < TrailLength)
            {
                trailFilled++;
            }
        }

        public void Render(DrawingContext drawingContext, PenPool penPool)
        {
            // Oldest trail position first and faintest; each newer one is a little more
            // opaque, up to fully opaque at the current position.
            int oldest = trailFilled < TrailLength ? 0 : trailNext;
            for (int frame = 0; frame < trailFilled; frame++)
            {
                int trailIndex = (oldest + frame) % TrailLength;

                int progress = frame + 1;
                // Opacity rises linearly with rank: with 45 snapshots the oldest gets round(255 /
                // 45) = 6 and the newest 255.
                byte opacity = (byte)Math.Round(255.0 * progress / trailFilled);
                Color color = ColorHelper.FromHue(trailHues[trailIndex], opacity);
                Pen pen = penPool.Acquire(color);

                Point[] vertices = trailPositions[trailIndex];
                for (int vertex = 0; vertex < VertexCount; vertex++)
                {
                    Point start = vertices[vertex];
                    // Wrapping the end index back to vertex 0 closes the outline.
                    Point end = vertices[(vertex + 1) % VertexCount];
                    drawingContext.DrawLine(pen, start, end);
                }
            }
        }
    }
}
