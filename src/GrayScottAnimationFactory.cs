/*
 * Creates Gray-Scott animations, one per monitor or a single preview, and passes each the same
 * Random instance held by this factory.
 */
using System;

namespace MystifyScreensaver;

internal sealed class GrayScottAnimationFactory : IAnimationFactory
{
    private readonly Random random = new();

    public IAnimation[] CreateForMonitors(int monitorCount)
    {
        var result = new IAnimation[monitorCount];
        // A monitor count of zero returns an empty array.
        for (int i = 0; i < monitorCount; i++)
        {
            result[i] = new GrayScottAnimation(random);
        }

        return result;
    }

    public IAnimation CreatePreview() => new GrayScottAnimation(random);
}
