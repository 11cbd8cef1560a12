/*
 * Builds the fixed list of animation choices and resolves a stored key back to one of them. The
 * constructor first registers every concrete animation in selectableAnimations, then adds the two
 * random entries ahead of them in descriptors, so the full list shown to users starts with the
 * random modes. Each entry holds a key, a display name and a delegate that builds its factory only
 * when CreateFactory is called. Lookups fall back to the fireworks entry whenever a key is not
 * found.
 */
using System.Collections.Generic;

namespace MystifyScreensaver
{
    internal sealed class AnimationCatalog
    {
        /// <summary>
        /// Must match the key of one entry in selectableAnimations, or the Default getter throws.
        /// </summary>
        private const string DefaultAnimationKey = "fireworks";
        private readonly List<AnimationDescriptor> descriptors = new List<AnimationDescriptor>();
        /// <summary>
        /// Holds only the concrete animations; both random factories receive this list, so neither
        /// can pick itself or the other random entry.
        /// </summary>
        private readonly List<AnimationDescriptor> selectableAnimations = new List<AnimationDescriptor>();

        public AnimationCatalog()
        {
            selectableAnimations.Add(new AnimationDescriptor("bars", "Bars", () => new BarsAnimationFactory()));
            selectableAnimations.Add(new AnimationDescriptor("dla", "Diffusion-Limited Aggregation", () => new DlaAnimationFactory()));
            selectableAnimations.Add(new AnimationDescriptor(DefaultAnimationKey, "Fireworks", () => new FireworksAnimationFactory()));
            selectableAnimations.Add(new AnimationDescriptor("flamingos", "Flamingos", () => new FlamingosAnimationFactory()));
            selectableAnimations.Add(new AnimationDescriptor("boids", "Flocking Boids", () => new BoidsAnimationFactory()));
            selectableAnimations.Add(new AnimationDescriptor("flowfield", "Flow Field Painter", () => new FlowFieldPainterAnimationFactory()));
            selectableAnimations.Add(new AnimationDescriptor("fractaltunnel", "Fractal (Polygon Tunnel)", () => new FractalTunnelAnimationFactory()));
            selectableAnimations.Add(new AnimationDescriptor("lorenz", "Lorenz Attractor", () => new LorenzAnimationFactory()));
            selectableAnimations.Add(new AnimationDescriptor("metaballs", "Metaballs", () => new MetaballsAnimationFactory()));
            selectableAnimations.Add(new AnimationDescriptor("mystify", "Mystify", () => new MystifyAnimationFactory()));
            selectableAnimations.Add(new AnimationDescriptor("plasma", "Plasma", () => new PlasmaAnimationFactory()));
            selectableAnimations.Add(new AnimationDescriptor("grayscott", "Reaction-Diffusion", () => new GrayScottAnimationFactory()));
            selectableAnimations.Add(new AnimationDescriptor("shutter", "Shutter", () => new ShutterAnimationFactory()));
            selectableAnimations.Add(new AnimationDescriptor("physarum", "Slime Mold", () => new PhysarumAnimationFactory()));
            selectableAnimations.Add(new AnimationDescriptor("wavepond", "Wave Interference Pond", () => new WavePondAnimationFactory()));

            // Both random entries get the same list instance, not a copy, and are placed before
            // the concrete entries so they appear first in Descriptors.
            descriptors.Add(new AnimationDescriptor("random", "Random (Same)", () => new RandomSameAnimationFactory(selectableAnimations)));
            descriptors.Add(new AnimationDescriptor("randomdifferent", "Random (Different)", () => new RandomDifferentAnimationFactory(selectableAnimations)));
            descriptors.AddRange(selectableAnimations);
        }

        public IReadOnlyList<AnimationDescriptor> Descriptors => descriptors;

        public IReadOnlyList<AnimationDescriptor> SelectableAnimations => selectableAnimations;

        /// <summary>
        /// Searches only the concrete animations, so the default can never resolve to a random
        /// mode.
        /// </summary>
        public AnimationDescriptor Default
        {
            get
            {
                foreach (AnimationDescriptor descriptor in selectableAnimations)
                {
                    if (descriptor.Key == DefaultAnimationKey)
                    {
                        return descriptor;
                    }
                }

                throw new System.InvalidOperationException("Default animation 'fireworks' is not registered.");
            }
        }

        /// <summary>
        /// Compares keys with exact, case-sensitive string equality; a null, empty or unknown key
        /// (for example a stale saved key) returns Default instead of failing.
        /// </summary>
        public AnimationDescriptor FindByKeyOrDefault(string key)
        {
            foreach (AnimationDescriptor descriptor in descriptors)
            {
                if (descriptor.Key == key)
                {
                    return descriptor;
                }
            }

            return Default;
        }
    }

    /// <summary>
    /// Pairs a stable key and a display name with a deferred factory builder, so listing
    /// descriptors creates no factories.
    /// </summary>
    public sealed class AnimationDescriptor
    {
        private readonly System.Func<IAnimationFactory> factoryCreator;

        public AnimationDescriptor(string key, string displayName, System.Func<IAnimationFactory> factoryCreator)
        {
            Key = key;
            DisplayName = displayName;
            this.factoryCreator = factoryCreator;
        }

        public string Key { get; }

        public string DisplayName { get; }

        /// <summary>
        /// Runs the stored delegate on every call; each delegate in the catalog uses new, so
        /// repeated calls return separate factory instances.
        /// </summary>
        public IAnimationFactory CreateFactory()
        {
            return factoryCreator();
        }
    }
}
