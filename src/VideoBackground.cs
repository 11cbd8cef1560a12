using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace MystifyScreensaver
{
    /// <summary>
    /// Draws one frame of a transition between two slides; progress runs from 0 (all outgoing) to 1
    /// (all incoming).
    /// </summary>
    internal static class FlamingoTransitions
    {
        private const double FeatherSize = 0.22;

        public static void Draw(
            DrawingContext drawingContext,
            Size bounds,
            FlamingoSlide outgoing,
            FlamingoSlide incoming,
            double outgoingPan,
            double incomingPan,
            FlamingoTransitionChoice choice,
            double progress)
        {
            // Every FlamingoTransitionKind needs a case here. An unlisted kind throws at draw time
            // instead of drawing nothing.
            switch (choice.Kind)
            {
                case FlamingoTransitionKind.Crossfade:
                    // The outgoing slide stays opaque underneath and the incoming one fades in over
                    // it, so the two always sum to the full picture: only outgoing shows at
                    // progress 0 and only incoming at 1.
                    outgoing.Draw(drawingContext, bounds, outgoingPan, 1.0);
                    incoming.Draw(drawingContext, bounds, incomingPan, progress);
                    break;

                case FlamingoTransitionKind.WipeLeft:
                case FlamingoTransitionKind.WipeRight:
                case FlamingoTransitionKind.WipeUp:
                case FlamingoTransitionKind.WipeDown:
                case FlamingoTransitionKind.WipeDiagonalTopLeft:
                case FlamingoTransitionKind.WipeDiagonalTopRight:
                    DrawSoftWipe(drawingContext, bounds, outgoing, incoming, outgoingPan, incomingPan, choice.Kind, progress);
                    break;

                case FlamingoTransitionKind.Iris:
                    FlamingoTransitionExtras.DrawIris(
                        drawingContext, bounds, outgoing, incoming, outgoingPan, incomingPan, choice.IrisCenter, progress);
                    break;

                case FlamingoTransitionKind.PixelateDissolve:
                    FlamingoTransitionExtras.DrawPixelateDissolve(
                        drawingContext, bounds, outgoing, incoming, outgoingPan, incomingPan, choice.PixelSeed, progress);
                    break;

                case FlamingoTransitionKind.Blur:
                    FlamingoTransitionExtras.DrawBlur(
                        drawingContext, bounds, outgoing, incoming, outgoingPan, incomingPan, progress);
                    break;

                case FlamingoTransitionKind.VenetianBlindsHorizontal:
                case FlamingoTransitionKind.VenetianBlindsVertical:
                    FlamingoTransitionExtras.DrawVenetianBlinds(
                        drawingContext,
                        bounds,
                        outgoing,
                        incoming,
                        outgoingPan,
                        incomingPan,
                        choice.Kind == FlamingoTransitionKind.VenetianBlindsHorizontal,
                        progress);
                    break;

                default:
                    throw new InvalidOperationException(
                        "Unhandled flamingo transition: " + choice.Kind);
            }
        }

        // The wipe stays soft (opacity-masked over a solid bottom slide).
        private static void DrawSoftWipe(
            DrawingContext drawingContext,
            Size bounds,
            FlamingoSlide outgoing,
            FlamingoSlide incoming,
            double outgoingPan,
            double incomingPan,
            FlamingoTransitionKind kind,
            double progress)
        {
            // The outgoing slide is painted fully opaque underneath, so wherever the mask is clear
            // the old picture shows.
            outgoing.Draw(drawingContext, bounds, outgoingPan, 1.0);

            var mask = BuildSoftWipeMask(kind, progress);
            // Push and Pop must stay paired, so the mask applies only to incoming.Draw.
            drawingContext.PushOpacityMask(mask);
            incoming.Draw(drawingContext, bounds, incomingPan, 1.0);
            drawingContext.Pop();
        }

        private static LinearGradientBrush BuildSoftWipeMask(
            FlamingoTransitionKind kind,
            double progress)
        {
            // RelativeToBoundingBox spreads offsets 0..1 across the bounds of what incoming draws,
            // whatever the window size.
            var mask = new LinearGradientBrush { MappingMode = BrushMappingMode.RelativeToBoundingBox };

            switch (kind)
            {
                case FlamingoTransitionKind.WipeLeft:
                    // The incoming slide is revealed first at StartPoint and spreads toward
                    // EndPoint.
                    mask.StartPoint = new Point(0.0, 0.5);
                    mask.EndPoint = new Point(1.0, 0.5);
                    AddSoftEdgeStops(mask, progress, diagonal: false);
                    break;

                case FlamingoTransitionKind.WipeRight:
                    mask.StartPoint = new Point(1.0, 0.5);
                    mask.EndPoint = new Point(0.0, 0.5);
                    AddSoftEdgeStops(mask, progress, diagonal: false);
                    break;

                case FlamingoTransitionKind.WipeUp:
                    mask.StartPoint = new Point(0.5, 0.0);
                    mask.EndPoint = new Point(0.5, 1.0);
                    AddSoftEdgeStops(mask, progress, diagonal: false);
                    break;

                case FlamingoTransitionKind.WipeDown:
                    mask.StartPoint = new Point(0.5, 1.0);
                    mask.EndPoint = new Point(0.5, 0.0);
                    AddSoftEdgeStops(mask, progress, diagonal: false);
                    break;

                case FlamingoTransitionKind.WipeDiagonalTopLeft:
                    mask.StartPoint = new Point(0.0, 0.0);
                    mask.EndPoint = new Point(1.0, 1.0);
                    AddSoftEdgeStops(mask, progress, diagonal: true);
                    break;

                case FlamingoTransitionKind.WipeDiagonalTopRight:
                    mask.StartPoint = new Point(1.0, 0.0);
                    mask.EndPoint = new Point(0.0, 1.0);
                    AddSoftEdgeStops(mask, progress, diagonal: true);
                    break;

                default:
                    throw new InvalidOperationException(
                        "Unhandled flamingo wipe: " + kind);
            }

            mask.Freeze();
            return mask;
        }

        private static void AddSoftEdgeStops(
            LinearGradientBrush mask,
            double progress,
            bool diagonal)
        {
            // Diagonal wipes use a wider band than FeatherSize.
            double feather = diagonal ? 0.297 : FeatherSize;
            // The edge runs from 0 to 1 + feather rather than 0 to 1, so the whole feather band
            // enters and leaves. At progress 0 the mask is fully clear, and at progress 1 the
            // trailing edge sits at 1, so the mask is fully opaque. With FeatherSize 0.22 and
            // progress 0.5, edge is 0.61, so the mask is opaque up to 0.39 and clear from 0.61.
            double edge = progress * (1.0 + feather);
            double clearEdge = edge - feather;

            Color opaque = Color.FromArgb(255, 255, 255, 255);
            Color transparent = Color.FromArgb(0, 255, 255, 255);

            // Stops are added in rising offset order. The two early returns cover a band lying
            // wholly before or wholly after the 0..1 range.
            if (edge <= 0.0)
            {
                mask.GradientStops.Add(new GradientStop(transparent, 0.0));
                mask.GradientStops.Add(new GradientStop(transparent, 1.0));
                return;
            }

            if (clearEdge >= 1.0)
            {
                mask.GradientStops.Add(new GradientStop(opaque, 0.0));
                mask.GradientStops.Add(new GradientStop(opaque, 1.0));
                return;
            }

            if (clearEdge <= 0.0)
            {
                // The opaque part has not entered yet, so the first stop takes the band's opacity
                // where the band crosses offset 0. Progress 0.1 gives edge 0.122, clearEdge -0.098
                // and opacity 1 - 0.098 / 0.22 ≈ 0.555.
                double leadingOpacity = 1.0 + clearEdge / feather;
                mask.GradientStops.Add(new GradientStop(OpacityWhite(leadingOpacity), 0.0));
            }
            else
            {
                mask.GradientStops.Add(new GradientStop(opaque, 0.0));
                mask.GradientStops.Add(new GradientStop(opaque, clearEdge));
            }

            if (edge >= 1.0)
            {
                // The band's opacity where it crosses offset 1, rising from 0 to 1 as the trailing
                // edge approaches 1.
                double arrivingOpacity = (edge - 1.0) / feather;
                mask.GradientStops.Add(new GradientStop(OpacityWhite(arrivingOpacity), 1.0));
            }
            else
            {
                mask.GradientStops.Add(new GradientStop(transparent, edge));
                mask.GradientStops.Add(new GradientStop(transparent, 1.0));
            }
        }

        /// <summary>
        /// Only alpha counts in an opacity mask, so the white channels are ignored. The branches
        /// above keep opacity within 0..1.
        /// </summary>
        private static Color OpacityWhite(double opacity)
        {
            return Color.FromArgb(
                (byte)Math.Round(opacity * 255.0),
                255,
                255,
                255);
        }
    }

    /// <summary>
    /// Particles follow a noise-driven flow field and leave coloured trails on a fixed grid that
    /// fades every update.
    /// </summary>
    internal sealed class FlowFieldPainterAnimation : IAnimation
    {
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
            // palettes must be non-empty. With a single palette, next equals current and blending
            // has no visible effect.
            this.nextPaletteIndex = (startPaletteIndex + 1) % palettes.Length;
            this.paletteBlend = 0.0;
        }

        public void Initialize(Size bounds)
        {
            // Initialize must run before Update or Render, and it discards any previous canvas and
            // particles.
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

            // A 1600×900 grid gives 1,440,000 / 380 = 3789 particles. There is at least one
            // particle even on a tiny grid.
            int particleCount = Math.Max(1, (columns * rows) / ParticleAreaPerParticle);
            particles = new FlowParticle[particleCount];
            for (int i = 0; i < particleCount; i++)
            {
                RespawnParticle(ref particles[i]);
            }
        }

        private void ComputeGridSize(Size bounds)
        {
            double aspectRatio = bounds.Width / bounds.Height;
            if (aspectRatio >= 1.0)
            {
                columns = TargetMaxCells;
                // The longer side always gets TargetMaxCells cells, so the grid keeps the screen's
                // shape and Render stretches it to fill the window. A 1920×1080 screen gives
                // 1600×900 cells.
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
            // Fading comes before deposits, so this update's strokes appear at full strength and
            // all older ones have already lost 3.5 %. At 0.965 per update, a stroke falls to about
            // half strength after 20 updates.
            FadeCanvas();

            for (int i = 0; i < particles.Length; i++)
            {
                AdvanceParticle(ref particles[i]);
            }

            bitmapDirty = true;
        }

        private void AdvancePalette()
        {
            paletteBlend += 1.0 / PaletteBlendFrames;
            // A full palette change takes 450 updates. Indexes wrap, so the palettes cycle in
            // array order from the start palette.
            if (paletteBlend >= 1.0)
            {
                currentPaletteIndex = nextPaletteIndex;
                nextPaletteIndex = (currentPaletteIndex + 1) % palettes.Length;
                paletteBlend = 0.0;
            }
        }

        private void FadeCanvas()
        {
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
            // A particle that steps off the grid deposits nothing for that move. This keeps every
            // index in DepositSegment inside the canvas.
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
                double noiseValue = noise.Noise(
                    x * frequency,
                    y * frequency,
                    time * OctaveTimeSpeeds[octave] + octave * OctaveSeedOffset);

                angle += noiseValue * amplitude;
                amplitudeTotal += amplitude;
                frequency *= Lacunarity;
                amplitude *= Gain;
            }

            // The octaves are weighted 1, 0.5 and 0.25 and divided by their sum, 1.75. The result
            // is then scaled by 2π × 1.5, so a change of 1.0 in the weighted noise turns the flow
            // by one and a half turns.
            return (angle / amplitudeTotal) * Math.PI * 2.0 * AngleTurns;
        }

        private void DepositSegment(double previousX, double previousY, FlowParticle particle)
        {
            double deltaX = particle.X - previousX;
            double deltaY = particle.Y - previousY;
            // There is one sample per cell along the longer axis, so strokes have no gaps; at
            // ParticleSpeed 4 a move takes 4 samples. Starting at step 1 skips the start point,
            // which was the end point of the previous move.
            int steps = (int)Math.Ceiling(Math.Max(Math.Abs(deltaX), Math.Abs(deltaY)));
            if (steps < 1)
            {
                steps = 1;
            }

            for (int step = 1; step <= steps; step++)
            {
                double fraction = (double)step / steps;
                // Coordinates are non-negative here, so the cast truncates as a floor.
                int sampleX = (int)(previousX + deltaX * fraction);
                int sampleY = (int)(previousY + deltaY * fraction);
                int index = sampleY * columns + sampleX;

                canvasRed[index] += particle.DepositRed;
                canvasGreen[index] += particle.DepositGreen;
                canvasBlue[index] += particle.DepositBlue;
            }
        }

        private void RespawnParticle(ref FlowParticle particle)
        {
            particle.X = random.Next(columns);
            particle.Y = random.Next(rows);
            // The upper bound is exclusive, so lives range from 120 to 359 updates.
            particle.RemainingLife = random.Next(MinimumLife, MaximumLife);

            double red;
            double green;
            double blue;
            // A particle takes its colour only at respawn, so a palette change spreads gradually
            // as particles are replaced.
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
            // The pixel copy runs at most once per Update, however often Render is called.
            // Interpolation is unused because the canvas only changes in Update.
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

            drawingContext.DrawImage(bitmap, new Rect(0.0, 0.0, bounds.Width, bounds.Height));
        }

        private void WriteCanvasToPixelBuffer()
        {
            for (int i = 0; i < canvasRed.Length; i++)
            {
                int offset = i * 4;
                // Bgra32 byte order is blue, green, red, then alpha, which is always opaque.
                pixelBuffer[offset] = ToByte(canvasBlue[i]);
                pixelBuffer[offset + 1] = ToByte(canvasGreen[i]);
                pixelBuffer[offset + 2] = ToByte(canvasRed[i]);
                pixelBuffer[offset + 3] = 255;
            }
        }

        private static byte ToByte(double value)
        {
            // Sums pass 255 where strokes overlap or repeat, so values are clamped here. They are
            // never negative, because the palette channels are non-negative and fading only scales
            // them.
            return value > 255.0 ? (byte)255 : (byte)value;
        }
    }

    internal sealed class FlowFieldPainterAnimationFactory : IAnimationFactory
    {
        private readonly Random random = new Random();
        private readonly FlowFieldPalette[] palettes = FlowFieldPalette.CreateAll();

        public IAnimation[] CreateForMonitors(int monitorCount)
        {
            int[] order = BuildShuffledPaletteOrder();
            IAnimation[] animations = new IAnimation[monitorCount];
            for (int i = 0; i < monitorCount; i++)
            {
                // With more monitors than palettes, the shuffled order repeats. With six palettes,
                // monitor 7 reuses monitor 1's palette.
                int paletteIndex = order[i % palettes.Length];
                // All animations share one Random, so their random draws interleave.
                animations[i] = new FlowFieldPainterAnimation(random, palettes, paletteIndex);
            }
            return animations;
        }

        public IAnimation CreatePreview()
        {
            return new FlowFieldPainterAnimation(random, palettes, random.Next(palettes.Length));
        }

        // Fisher-Yates shuffle of the palette indexes, so simultaneous monitors
        // get distinct palettes in some random order.
        private int[] BuildShuffledPaletteOrder()
        {
            int[] order = new int[palettes.Length];
            for (int i = 0; i < order.Length; i++)
            {
                order[i] = i;
            }

            for (int i = order.Length - 1; i > 0; i--)
            {
                int swapIndex = random.Next(i + 1);
                int temporary = order[i];
                order[i] = order[swapIndex];
                order[swapIndex] = temporary;
            }

            return order;
        }
    }

    internal struct PaletteColor
    {
        public double Red;
        public double Green;
        public double Blue;

        public PaletteColor(double red, double green, double blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }
    }

    internal sealed class FlowFieldPalette
    {
        private readonly PaletteColor[] stops;

        public FlowFieldPalette(PaletteColor[] stops)
        {
            this.stops = stops;
        }

        public void Sample(double position, out double red, out double green, out double blue)
        {
            // position is expected in 0..1, and there must be at least two stops. With four
            // stops, 0.5 scales to 1.5, halfway between stops 1 and 2. The clamp lets 1.0 land
            // exactly on the last stop instead of indexing past it.
            double scaled = position * (stops.Length - 1);
            int segment = (int)scaled;
            if (segment > stops.Length - 2)
            {
                segment = stops.Length - 2;
            }
            int next = segment + 1;
            double fraction = scaled - segment;

            red = stops[segment].Red + (stops[next].Red - stops[segment].Red) * fraction;
            green = stops[segment].Green + (stops[next].Green - stops[segment].Green) * fraction;
            blue = stops[segment].Blue + (stops[next].Blue - stops[segment].Blue) * fraction;
        }

        public static FlowFieldPalette[] CreateAll()
        {
            return new[]
            {
                // sunset
                new FlowFieldPalette(new[]
                {
                    new PaletteColor(25.0, 10.0, 40.0),
                    new PaletteColor(120.0, 20.0, 80.0),
                    new PaletteColor(230.0, 90.0, 40.0),
                    new PaletteColor(255.0, 200.0, 90.0)
                }),
                // ocean
                new FlowFieldPalette(new[]
                {
                    new PaletteColor(5.0, 20.0, 55.0),
                    new PaletteColor(10.0, 80.0, 110.0),
                    new PaletteColor(20.0, 170.0, 180.0),
                    new PaletteColor(150.0, 240.0, 230.0)
                }),
                // forest neon
                new FlowFieldPalette(new[]
                {
                    new PaletteColor(10.0, 30.0, 15.0),
                    new PaletteColor(30.0, 80.0, 25.0),
                    new PaletteColor(120.0, 170.0, 40.0),
                    new PaletteColor(220.0, 240.0, 140.0)
                }),
                // ember
                new FlowFieldPalette(new[]
                {
                    new PaletteColor(10.0, 5.0, 5.0),
                    new PaletteColor(120.0, 15.0, 10.0),
                    new PaletteColor(230.0, 80.0, 20.0),
                    new PaletteColor(255.0, 220.0, 120.0)
                }),
                // cyan dusk
                new FlowFieldPalette(new[]
                {
                    new PaletteColor(20.0, 15.0, 70.0),
                    new PaletteColor(30.0, 80.0, 180.0),
                    new PaletteColor(80.0, 180.0, 240.0),
                    new PaletteColor(210.0, 245.0, 255.0)
                }),
                // magenta storm
                new FlowFieldPalette(new[]
                {
                    new PaletteColor(60.0, 10.0, 80.0),
                    new PaletteColor(200.0, 20.0, 160.0),
                    new PaletteColor(40.0, 220.0, 200.0),
                    new PaletteColor(180.0, 255.0, 120.0)
                })
            };
        }
    }

    /// <summary>
    /// Nested polygon rings, each RingRatio the size of the next, zoom continuously around a
    /// drifting centre.
    /// </summary>
    internal sealed class FractalTunnelAnimation : IAnimation
    {
        private const double ZoomSpeedPerStep = 0.02;
        private const double RingRatio = 0.82;
        private const double RotationPerRing = 0.2;
        private const double HuePerRing = 16.0;
        private const double SpinPerPeriod = 0.55;
        private const double HueDriftPerPeriod = 24.0;
        private const double CullMinRadius = 0.75;
        private const double StrokeThickness = 2.0;
        private const double CenterDriftAmplitude = 0.18;
        private const double CenterDriftRateX = 0.23;
        private const double CenterDriftRateY = 0.31;

        private readonly Random random;
        private double phase;
        private double baseHue;
        private int sides;
        private double centerDriftPhaseX;
        private double centerDriftPhaseY;

        public FractalTunnelAnimation(Random random)
        {
            this.random = random;
        }

        public void Initialize(Size bounds)
        {
            phase = random.NextDouble();
            baseHue = random.NextDouble() * 360.0;
            // Polygons have 3 to 6 sides.
            sides = 3 + random.Next(4);
            centerDriftPhaseX = random.NextDouble() * 2.0 * Math.PI;
            centerDriftPhaseY = random.NextDouble() * 2.0 * Math.PI;
        }

        public void Update(Size bounds)
        {
            phase += ZoomSpeedPerStep;
        }

        public void Render(DrawingContext drawingContext, Size bounds, double interpolation)
        {
            double diagonal = Math.Sqrt(bounds.Width * bounds.Width + bounds.Height * bounds.Height);
            // Between updates, the zoom is extrapolated by the interpolation fraction of one
            // update's step, so motion stays smooth at any frame rate.
            double renderPhase = phase + interpolation * ZoomSpeedPerStep;
            // The centre wanders within 32 % to 68 % of each dimension. The X and Y rates differ,
            // so the two axes drift out of step.
            double originX = bounds.Width * (0.5 + CenterDriftAmplitude * Math.Sin(renderPhase * CenterDriftRateX + centerDriftPhaseX));
            double originY = bounds.Height * (0.5 + CenterDriftAmplitude * Math.Sin(renderPhase * CenterDriftRateY + centerDriftPhaseY));
            double frac = renderPhase - Math.Floor(renderPhase);
            double spinBase = renderPhase * SpinPerPeriod;
            double hueDrift = renderPhase * HueDriftPerPeriod;
            double r0 = diagonal * 1.1;

            // This is the index where the radius first falls below CullMinRadius, plus a margin.
            // For a 1920×1080 screen, diagonal ≈ 2203, r0 ≈ 2423 and log(0.75 / 2423) / log(0.82)
            // ≈ 40.7, so maxIdx is 44. Rings outside the drawable range are skipped by the check
            // below.
            int maxIdx = (int)Math.Ceiling(Math.Log(CullMinRadius / r0) / Math.Log(RingRatio)) + 3;

            for (int i = -1; i <= maxIdx; i++)
            {
                double fracIdx = i - frac;
                // Radius depends on i - frac. When renderPhase crosses an integer and frac drops back to
                // 0, ring i takes over exactly where ring i-1 was. Rotation and hue also use
                // fracIdx, so the wrap is seamless. As renderPhase grows, every ring expands outward.
                double radius = r0 * Math.Pow(RingRatio, fracIdx);
                if (radius < CullMinRadius || radius > diagonal * 1.7)
                {
                    continue;
                }

                double rotation = spinBase + fracIdx * RotationPerRing;

                // Each ring gets a new frozen pen every frame, because its colour changes every
                // frame.
                var pen = new Pen(
                    new SolidColorBrush(ColorHelper.FromHue((float)Mod360(baseHue + hueDrift + fracIdx * HuePerRing), 255)),
                    StrokeThickness);
                pen.Freeze();

                var polygon = BuildPolygon(radius, rotation, originX, originY);
                drawingContext.DrawGeometry(null, pen, polygon);
            }
        }

        private System.Windows.Media.Geometry BuildPolygon(double radius, double rotation, double centerX, double centerY)
        {
            var geometry = new StreamGeometry();
            double stepAngle = (2.0 * Math.PI) / sides;

            using (var context = geometry.Open())
            {
                var start = new Point(
                    centerX + Math.Cos(rotation) * radius,
                    centerY + Math.Sin(rotation) * radius);

                context.BeginFigure(start, isFilled: false, isClosed: true);

                for (int i = 1; i < sides; i++)
                {
                    double angle = rotation + stepAngle * i;
                    var point = new Point(
                        centerX + Math.Cos(angle) * radius,
                        centerY + Math.Sin(angle) * radius);
                    context.LineTo(point, isStroked: true, isSmoothJoin: false);
                }
            }

            geometry.Freeze();
            return geometry;
        }

        private static double Mod360(double value)
        {
            // C# % keeps the sign of the dividend. fracIdx can be as low as about -2, so the hue
            // sum can go below zero and needs shifting into 0..360.
            value %= 360.0;
            if (value < 0.0)
            {
                value += 360.0;
            }
            return value;
        }
    }

    internal sealed class FullScreenWindow : Window
    {
        public event EventHandler ExitRequested;

        // Ignores tiny accidental pointer motion; any real move ends the screensaver.
        private const double MouseMoveThreshold = 12.0;

        private const uint SwpShowWindow = 0x0040;

        private readonly System.Drawing.Rectangle monitorPixelBounds;
        private readonly AnimationHost animationHost;
        private readonly bool escapeOnlyExit;
        private Point initialMousePosition;
        private bool mousePositionInitialized;

        public FullScreenWindow(System.Drawing.Rectangle monitorPixelBounds, IAnimation animation, bool escapeOnlyExit)
        {
            this.monitorPixelBounds = monitorPixelBounds;
            this.escapeOnlyExit = escapeOnlyExit;

            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Topmost = true;
            Background = System.Windows.Media.Brushes.Black;
            Cursor = System.Windows.Input.Cursors.None;
            WindowStartupLocation = WindowStartupLocation.Manual;

            animationHost = new AnimationHost(animation);
            Content = animationHost;

            SourceInitialized += OnSourceInitialized;
            Loaded += OnLoaded;
        }

        private void OnSourceInitialized(object sender, EventArgs eventArguments)
        {
            var helper = new System.Windows.Interop.WindowInteropHelper(this);
            // The window is placed with the monitor's physical pixel bounds through SetWindowPos,
            // not through Left/Top/Width/Height, which WPF reads in device-independent units. It
            // has to wait for SourceInitialized because the window handle does not exist earlier.
            NativeMethods.SetWindowPos(
                helper.Handle,
                NativeMethods.HwndTopmost,
                monitorPixelBounds.X,
                monitorPixelBounds.Y,
                monitorPixelBounds.Width,
                monitorPixelBounds.Height,
                SwpShowWindow);
        }

        private void OnLoaded(object sender, RoutedEventArgs eventArguments)
        {
            // Activation and focus let key presses reach OnKeyDown.
            Activate();
            Focus();
        }

        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs eventArguments)
        {
            base.OnMouseMove(eventArguments);

            if (escapeOnlyExit)
            {
                return;
            }

            Point currentPosition = eventArguments.GetPosition(this);
            // The first move only records a baseline, so the pointer's position when the window
            // appears is not taken as movement.
            if (!mousePositionInitialized)
            {
                initialMousePosition = currentPosition;
                mousePositionInitialized = true;
                return;
            }

            // The baseline is never updated, so slow drift adds up. Once the pointer ends up more
            // than 12 units from its first position on either axis, the screensaver exits.
            double deltaX = Math.Abs(currentPosition.X - initialMousePosition.X);
            double deltaY = Math.Abs(currentPosition.Y - initialMousePosition.Y);

            if (deltaX > MouseMoveThreshold || deltaY > MouseMoveThreshold)
            {
                RequestExit();
            }
        }

        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs eventArguments)
        {
            if (escapeOnlyExit)
            {
                return;
            }

            RequestExit();
        }

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs eventArguments)
        {
            if (escapeOnlyExit)
            {
                // In escape-only mode, every other key is ignored.
                if (eventArguments.Key == System.Windows.Input.Key.Escape)
                {
                    RequestExit();
                }
                return;
            }

            RequestExit();
        }

        private void RequestExit()
        {
            // The animation stops before listeners are told. RequestExit can run more than once,
            // so ExitRequested handlers must tolerate repeats.
            animationHost.Stop();
            ExitRequested?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Records each animation in turn as a GIF from the primary monitor, then shuts the application
    /// down.
    /// </summary>
    internal sealed class GifSession
    {
        private const string OutputDirectory = @"C:\Temp\Screenshots";
        private const int TargetWidthPixels = 350;
        private const int FrameCount = 100;
        private const int FrameIntervalMilliseconds = 50;

        // Fixed 50 ms cadence as 5-centisecond GIF delays for every animation.
        private const int FrameDelayCentiseconds = 5;

        private const uint SwpShowWindow = 0x0040;

        private static readonly TimeSpan WarmupDuration = TimeSpan.FromMinutes(1.0);

        private readonly System.Windows.Application application;
        private readonly IReadOnlyList<AnimationDescriptor> animations;
        private readonly System.Drawing.Rectangle monitorPixelBounds;
        private readonly DispatcherTimer timer;
        private readonly List<System.Windows.Media.Imaging.BitmapSource> frames =
            new List<System.Windows.Media.Imaging.BitmapSource>();

        private System.Windows.Window window;
        private AnimationHost animationHost;
        private int currentIndex;
        private bool capturing;

        public GifSession(
            System.Windows.Application application,
            IReadOnlyList<AnimationDescriptor> animations)
        {
            this.application = application;
            this.animations = animations;
            // These are the primary monitor's physical pixel bounds, applied through SetWindowPos
            // as in FullScreenWindow.
            monitorPixelBounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            timer = new DispatcherTimer(DispatcherPriority.Normal);
            timer.Tick += OnTimerTick;
        }

        public void Start()
        {
            Directory.CreateDirectory(OutputDirectory);

            window = new System.Windows.Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                Topmost = true,
                Background = System.Windows.Media.Brushes.Black,
                WindowStartupLocation = WindowStartupLocation.Manual
            };

            window.SourceInitialized += OnSourceInitialized;
            window.Show();

            BeginAnimation();
        }

        private void OnSourceInitialized(object sender, EventArgs eventArguments)
        {
            var helper = new System.Windows.Interop.WindowInteropHelper(window);
            NativeMethods.SetWindowPos(
                helper.Handle,
                NativeMethods.HwndTopmost,
                monitorPixelBounds.X,
                monitorPixelBounds.Y,
                monitorPixelBounds.Width,
                monitorPixelBounds.Height,
                SwpShowWindow);
        }

        private void BeginAnimation()
        {
            capturing = false;
            frames.Clear();

            var factory = animations[currentIndex].CreateFactory();
            IAnimation animation = factory.CreateForMonitors(1)[0];

            animationHost = new AnimationHost(animation);
            window.Content = animationHost;

            timer.Interval = WarmupDuration;
            timer.Start();
        }

        private void OnTimerTick(object sender, EventArgs eventArguments)
        {
            // The first tick only ends the one-minute warm-up, so recording starts after the
            // animation has already run. Frames are captured from the next tick on, 100 of them 50
            // ms apart, about five seconds in all.
            if (!capturing)
            {
                capturing = true;
                timer.Interval = TimeSpan.FromMilliseconds(FrameIntervalMilliseconds);
                return;
            }

            frames.Add(CaptureFrame());

            if (frames.Count < FrameCount)
            {
                return;
            }

            timer.Stop();
            SaveGif();

            currentIndex++;
            if (currentIndex >= animations.Count)
            {
                window.Close();
                application.Shutdown();
            }
            else
            {
                // The finished host is stopped before a new one replaces it as the window's
                // content.
                animationHost.Stop();
                BeginAnimation();
            }
        }

        private System.Windows.Media.Imaging.BitmapSource CaptureFrame()
        {
            // Rendering at 96 × scale DPI shrinks the host to 350 pixels wide. A 1920×1080 host
            // gives scale ≈ 0.182, about 17.5 DPI and a height of 197 pixels. ActualWidth must be
            // non-zero.
            double scale = TargetWidthPixels / animationHost.ActualWidth;
            int pixelWidth = TargetWidthPixels;
            int pixelHeight = (int)Math.Round(animationHost.ActualHeight * scale);
            double dpi = 96.0 * scale;

            var bitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(
                pixelWidth,
                pixelHeight,
                dpi,
                dpi,
                System.Windows.Media.PixelFormats.Pbgra32);

            bitmap.Render(animationHost);
            // Frames stay in memory until the GIF is written: 100 frames of about 350×197×4 bytes,
            // roughly 28 MB.
            bitmap.Freeze();
            return bitmap;
        }

        private void SaveGif()
        {
            string filePath = Path.Combine(
                OutputDirectory,
                animations[currentIndex].DisplayName + ".gif");

            GifWriter.Save(filePath, frames, FrameDelayCentiseconds);
        }
    }
}
