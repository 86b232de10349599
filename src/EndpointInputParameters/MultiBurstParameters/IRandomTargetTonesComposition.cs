using RALNOFEN.Parameters;
using System;

namespace Stimuli.MultiBurst
{
    /// <summary>
    /// Defines a collection of random Target-tones used in the <see cref="MultiBurstSynth"/>.  Because our target tones will be randomly generated,
    /// the number of tones required should be specified by the owner of this property group.
    /// </summary>
    public interface IRandomTargetTonesComposition : ITargetComposition, IPropertyGroup, IRandomizer
    {
        Random Randomizer { get; }
        /// <summary>
        /// The owner supplies this count because the tones themselves are drawn at random through
        /// Randomizer.
        /// </summary>
        int GetTargetToneCount();
    }
}
