/*
 * Creates flow-field painter animations that share one Random and one palette set. For several
 * monitors it deals palettes out in a freshly shuffled order on each call, so monitors get
 * distinct palettes as long as there are no more monitors than palettes.
 */
using System;

namespace MystifyScreensaver
{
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
                // Past the palette count the index wraps: with six palettes, monitor 7 reuses
                // monitor 1's palette.
                int paletteIndex = order[i % palettes.Length];
                animations[i] = new FlowFieldPainterAnimation(random, palettes, paletteIndex);
            }
            return animations;
        }

        public IAnimation CreatePreview()
        {
            // A preview starts on a randomly chosen palette.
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
}
