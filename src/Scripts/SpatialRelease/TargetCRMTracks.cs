// The CRM target tracks (talker, callsign, and for the grid its color and number) with their transforms.
using System.Collections.Generic;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using Stimuli.Transforms;

namespace Stimuli.SpatialRelease
{
    /// <summary>
    /// Bundles talker, callsign, color and number selections with the target transforms. Every
    /// getter forwards to the selection object chosen for it, so what comes back, and when it is
    /// drawn at random, depends on that object's class.
    /// </summary>
    [PropertyChoiceTitle("CRM Target")]
    public class TargetCRMTrack : StimulusPropertyGroup, ITargetTrack
    {
        [AppendSelection(typeof(CustomRandomSimpleTalker), typeof(FixedTalker), typeof(RandomTalker))]
        public ITalkerSelection TalkerSelection { get; set; }

        [AppendSelection(typeof(CustomRandomSimpleCallsign), typeof(FixedCallsign), typeof(CustomRandomCallsign))]
        public ICallsignSelection CallsignSelection { get; set; }

        [AppendSelection(typeof(CustomRandomSimpleColorSelection), typeof(FixedColorSelection), typeof(RandomColorSelection), typeof(CustomRandomColorSelection))]
        public IColorSelection ColorSelection { get; set; }

        [AppendSelection(typeof(CustomRandomSimpleNumberSelection), typeof(FixedNumberSelection), typeof(RandomNumberSelection), typeof(CustomRandomNumberSelection))]
        public INumberSelection NumberSelection { get; set; }

        [AppendSelection(typeof(TransformCollection))]
        public TransformCollection TargetTransforms { get; set; }

        /// <summary>
        /// Level regulation is decided only by the target transforms.
        /// </summary>
        public bool HasLevelRegulation() => TargetTransforms.HasLevelRegulation();
        /// <summary>
        /// GetTalker gives the talker for the current draw, while GetTalkers gives the candidate
        /// list behind it.
        /// </summary>
        public Talker GetTalker() => TalkerSelection.GetTalker();
        public List<Talker> GetTalkers() => TalkerSelection.GetTalkers();
        public TalkerLanguage GetTalkerLanguage() => TalkerSelection.GetTalkerLanguage();
        public Callsign GetCallsign() => CallsignSelection.GetCallsign();
        public List<Callsign> GetCallsigns() => CallsignSelection.GetCallsigns();
        public SelectionColor GetColor() => ColorSelection.GetSelectionColor();
        public List<SelectionColor> GetColors() => ColorSelection.GetSelectionColors();
        public SelectionNumber GetNumber() => NumberSelection.GetSelectionNumber();
        public List<SelectionNumber> GetNumbers() => NumberSelection.GetSelectionNumbers();
        /// <summary>
        /// The target flag is passed through unchanged to the transform collection.
        /// </summary>
        public IBGCStream ApplyTransforms(IBGCStream inputStream, bool target) => TargetTransforms.ApplyTransforms(inputStream, target);
    }

    /// <summary>
    /// The pipes variant keeps only the talker and callsign selections plus the transforms. Its
    /// getters mirror those of TargetCRMTrack one for one.
    /// </summary>
    [PropertyChoiceTitle("CRM Pipes Target")]
    public class TargetCRMPipesTrack : StimulusPropertyGroup, ITargetPipesTrack
    {
        [AppendSelection(typeof(CustomRandomSimpleTalker), typeof(FixedTalker), typeof(RandomTalker))]
        public ITalkerSelection TalkerSelection { get; set; }

        [AppendSelection(typeof(CustomRandomSimpleCallsign), typeof(FixedCallsign), typeof(CustomRandomCallsign))]
        public ICallsignSelection CallsignSelection { get; set; }

        [AppendSelection(typeof(TransformCollection))]
        public TransformCollection TargetTransforms { get; set; }

        public bool HasLevelRegulation() => TargetTransforms.HasLevelRegulation();
        public Talker GetTalker() => TalkerSelection.GetTalker();
        public List<Talker> GetTalkers() => TalkerSelection.GetTalkers();
        public TalkerLanguage GetTalkerLanguage() => TalkerSelection.GetTalkerLanguage();
        public Callsign GetCallsign() => CallsignSelection.GetCallsign();
        public List<Callsign> GetCallsigns() => CallsignSelection.GetCallsigns();
        public IBGCStream ApplyTransforms(IBGCStream inputStream, bool target) => TargetTransforms.ApplyTransforms(inputStream, target);
    }
}
