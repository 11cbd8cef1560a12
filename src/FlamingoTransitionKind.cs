namespace MystifyScreensaver
{
    // Every transition shape available when switching between images.
    internal enum FlamingoTransitionKind
    {
        /// <summary>
        /// Crossfade is 0, so an unset value of this type means a crossfade.
        /// </summary>
        Crossfade,
        WipeLeft,
        WipeRight,
        WipeUp,
        WipeDown,
        WipeDiagonalTopLeft,
        WipeDiagonalTopRight,
        Iris,
        PixelateDissolve,
        Blur,
        VenetianBlindsHorizontal,
        VenetianBlindsVertical
    }
}
