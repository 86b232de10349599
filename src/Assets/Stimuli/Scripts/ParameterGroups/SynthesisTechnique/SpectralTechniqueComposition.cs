/*
 * Turns a set of carrier tones into one audio stream by building a single frequency-domain frame
 * whose length comes from the editable Duration. Both GetStream overloads pass the components to
 * SingleFrequencyDomainToneComposer, with the duration converted from milliseconds to seconds and
 * RMS maintenance requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Parameters;
using RALNOFEN.Scale.Interface;
using UnityEngine;
using UnityEngine.Assertions;
using RALNOFEN.Audio.Synthesis;
using RALNOFEN.Audio;
namespace Stimuli.Synthesized {
    [PropertyChoiceInfo("A single Frequency Domain frame is used.  The maximum duration must be specified.  This is used to determine the required size of the Frequency Domain buffer.  Greater duration control can be achieved with a trucator.")]
    [PropertyChoiceTitle("Frequency Domain (Single)", "", ChoiceRenderingModifier.None)]
    [DoubleFieldDisplay("Duration", "Duration", 1000, 0, 60000, "ms")]
    public class FrequencyDomainSingle : StimulusPropertyGroup, ICompositionalTechnique {
        [DisplayInputField("Duration")]
        public double Duration { get; set; }

        [DisplayInputFieldKey("Duration")]
        public string DurationKey { get; set; }

        IBGCStream ICompositionalTechnique.GetStream(IEnumerable<ComplexCarrierTone> components) {
            // Duration is entered in milliseconds but the composer takes seconds, so the default
            // 1000 ms becomes 1.0.
            return new SingleFrequencyDomainToneComposer(components, Duration * 1e-3, TransformRMSBehavior.MaintainRMS);
        }

        IBGCStream ICompositionalTechnique.GetStream(ComplexCarrierTone component) {
            // The one component is wrapped in a one-element sequence so the single-tone path uses
            // the same composer as the multi-tone path.
            const int maxComposedToneCount = 1;
            return new SingleFrequencyDomainToneComposer(Enumerable.Repeat(component, maxComposedToneCount), Duration * 1e-3, TransformRMSBehavior.MaintainRMS);
        }
    }
}
