using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
    /// <summary>
    /// Internal interface for a real-ear workaround of masking tone cutoffs.
    /// </summary>
    [PropertyGroupTitle("Masking Tone Properties")]
    public interface IMaskerProperties : IPropertyGroup
    {
        /// <summary>
        /// Decides which side of the unavoidable target/masker duplication is varied.
        /// </summary>
        IntervalMirroring GetIntervalMirroring();
        IMaskerDistribution GetMaskerDistribution();
    }
}
