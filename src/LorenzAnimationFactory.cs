/*
 * Creates Lorenz animations for every monitor or for the preview, and hands each one this
 * factory's shared Random instance.
 */
using System;

namespace MystifyScreensaver;

internal sealed class LorenzAnimationFactory : IAnimationFactory
{
    private readonly Random random = new();

    public IAnimation[] CreateForMonitors(int monitorCount)
    {
        // A monitor count of zero gives an empty array.
        var result = new IAnimation[monitorCount];
        for (int i = 0; i < monitorCount; i++)
        {
            result[i] = new LorenzAnimation(random);
        }

        return result;
    }

    public IAnimation CreatePreview() => new LorenzAnimation(random);
}
