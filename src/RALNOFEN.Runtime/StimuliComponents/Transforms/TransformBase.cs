// The base of the stimulus transforms (a property group that changes a stream).
using System.Collections.Generic;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
    [PropertyGroupTitle("Transform", "")]
    public abstract class TransformBase : StimulusPropertyGroup
    {
        protected abstract IBGCStream ApplyTransform(IBGCStream inputStream);

        /// <summary>
        /// The public entry point for every transform. Subclasses override ApplyTransform, and
        /// callers such as TransformCollection go through Apply.
        /// </summary>
        public IBGCStream Apply(IBGCStream inputStream)
        {
            return ApplyTransform(inputStream);
        }

        /// <summary>
        /// Builds a new list on each call, pairing each TransformRMSBehavior value, cast to int,
        /// with its label in the order given here.
        /// </summary>
        public static List<ValueNamePair> GetRMSBehaviorChoices()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)TransformRMSBehavior.Passthrough, "Passthrough"),
                new ValueNamePair((int)TransformRMSBehavior.PreservePreTransformRMS, "Preserve Pre-Transform RMS"),
                new ValueNamePair((int)TransformRMSBehavior.MaintainRMS, "Maintain RMS"),
            };
        }
    }
}
