namespace MystifyScreensaver
{
    // A point that emits attractant - gives the trails something to reach for.
    internal struct FoodSource
    {
        public double X;
        public double Y;
        /// <summary>
        /// A default instance has Amount 0 and so deposits nothing.
        /// </summary>
        public double Amount;       // Attractant deposited per update at this site
    }
}
