using RALNOFEN.Parameters;

namespace Stimuli.Transforms.Audiometry
{
    /// <summary>
    /// This specifies a level calibrated to tabulated human results.  This reference will typically
    /// be 0dBHL or 0dBSPL, but may correspond to levels expected by experimental subjects.
    /// </summary>
    [PropertyGroupTitle("Stimulus Level")]
    public interface IAudiometricStimulusLevel : IPropertyGroup
    {
        /// <summary>
        /// The level is relative to the tabulated reference described above, such as 0 dB HL.
        /// </summary>
        double GetStimulusLevel();
    }
}
