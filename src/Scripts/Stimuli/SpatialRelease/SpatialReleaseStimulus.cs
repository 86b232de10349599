/*
 * Declares the standard spatial-release stimulus: a target track and two masking tracks picked
 * from the listed selection types, building a SpatialReleaseRenderer. It checks that CRM material
 * exists for every language the tracks use. It reports level regulation when the base stimulus
 * regulates level or all three tracks do.
 */
using RALNOFEN.Parameters;

namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("CRM Spatial Release", "CRMSpatialRelease")]
    public class SpatialReleaseStimulus : StimulusBase, ISpatialReleaseLanguageUser
    {        
        [AppendSelection(typeof(TargetCRMTrack))]
        public ITargetTrack TargetProperties{get; set;}

        [AppendSelection(typeof(MaskingTrack), typeof(DisabledMaskingTrack))]
        [PropertyGroupTitle("Masking Track 1")]
        public IMaskingTrack MaskingTrackA{get; set;}
        
        [AppendSelection(typeof(MaskingTrack), typeof(DisabledMaskingTrack))]
        [PropertyGroupTitle("Masking Track 2")]
        public IMaskingTrack MaskingTrackB{get; set;}
        
        public override SoundBase ConstructSound()
        {
            return new SpatialReleaseRenderer(this);
        }

        public override bool GetHasRequiredModules()
        {
            // Walks every language from English up to MAX and returns false at the first one a
            // track uses but the library lacks.
            for (var language = TalkerLanguage.English; language < TalkerLanguage.MAX; language++)
            {
                if (GetUsesLanguage(language) && !SpatialReleaseLibrary.GetCRMAvailable(language)) return false;
            }
            
            return true;
        }

        public override bool HasLevelRegulation()
        {
            // Base regulation alone is enough. Otherwise the target and both maskers must all
            // regulate level.
            return base.HasLevelRegulation() ||
                   (TargetProperties.HasLevelRegulation() &&
                    MaskingTrackA.HasLevelRegulation() &&
                    MaskingTrackB.HasLevelRegulation());
        }
        
        public bool GetUsesLanguage(TalkerLanguage language)
        {
            // Operator precedence makes this three guarded comparisons joined by ||, so a null
            // track is skipped instead of dereferenced.
            return TargetProperties  != null && TargetProperties.GetTalkerLanguage()  == language||
                   MaskingTrackA     != null && MaskingTrackA.GetTalkerLanguage()     == language||
                   MaskingTrackB     != null && MaskingTrackB.GetTalkerLanguage()     == language;
        }
    }
}
