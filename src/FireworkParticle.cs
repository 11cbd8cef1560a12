using System.Windows.Media;

namespace MystifyScreensaver
{
    // A single spark in a firework's burst.
    internal struct FireworkParticle
    {
        /// <summary>
        /// This is a mutable struct, so changes made to a copy (a foreach variable or a List
        /// indexer result) do not reach the stored particle.
        /// </summary>
        public double X;             // Current X position
        public double Y;             // Current Y position
        public double VelocityX;     // Horizontal velocity per update
        public double VelocityY;     // Vertical velocity per update
        public int Life;             // Remaining updates before this particle fades out
        public Color Color;          // Spark color, fixed at birth
        public double GravityScale;  // Multiplier on gravity for this particle
        public double DragScale;     // Multiplier on drag for this particle
        public bool Twinkle;         // Flickers instead of fading out cleanly
        /// <summary>
        /// Zero means the particle never splits, so the split fields that follow are unused.
        /// </summary>
        public int SplitChildren;    // Number of child sparks to spawn when this one dies (0 = doesn't split)
        public int SplitCountdown;   // Frames remaining before this particle splits; -1 = splits on natural death instead of a fixed timer
        public double SplitSpeed;    // Speed of the child sparks this one spawns
        public bool FloatOnDeath;    // True if a split child should always use the slowest descent rate
        public bool Floating;        // True if this particle is currently using the slowest descent rate
        public bool CrackleChildren; // True if this particle's split children should crackle
        public bool CrossSplit;      // Split children go off in set directions around SplitAngle instead of random ones
        /// <summary>
        /// Used only when CrossSplit is set.
        /// </summary>
        public double SplitAngle;     // Base direction of this particle's burst (radians); used for cross-split offsets
        public bool Crackle;         // True if this particle goes through the messy crackle update
        public bool Strobe;          // True on a Strobe firework's sparks - flickers
        public bool Erratic;         // True if this particle moves jerkily while alive
        public bool Spiral;          // True if this particle drifts along a circular path instead of moving in straight lines
        public bool Flare;           // True on a Flare's particles
        public bool Trunk;           // True on a Willow's short initial trunk
        public double TailX;         // Only used by Flare particles - other particles just set a dummy value here
        public double TailY;         // Only used by Flare particles - other particles just set a dummy value here
        public Color SecondColor;    // "Color change" fireworks' second color; particles without that behavior keep their color until they die
        /// <summary>
        /// Life never reaches int.MaxValue, so that value disables the colour switch.
        /// </summary>
        public int SwitchLife;       // Switches to SecondColor when Life drops to this value; int.MaxValue = never switches
        public double SwayPhase;     // Starting phase of this particle's sideways wobble
        public double SwayRate;      // Radians per update the sway phase advances
        public double SwayAmplitude; // Magnitude of the sideways wobble
        public double Flicker;       // Flicker amount; 0 = none
        public int SparkleOffset;    // Keeps sparkle on a per-particle random schedule
        public int TrailLength;      // Fixed trail history length.
        /// <summary>
        /// Copying the struct copies only the array references, so copies share the same trail
        /// arrays.
        /// </summary>
        public double[] TrailX;      // Ring buffer of recent X positions.
        public double[] TrailY;      // Ring buffer of recent Y positions.
        public double[] TrailBrightness; // Ring buffer of recent brightness values (1 = fresh head).
        /// <summary>
        /// This is zero when the trail is empty and stops growing at TrailLength.
        /// </summary>
        public int TrailCount;       // Valid entries in the ring buffer (0..TrailLength).
        /// <summary>
        /// Once the buffer is full, this slot holds the oldest entry.
        /// </summary>
        public int TrailNext;        // Index of the next ring slot to overwrite.
    }
}
