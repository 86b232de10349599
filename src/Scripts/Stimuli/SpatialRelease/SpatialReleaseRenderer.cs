/*
 * Renders one spatial-release trial by summing a target speech clip with up to two masker clips.
 * GenerateNewTrialInfo fills one SpatialReleaseTrackInfo per track entirely from the stimulus
 * settings, number and color included. BuildBuffer calls it first, then fetches and transforms
 * each clip through SpatialReleaseLibrary. The getters and VerifyTarget read the records left by
 * the latest build.
 */
using System;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
    public class SpatialReleaseRenderer : SoundBase
    {        
        /// <summary>
        /// Returns null when stimBase is not a SpatialReleaseStimulus, because of the as cast.
        /// </summary>
        private SpatialReleaseStimulus Stimulus { get { return stimBase as SpatialReleaseStimulus; } }
        
        public SpatialReleaseRenderer(SpatialReleaseStimulus stimulus) : base(stimulus)
        {
            // These are placeholders. GenerateNewTrialInfo overwrites every field of all three
            // records before any clip is fetched, except the target's enabled flag, which stays
            // true.
            targetTrack = new SpatialReleaseTrackInfo
            {
                callsign = Callsign.Charlie,
                number = SelectionNumber.MAX,
                color = SelectionColor.MAX,
                talker = Talker.MAX,
                language = TalkerLanguage.English,
                enabled = true
            };
            maskerATrack = new SpatialReleaseTrackInfo
            {
                callsign = Callsign.MAX,
                number = SelectionNumber.MAX,
                color = SelectionColor.MAX,
                talker = Talker.MAX,
                language = TalkerLanguage.English,
                enabled = true
            };
            maskerBTrack = new SpatialReleaseTrackInfo
            {
                callsign = Callsign.MAX,
                number = SelectionNumber.MAX,
                color = SelectionColor.MAX,
                talker = Talker.MAX,
                language = TalkerLanguage.English,
                enabled = true
            };
        }
        
        private SpatialReleaseTrackInfo targetTrack;
        private SpatialReleaseTrackInfo maskerATrack;
        private SpatialReleaseTrackInfo maskerBTrack;

        /// <summary>
        /// Checks a response against the target of the latest build. Both color and number must
        /// match.
        /// </summary>
        public bool VerifyTarget(SelectionColor color, SelectionNumber number)
        {
            return targetTrack.color == color && targetTrack.number == number;
        }
        /// <summary>
        /// Builds the trial.
        /// </summary>
        /// <returns>The buffer.</returns>
        /// <param name="target">If set to <c>true</c> target.</param>
        /// <param name="index">Index.</param>
        protected override RALNOFEN.Audio.IBGCStream BuildBuffer(bool target, int index = 0)
        {
            // Fetches new trial info on every build, so VerifyTarget and the getters called
            // afterwards match this buffer.
            GenerateNewTrialInfo();
            
            var talker = Stimulus.TargetProperties.ApplyTransforms(SpatialReleaseLibrary.GetSRClip(targetTrack), target);
            // The target is the base stream and disabled maskers are skipped, leaving just the
            // target when neither masker is enabled.
            var adder = new StreamAdder(talker);

            if (maskerATrack.enabled)
            {
                adder.AddStream(Stimulus.MaskingTrackA.ApplyTransforms(SpatialReleaseLibrary.GetSRClip(maskerATrack), target));
            }

            if (maskerBTrack.enabled)
            {
                adder.AddStream(Stimulus.MaskingTrackB.ApplyTransforms(SpatialReleaseLibrary.GetSRClip(maskerBTrack), target));
            }

            return adder;
        }

        public SelectionColor GetTargetColor()
        {
            return targetTrack.color;
        }

        public SelectionNumber GetTargetNumber()
        {
            return targetTrack.number;
        }

        /// <summary>
        /// Returns a struct copy, so changes made by the caller do not reach the renderer.
        /// </summary>
        public SpatialReleaseTrackInfo GetTargetTrackInfo()
        {
            return targetTrack;
        }

        public SpatialReleaseTrackInfo GetTargetMaskerAInfo()
        {
            return maskerATrack;
        }

        public SpatialReleaseTrackInfo GetTargetMaskerBInfo()
        {
            return maskerBTrack;
        }

        /// <summary>
        /// Loads the next trial.
        /// </summary>
        public void GenerateNewTrialInfo()
        {
            // The target's values come directly from its settings, with nothing drawn here.
            targetTrack.talker = Stimulus.TargetProperties.GetTalker();
            targetTrack.language = Stimulus.TargetProperties.GetTalkerLanguage();
            targetTrack.callsign = Stimulus.TargetProperties.GetCallsign();
            targetTrack.number = Stimulus.TargetProperties.GetNumber();
            targetTrack.color = Stimulus.TargetProperties.GetColor();
            
            // Masker A is generated before masker B, and each is given the target's and the other
            // masker's settings. All fields are still filled when a masker is disabled.
            maskerATrack.enabled = Stimulus.MaskingTrackA.GetEnabled();
            maskerATrack.talker = Stimulus.MaskingTrackA.GenerateTalker(Stimulus.TargetProperties, Stimulus.MaskingTrackB);
            maskerATrack.language = Stimulus.MaskingTrackA.GetTalkerLanguage();
            maskerATrack.callsign = Stimulus.MaskingTrackA.GenerateCallsign(Stimulus.TargetProperties, Stimulus.MaskingTrackB);
            maskerATrack.number = Stimulus.MaskingTrackA.GenerateNumber(Stimulus.TargetProperties, Stimulus.MaskingTrackB);
            maskerATrack.color = Stimulus.MaskingTrackA.GenerateColor(Stimulus.TargetProperties, Stimulus.MaskingTrackB);

            maskerBTrack.enabled = Stimulus.MaskingTrackB.GetEnabled();
            maskerBTrack.talker = Stimulus.MaskingTrackB.GenerateTalker(Stimulus.TargetProperties, Stimulus.MaskingTrackA);
            maskerBTrack.language = Stimulus.MaskingTrackB.GetTalkerLanguage();
            maskerBTrack.callsign = Stimulus.MaskingTrackB.GenerateCallsign(Stimulus.TargetProperties, Stimulus.MaskingTrackA);
            maskerBTrack.number = Stimulus.MaskingTrackB.GenerateNumber(Stimulus.TargetProperties, Stimulus.MaskingTrackA);
            maskerBTrack.color = Stimulus.MaskingTrackB.GenerateColor(Stimulus.TargetProperties, Stimulus.MaskingTrackA);
        }
    }
}
