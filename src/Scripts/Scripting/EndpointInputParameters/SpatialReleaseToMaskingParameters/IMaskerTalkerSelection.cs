using RALNOFEN.Parameters;

namespace Stimuli.SpatialRelease
{
    /// <summary>
    /// Specifies how to generate a contrasting Talker for masker tracks too.
    /// </summary>
    [PropertyGroupTitle("Talker Selection")]
    public interface IMaskerTalkerSelection : IPropertyGroup
    {
        /// <summary>
        /// The generated talker contrasts with the target's; the language is read separately from
        /// the talker.
        /// </summary>
        Talker GenerateTalker(ICommonTargetTrack targetTrack, ICommonMaskingTrack maskingTrack);
        Talker GetTalker();
        TalkerLanguage GetTalkerLanguage();
    }
}
