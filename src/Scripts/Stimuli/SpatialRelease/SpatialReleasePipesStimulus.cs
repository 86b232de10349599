/*
 * Declares the pipes variant of the spatial-release stimulus: a target track and two masking
 * tracks chosen from the listed selection types, with SpatialReleasePipesRenderer as the sound it
 * builds. It also reports whether CRM material exists for each language in use and whether level
 * regulation applies.
 */
using RALNOFEN.Parameters;

namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("CRM Spatial Release Pipes", "CRMSpatialReleasePipes")]
    public class SpatialReleasePipesStimulus : StimulusBase, ISpatialReleaseLanguageUser
    {        
        [AppendSelection(typeof(TargetCRMPipesTrack))]
        public ITargetPipesTrack TargetProperties{get; set;}

        [AppendSelection(typeof(MaskingPipesTrack), typeof(DisabledMaskingTrack))]
        [PropertyGroupTitle("Masking Track 1")]
        public IMaskingPipesTrack MaskingTrackA{get; set;}
        
        [AppendSelection(typeof(MaskingPipesTrack), typeof(DisabledMaskingTrack))]
        [PropertyGroupTitle("Masking Track 2")]
        public IMaskingPipesTrack MaskingTrackB{get; set;}
        
        public override SoundBase ConstructSound()
        {
            return new SpatialReleasePipesRenderer(this);
        }

        public override bool GetHasRequiredModules()
        {
            // Returns false at the first language a track uses that has no CRM material. Returns
            // true when no used language is missing.
            for (var language = TalkerLanguage.English; language < TalkerLanguage.MAX; language++)
            {
                if (GetUsesLanguage(language) && !SpatialReleaseLibrary.GetCRMAvailable(language)) return false;
            }
            
            return true;
        }

        public override bool HasLevelRegulation()
        {
            // True when the base stimulus regulates level. Otherwise all three tracks must
            // regulate it, and a single track without it makes the result false.
            return base.HasLevelRegulation() ||
                (TargetProperties.HasLevelRegulation() &&
                 MaskingTrackA.HasLevelRegulation() &&
                 MaskingTrackB.HasLevelRegulation());
        }
        
        public bool GetUsesLanguage(TalkerLanguage language)
        {
            // && binds tighter than ||, so each null check guards only its own track's language
            // comparison, and a null track simply does not count.
            return TargetProperties  != null && TargetProperties.GetTalkerLanguage()  == language||
                   MaskingTrackA     != null && MaskingTrackA.GetTalkerLanguage()     == language||
                   MaskingTrackB     != null && MaskingTrackB.GetTalkerLanguage()     == language;
        }
    }
}
