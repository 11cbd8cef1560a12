/*
 * Draws a moving colour field: Update only advances a time value, and Render evaluates four summed
 * sine waves at each cell of a small grid for that time, maps each value to a hue and a
 * brightness, writes the result into a BGRA byte buffer, copies it into a bitmap and stretches it
 * over the bounds. Initialize must run before Render, since it sizes the grid and creates the
 * bitmap and buffer.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MystifyScreensaver
{
    // Classic plasma: a low-resolution heat field of summed sine waves, rendered to a bitmap
    // and drawn stretched over the whole screen. The field uses its own time (advancing by
    // TimePerStep per stepping-loop step), so it interpolates like anything else in the loop.
    internal sealed class PlasmaAnimation : IAnimation
    {
        private const int TargetMaxCells = 260;
        /// <summary>
        /// Render adds up to one more of this, scaled by the interpolation fraction, to draw the
        /// field between two steps.
        /// </summary>
        private const double TimePerStep = 0.0125;
        private const double HueScale = 42.0;
        // How far the whole palette shifts, in degrees, per stepping-loop step (on top of the
        // field's own time-varying phase). Wrapped into [0, 360) at use.
        private const double HueDriftPerStep = 0.2;

        private readonly Random random;

        private WriteableBitmap bitmap;
        private byte[] pixelBuffer;
        private int columns;
        private int rows;
        private double time;
        private double phaseOffset;

        public PlasmaAnimation(Random random)
        {
            this.random = random;
        }

        public void Initialize(Size bounds)
        {
            ComputeGridSize(bounds);
            bitmap = new WriteableBitmap(columns, rows, 96.0, 96.0, PixelFormats.Bgra32, null);
            pixelBuffer = new byte[columns * rows * 4];
            phaseOffset = random.NextDouble() * Math.PI * 2.0;
            // Starting at the random phase puts separate instances at different points of the
            // pattern and of the hue drift.
            time = phaseOffset;
        }

        private void ComputeGridSize(Size bounds)
        {
            // The longer side gets TargetMaxCells and the shorter is scaled by the aspect ratio:
            // 1920x1080 gives 260 columns and round(146.25) = 146 rows. Math.Max keeps at least
            // one cell on a very thin side.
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
            time += TimePerStep;
        }

        public void Render(DrawingContext drawingContext, Size bounds, double interpolation)
        {
            double renderTime = time + interpolation * TimePerStep;
            WriteFieldToPixelBuffer(renderTime);
            bitmap.WritePixels(new Int32Rect(0, 0, columns, rows), pixelBuffer, columns * 4, 0);
            drawingContext.DrawImage(bitmap, new Rect(0, 0, bounds.Width, bounds.Height));
        }

        private void WriteFieldToPixelBuffer(double time)
        {
            double lightX = columns * 0.5 + Math.Cos(time * 0.6) * columns * 0.25;
            double lightY = rows * 0.5 + Math.Sin(time * 0.5) * rows * 0.25;
            // Dividing by TimePerStep turns time into a step count, so 100 steps (time +1.25)
            // shift the palette 20 degrees.
            double hueDrift = (time / TimePerStep) * HueDriftPerStep;

            int pixelIndex = 0;
            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < columns; x++)
                {
                    double dx = x - lightX;
                    double dy = y - lightY;
                    // Each sine lies in [-1, 1], so the sum spans [-4, 4]; the last term rings out
                    // from a light point circling the grid centre.
                    double field = Math.Sin(x * 0.055 + time)
                                 + Math.Sin(y * 0.048 + time * 1.1)
                                 + Math.Sin((x + y) * 0.037 + time * 0.9)
                                 + Math.Sin(Math.Sqrt(dx * dx + dy * dy) * 0.070 + time * 1.3);

                    // Times HueScale the field spans [-168, 168] degrees before drift; Mod360
                    // folds the total into [0, 360).
                    Color color = ColorHelper.FromHue((float)Mod360(field * HueScale + hueDrift), 255);
                    double brightness = 0.5 + 0.5 * Math.Sin(field * 1.15 + time * 0.6);

                    int offset = pixelIndex * 4;
                    // Channels go blue, green, red, alpha to match Bgra32; brightness in [0, 1]
                    // dims each channel while alpha stays opaque.
                    pixelBuffer[offset] = (byte)(color.B * brightness);
                    pixelBuffer[offset + 1] = (byte)(color.G * brightness);
                    pixelBuffer[offset + 2] = (byte)(color.R * brightness);
                    pixelBuffer[offset + 3] = 255;
                    pixelIndex++;
                }
            }
        }

        private static double Mod360(double value)
        {
            // C# % keeps the dividend's sign, so -30 stays -30 here and is then moved to 330.
            value %= 360.0;
            if (value < 0) value += 360.0;
            return value;
        }
    }
}
