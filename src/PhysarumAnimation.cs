using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MystifyScreensaver
{
    // Slime mold: runs a PhysarumSimulation and draws its trail field as a glowing amber map,
    // one bitmap pixel per cell, stretched over the bounds.
    internal sealed class PhysarumAnimation : IAnimation
    {
        private const int TargetMaxCells = 320;     // longer grid axis, in cells
        /// <summary>
        /// Agents scale with the cell count so the trail density, and with it the colour scale
        /// below, is the same whatever the aspect ratio. One agent per three cells settles to a mean
        /// trail near 9.5, a median near 3 and the top percent near 90.
        /// </summary>
        private const double AgentsPerCell = 1.0 / 3.0;
        private const int FoodSourceCount = 8;
        // Two microsteps per update: on 320x180 with 19,200 agents about 8 ms in Release.
        private const int StepsPerUpdate = 2;
        /// <summary>
        /// Brightness is 1 − e^(−trail / 30), so the median cell shows at 0.1, the top tenth
        /// (trail about 25) at 0.57 and the bodies (90 and up) near 0.95.
        /// </summary>
        private const double TrailScale = 30.0;

        private readonly Random random;
        private PhysarumSimulation simulation;
        private WriteableBitmap bitmap;
        private byte[] pixelBuffer;
        private int columns;
        private int rows;
        private bool bitmapDirty;

        public PhysarumAnimation(Random random)
        {
            this.random = random;
        }

        public void Initialize(Size bounds)
        {
            ComputeGridSize(bounds);
            int agentCount = (int)(columns * rows * AgentsPerCell);
            simulation = new PhysarumSimulation(columns, rows, random, agentCount, FoodSourceCount);
            bitmap = new WriteableBitmap(columns, rows, 96.0, 96.0, PixelFormats.Bgra32, null);
            // Four bytes per cell, matching the Bgra32 format.
            pixelBuffer = new byte[columns * rows * 4];
            bitmapDirty = true;
        }

        /// <summary>
        /// The longer side gets TargetMaxCells cells and the other side keeps the aspect ratio, so
        /// 1920×1080 gives 320×180. Math.Max keeps at least one cell for very thin bounds.
        /// </summary>
        private void ComputeGridSize(Size bounds)
        {
            double aspect = bounds.Width / bounds.Height;
            if (aspect >= 1.0)
            {
                columns = TargetMaxCells;
                rows = Math.Max(1, (int)Math.Round(TargetMaxCells / aspect));
            }
            else
            {
                rows = TargetMaxCells;
                columns = Math.Max(1, (int)Math.Round(TargetMaxCells * aspect));
            }
        }

        /// <summary>
        /// Bounds are ignored here; the grid stays at the size fixed by Initialize.
        /// </summary>
        public void Update(Size bounds)
        {
            for (int step = 0; step < StepsPerUpdate; step++)
            {
                simulation.Step();
            }
            bitmapDirty = true;
        }

        public void Render(DrawingContext drawingContext, Size bounds, double interpolation)
        {
            // Pixels are rebuilt only after an Update; extra Renders between updates reuse the
            // bitmap, and interpolation is not used.
            if (bitmapDirty)
            {
                WriteTrailToPixelBuffer();
                bitmap.WritePixels(new Int32Rect(0, 0, columns, rows), pixelBuffer, columns * 4, 0);
                bitmapDirty = false;
            }
            drawingContext.DrawImage(bitmap, new Rect(0.0, 0.0, bounds.Width, bounds.Height));
        }

        // BGRA byte order. Red rises first, green with the square and blue with the fourth power
        // of brightness, so faint trail is dim brown, veins orange and bodies pale yellow.
        private void WriteTrailToPixelBuffer()
        {
            // Trail swaps arrays on every Step, so it is read fresh here.
            double[] trail = simulation.Trail;
            for (int cellIndex = 0; cellIndex < trail.Length; cellIndex++)
            {
                double level = 1.0 - Math.Exp(-trail[cellIndex] / TrailScale);
                double squared = level * level;

                int offset = cellIndex * 4;
                pixelBuffer[offset] = (byte)(150.0 * squared * squared);             // B
                pixelBuffer[offset + 1] = (byte)(230.0 * squared);                  // G
                pixelBuffer[offset + 2] = (byte)(255.0 * Math.Min(1.0, 1.5 * level)); // R
                pixelBuffer[offset + 3] = 255;                                      // A
            }
        }
    }
}
