using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.SpatialRelease
{
    /// <summary>
    /// This defines a common masking track for the SpatialRelease tasks. It is intended that
    /// the architecture of this property group reduces overhead when defining masking tracks and allowing the
    /// common masking track to be shared across tasks.
    /// </summary>
    [PropertyGroupTitle("Masking Track")]
    public interface ICommonMaskingTrack : IPropertyGroup
    {
        /// <summary>
        /// A masking track can be switched off, while a target track has no such flag.
        /// </summary>
        bool GetEnabled();
        bool HasLevelRegulation();
        Talker GetTalker();
        /// <summary>
        /// The Generate methods take both tracks so that the masker's talker and callsign can
        /// contrast with the target's.
        /// </summary>
        Talker GenerateTalker(ICommonTargetTrack targetTrack, ICommonMaskingTrack maskingTrack);
        TalkerLanguage GetTalkerLanguage();
        Callsign GetCallsign();
        Callsign GenerateCallsign(ICommonTargetTrack targetTrack, ICommonMaskingTrack maskingTrack);
        IBGCStream ApplyTransforms(IBGCStream inputStream, bool target);
    }
}
