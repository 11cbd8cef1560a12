/*
 * Simulates ripples on a small grid and stretches the result over the window. WavePondAnimation
 * builds a WaveRippleSimulation in Initialize, so Initialize must run before Update or Render.
 * Each Update may drop a cosine-shaped bump at a random cell, then advances the wave equation
 * twice and flags the bitmap as stale. Render turns the height field into BGRA pixels only when
 * the flag is set, uploads them, and draws the bitmap scaled to the bounds.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MystifyScreensaver
{
    // Rain-on-a-pond ripples: random drops feed a damped wave simulation whose height field is drawn as a colour map.
    internal sealed class WavePondAnimation : IAnimation
    {
        /// <summary>
        /// Cost depends only on the cell count, not the window resolution, because the bitmap is
        /// stretched to fill the window.
        /// </summary>
        private const int TargetMaxCells = 360;     // longer grid axis, in cells
        private const int IterationsPerStep = 2;    // simulation steps per update
        /// <summary>
        /// With two steps per update, heights shrink by about 0.984 each update. After 100 updates,
        /// 0.992^200 leaves about 0.20 of the original height.
        /// </summary>
        private const double DampingPerStep = 0.992; // slow decay per simulation step so ripples fade out gradually
        /// <summary>
        /// Heights of -0.5, 0 and +0.5 map to the darkest, middle and palest colours. Anything
        /// beyond that range is clamped.
        /// </summary>
        private const double HeightColorScale = 0.5; // colour saturates at ±0.5

        // Frame pacing and drop generation
        private const int MinimumFramesBetweenDrops = 30;
        /// <summary>
        /// Random.Next excludes its upper bound, so the gap between drops is 30 to 89 frames.
        /// </summary>
        private const int MaximumFramesBetweenDrops = 90;
        private const int MinimumDropRadius = 2;
        private const int MaximumDropRadius = 4;
        private const double MinimumDropAmplitude = 0.6;
        private const double MaximumDropAmplitude = 1.2;

        private readonly Random random;
        private WaveRippleSimulation simulation;
        private WriteableBitmap bitmap;
        private byte[] pixelBuffer;
        private int columns;
        private int rows;
        /// <summary>
        /// Starting at zero makes the first Update decrement to -1 and drop immediately.
        /// </summary>
        private int framesUntilNextDrop;
        /// <summary>
        /// Render can run several times per update; this flag avoids rebuilding and re-uploading
        /// pixels that haven't changed.
        /// </summary>
        private bool bitmapDirty;

        public WavePondAnimation(Random random)
        {
            this.random = random;
        }

        public void Initialize(Size bounds)
        {
            // This must come before the simulation and buffers are created, because it sets
            // columns and rows.
            ComputeGridSize(bounds);
            simulation = new WaveRippleSimulation(columns, rows, random, DampingPerStep);
            bitmap = new WriteableBitmap(columns, rows, 96.0, 96.0, PixelFormats.Bgra32, null);
            // Four bytes per cell match the Bgra32 bitmap format.
            pixelBuffer = new byte[columns * rows * 4];
            framesUntilNextDrop = 0;
            bitmapDirty = true;
        }

        // Long axis -> 360 cells; short axis scaled to approximately preserve window aspect.
        private void ComputeGridSize(Size bounds)
        {
            // For example, a 1280×1024 window has an aspect of 1.25, giving 360 columns and 288
            // rows.
            double aspect = bounds.Width / bounds.Height;
            if (aspect >= 1.0)
            {
                columns = TargetMaxCells;
                // The Max(1) keeps at least one row on a very wide window.
                rows = Math.Max(1, (int)Math.Round(TargetMaxCells / aspect));
            }
            else
            {
                rows = TargetMaxCells;
                // For example, a 768×1024 window has an aspect of 0.75, giving 270 columns.
                columns = Math.Max(1, (int)Math.Round(TargetMaxCells * aspect));
            }
        }

        public void Update(Size bounds)
        {
            framesUntilNextDrop--;
            if (framesUntilNextDrop <= 0)
            {
                SpawnDrop();
                framesUntilNextDrop = random.Next(MinimumFramesBetweenDrops, MaximumFramesBetweenDrops);
            }

            // Two steps per update let ripples spread twice as far per frame.
            for (int iteration = 0; iteration < IterationsPerStep; iteration++)
            {
                simulation.Step();
            }
            bitmapDirty = true;
        }

        private void SpawnDrop()
        {
            // The +1 lets the radius reach 4, because the upper bound is exclusive.
            int radius = random.Next(MinimumDropRadius, MaximumDropRadius + 1);
            double amplitude = MinimumDropAmplitude + random.NextDouble() * (MaximumDropAmplitude - MinimumDropAmplitude);
            simulation.AddRandomDrop(radius, amplitude);
        }

        public void Render(DrawingContext drawingContext, Size bounds, double interpolation)
        {
            if (bitmapDirty)
            {
                WriteFieldToPixelBuffer();
                // The stride is one row of BGRA pixels: columns × 4 bytes.
                bitmap.WritePixels(new Int32Rect(0, 0, columns, rows), pixelBuffer, columns * 4, 0);
                bitmapDirty = false;
            }
            // The interpolation argument is unused here; the bitmap is simply stretched to the
            // full bounds.
            drawingContext.DrawImage(bitmap, new Rect(0.0, 0.0, bounds.Width, bounds.Height));
        }

        // BGRA byte order: B,G,R,A. Dark blue -> pale cyan colour map from the height field.
        private void WriteFieldToPixelBuffer()
        {
            // This fetches the array on every call, since Step swaps which array HeightField
            // returns.
            double[] height = simulation.HeightField;
            for (int cellIndex = 0; cellIndex < height.Length; cellIndex++)
            {
                // For example, a height of 0.25 gives 0.25 / 0.5 × 0.5 + 0.5 = 0.75.
                double fraction = height[cellIndex] / HeightColorScale * 0.5 + 0.5;
                if (fraction < 0.0) fraction = 0.0;
                else if (fraction > 1.0) fraction = 1.0;

                int offset = cellIndex * 4;
                // A fraction of 0 gives dark blue (R10, G25, B70); a fraction of 1 gives (R200,
                // G245, B255). The cast truncates, so a fraction of 0.75 gives B = 208.
                pixelBuffer[offset] = (byte)(70.0 + fraction * (255.0 - 70.0));    // B
                pixelBuffer[offset + 1] = (byte)(25.0 + fraction * (245.0 - 25.0)); // G
                pixelBuffer[offset + 2] = (byte)(10.0 + fraction * (200.0 - 10.0)); // R
                pixelBuffer[offset + 3] = 255;                                    // A
            }
        }
    }

    // FDTD ripple-physics buffers and impulse/step operations.
    internal sealed class WaveRippleSimulation
    {
        private readonly int columns;
        private readonly int rows;
        private readonly Random random;
        private readonly double damping;
        private double[] current;
        /// <summary>
        /// The previous buffer holds the heights from one step back. Step overwrites it with the
        /// next heights and then swaps the two arrays.
        /// </summary>
        private double[] previous;

        public WaveRippleSimulation(int columns, int rows, Random random, double damping)
        {
            this.columns = columns;
            this.rows = rows;
            this.random = random;
            this.damping = damping;
            this.current = new double[columns * rows];
            this.previous = new double[columns * rows];
        }

        public int Columns { get { return columns; } }
        public int Rows { get { return rows; } }
        /// <summary>
        /// This returns the live array, which changes identity after every Step, so callers should
        /// not hold on to it across steps.
        /// </summary>
        public double[] HeightField { get { return current; } }

        public void AddRandomDrop(int radius, double amplitude)
        {
            // The centre can be any cell; AddDrop discards the parts that land on border cells.
            AddDrop(random.Next(columns), random.Next(rows), radius, amplitude);
        }

        // Cosine-shaped impulse spread equally into current and previous buffers.
        public void AddDrop(int centerX, int centerY, int radius, double amplitude)
        {
            for (int offsetY = -radius; offsetY <= radius; offsetY++)
            {
                for (int offsetX = -radius; offsetX <= radius; offsetX++)
                {
                    int x = centerX + offsetX;
                    int y = centerY + offsetY;
                    // Skipping border cells keeps the perimeter at zero. Step never writes the
                    // perimeter, so it acts as a fixed boundary.
                    if (x <= 0 || x >= columns - 1 || y <= 0 || y >= rows - 1)
                    {
                        continue;
                    }
                    double distance = Math.Sqrt(offsetX * offsetX + offsetY * offsetY);
                    // This clips the square loop to a disk.
                    if (distance > radius)
                    {
                        continue;
                    }
                    // The falloff is 1 at the centre and cos(π/2) = 0 at the edge. For example,
                    // with radius 4, a cell at distance 2 gets about 0.707 of the amplitude.
                    double falloff = Math.Cos(distance / radius * (Math.PI / 2.0));
                    double contribution = amplitude * falloff;
                    int index = y * columns + x;
                    current[index] += contribution;
                    // Adding the same value to both buffers makes the bump start at rest rather
                    // than already moving.
                    previous[index] += contribution;
                }
            }
        }

        // Standard FDTD wave step with damping, written into the previous buffer, then a buffer swap (no per-step array allocation).
        public void Step()
        {
            // Only interior cells are updated, so every neighbour index stays in range.
            for (int y = 1; y < rows - 1; y++)
            {
                int row = y * columns;
                int rowAbove = row - columns;
                int rowBelow = row + columns;
                for (int x = 1; x < columns - 1; x++)
                {
                    int index = row + x;
                    // For example, if all four neighbours are 0.5 and the previous height is 0,
                    // the new height is 2 / 2 - 0 = 1.0 before damping.
                    double neighborAverage = (current[index - 1] + current[index + 1]
                                            + current[rowAbove + x] + current[rowBelow + x]) / 2.0
                                           - previous[index];
                    // Writing in place is sound because previous[index] is read only at this same
                    // cell, just before it is overwritten, and current is never changed here.
                    previous[index] = neighborAverage * damping;
                }
            }
            // Swap buffers - no allocation, perimeter stays at zero.
            double[] swap = current;
            // After the swap, the new heights become current and the old current becomes previous
            // for the next step.
            current = previous;
            previous = swap;
        }
    }
}
