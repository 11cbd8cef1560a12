using System;
using System.Windows;
using System.Windows.Media;

namespace MystifyScreensaver
{
    // Bouncing four-cornered shapes with fading trails, one per seed.
    internal sealed class MystifyAnimation : IAnimation
    {
        private readonly Random random;
        private readonly double speedMultiplier;
        private readonly ShapeSeed[] seeds;
        // Shared by all shapes, so shapes that pass through the same colours share pens.
        private readonly PenPool penPool = new PenPool();
        private PolygonShape[] shapes;

        public MystifyAnimation(Random random, double speedMultiplier, ShapeSeed[] seeds)
        {
            this.random = random;
            this.speedMultiplier = speedMultiplier;
            this.seeds = seeds;
        }

        public void Initialize(Size bounds)
        {
            shapes = new PolygonShape[seeds.Length];
            for (int index = 0; index < seeds.Length; index++)
            {
                ShapeSeed seed = seeds[index];
                shapes[index] = new PolygonShape(bounds, random, speedMultiplier, seed.StartHue, seed.HueStepPerStep);
            }
        }

        public void Update(Size bounds)
        {
            foreach (PolygonShape shape in shapes)
            {
                shape.Update(bounds);
            }
        }

        // Interpolation is not used: each shape draws its trail snapshots as they were stored.
        public void Render(DrawingContext drawingContext, Size bounds, double interpolation)
        {
            foreach (PolygonShape shape in shapes)
            {
                shape.Render(drawingContext, penPool);
            }
        }
    }
}
