using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
    /// <summary>
    /// Activates the <see cref="ITargetToneCoherence"/> PropertyGroup if the specified <see cref="DecoherencePattern"/> is
    /// anything but Rectangular. This allows for an automatic mitigation of potential problems derived from negative <see cref="IInterChordInterval"/>.
    /// Without protective decoherence, notches can occur in the spectrum if there are not enough unique tones to cover the data.
    /// </summary>
    [PropertyGroupTitle("Target Protective Decoherence")]
    public interface ITargetProtectiveDecoherence : IPropertyGroup
    {
        /// <summary>
        /// Any pattern other than Rectangular turns on target tone coherence. That guards against
        /// spectral notches when a negative inter-chord interval overlaps chords.
        /// </summary>
        DecoherencePattern GetDecoherencePattern();
        int GetTemporalDecoherence();
        int GetSpectralDecoherence();
    }
}
