namespace MystifyScreensaver
{
    // One particle of the flow simulation.
    internal struct FlowParticle
    {
        public double X;                  // Current X position (double for sub-pixel motion)
        /// <summary>
        /// Y, like X, is a double so motion can be sub-pixel.
        /// </summary>
        public double Y;
        public double DepositRed;         // This particle's color
        public double DepositGreen;
        public double DepositBlue;
        public int RemainingLife;         // Updates left before this particle respawns
    }
}
