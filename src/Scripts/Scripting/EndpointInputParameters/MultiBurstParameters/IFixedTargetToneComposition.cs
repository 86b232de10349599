using RALNOFEN.Parameters;
using System;

namespace Stimuli.MultiBurst
{
    /// <summary>
    /// Defines an interface for a collection of chosen Target frequencies, each of which
    /// has the potential of being presented monaurally or aurally.
    /// </summary>
    public interface IFixedTargetToneComposition : ITargetComposition, IPropertyGroup, IRandomizer
    {
        Random Randomizer { get; }
        /// <summary>
        /// Frequencies are fixed per index, unlike the randomly drawn tones of
        /// IRandomTargetTonesComposition.
        /// </summary>
        double GetTargetFrequency(int index);
        int GetTargetToneCount();
    }
}
