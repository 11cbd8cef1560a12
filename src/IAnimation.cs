using System.Windows;
using System.Windows.Media;

namespace MystifyScreensaver
{
    /// <summary>
    /// The animations shown create their state in Initialize, so it must run before the first
    /// Update or Render.
    /// </summary>
    public interface IAnimation
    {
        // Called once when the animation starts, with the available drawing size in DIPs.
        void Initialize(Size bounds);

        // Advances the animation by one fixed update step.
        void Update(Size bounds);

        // Renders one frame. "interpolation" is the fraction (0.0 to 1.0) between the previous update step and the current one, so the renderer can blend smoothly between updates instead of redrawing in big discrete jumps.
        void Render(DrawingContext drawingContext, Size bounds, double interpolation);
    }
}
