namespace MystifyScreensaver
{
    /// <summary>
    /// One instance per monitor means monitors never share per-run animation state.
    /// </summary>
    public interface IAnimationFactory
    {
        // Creates one animation instance per monitor, so each can carry its own per-run settings.
        IAnimation[] CreateForMonitors(int monitorCount);

        // Creates the animation used in the preview window.
        IAnimation CreatePreview();
    }
}
