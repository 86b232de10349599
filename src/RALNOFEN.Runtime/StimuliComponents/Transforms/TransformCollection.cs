// The ordered list of transforms applied to a stimulus or to a whole stimulus collection.
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
    [PropertyGroupTitle("Transforms", "")]
    [PropertyChoiceTitle("Transforms", "")]
    [BoolDisplay("ApplyToStandardInterval", "Apply To Standard Interval", true)]
    [BoolDisplay("ApplyToTargetInterval", "Apply To Target Interval", true)]
    public class TransformCollection : StimulusPropertyGroup
    {
        /// <summary>
        /// Both interval flags default to true, so a new collection transforms standard and target
        /// intervals alike.
        /// </summary>
        [DisplayInputField("ApplyToStandardInterval")]
        public bool ApplyToStandardInterval { get; set; } = true;

        [DisplayInputField("ApplyToTargetInterval")]
        public bool ApplyToTargetInterval { get; set; } = true;

        [PropertyGroupList("Transforms", true)]
        [AppendAddition(
            typeof(LevelRegulatorTransform),
            typeof(SpatializationTransform),
            typeof(PadderTransform),
            typeof(TruncatorTransform),
            typeof(ChannelMaskTransform),
            typeof(InterauralInversionTransform),
            typeof(AmplitudeModulationTransform),
            typeof(DelayTransform),
            typeof(ITDInjectorTransform),
            typeof(BiQuadFilterTransform),
            typeof(ButterworthFIRFilter),
            typeof(CarlileTransform),
            typeof(NoiseVocoderTransform))]
        public List<TransformBase> Transforms { get; set; }

        //Applies each transform in order, to the intervals the collection is set for
        public IBGCStream ApplyTransforms(IBGCStream inputStream, bool target)
        {
            // Returns the input untouched when there is no list or when the flag for this interval
            // is off. Example: target true with ApplyToTargetInterval false returns inputStream as
            // it is; an empty list also returns it unchanged, through the loop.
            if (Transforms == null || (target ? !ApplyToTargetInterval : !ApplyToStandardInterval))
            {
                return inputStream;
            }
            IBGCStream stream = inputStream;
            foreach (TransformBase transform in Transforms)
            {
                // Each transform receives the previous one's output, so reordering the list can
                // change the result.
                stream = transform.Apply(stream);
            }
            return stream;
        }

        public bool HasLevelRegulation()
        {
            // The is test also counts subclasses of LevelRegulatorTransform; a null list gives
            // false.
            return Transforms != null && Transforms.Any(x => x is LevelRegulatorTransform);
        }
    }
}
