/*
 * Paints particle trails that follow a drifting angle field onto a low-resolution colour canvas,
 * then stretches that canvas over the bounds. Initialize must run first: it sizes the grid, seeds
 * the noise, and allocates the bitmap, channel arrays and particles. Each Update advances time and
 * the palette blend and dims every cell. It then moves each particle along the angle from three
 * noise octaves and adds its colour along the path. A particle that dies or leaves the grid
 * respawns at a random cell. Render converts the canvas to BGRA bytes only when an Update has run
 * since the last upload.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace MystifyScreensaver
{
    internal sealed class FlowFieldPainterAnimation : IAnimation
    {
        /// <summary>
        /// Number of cells along the longer screen side; the shorter side follows the aspect ratio.
        /// </summary>
        private const int TargetMaxCells = 1600;
        private const int Octaves = 3;
        private const double BaseFrequency = 0.0018;
        private const double Lacunarity = 2.0;
        private const double Gain = 0.5;
        private const double AngleTurns = 1.5;
        private const double TimeStep = 0.01;
        private const double ParticleSpeed = 4.0;
        private const double FadeFactor = 0.965;
        private const int ParticleAreaPerParticle = 380;
        private const int MinimumLife = 120;
        private const int MaximumLife = 360;
        private const int PaletteBlendFrames = 450;
        private const double OctaveSeedOffset = 13.7;

        private static readonly double[] OctaveTimeSpeeds = { 0.6, 1.3, 2.2 };

        private readonly Random random;
        private readonly FlowFieldPalette[] palettes;
        private int currentPaletteIndex;
        private int nextPaletteIndex;
        /// <summary>
        /// Fraction of the way from the current palette to the next; new particle colours are
        /// sampled from this mix.
        /// </summary>
        private double paletteBlend;

        private PerlinNoise noise;
        private System.Windows.Media.Imaging.WriteableBitmap bitmap;
        private byte[] pixelBuffer;
        private double[] canvasRed;
        private double[] canvasGreen;
        private double[] canvasBlue;
        private FlowParticle[] particles;
        private int columns;
        private int rows;
        private double time;
        private bool bitmapDirty;

        public FlowFieldPainterAnimation(Random random, FlowFieldPalette[] palettes, int startPaletteIndex)
        {
            this.random = random;
            this.palettes = palettes;
            this.currentPaletteIndex = startPaletteIndex;
            this.nextPaletteIndex = (startPaletteIndex + 1) % palettes.Length;
            this.paletteBlend = 0.0;
        }

        public void Initialize(Size bounds)
        {
            ComputeGridSize(bounds);
            noise = new PerlinNoise(random);

            bitmap = new System.Windows.Media.Imaging.WriteableBitmap(
                columns,
                rows,
                96.0,
                96.0,
                System.Windows.Media.PixelFormats.Bgra32,
                null);

            pixelBuffer = new byte[columns * rows * 4];
            canvasRed = new double[columns * rows];
            canvasGreen = new double[columns * rows];
            canvasBlue = new double[columns * rows];
            time = 0.0;
            bitmapDirty = true;

            // About one particle per 380 cells, with at least one: a 1600 x 900 grid gets
            // 1,440,000 / 380 = 3789 particles.
            int particleCount = Math.Max(1, (columns * rows) / ParticleAreaPerParticle);
            particles = new FlowParticle[particleCount];
            for (int i = 0; i < particleCount; i++)
            {
                RespawnParticle(ref particles[i]);
            }
        }

        private void ComputeGridSize(Size bounds)
        {
            // Example: 1920 x 1080 has aspect 1.78, so columns = 1600 and rows = round(1600 /
            // 1.78) = 900.
            double aspectRatio = bounds.Width / bounds.Height;
            if (aspectRatio >= 1.0)
            {
                columns = TargetMaxCells;
                rows = Math.Max(1, (int)Math.Round(TargetMaxCells / aspectRatio));
            }
            else
            {
                rows = TargetMaxCells;
                columns = Math.Max(1, (int)Math.Round(TargetMaxCells * aspectRatio));
            }
        }

        public void Update(Size bounds)
        {
            time += TimeStep;

            AdvancePalette();
            FadeCanvas();

            for (int i = 0; i < particles.Length; i++)
            {
                AdvanceParticle(ref particles[i]);
            }

            bitmapDirty = true;
        }

        private void AdvancePalette()
        {
            // Roughly 450 Update calls per blend. Resetting to 0 just as the next palette becomes
            // current keeps sampled colours continuous across the switch.
            paletteBlend += 1.0 / PaletteBlendFrames;
            if (paletteBlend >= 1.0)
            {
                currentPaletteIndex = nextPaletteIndex;
                nextPaletteIndex = (currentPaletteIndex + 1) % palettes.Length;
                paletteBlend = 0.0;
            }
        }

        private void FadeCanvas()
        {
            // A trail halves in about 20 updates (0.965^20 ≈ 0.49) unless more colour lands on it.
            for (int i = 0; i < canvasRed.Length; i++)
            {
                canvasRed[i] *= FadeFactor;
                canvasGreen[i] *= FadeFactor;
                canvasBlue[i] *= FadeFactor;
            }
        }

        private void AdvanceParticle(ref FlowParticle particle)
        {
            double startX = particle.X;
            double startY = particle.Y;

            double angle = FlowAngle(particle.X, particle.Y);
            particle.X += Math.Cos(angle) * ParticleSpeed;
            particle.Y += Math.Sin(angle) * ParticleSpeed;

            particle.RemainingLife -= 1;
            // A respawned particle returns without depositing, so no streak joins its old and new
            // spots. Both ends of any deposited segment have passed this bounds check, so every
            // cell DepositSegment touches lies inside the grid.
            if (particle.RemainingLife <= 0
                || particle.X < 0.0 || particle.X >= columns
                || particle.Y < 0.0 || particle.Y >= rows)
            {
                RespawnParticle(ref particle);
                return;
            }

            DepositSegment(startX, startY, particle);
        }

        private double FlowAngle(double x, double y)
        {
            double angle = 0.0;
            double amplitude = 1.0;
            double frequency = BaseFrequency;
            double amplitudeTotal = 0.0;

            for (int octave = 0; octave < Octaves; octave++)
            {
                // Each octave doubles the spatial frequency, runs through time at its own speed,
                // and is offset by 13.7 per octave on the time axis, so the octaves sample
                // different parts of the noise.
                double noiseValue = noise.Noise(
                    x * frequency,
                    y * frequency,
                    time * OctaveTimeSpeeds[octave] + octave * OctaveSeedOffset);

                angle += noiseValue * amplitude;
                amplitudeTotal += amplitude;
                frequency *= Lacunarity;
                amplitude *= Gain;
            }

            // The octave weights 1, 0.5 and 0.25 are divided by their total of 1.75, which
            // averages the samples; the average is then scaled by 3π radians.
            return (angle / amplitudeTotal) * Math.PI * 2.0 * AngleTurns;
        }

        private void DepositSegment(double previousX, double previousY, FlowParticle particle)
        {
            double deltaX = particle.X - previousX;
            double deltaY = particle.Y - previousY;
            // One sample per cell of travel along the longer axis, with at least one. A move of
            // (3.2, -1.5) gives 4 samples at fractions 0.25, 0.5, 0.75 and 1. The start cell is
            // skipped; for a particle that moved last step, it was that segment's final sample.
            int steps = (int)Math.Ceiling(Math.Max(Math.Abs(deltaX), Math.Abs(deltaY)));
            if (steps < 1)
            {
                steps = 1;
            }

            for (int step = 1; step <= steps; step++)
            {
                double fraction = (double)step / steps;
                int sampleX = (int)(previousX + deltaX * fraction);
                int sampleY = (int)(previousY + deltaY * fraction);
                int index = sampleY * columns + sampleX;

                // Colours add up where trails overlap; ToByte caps the displayed sum at 255.
                canvasRed[index] += particle.DepositRed;
                canvasGreen[index] += particle.DepositGreen;
                canvasBlue[index] += particle.DepositBlue;
            }
        }

        private void RespawnParticle(ref FlowParticle particle)
        {
            particle.X = random.Next(columns);
            particle.Y = random.Next(rows);
            // The upper bound is exclusive, so lifetimes run from 120 to 359 updates.
            particle.RemainingLife = random.Next(MinimumLife, MaximumLife);

            double red;
            double green;
            double blue;
            // The colour stays fixed for the particle's life, so palette changes show only as
            // particles respawn.
            SampleBlendedPalette(random.NextDouble(), out red, out green, out blue);
            particle.DepositRed = red;
            particle.DepositGreen = green;
            particle.DepositBlue = blue;
        }

        private void SampleBlendedPalette(double position, out double red, out double green, out double blue)
        {
            double currentRed;
            double currentGreen;
            double currentBlue;
            palettes[currentPaletteIndex].Sample(position, out currentRed, out currentGreen, out currentBlue);

            double nextRed;
            double nextGreen;
            double nextBlue;
            palettes[nextPaletteIndex].Sample(position, out nextRed, out nextGreen, out nextBlue);

            red = currentRed + (nextRed - currentRed) * paletteBlend;
            green = currentGreen + (nextGreen - currentGreen) * paletteBlend;
            blue = currentBlue + (nextBlue - currentBlue) * paletteBlend;
        }

        public void Render(DrawingContext drawingContext, Size bounds, double interpolation)
        {
            // Skips conversion and upload when no Update has run since the last Render.
            if (bitmapDirty)
            {
                WriteCanvasToPixelBuffer();
                bitmap.WritePixels(
                    new System.Windows.Int32Rect(0, 0, columns, rows),
                    pixelBuffer,
                    columns * 4,
                    0);
                bitmapDirty = false;
            }

            // The grid is stretched over the full bounds: at 1920 x 1080, each of the 1600 x 900
            // cells covers 1.2 pixels per side.
            drawingContext.DrawImage(bitmap, new Rect(0.0, 0.0, bounds.Width, bounds.Height));
        }

        private void WriteCanvasToPixelBuffer()
        {
            for (int i = 0; i < canvasRed.Length; i++)
            {
                int offset = i * 4;
                // Bgra32 byte order is blue, green, red, alpha; alpha is set fully opaque.
                pixelBuffer[offset] = ToByte(canvasBlue[i]);
                pixelBuffer[offset + 1] = ToByte(canvasGreen[i]);
                pixelBuffer[offset + 2] = ToByte(canvasRed[i]);
                pixelBuffer[offset + 3] = 255;
            }
        }

        private static byte ToByte(double value)
        {
            // Values above 255 saturate; smaller values truncate, so 200.9 becomes 200.
            return value > 255.0 ? (byte)255 : (byte)value;
        }
    }
}
