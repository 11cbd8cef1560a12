using System;

namespace MystifyScreensaver;

/// <summary>
/// Classic fireworks: bursts, gravity and drag. The simulation runs on a coarse grid of at most
/// 500 cells along the longer edge, and the canvas it draws onto has at most 1600.
/// </summary>
internal sealed class FireworksAnimation : IAnimation
{
    // The number of cells along the longer edge of the simulation grid and of the canvas.
    private const int SimulationMaxCells = 500;
    private const int CanvasMaxCells = 1600;

    // How much of the canvas's glow survives each fade step.
    private const double FadeFactor = 0.55;
    private const double FlashBrightness = 1;

    private readonly Random random;
    private FireworkCanvas canvas = null!;
    private FireworkParticleSystem particleSystem = null!;
    private FireworkDirector director = null!;

    public FireworksAnimation(Random random)
    {
        this.random = random;
    }

    public void Initialize(System.Windows.Size bounds)
    {
        // The longer edge gets the full cell count. A 16:9 screen gives a 500 × 281 simulation
        // grid and a 1600 × 900 canvas.
        double aspect = bounds.Width / bounds.Height;
        ComputeGrid(SimulationMaxCells, aspect, out int columns, out int rows);
        ComputeGrid(CanvasMaxCells, aspect, out int canvasColumns, out int canvasRows);

        canvas = new FireworkCanvas(columns, rows, canvasColumns, canvasRows, FadeFactor,
            FlashBrightness);
        particleSystem = new FireworkParticleSystem(random, columns, rows, canvas);
        director = new FireworkDirector(random, canvas, particleSystem, columns, rows);
    }

    private static void ComputeGrid(int maxCells, double aspect, out int gridColumns,
        out int gridRows)
    {
        if (aspect >= 1)
        {
            gridColumns = maxCells;
            // Math.Max keeps at least one row or column for extreme aspect ratios.
            gridRows = Math.Max(1, (int)Math.Round(maxCells / aspect));
            return;
        }

        gridRows = maxCells;
        gridColumns = Math.Max(1, (int)Math.Round(maxCells * aspect));
    }

    public void Update(System.Windows.Size bounds)
    {
        // Fading before the new deposits means glow laid down this frame is presented at full
        // strength. It shows at 0.55 the next frame and about 0.30 the frame after.
        canvas.Fade();
        director.Update();
        particleSystem.Update();
    }

    public void Render(System.Windows.Media.DrawingContext drawingContext,
        System.Windows.Size bounds, double interpolation)
    {
        canvas.Present(drawingContext, bounds);
    }
}
