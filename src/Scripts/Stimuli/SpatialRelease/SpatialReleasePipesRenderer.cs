/*
 * Renders one spatial-release trial by mixing a target speech clip with up to two masker clips.
 * GenerateNewTrialInfo fills three SpatialReleaseTrackInfo records from the stimulus's target and
 * masking-track settings. BuildBuffer turns each record into a clip via SpatialReleaseLibrary and
 * sums the clips, and the getters report the latest records. Number and color come from
 * SetTrialInfo when it was given an in-range value; otherwise they are drawn at random on each
 * trial. SetTrialInfo must therefore run before a build for its values to be used.
 */
using System;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
    public class SpatialReleasePipesRenderer : SoundBase
    {        
        /// <summary>
        /// Returns null if stimBase is not a SpatialReleasePipesStimulus, because it uses as rather
        /// than a cast.
        /// </summary>
        private SpatialReleasePipesStimulus Stimulus { get { return stimBase as SpatialReleasePipesStimulus; } }
        
        public SpatialReleasePipesRenderer(SpatialReleasePipesStimulus stimulus) : base(stimulus)
        {
            // Number, color and talker start at MAX, and GenerateNewTrialInfo replaces them before
            // a clip is fetched. The target callsign starts at Charlie and the masker callsigns at
            // MAX.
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
        /// Each flag is true when SetTrialInfo received an in-range value for that field. All flags
        /// start false, so until SetTrialInfo runs, every number and color is drawn at random on
        /// each trial.
        /// </summary>
        private bool targetTrackNumberRandom;
        private bool targetTrackColorRandom;
        private bool maskerATrackNumberRandom;
        private bool maskerATrackColorRandom;
        private bool maskerBTrackNumberRandom;
        private bool maskerBTrackColorRandom;
        
        public bool VerifyTarget(SelectionColor color, SelectionNumber number)
        {
            // Compares against the last generated trial. A response matches only when both color
            // and number agree.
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
            // Draws fresh trial info on every build, so the getters and VerifyTarget called
            // afterwards describe this buffer.
            GenerateNewTrialInfo();

            var talker = Stimulus.TargetProperties.ApplyTransforms(SpatialReleaseLibrary.GetSRClip(targetTrack), target);
            // The target stream seeds the mixer, and maskers are added only when enabled. A build
            // with both maskers disabled returns the target alone.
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

        public SelectionColor GetMaskerAColor()
        {
            return maskerATrack.color;
        }

        public SelectionNumber GetMaskerANumber()
        {
            return maskerATrack.number;
        }

        public SelectionColor GetMaskerBColor()
        {
            return maskerBTrack.color;
        }

        public SelectionNumber MaskerBNumber()
        {
            return maskerBTrack.number;
        }

        /// <summary>
        /// Returns a copy, because SpatialReleaseTrackInfo is a struct, so a caller's edits do not
        /// change the renderer.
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
        
        public void SetTrialInfo(SelectionNumber targetNumber, SelectionColor targetColor, 
            SelectionNumber maskerANumber, SelectionColor maskerAColor, 
            SelectionNumber maskerBNumber, SelectionColor maskerBColor)
        {
            targetTrack.number = targetNumber;
            targetTrack.color = targetColor;
            maskerATrack.number = maskerANumber;
            maskerATrack.color = maskerAColor;
            maskerBTrack.number = maskerBNumber;
            maskerBTrack.color = maskerBColor;

            // Example: a target number whose int value is 3 sets the flag and is kept on every
            // later trial. Any value of 8 or above clears the flag, and GenerateNewTrialInfo then
            // draws a new number each trial. Colors use the bound 4 in the same way.
            targetTrackNumberRandom = ((int)targetNumber) < 8;
            targetTrackColorRandom = ((int)targetColor) < 4;
            maskerATrackNumberRandom = ((int)maskerANumber) < 8;
            maskerATrackColorRandom = ((int)maskerAColor) < 4;
            maskerBTrackNumberRandom = ((int)maskerBNumber) < 8;
            maskerBTrackColorRandom = ((int)maskerBColor) < 4;
        }        
        
        /// <summary>
        /// Loads the next trial.
        /// </summary>
        public void GenerateNewTrialInfo()
        {
            // Talker, language and callsign are refreshed from the settings on every trial,
            // whatever SetTrialInfo stored.
            targetTrack.talker = Stimulus.TargetProperties.GetTalker();
            targetTrack.language = Stimulus.TargetProperties.GetTalkerLanguage();
            targetTrack.callsign = Stimulus.TargetProperties.GetCallsign();
            
            maskerATrack.enabled = Stimulus.MaskingTrackA.GetEnabled();
            // Each masker's talker and callsign are generated with the target's and the other
            // masker's settings passed in. Masker A is generated first, then masker B.
            maskerATrack.talker = Stimulus.MaskingTrackA.GenerateTalker(Stimulus.TargetProperties, Stimulus.MaskingTrackB);
            maskerATrack.language = Stimulus.MaskingTrackA.GetTalkerLanguage();
            maskerATrack.callsign = Stimulus.MaskingTrackA.GenerateCallsign(Stimulus.TargetProperties, Stimulus.MaskingTrackB);

            maskerBTrack.enabled = Stimulus.MaskingTrackB.GetEnabled();
            maskerBTrack.talker = Stimulus.MaskingTrackB.GenerateTalker(Stimulus.TargetProperties, Stimulus.MaskingTrackA);
            maskerBTrack.language = Stimulus.MaskingTrackB.GetTalkerLanguage();
            maskerBTrack.callsign = Stimulus.MaskingTrackB.GenerateCallsign(Stimulus.TargetProperties, Stimulus.MaskingTrackA);
            
            // A cleared flag means the value is drawn: the number from CustomRandom.Next(0, 8) and
            // the color from Next(0, 4), each cast to its enum. The drawn value is written into
            // the record but the flag stays cleared, so the next trial draws again.
            if (!targetTrackNumberRandom)
                targetTrack.number = (SelectionNumber) RALNOFEN.Mathematics.CustomRandom.Next(0, 8);
            if (!targetTrackColorRandom)
                targetTrack.color = (SelectionColor) RALNOFEN.Mathematics.CustomRandom.Next(0, 4);
            if (!maskerATrackNumberRandom)
                maskerATrack.number = (SelectionNumber) RALNOFEN.Mathematics.CustomRandom.Next(0, 8);
            if (!maskerATrackColorRandom)
                maskerATrack.color = (SelectionColor) RALNOFEN.Mathematics.CustomRandom.Next(0, 4);
            if (!maskerBTrackNumberRandom)
                maskerBTrack.number = (SelectionNumber) RALNOFEN.Mathematics.CustomRandom.Next(0, 8);
            if (!maskerBTrackColorRandom)
                maskerBTrack.color = (SelectionColor) RALNOFEN.Mathematics.CustomRandom.Next(0, 4);
        }
    }
}
