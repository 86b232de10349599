using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
    /// <summary>
    /// Specifies the number of chords over which target tones remain coherent.
    /// </summary>
    [PropertyGroupTitle("Target Tone Coherence")]
    public interface ITargetToneCoherence : IPropertyGroup
    {
        /// <summary>
        /// Number of successive chords that keep the same target tones.
        /// </summary>
        int GetTargetTemporalCoherence();
    }
}
