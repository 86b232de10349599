using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
    /// <summary>
    /// Defines the "decoherence," or the stochastic changing of the masker tones every set number of intervals or tones, respectively.
    /// </summary>
    [PropertyGroupTitle("Masking Tone Decoherence")]
    public interface IMaskerDecoherence : IPropertyGroup
    {
        DecoherencePattern GetDecoherencePattern();
        /// <summary>
        /// Temporal decoherence counts intervals and spectral decoherence counts tones, as the
        /// summary describes.
        /// </summary>
        int GetTemporalDecoherence();
        int GetSpectralDecoherence();
    }
}
