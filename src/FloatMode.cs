namespace MystifyScreensaver
{
    // What to do about the slow "floating" descent mid-burst.
    internal enum FloatMode
    {
        /// <summary>
        /// Random is 0, so a default value gives normal random floating.
        /// </summary>
        Random,
        Always,
        Never
    }
}
