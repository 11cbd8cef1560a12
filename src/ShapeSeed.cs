using System;

namespace MystifyScreensaver
{
    // One shape's starting hue + signed hue-change-per-step.
    internal readonly struct ShapeSeed
    {
        public ShapeSeed(float startHue, float hueStepPerStep)
        {
            StartHue = startHue;
            HueStepPerStep = hueStepPerStep;
        }

        public readonly float StartHue;
        public readonly float HueStepPerStep;
    }

    // Spreads `count` shapes evenly around the hue wheel, each with a random hue direction.
    internal static class ShapeSeedFactory
    {
        // Smaller step → slower hue change; larger step → faster hue change.
        private const float MinimumHueStep = 0.4f;
        private const float MaximumHueStep = 1.4f;

        // Per-shape hue jitter, as a fraction of the per-shape spacing. Smaller → more even spread; larger → more variety.
        private const double JitterFractionOfSpacing = 0.25;

        public static ShapeSeed[] CreateSeparatedSeeds(int count, System.Random random)
        {
            ShapeSeed[] seeds = new ShapeSeed[count];
            double baseStartHueDegrees = random.NextDouble() * 360.0;
            // With 4 shapes, spacing is 90 degrees and jitter is ±22.5, so neighbouring hues stay
            // at least 45 degrees apart.
            double spacingDegrees = 360.0 / count;
            double jitterMagnitudeDegrees = spacingDegrees * JitterFractionOfSpacing;

            for (int index = 0; index < count; index++)
            {
                double jitterDegrees = (random.NextDouble() * 2.0 - 1.0) * jitterMagnitudeDegrees;
                // C# % keeps the sign of the left side, so -10 % 360 is -10. Adding 360 and taking
                // % again gives 350, keeping every hue in [0, 360).
                double startHueDegrees = ((baseStartHueDegrees + index * spacingDegrees + jitterDegrees) % 360.0 + 360.0) % 360.0;

                // The step size lies in [0.4, 1.4) degrees per step.
                float hueStepMagnitude = MinimumHueStep + (float)random.NextDouble() * (MaximumHueStep - MinimumHueStep);
                // Each direction has equal odds, so shapes drift both ways round the wheel.
                float hueStepPerStep = random.NextDouble() < 0.5 ? -hueStepMagnitude : hueStepMagnitude;

                seeds[index] = new ShapeSeed((float)startHueDegrees, hueStepPerStep);
            }
            return seeds;
        }
    }
}
