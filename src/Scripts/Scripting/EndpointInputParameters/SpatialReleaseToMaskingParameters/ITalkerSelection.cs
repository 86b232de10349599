using RALNOFEN.Parameters;
using System.Collections.Generic;

namespace Stimuli.SpatialRelease
{
    /// <summary>
    /// Defines a property group that specifies how SpatialRelease talkers should be selected and the language used.
    /// </summary>
    [PropertyGroupTitle("Talker Selection")]
    public interface ITalkerSelection : IPropertyGroup
    {
        /// <summary>
        /// Talker and language are chosen separately, so the implementation decides how they
        /// combine.
        /// </summary>
        Talker GetTalker();
        List<Talker> GetTalkers();
        TalkerLanguage GetTalkerLanguage();
    }
}
