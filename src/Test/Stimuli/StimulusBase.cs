// The base of every stimulus property group (intervals it plays in, its transforms, its renderer).
using RALNOFEN.Parameters;
using Stimuli.Transforms;

namespace Stimuli
{
    [PropertyGroupTitle("Stimulus", "")]
    [BoolDisplay("ApplyToStandardInterval", "Apply To Standard Interval", true)]
    [BoolDisplay("ApplyToTargetInterval", "Apply To Target Interval", true)]
    public abstract class StimulusBase : StimulusPropertyGroup
    {
        public const double DefaultSamplingRate = 44100.0;

        [DisplayInputField("ApplyToStandardInterval")]
        public bool ApplyToStandardInterval { get; set; }

        [DisplayInputField("ApplyToTargetInterval")]
        public bool ApplyToTargetInterval { get; set; }

        [OverrideDefaultOrdering(100)]
        [AppendSelection(typeof(TransformCollection))]
        public TransformCollection TransformCollection { get; set; }

        public double SamplingRate => DefaultSamplingRate;

        //Rendered buffers are stereo
        public int Channels => 2;

        public abstract SoundBase ConstructSound();

        public virtual bool GetHasRequiredModules()
        {
            return true;
        }

        public virtual bool HasLevelRegulation()
        {
            return TransformCollection != null && TransformCollection.HasLevelRegulation();
        }

        //A deferred stimulus is built last, to the duration of the others combined
        public virtual bool UtilizesDeferredFeature()
        {
            return false;
        }

        public virtual void UpdateDeferredDuration(double duration)
        {
        }
    }
}
