using RALNOFEN.Parameters;
using System.Collections.Generic;

namespace Stimuli.MultiBurst
{
    /// <summary>
    /// Defines the tool usage for masker selection.  For some temporal distributions, the masker tones are chosen in relation to randomly
    /// selected target tones, so the number of masker tones being used should be no greater than the number of target tones.
    /// </summary>
    [PropertyGroupTitle("Masker Distribution")]
    public interface IMaskerDistribution : IPropertyGroup
    {
        /// <summary>
        /// True when maskers are chosen in relation to target tones. In that case the masker count
        /// should not exceed the target count.
        /// </summary>
        bool GetUsesTargets();
        IEnumerable<int> GetPartitions(int toneCount);
    }
}
