/*
 * Enumerates the firework burst shapes; Rocket and PendingRocket each carry one of these values in
 * their Type field, which picks the shape the rocket bursts into once it reaches its detonation
 * point.
 */
namespace MystifyScreensaver
{
    // All the firework shapes a rocket can burst into.
    internal enum FireworkType
    {
        Peony,
        Chrysanthemum,
        Willow,
        Ring,
        Crossette,
        Palm,
        Strobe,
        MultiBreak,
        Spinner,
        Crackle,
        SaluteCrackle,
        ColorBreak,
        Pistil,
        ColorChange,
        Salute,
        Horsetail,
        Kamuro,
        Dahlia,
        Fish,
        Bees,
        FallingLeaves,
        Comet,
        Ghost,
        CakeFan,
        Tourbillion,
        Heart,
        Diamond,
        Club,
        Spade,
        Smiley,
        Saturn,
        Star,
        CardSuits,
        Flare,
        FountainSpark,
        FountainPrice
    }
}
