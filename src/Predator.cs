/*
 * Moves a ball in a straight line, reflecting it off the bounds inset by Radius so the whole disc
 * stays on screen, and draws it at a point interpolated between its last two positions. Move runs
 * once per step, so the interpolation spans exactly one step.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace MystifyScreensaver
{
    // One independent ball with a soft red radial gradient, bouncing off the screen edges.
    internal sealed class Predator
    {
        /// <summary>
        /// Serves both as the drawn radius and as the inset from each edge in Move.
        /// </summary>
        public const double Radius = 26.0;
        private const double Speed = 5.0;

        private readonly Brush brush;
        private Point position;
        private Point previousPosition;
        private Vector velocity;

        public Predator(Random random, Size bounds)
        {
            position = new Point(bounds.Width * 0.5, bounds.Height * 0.5);
            previousPosition = position;
            // Velocity has magnitude Speed in a random direction; bounces only flip component
            // signs, so it stays 5 per step.
            double angle = random.NextDouble() * Math.PI * 2.0;
            velocity = new Vector(Math.Cos(angle) * Speed, Math.Sin(angle) * Speed);

            Color red = Color.FromRgb(255, 60, 40);
            var gradient = new RadialGradientBrush
            {
                GradientOrigin = new Point(0.5, 0.5),
                Center = new Point(0.5, 0.5),
                RadiusX = 0.5,
                RadiusY = 0.5
            };
            // Opaque red at the centre fades to the same red with zero alpha at the rim; Freeze
            // makes the brush unmodifiable so one instance serves every frame.
            gradient.GradientStops.Add(new GradientStop(red, 0.0));
            gradient.GradientStops.Add(new GradientStop(Color.FromArgb(0, red.R, red.G, red.B), 1.0));
            gradient.Freeze();
            brush = gradient;
        }

        public Point Position
        {
            get { return position; }
        }

        // Drawn between the previous and current position by the interpolation fraction.
        public void Draw(DrawingContext drawingContext, double interpolation)
        {
            // With interpolation 0.5 between (100, 100) and (105, 100) the ball is drawn at
            // (102.5, 100).
            Point drawnPosition = new Point(
                previousPosition.X + (position.X - previousPosition.X) * interpolation,
                previousPosition.Y + (position.Y - previousPosition.Y) * interpolation);
            drawingContext.DrawEllipse(brush, null, drawnPosition, Radius, Radius);
        }

        public void Move(Size bounds)
        {
            // Saved before moving so Draw can interpolate from it.
            previousPosition = position;
            position += velocity;

            if (position.X < Radius)
            {
                position.X = Radius;
                velocity.X = -velocity.X;
            }
            else if (position.X > bounds.Width - Radius)
            {
                position.X = bounds.Width - Radius;
                velocity.X = -velocity.X;
            }

            if (position.Y < Radius)
            {
                position.Y = Radius;
                velocity.Y = -velocity.Y;
            }
            else if (position.Y > bounds.Height - Radius)
            {
                position.Y = bounds.Height - Radius;
                velocity.Y = -velocity.Y;
            }
        }
    }
}
