/*
 * Keeps a canvas-resolution light buffer as three float arrays that sparks add into and that Fade
 * scales down each frame. Present then turns the buffer into a Bgra32 WriteableBitmap and draws
 * it. Callers pass simulation coordinates; Deposit and DepositTrail scale them by the
 * canvas-to-simulation ratio fixed in the constructor, then stamp a round blob from a precomputed
 * kernel or a tapered streak. Fade also decays a flash level that AddFlash raises, and Present
 * draws that level as a white overlay over the stretched bitmap. The pixel buffer is rebuilt only
 * while the dirty flag is set, which the constructor and Fade do.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MystifyScreensaver
{
    /// <summary>
    /// The RGB float accumulation canvas and the bitmap it renders through.
    ///
    /// Sparks and trails add their light into float channels that fade every frame, so long decay
    /// tails and many overlapping sparks accumulate together.
    /// </summary>
    internal sealed class FireworkCanvas
    {
        /// <summary>The largest blob radius that has a precomputed kernel.</summary>
        private const int MaxGlowRadius = 3;

        /// <summary>
        /// Multiplier applied to flashLevel on each Fade. A flash of 1 drops to 0.55, 0.30 and 0.17
        /// over three fades.
        /// </summary>
        private const float FlashDecay = 0.55f;

        private readonly int columns;
        private readonly int rows;
        private readonly double renderScaleX;
        private readonly double renderScaleY;
        private readonly float fadeFactor;
        private readonly float flashBrightness;
        /// <summary>
        /// Raised by AddFlash up to a cap of 2, decayed by Fade, and read by Present.
        /// </summary>
        private float flashLevel;

        private readonly WriteableBitmap bitmap;
        private readonly byte[] pixelBuffer;
        private readonly float[] red;
        private readonly float[] green;
        private readonly float[] blue;
        /// <summary>
        /// blobKernels[r] is a (2r+1)² row-major stamp for radius r.
        /// </summary>
        private readonly float[][] blobKernels;

        /// <summary>
        /// Tells Present whether pixelBuffer must be rebuilt from the float arrays.
        /// </summary>
        private bool dirty;

        public FireworkCanvas(int simColumns, int simRows, int canvasColumns, int canvasRows, double fadeFactor, double flashBrightness)
        {
            columns = canvasColumns;
            rows = canvasRows;
            // Canvas cells per simulation unit on each axis. For example, 640 canvas columns over
            // 320 simulation columns gives 2, so simulation x 10.5 lands at canvas x 21.
            renderScaleX = (double)canvasColumns / simColumns;
            renderScaleY = (double)canvasRows / simRows;
            this.fadeFactor = (float)fadeFactor;
            this.flashBrightness = (float)flashBrightness;

            bitmap = new WriteableBitmap(canvasColumns, canvasRows, 96, 96, PixelFormats.Bgra32, null);
            // Four bytes per pixel. The float arrays hold one value per pixel in the same
            // row-major order, so float index i maps to byte index 4i.
            pixelBuffer = new byte[canvasColumns * canvasRows * 4];
            red = new float[canvasColumns * canvasRows];
            green = new float[canvasColumns * canvasRows];
            blue = new float[canvasColumns * canvasRows];
            blobKernels = BuildBlobKernels();
            dirty = true;
        }

        /// <summary>
        /// Precomputed linear-falloff stamps, one per radius 0..MaxGlowRadius.
        /// </summary>
        private static float[][] BuildBlobKernels()
        {
            float[][] kernels = new float[MaxGlowRadius + 1][];
            for (int radius = 0; radius <= MaxGlowRadius; radius++)
            {
                int side = radius * 2 + 1;
                float[] kernel = new float[side * side];
                for (int yOffset = -radius; yOffset <= radius; yOffset++)
                {
                    for (int xOffset = -radius; xOffset <= radius; xOffset++)
                    {
                        double distance = Math.Sqrt(xOffset * xOffset + yOffset * yOffset);
                        // Strength falls linearly from 1 at the centre to 1/(r+1) at distance r
                        // and is 0 beyond. Radius 1 gives 1 at the centre, 0.5 at the four side
                        // neighbours and 0 at the corners (distance 1.41); radius 0 is a single
                        // cell of 1.
                        double strength = distance > radius ? 0 : 1 - distance / (radius + 1);
                        kernel[(yOffset + radius) * side + (xOffset + radius)] = (float)strength;
                    }
                }
                kernels[radius] = kernel;
            }
            return kernels;
        }

        public void Fade()
        {
            // Partitioner.Create splits 0..length into contiguous ranges and each index falls in
            // exactly one, so no element is written by two workers.
            Parallel.ForEach(Partitioner.Create(0, red.Length), range =>
            {
                for (int i = range.Item1; i < range.Item2; i++)
                {
                    red[i] *= fadeFactor;
                    green[i] *= fadeFactor;
                    blue[i] *= fadeFactor;
                }
            });
            // The flash decays on the same cadence as the pixel fade.
            flashLevel *= FlashDecay;
            dirty = true;
        }

        public void AddFlash(double intensity)
        {
            // Overlapping flashes add up but stop at 2.
            flashLevel = Math.Min(2f, flashLevel + (float)intensity);
        }

        public void Deposit(double simX, double simY, double depositRed, double depositGreen, double depositBlue, int radius)
        {
            // radius must be 0..MaxGlowRadius because DepositBlob indexes blobKernels with it; any
            // other value throws IndexOutOfRangeException.
            DepositBlob(simX * renderScaleX, simY * renderScaleY, depositRed, depositGreen, depositBlue, radius);
        }

        /// <summary>
        /// Deposits a tapered streak from the tail to the head, interpolating width and brightness
        /// along the segment.
        /// </summary>
        public void DepositTrail(
            double tailSimX,
            double tailSimY,
            double headSimX,
            double headSimY,
            double depositRed,
            double depositGreen,
            double depositBlue,
            int radius,
            double tailWidthScale,
            double headWidthScale,
            double tailBrightnessScale,
            double headBrightnessScale)
        {
            double tailX = tailSimX * renderScaleX;
            double tailY = tailSimY * renderScaleY;
            double headX = headSimX * renderScaleX;
            double headY = headSimY * renderScaleY;
            double segmentX = headX - tailX;
            double segmentY = headY - tailY;
            double segmentLengthSquared = segmentX * segmentX + segmentY * segmentY;
            // A zero-length segment gets an inverse of 0, so every cell projects to fraction 0.
            // The streak then becomes a disc around the tail at tail width and brightness.
            double segmentInverseLengthSquared = segmentLengthSquared > 0 ? 1 / segmentLengthSquared : 0;
            double maxRadius = radius * Math.Max(tailWidthScale, headWidthScale);
            // The box around both endpoints is padded by the widest radius plus one cell, then
            // clamped to the canvas. A box fully off the canvas ends with start above end, so the
            // loops skip it.
            int xStart = (int)Math.Floor(Math.Min(tailX, headX) - maxRadius - 1);
            int xEnd = (int)Math.Ceiling(Math.Max(tailX, headX) + maxRadius + 1);
            int yStart = (int)Math.Floor(Math.Min(tailY, headY) - maxRadius - 1);
            int yEnd = (int)Math.Ceiling(Math.Max(tailY, headY) + maxRadius + 1);

            if (xStart < 0)
            {
                xStart = 0;
            }
            if (yStart < 0)
            {
                yStart = 0;
            }
            if (xEnd > columns - 1)
            {
                xEnd = columns - 1;
            }
            if (yEnd > rows - 1)
            {
                yEnd = rows - 1;
            }

            for (int cellY = yStart; cellY <= yEnd; cellY++)
            {
                for (int cellX = xStart; cellX <= xEnd; cellX++)
                {
                    // Projects the cell onto the segment as a fraction from tail (0) to head (1);
                    // for example, tail (0,0), head (4,0) and cell (2,1) give 0.5. Cells past
                    // either end are skipped, and the half-open test also drops cells that project
                    // exactly onto the head.
                    double unclampedFraction = (cellX - tailX) * segmentX * segmentInverseLengthSquared +
                                               (cellY - tailY) * segmentY * segmentInverseLengthSquared;
                    if (unclampedFraction < 0 || unclampedFraction >= 1)
                    {
                        continue;
                    }

                    double sampleX = tailX + segmentX * unclampedFraction;
                    double sampleY = tailY + segmentY * unclampedFraction;
                    double sampleOffsetX = cellX - sampleX;
                    double sampleOffsetY = cellY - sampleY;
                    double sampleDistanceSquared = sampleOffsetX * sampleOffsetX + sampleOffsetY * sampleOffsetY;
                    double sampleWidthScale = tailWidthScale + (headWidthScale - tailWidthScale) * unclampedFraction;
                    double sampleRadius = radius * sampleWidthScale;

                    // Compares squared distances to avoid a square root for cells outside the
                    // local radius. In the example above, cell (2,1) is 1 from its sample point
                    // (2,0).
                    if (sampleDistanceSquared > sampleRadius * sampleRadius)
                    {
                        continue;
                    }

                    double sampleBrightnessScale = tailBrightnessScale + (headBrightnessScale - tailBrightnessScale) * unclampedFraction;
                    double sampleDistance = Math.Sqrt(sampleDistanceSquared);
                    // Same falloff as the blob kernels, 1 - d/(r+1), scaled by the interpolated
                    // brightness.
                    double brightness = 1 - sampleDistance / (sampleRadius + 1);
                    int destinationIndex = cellY * columns + cellX;
                    red[destinationIndex] += (float)(depositRed * sampleBrightnessScale * brightness);
                    green[destinationIndex] += (float)(depositGreen * sampleBrightnessScale * brightness);
                    blue[destinationIndex] += (float)(depositBlue * sampleBrightnessScale * brightness);
                }
            }
        }

        private void DepositBlob(double canvasX, double canvasY, double depositRed, double depositGreen, double depositBlue, int radius)
        {
            // The cast truncates toward zero, so a non-negative position centres the stamp on the
            // cell that contains it.
            int centerX = (int)canvasX;
            int centerY = (int)canvasY;
            float[] kernel = blobKernels[radius];
            int side = radius * 2 + 1;

            for (int yOffset = -radius; yOffset <= radius; yOffset++)
            {
                int cellY = centerY + yOffset;
                // Rows and columns outside the canvas are clipped one cell at a time, so blobs at
                // the border are drawn in part.
                if (cellY < 0 || cellY >= rows)
                {
                    continue;
                }
                int kernelRow = (yOffset + radius) * side;
                int rowStart = cellY * columns;

                for (int xOffset = -radius; xOffset <= radius; xOffset++)
                {
                    int cellX = centerX + xOffset;
                    if (cellX < 0 || cellX >= columns)
                    {
                        continue;
                    }
                    float strength = kernel[kernelRow + xOffset + radius];
                    // Skips the zero corners of the kernel that lie outside the circle.
                    if (strength <= 0)
                    {
                        continue;
                    }

                    int destinationIndex = rowStart + cellX;
                    red[destinationIndex] += (float)(depositRed * strength);
                    green[destinationIndex] += (float)(depositGreen * strength);
                    blue[destinationIndex] += (float)(depositBlue * strength);
                }
            }
        }

        public void Present(DrawingContext drawingContext, Size bounds)
        {
            // Rebuilding runs only while dirty is set by the constructor or Fade; the deposit
            // methods do not set it.
            if (dirty)
            {
                Parallel.ForEach(Partitioner.Create(0, red.Length), range =>
                {
                    for (int i = range.Item1; i < range.Item2; i++)
                    {
                        int destinationIndex = i * 4;
                        // Bgra32 stores blue, green, red, then alpha, and alpha is always fully
                        // opaque.
                        pixelBuffer[destinationIndex] = ToByte(blue[i]);
                        pixelBuffer[destinationIndex + 1] = ToByte(green[i]);
                        pixelBuffer[destinationIndex + 2] = ToByte(red[i]);
                        pixelBuffer[destinationIndex + 3] = 255;
                    }
                });
                // The stride is columns·4 bytes, matching the packed pixelBuffer.
                bitmap.WritePixels(new Int32Rect(0, 0, columns, rows), pixelBuffer, columns * 4, 0);
                dirty = false;
            }

            // The bitmap is stretched to bounds, so each canvas pixel covers bounds.Width /
            // columns units across.
            drawingContext.DrawImage(bitmap, new Rect(0, 0, bounds.Width, bounds.Height));

            double flashAlpha = flashLevel * flashBrightness;
            // The overlay is skipped below 0.004, where the alpha byte would be at most 1
            // (0.004·255 ≈ 1.02). Above 1 the alpha is clamped before conversion.
            if (flashAlpha > 0.004)
            {
                if (flashAlpha > 1)
                {
                    flashAlpha = 1;
                }
                byte alpha = (byte)(flashAlpha * 255);
                // A new brush is made on each call, drawn after the bitmap so it lightens the
                // whole frame.
                drawingContext.DrawRectangle(new SolidColorBrush(Color.FromArgb(alpha, 255, 255, 255)), null, new Rect(0, 0, bounds.Width, bounds.Height));
            }
        }

        private static byte ToByte(double value)
        {
            // Saturates at 255 and truncates fractions, so 254.9 becomes 254 and 300 becomes 255.
            return value > 255 ? (byte)255 : (byte)value;
        }
    }
}
