using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.DichoticSentences
{
    /// <summary>
    /// Interface defining a common dichotic track for the DichoticSentences task.
    /// </summary>
    [PropertyGroupTitle("Dichotic Track")]
    public interface IDichoticTrack : IPropertyGroup
    {
        bool HasLevelRegulation();
        /// <summary>
        /// Wraps the input stream in this track's transforms, using the settings for the interval
        /// chosen by target.
        /// </summary>
        IBGCStream ApplyTransforms(IBGCStream inputStream, bool target);
    }
}
