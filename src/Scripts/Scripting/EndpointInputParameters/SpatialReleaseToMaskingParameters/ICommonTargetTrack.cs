using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using System.Collections.Generic;

namespace Stimuli.SpatialRelease
{
    /// <summary>
    /// This defines a common target track for the SpatialRelease tasks. It is intended that
    /// the architecture of this property group reduces overhead when defining target tracks and allowing the
    /// common target track to be shared across tasks.
    /// </summary>
    [PropertyGroupTitle("Target Track")]
    public interface ICommonTargetTrack : IPropertyGroup
    {
        /// <summary>
        /// Unlike the masking track, a target track has no enable flag and no Generate methods.
        /// Target values are read directly, and maskers derive theirs from the target.
        /// </summary>
        bool HasLevelRegulation();
        Talker GetTalker();
        Callsign GetCallsign();
        TalkerLanguage GetTalkerLanguage();
        List<Talker> GetTalkers();
        List<Callsign> GetCallsigns();
        IBGCStream ApplyTransforms(IBGCStream inputStream, bool target);
    }
}
