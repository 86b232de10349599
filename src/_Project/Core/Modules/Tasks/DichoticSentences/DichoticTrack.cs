/*
 * Holds one track's transform collection and forwards level-regulation queries and stream
 * transformation to it, passing the target flag through unchanged.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using Stimuli.Transforms;

namespace Stimuli.DichoticSentences
{
    public class DichoticTrack : StimulusPropertyGroup, IDichoticTrack
    {
        [AppendSelection(typeof(TransformCollection))]
        public TransformCollection TrackTransforms { get; set; }

        bool IDichoticTrack.HasLevelRegulation()
        {
            return TrackTransforms.HasLevelRegulation();
        }

        IBGCStream IDichoticTrack.ApplyTransforms(IBGCStream inputStream, bool target)
        {
            return TrackTransforms.ApplyTransforms(inputStream, target);
        }

    }
}
