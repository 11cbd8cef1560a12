using System.Windows.Media;

namespace MystifyScreensaver
{
    // A single rising firework rocket. Rises toward its detonation point, then turns into
    // a burst of colored particles.
    internal struct Rocket
    {
        public double X;             // Current X position
        public double Y;             // Current Y position
        public double VelocityX;     // Horizontal velocity per update
        public double VelocityY;     // Vertical velocity per update
        public FireworkType Type;    // Which firework shape this rocket will detonate into
        public Color Color;          // Burst color; also the color its trail is drawn in
        public int GlowRadius;       // DIP radius of the glow drawn behind this rocket's trail
        public double Scale;         // Size multiplier for this rocket's burst
        public FloatMode FloatMode;  // Force always/never floating on this rocket's burst, or normal random behavior
        /// <summary>
        /// In WPF, Y grows downward, so a rising rocket moves toward smaller Y until it reaches
        /// DetonateY. Every other field is already fixed for the burst.
        /// </summary>
        public double DetonateY;     // Rises to this Y before detonating
    }
}
