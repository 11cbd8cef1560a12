using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MystifyScreensaver
{
    // Reaction-diffusion: a GrayScottSimulation grows patterns out of a few seed patches, and its
    // V field is drawn in one random hue, one bitmap pixel per cell, stretched over the bounds.
    internal sealed class GrayScottAnimation : IAnimation
    {
        private const int TargetMaxCells = 320;     // longer grid axis, in cells
        // One step on 320x180 takes about 0.35 ms in Release, so 16 take under 6 ms. Patterns
        // fill the grid in roughly 4,000 to 8,000 steps, 8 to 17 seconds.
        private const int StepsPerUpdate = 16;
        // V peaks near 0.4 to 0.5 in these patterns; from 0.4 up the colour is full.
        private const double VColorScale = 0.4;

        private const double BackgroundRed = 6;
        private const double BackgroundGreen = 6;
        private const double BackgroundBlue = 12;

        /// <summary>
        /// Feed and kill rates, one pair per row, that grow from the seeds with Du = 2 Dv: spots,
        /// stripes, mazes and coral.
        /// </summary>
        private static readonly double[,] FeedKillPairs =
        {
            { 0.025, 0.060 },
            { 0.037, 0.060 },
            { 0.029, 0.057 },
            { 0.0545, 0.062 },
        };

        private readonly Random random;
        private GrayScottSimulation simulation;
        private WriteableBitmap bitmap;
        private byte[] pixelBuffer;
        private int columns;
        private int rows;
        private Color color;
        private bool bitmapDirty;

        public GrayScottAnimation(Random random)
        {
            this.random = random;
        }

        public void Initialize(Size bounds)
        {
            ComputeGridSize(bounds);
            int pair = random.Next(FeedKillPairs.GetLength(0));
            simulation = new GrayScottSimulation(columns, rows, random, FeedKillPairs[pair, 0], FeedKillPairs[pair, 1]);
            color = ColorHelper.FromHue((float)(random.NextDouble() * 360.0), 255);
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
                WriteFieldToPixelBuffer();
                bitmap.WritePixels(new Int32Rect(0, 0, columns, rows), pixelBuffer, columns * 4, 0);
                bitmapDirty = false;
            }
            drawingContext.DrawImage(bitmap, new Rect(0.0, 0.0, bounds.Width, bounds.Height));
        }

        // BGRA byte order. Each cell mixes the background toward the hue by V / 0.4, capped at 1.
        private void WriteFieldToPixelBuffer()
        {
            // V swaps arrays on every Step, so it is read fresh here.
            double[] v = simulation.V;
            for (int cellIndex = 0; cellIndex < v.Length; cellIndex++)
            {
                double level = Math.Min(1.0, v[cellIndex] / VColorScale);

                int offset = cellIndex * 4;
                pixelBuffer[offset] = (byte)(BackgroundBlue + (color.B - BackgroundBlue) * level);
                pixelBuffer[offset + 1] = (byte)(BackgroundGreen + (color.G - BackgroundGreen) * level);
                pixelBuffer[offset + 2] = (byte)(BackgroundRed + (color.R - BackgroundRed) * level);
                pixelBuffer[offset + 3] = 255;
            }
        }
    }
}
