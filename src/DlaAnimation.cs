/*
 * Displays a wrap-around grid of clusters grown from random walks as a full-screen image.
 * Initialize sizes the grid so its longer side has 1000 cells, then creates the simulation and a
 * Bgra32 bitmap of exactly that size; it must run before Update or Render. Update advances the
 * simulation one step and marks the bitmap stale. Render rebuilds pixels only when stale, then
 * stretches the bitmap over the given bounds.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MystifyScreensaver
{
    internal sealed class DlaAnimation : IAnimation
    {
        /// <summary>
        /// Cells on the longer side of the grid, random walkers per cluster, and dissolve radius as
        /// a multiple of half the shorter side.
        /// </summary>
        private const int TargetMaxCells = 1000;
        private const int WalkerCount = 600;
        private const double DissolveRadiusFraction = 1.2;

        /// <summary>
        /// Background channel values in 0–255, used as-is for empty cells and as the start point
        /// for blending lit ones.
        /// </summary>
        private const double BackgroundRed = 6;
        private const double BackgroundGreen = 6;
        private const double BackgroundBlue = 12;

        private readonly Random random;
        private DlaSimulation simulation;
        private WriteableBitmap bitmap;
        private byte[] pixelBuffer;
        private int columns;
        private int rows;
        private bool bitmapDirty;

        public DlaAnimation(Random random)
        {
            this.random = random;
        }

        public void Initialize(Size bounds)
        {
            ComputeGridSize(bounds);
            simulation = new DlaSimulation(
                columns,
                rows,
                random,
                WalkerCount,
                DissolveRadiusFraction);

            bitmap = new WriteableBitmap(
                columns,
                rows,
                96,
                96,
                PixelFormats.Bgra32,
                null);
            pixelBuffer = new byte[columns * rows * 4];
            bitmapDirty = true;
        }

        /// <summary>
        /// Keeps the cell aspect near that of the screen. For 1920x1080, aspect is 1.777…, so
        /// columns is 1000 and rows is Math.Round(562.5) = 562, since Math.Round sends halves to
        /// the even number.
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

        public void Update(Size bounds)
        {
            simulation.Update();
            bitmapDirty = true;
        }

        public void Render(DrawingContext drawingContext, Size bounds, double interpolation)
        {
            if (bitmapDirty)
            {
                WriteFieldToPixelBuffer();
                // Stride is columns * 4 because each Bgra32 pixel is four bytes and rows are
                // packed with no padding.
                bitmap.WritePixels(
                    new Int32Rect(0, 0, columns, rows),
                    pixelBuffer,
                    columns * 4,
                    0);
                bitmapDirty = false;
            }

            drawingContext.DrawImage(bitmap, new Rect(0, 0, bounds.Width, bounds.Height));
        }

        /// <summary>
        /// Bytes go in blue, green, red, alpha order to match Bgra32; the simulation arrays use the
        /// same cell index, so pixel offset is just index * 4.
        /// </summary>
        private void WriteFieldToPixelBuffer()
        {
            float[] hue = simulation.Hue;
            float[] brightness = simulation.Brightness;
            for (int index = 0; index < brightness.Length; index++)
            {
                int offset = index * 4;
                float level = brightness[index];
                if (level <= 0f)
                {
                    pixelBuffer[offset] = (byte)BackgroundBlue;
                    pixelBuffer[offset + 1] = (byte)BackgroundGreen;
                    pixelBuffer[offset + 2] = (byte)BackgroundRed;
                    pixelBuffer[offset + 3] = 255;
                    continue;
                }

                // The cell's hue at full strength is blended over the background by its
                // brightness, so fading cells sink back into the background.
                Color color = ColorHelper.FromHue(hue[index], 255);
                pixelBuffer[offset] = Blend(BackgroundBlue, color.B, level);
                pixelBuffer[offset + 1] = Blend(BackgroundGreen, color.G, level);
                pixelBuffer[offset + 2] = Blend(BackgroundRed, color.R, level);
                pixelBuffer[offset + 3] = 255;
            }
        }

        /// <summary>
        /// Linear mix from background to foreground: background 12, foreground 200, level 0.5 gives
        /// 12 + 188 * 0.5 = 106. Results above 255 clamp; the cast truncates fractions.
        /// </summary>
        private static byte Blend(double background, byte foreground, float level)
        {
            double value = background + (foreground - background) * level;
            if (value > 255)
            {
                return 255;
            }
            return (byte)value;
        }
    }
}
