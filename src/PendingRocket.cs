namespace MystifyScreensaver
{
    // A rocket waiting out its launch delay - created up front so its burst settings are decided before it rises.
    internal struct PendingRocket
    {
        /// <summary>
        /// Frames of launch delay left; the burst fields below are already fixed.
        /// </summary>
        public int FramesUntilLaunch;
        public double TargetX;
        public double TargetY;
        public FireworkType Type;
        public System.Windows.Media.Color Color;
        public double Scale;
        public FloatMode FloatMode;
    }
}
