using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MystifyScreensaver
{
    /// <summary>
    /// Renders bouncing metaballs. Each blob drifts, is held inside a margin around the screen, and adds
    /// radius squared over distance squared to a density field. Every blob also carries a temperature
    /// that rises or falls with its height, and the temperature drives its buoyancy. Overlapping blobs
    /// attract or repel each other and are grouped into clumps; a clump grown past a threshold is pushed
    /// apart from its center. The colors come off a hue wheel by density and drift around it over time.
    ///
    /// The field is evaluated on a coarse grid and scaled up to the screen, either on the GPU or on the
    /// CPU into a bitmap.
    /// </summary>
    internal sealed class MetaballsAnimation : IAnimation, IDisposable
    {
        // The cell grid sits close to this many cells at most, whatever the monitor.
        private const int TargetMaxCells = 380;

        /// <summary>
        /// Cost grows with this count: 87,990 pairs per update, and on the CPU about 34 million
        /// blob terms per frame on a 380 by 214 grid.
        /// </summary>
        private const int BlobCount = 420;

        // Density at which a cell is fully colored.
        private const double IsoLevel = 1.0;

        // Width of the density band over which a cell fades from the background to its color.
        private const double EdgeSoftness = 0.6;

        // Degrees the hue wheel turns per update.
        private const double HueDriftPerStep = 0.6;

        // Degrees of hue per unit of density.
        private const double HuePerDensity = 34.0;

        private const double BackgroundBlue = 16.0;
        private const double BackgroundGreen = 8.0;
        private const double BackgroundRed = 8.0;

        private const double AttractStrength = 0.0012;

        private const double RepelStrength = 0.01;

        /// <summary>
        /// Fraction of the closing speed kept, reversed, after two blobs bounce.
        /// </summary>
        private const double CollisionRestitution = 0.15;

        // Fraction of the summed radii below which an overlapping pair repels instead of attracting.
        private const double RestFactor = 0.6;

        /// <summary>
        /// Sideways x kick as a fraction of the repel push.
        /// </summary>
        private const double SideFactor = 0.6;

        /// <summary>
        /// Largest distance, in grid cells, a blob moves per update.
        /// </summary>
        private const double MaxSpeed = 0.6;

        private const double Damping = 0.96;

        private const double Buoyancy = 0.024;

        private const double HeatExchangeRate = 0.0035;

        // A clump of more than this many blobs is pushed apart.
        private const int SplitThreshold = 100;

        private const double SplitPressure = 0.007;

        // Strengthens the attraction between blobs of small clumps: 1 + bonus / size.
        private const double SmallGroupBonus = 4.0;

        // Blobs may wander this fraction of the grid beyond each edge.
        private const double EdgeMarginFraction = 0.14;

        private readonly Random random;
        private WriteableBitmap bitmap;
        private byte[] pixelBuffer;
        private int columns;
        private int rows;
        private double marginX;
        private double marginY;
        private double baseHue;
        private int stepCount;
        private bool bitmapDirty;
        private MetaballsGpuRenderer gpuRenderer;
        private bool useGpu;

        // Sums every blob's contribution at each grid cell and maps the density to a color.
        private void WriteFieldToPixelBuffer()
        {
            // Hue drift in degrees grows by 0.6 per update, so the wheel turns once every 600
            // updates.
            double drift = stepCount * HueDriftPerStep;
            int pixel = 0;
            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    double density = 0.0;
                    for (int ball = 0; ball < BlobCount; ball++)
                    {
                        double dx = column - blobX[ball];
                        double dy = row - blobY[ball];

                        // The +1 keeps the sum finite on a blob's own cell and caps one blob's
                        // peak at its radius squared. With radius 4 that is 16 at the center and
                        // 16/10 = 1.6 three cells away.
                        density += blobRadiusSquared[ball] / (dx * dx + dy * dy + 1.0);
                    }

                    // Bgra32 stores four bytes per pixel in blue, green, red, alpha order.
                    int offset = pixel * 4;

                    // Maps density 0.4 to 0 and 1.0 to 1. A density of 0.7 gives 0.5, half way
                    // from the background to the fill color.
                    double level = (density - (IsoLevel - EdgeSoftness)) / EdgeSoftness;

                    if (level <= 0.0)
                    {
                        pixelBuffer[offset] = (byte)BackgroundBlue;
                        pixelBuffer[offset + 1] = (byte)BackgroundGreen;
                        pixelBuffer[offset + 2] = (byte)BackgroundRed;
                        pixelBuffer[offset + 3] = 255;
                        pixel++;
                        continue;
                    }

                    if (level > 1.0)
                        level = 1.0;

                    // Limits the hue offset from density to 4 × 34 = 136 degrees.
                    double cappedDensity = density < 4.0 ? density : 4.0;
                    Color fill = ColorHelper.FromHue((float)Mod360(baseHue + drift + cappedDensity * HuePerDensity), 255);
                    pixelBuffer[offset] = Blend(BackgroundBlue, fill.B, level);
                    pixelBuffer[offset + 1] = Blend(BackgroundGreen, fill.G, level);
                    pixelBuffer[offset + 2] = Blend(BackgroundRed, fill.R, level);
                    pixelBuffer[offset + 3] = 255;
                    pixel++;
                }
            }
        }

        private static byte Blend(double background, byte foreground, double level)
        {
            double value = background + (foreground - background) * level;
            return value > 255 ? (byte)255 : (byte)value;
        }

        private static double Mod360(double value)
        {
            // The remainder keeps the sign of the dividend, so -30 becomes 330.
            value %= 360.0;
            return value < 0 ? value + 360.0 : value;
        }

        private readonly double[] blobX = new double[BlobCount];
        private readonly double[] blobY = new double[BlobCount];
        private readonly double[] blobVelocityX = new double[BlobCount];
        private readonly double[] blobVelocityY = new double[BlobCount];
        private readonly double[] blobRadius = new double[BlobCount];
        private readonly double[] blobRadiusSquared = new double[BlobCount];
        private readonly double[] blobTemperature = new double[BlobCount];
        private readonly double[] blobBuoyancyFactor = new double[BlobCount];
        private readonly int[] clumpParent = new int[BlobCount];
        private readonly int[] clumpSize = new int[BlobCount];
        private readonly int[] clumpSizePerBall = new int[BlobCount];
        private readonly double[] clumpCenterX = new double[BlobCount];
        private readonly double[] clumpCenterY = new double[BlobCount];

        public MetaballsAnimation(Random random)
        {
            this.random = random;
        }

        public void Initialize(Size bounds)
        {
            ComputeGridSize(bounds);

            baseHue = random.NextDouble() * 360.0;
            stepCount = 0;

            InitializeBlobs();

            // At least one pixel each way, so tiny bounds never yield an empty target.
            int pixelWidth = Math.Max(1, (int)Math.Round(bounds.Width));
            int pixelHeight = Math.Max(1, (int)Math.Round(bounds.Height));

            gpuRenderer = new MetaballsGpuRenderer();
            // When GPU setup fails the renderer is released and the CPU path keeps a grid-sized
            // bitmap instead.
            useGpu = gpuRenderer.TryInitialize(pixelWidth, pixelHeight, columns, rows);

            if (!useGpu)
            {
                gpuRenderer.Dispose();
                gpuRenderer = null;

                // One pixel per grid cell; Render stretches it to the full bounds.
                bitmap = new WriteableBitmap(columns, rows, 96.0, 96.0, PixelFormats.Bgra32, null);
                pixelBuffer = new byte[columns * rows * 4];
            }

            bitmapDirty = true;
        }

        private void InitializeBlobs()
        {
            double reference = Math.Min(columns, rows);

            for (int index = 0; index < BlobCount; index++)
            {
                blobX[index] = -marginX + random.NextDouble() * (columns + 2.0 * marginX);
                blobY[index] = -marginY + random.NextDouble() * (rows + 2.0 * marginY);
                // Each starting velocity component lies in [-0.06, 0.06).
                blobVelocityX[index] = (random.NextDouble() - 0.5) * 0.12;
                blobVelocityY[index] = (random.NextDouble() - 0.5) * 0.12;
                blobTemperature[index] = random.NextDouble();
                blobBuoyancyFactor[index] = 0.5 + random.NextDouble();
                // Starting at 1 keeps the first update's small-clump bonus from dividing by zero,
                // since sizes are only tallied after contact forces have run.
                clumpSizePerBall[index] = 1;

                // Each blob's radius is a random fraction of the grid's shorter side.
                double scale = 0.011025 + random.NextDouble() * 0.01225;
                // The scale lies in [0.011025, 0.023275), so with a shorter side of 214 a radius
                // runs from about 2.4 to 5.0 cells.
                double radius = reference * scale;
                blobRadius[index] = radius;
                blobRadiusSquared[index] = radius * radius;
            }
        }

        private void ComputeGridSize(Size bounds)
        {
            double aspect = bounds.Width / bounds.Height;

            if (aspect >= 1.0)
            {
                columns = TargetMaxCells;
                // The longer side gets TargetMaxCells, so 1920 by 1080 gives 380 columns and 214
                // rows.
                rows = Math.Max(1, (int)Math.Round(TargetMaxCells / aspect));
            }
            else
            {
                rows = TargetMaxCells;
                columns = Math.Max(1, (int)Math.Round(TargetMaxCells * aspect));
            }

            // On that grid the margin is 53.2 cells across and about 30 cells down.
            marginX = columns * EdgeMarginFraction;
            marginY = rows * EdgeMarginFraction;
        }

        public void Update(Size bounds)
        {
            // Order matters. Contact forces read each blob's clump size from the previous update,
            // the fresh metrics feed the split pressure in IntegrateBlob, and no blob moves until
            // every pair force is in.
            ResetClumps();
            ApplyContactForces();
            ComputeClumpMetrics();

            for (int index = 0; index < BlobCount; index++)
            {
                IntegrateBlob(index);
            }

            stepCount++;
            // Render may run more often than Update, and the CPU bitmap is rebuilt only after a
            // step.
            bitmapDirty = true;
        }

        public void Render(DrawingContext drawingContext, Size bounds, double interpolation)
        {
            if (useGpu)
            {
                double drift = stepCount * HueDriftPerStep;

                gpuRenderer.RenderFrame(blobX, blobY, blobRadiusSquared, BlobCount, IsoLevel, EdgeSoftness,
                    baseHue, HuePerDensity, drift, BackgroundRed / 255.0, BackgroundGreen / 255.0, BackgroundBlue / 255.0);
                drawingContext.DrawImage(gpuRenderer.Image, new Rect(0, 0, bounds.Width, bounds.Height));
                return;
            }

            if (bitmapDirty)
            {
                WriteFieldToPixelBuffer();
                bitmap.WritePixels(new Int32Rect(0, 0, columns, rows), pixelBuffer, columns * 4, 0);
                bitmapDirty = false;
            }

            drawingContext.DrawImage(bitmap, new Rect(0, 0, bounds.Width, bounds.Height));
        }

        public void Dispose()
        {
            gpuRenderer?.Dispose();
            gpuRenderer = null;
        }

        // Every overlapping pair joins one clump, bounces apart along the contact normal when
        // approaching, and then either repels when closer than the rest distance or attracts
        // toward it, more strongly for blobs in small clumps.
        private void ApplyContactForces()
        {
            for (int first = 0; first < BlobCount; first++)
            {
                double firstX = blobX[first];
                double firstY = blobY[first];

                for (int second = first + 1; second < BlobCount; second++)
                {
                    double deltaX = blobX[second] - firstX;
                    double deltaY = blobY[second] - firstY;
                    double distanceSquared = deltaX * deltaX + deltaY * deltaY;

                    // Nearly coincident pairs are skipped so the normal stays defined.
                    if (distanceSquared >= 1.0 && distanceSquared < (blobRadius[first] + blobRadius[second])
                                                                  * (blobRadius[first] + blobRadius[second]))
                    {
                        Union(first, second);

                        // distanceSquared is at least 1 here, so distance is at least 1 and the
                        // normal never divides by zero.
                        double distance = Math.Sqrt(distanceSquared);
                        double normalX = deltaX / distance;
                        double normalY = deltaY / distance;
                        // Rest distance is 60% of the summed radii: blobs with radii 3 and 4 touch
                        // below 7 and repel below 4.2.
                        double restDistance = (blobRadius[first] + blobRadius[second]) * RestFactor;

                        double relativeVelocityX = blobVelocityX[second] - blobVelocityX[first];
                        double relativeVelocityY = blobVelocityY[second] - blobVelocityY[first];
                        double approach = relativeVelocityX * normalX + relativeVelocityY * normalY;

                        if (approach < 0.0)
                        {
                            // Each blob takes half the impulse, as if both had equal mass. The
                            // closing speed along the normal turns into 15% of itself going apart,
                            // so an approach of -0.2 becomes 0.03.
                            double along = -(1.0 + CollisionRestitution) * approach * 0.5;
                            double impulseX = along * normalX;
                            double impulseY = along * normalY;

                            blobVelocityX[first] -= impulseX;
                            blobVelocityY[first] -= impulseY;
                            blobVelocityX[second] += impulseX;
                            blobVelocityY[second] += impulseY;
                        }

                        if (distance < restDistance)
                        {
                            double push = RepelStrength * (restDistance - distance);
                            // The sideways part acts only on x and always pushes the right-hand
                            // blob further right, so even a vertically stacked pair with deltaX of
                            // 0 slides apart.
                            double across = deltaX >= 0.0 ? 1.0 : -1.0;
                            double impulseX = normalX * push + across * push * SideFactor;
                            double impulseY = normalY * push;

                            blobVelocityX[first] -= impulseX;
                            blobVelocityY[first] -= impulseY;
                            blobVelocityX[second] += impulseX;
                            blobVelocityY[second] += impulseY;
                        }
                        else
                        {
                            // The larger of the two clumps, as counted in the previous update,
                            // decides the bonus.
                            int largerClumpSize = Math.Max(clumpSizePerBall[first], clumpSizePerBall[second]);
                            // Size 1 gives 5 times the base pull, size 4 gives 2 times, and size
                            // 100 gives 1.04 times.
                            double bonus = 1.0 + SmallGroupBonus / largerClumpSize;
                            double pull = AttractStrength * bonus * (distance - restDistance);

                            blobVelocityX[first] += normalX * pull;
                            blobVelocityY[first] += normalY * pull;
                            blobVelocityX[second] -= normalX * pull;
                            blobVelocityY[second] -= normalY * pull;
                        }
                    }
                }
            }
        }

        // Each update starts the tally over from every blob standing on its own.
        private void ResetClumps()
        {
            for (int index = 0; index < BlobCount; index++)
            {
                clumpParent[index] = index;
            }
        }

        private int FindRoot(int index)
        {
            while (clumpParent[index] != index)
            {
                // Path halving.
                clumpParent[index] = clumpParent[clumpParent[index]];
                index = clumpParent[index];
            }

            return index;
        }

        private void Union(int first, int second)
        {
            int firstRoot = FindRoot(first);
            int secondRoot = FindRoot(second);

            if (firstRoot != secondRoot)
            {
                // No ranking by size; path halving in FindRoot shortens the chains as they are
                // walked.
                clumpParent[secondRoot] = firstRoot;
            }
        }

        // Counts and summed positions for each clump, keyed by its root, and each blob's clump size.
        private void ComputeClumpMetrics()
        {
            for (int index = 0; index < BlobCount; index++)
            {
                clumpSize[index] = 0;
                clumpCenterX[index] = 0.0;
                clumpCenterY[index] = 0.0;
            }

            for (int index = 0; index < BlobCount; index++)
            {
                int root = FindRoot(index);
                clumpSize[root]++;
                clumpCenterX[root] += blobX[index];
                clumpCenterY[root] += blobY[index];
            }

            for (int index = 0; index < BlobCount; index++)
            {
                // Kept per blob because the next update resets clumpParent before its contact
                // forces read these sizes.
                clumpSizePerBall[index] = clumpSize[FindRoot(index)];
            }
        }

        private void ApplyClumpPressure(int index)
        {
            int root = FindRoot(index);
            int size = clumpSize[root];

            if (size <= SplitThreshold)
            {
                return;
            }

            double centerX = clumpCenterX[root] / size;
            double centerY = clumpCenterY[root] / size;
            double deltaX = blobX[index] - centerX;
            double deltaY = blobY[index] - centerY;
            double distance = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
            // Grows with the excess over the threshold: a clump of 130 pushes each blob outward by
            // 0.21 per update.
            double push = SplitPressure * (size - SplitThreshold);

            // A blob at the center has no outward direction, so it is kicked in a random one
            // instead of dividing by a near-zero distance.
            if (distance < 0.001)
            {
                double angle = random.NextDouble() * Math.PI * 2.0;
                blobVelocityX[index] += Math.Cos(angle) * push;
                blobVelocityY[index] += Math.Sin(angle) * push;
                return;
            }

            blobVelocityX[index] += deltaX / distance * push;
            blobVelocityY[index] += deltaY / distance * push;
        }

        private void IntegrateBlob(int index)
        {
            ApplyClumpPressure(index);

            // Blobs warm up low on the screen and cool down high on it; warm blobs rise, cool ones sink.
            double height = blobY[index] / rows;
            // Y grows downward, so a height above 0.5 is the lower half and warms the blob. With
            // the margin, height runs from -0.14 to 1.14, and at 0.8 the temperature gains 0.00105
            // per update.
            blobTemperature[index] += HeatExchangeRate * (height - 0.5);

            if (blobTemperature[index] > 1.0)
            {
                blobTemperature[index] = 1.0;
            }
            else if (blobTemperature[index] < 0.0)
            {
                blobTemperature[index] = 0.0;
            }

            // Subtracting moves the blob up. A blob at temperature 1 with factor 1 gains 0.012 of
            // upward speed per update.
            blobVelocityY[index] -= Buoyancy * blobBuoyancyFactor[index] * (blobTemperature[index] - 0.5);

            // Removes 4% of the speed each update before the move.
            blobVelocityX[index] *= Damping;
            blobVelocityY[index] *= Damping;

            // Clamped before the move, so a blob travels at most MaxSpeed per update however hard
            // its contacts pushed it. The edge stops below only lower the speed, so every update
            // also starts at or below MaxSpeed.
            ClampSpeed(index);

            blobX[index] += blobVelocityX[index];
            blobY[index] += blobVelocityY[index];

            // Keep the blob within the margin around the grid and stop its outward motion there.
            if (blobX[index] < -marginX)
            {
                blobX[index] = -marginX;
                if (blobVelocityX[index] < 0.0)
                {
                    blobVelocityX[index] = 0.0;
                }
            }
            else if (blobX[index] > columns + marginX)
            {
                blobX[index] = columns + marginX;
                if (blobVelocityX[index] > 0.0)
                {
                    blobVelocityX[index] = 0.0;
                }
            }

            if (blobY[index] < -marginY)
            {
                blobY[index] = -marginY;
                if (blobVelocityY[index] < 0.0)
                {
                    blobVelocityY[index] = 0.0;
                }
            }
            else if (blobY[index] > rows + marginY)
            {
                blobY[index] = rows + marginY;
                if (blobVelocityY[index] > 0.0)
                {
                    blobVelocityY[index] = 0.0;
                }
            }
        }

        private void ClampSpeed(int index)
        {
            double speedSquared = blobVelocityX[index] * blobVelocityX[index]
                            + blobVelocityY[index] * blobVelocityY[index];

            if (speedSquared > MaxSpeed * MaxSpeed)
            {
                double scale = MaxSpeed / Math.Sqrt(speedSquared);
                blobVelocityX[index] *= scale;
                blobVelocityY[index] *= scale;
            }
        }
    }
}
