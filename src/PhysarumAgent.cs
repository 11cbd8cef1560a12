namespace MystifyScreensaver
{
    // One agent of the simulation - where it is and which way it's facing. Nothing else.
    internal struct PhysarumAgent
    {
        public double X;
        public double Y;
        /// <summary>
        /// Radians, so a full turn is 2π, about 6.283.
        /// </summary>
        public double Heading;          // Radians
        public int RemainingLife;       // Updates left before this agent respawns
    }
}
