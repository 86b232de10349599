using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
    /// <summary>
    /// Defines the interval span of the "coherent" masker tones.
    /// For this to all be one stochastic mask to be used as a pedestal, the number of intervals must be set to maximum.
    /// Note that temporal coherence is ignored if the DecoherencePattern specified in the <see cref="IMaskerDecoherence"/> PropertyGroup is set to anything but Rectangular.
    /// </summary>
    [PropertyGroupTitle("Masking Tone Coherence")]
    public interface IMaskerCoherence : IPropertyGroup
    {
        /// <summary>
        /// Counted in intervals. Per the summary, this only takes effect under the Rectangular
        /// decoherence pattern, and it must be at maximum to form one shared mask.
        /// </summary>
        int GetMaskerTemporalCoherence();
    }
}
