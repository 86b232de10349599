using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using System.Collections.Generic;

namespace Stimuli.MultiBurst
{
    /// <summary>
    /// Defines the ways in which the target tones are to be selected.
    /// </summary>
    [PropertyGroupTitle("Target Composition")]
    public interface ITargetComposition : IPropertyGroup
    {
        /// <summary>
        /// Builds the target tone list from toneComposer's bank, following both coherence settings
        /// and the two-dimensional toneMask.
        /// </summary>
        List<ComplexCarrierTone> ComposeTargets(ITargetToneCoherence targetToneCoherence, ITargetProtectiveDecoherence targetProtectiveDecoherence, IToneComposition toneComposer, int[,] toneMask);
    }
}
