/*
 * Composites an outgoing and an incoming slide into one transition frame. Draw dispatches on the
 * choice's kind. It draws the crossfade and the six soft wipes here, and passes iris, pixelate,
 * blur and venetian blinds to FlamingoTransitionExtras with the choice fields each one needs. A
 * soft wipe paints the outgoing slide opaque, then paints the incoming slide through a linear
 * gradient opacity mask. The mask's axis comes from the kind, and its opaque, feathered and
 * transparent bands come from progress.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace MystifyScreensaver
{
    internal static class FlamingoTransitions
    {
        /// <summary>
        /// Width of the feathered band for straight wipes, as a fraction of the mask's gradient
        /// axis; diagonal wipes use a wider band.
        /// </summary>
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

                // Any kind not listed above throws rather than leaving the frame without the
                // incoming slide.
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
            // Drawn opaque first so that wherever the mask is partly transparent the incoming
            // slide blends onto it.
            outgoing.Draw(drawingContext, bounds, outgoingPan, 1.0);

            var mask = BuildSoftWipeMask(kind, progress);
            // Everything drawn until the matching Pop is masked, so Pop must follow the incoming
            // slide or later drawing in this context would be masked too.
            drawingContext.PushOpacityMask(mask);
            incoming.Draw(drawingContext, bounds, incomingPan, 1.0);
            drawingContext.Pop();
        }

        private static LinearGradientBrush BuildSoftWipeMask(
            FlamingoTransitionKind kind,
            double progress)
        {
            // RelativeToBoundingBox maps 0 and 1 onto the edges of the masked content, whatever
            // its size. Offset 0 sits at StartPoint, so the reveal grows from that side: the left
            // edge for WipeLeft, the top for WipeUp, the top-left corner for WipeDiagonalTopLeft.
            var mask = new LinearGradientBrush { MappingMode = BrushMappingMode.RelativeToBoundingBox };

            switch (kind)
            {
                case FlamingoTransitionKind.WipeLeft:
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

            // Frozen so the brush is read-only; a new mask is built on every call.
            mask.Freeze();
            return mask;
        }

        private static void AddSoftEdgeStops(
            LinearGradientBrush mask,
            double progress,
            bool diagonal)
        {
            // clearEdge is where the incoming slide stops being fully opaque, and edge is where it
            // becomes fully transparent. Scaling progress by 1 + feather makes clearEdge reach 1.0
            // exactly at progress 1. Example, a straight wipe at progress 0.5: edge = 0.61 and
            // clearEdge = 0.39.
            double feather = diagonal ? 0.297 : FeatherSize;
            double edge = progress * (1.0 + feather);
            double clearEdge = edge - feather;

            Color opaque = Color.FromArgb(255, 255, 255, 255);
            Color transparent = Color.FromArgb(0, 255, 255, 255);

            // At progress 0 or below, nothing of the incoming slide shows.
            if (edge <= 0.0)
            {
                mask.GradientStops.Add(new GradientStop(transparent, 0.0));
                mask.GradientStops.Add(new GradientStop(transparent, 1.0));
                return;
            }

            // Once the band has passed the far end, only the incoming slide shows.
            if (clearEdge >= 1.0)
            {
                mask.GradientStops.Add(new GradientStop(opaque, 0.0));
                mask.GradientStops.Add(new GradientStop(opaque, 1.0));
                return;
            }

            // While the band straddles offset 0, its opaque side lies before the gradient start,
            // so the stop at 0 takes the ramp's value there. At progress 0.1, clearEdge = -0.098
            // and opacity = 1 - 0.098 / 0.22 ≈ 0.55.
            if (clearEdge <= 0.0)
            {
                double leadingOpacity = 1.0 + clearEdge / feather;
                mask.GradientStops.Add(new GradientStop(OpacityWhite(leadingOpacity), 0.0));
            }
            else
            {
                mask.GradientStops.Add(new GradientStop(opaque, 0.0));
                mask.GradientStops.Add(new GradientStop(opaque, clearEdge));
            }

            // Likewise when the band straddles offset 1: at progress 0.9, edge = 1.098 gives
            // (1.098 - 1) / 0.22 ≈ 0.45 at offset 1.
            if (edge >= 1.0)
            {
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
        /// An opacity mask uses only alpha, so the colour stays white; an opacity of 0.55 rounds to
        /// alpha 140.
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
}
