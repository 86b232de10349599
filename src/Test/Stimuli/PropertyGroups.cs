/*
 * Holds the configurable list of stimuli plus a transform collection and answers questions that
 * span all of them. Phase start and randomizer setup are handed up to the parent AssessmentInfo
 * when the parent is one, and are silently skipped otherwise. ConstructSound wraps this collection
 * in a StimulusCollectionRenderer with a count limit. The remaining methods fold per-stimulus
 * answers into one result: whether required modules are present, which module types are needed,
 * and whether level regulation applies.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UI = RALNOFEN.Parameters.UI;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.UI;
using RALNOFEN.Parameters.Algorithms;
using Stimuli.Custom;
using Stimuli.Clicks;
using Stimuli.DichoticSentences;
using Stimuli.DigitSequence;
using Stimuli.FM;
using Stimuli.GapDetection;
using Stimuli.Glide;
using Stimuli.MultiBurst;
using Stimuli.STM;
using Stimuli.Synthesized;
using Stimuli.SpatialRelease;
using Stimuli.Transforms;

namespace Stimuli
{
    [PropertyGroupTitle("Stimuli", "")]
    [PropertyChoiceTitle("Default", "A default stimulus collection; no stimuli are required.")]
    public class StimulusCollection : CommonPropertyGroup
    {
        /// <summary>
        /// Only the types named in this attribute are listed for adding to Stimuli; a new stimulus
        /// class must be added here to appear in that list.
        /// </summary>
        [PropertyGroupList("Stimuli")]
        [AppendAddition(
            typeof(STMStimulus),
            typeof(ChiSTMStimulus),
            typeof(MultiBurstStim),
            typeof(FrequencyModulationStimulus),
            typeof(SingleClickStimulus),
            typeof(SequentialClicksStimulus),
            typeof(GlideStimulus),
            typeof(SpatialReleaseStimulus),
            typeof(SpatialReleasePipesStimulus),
            typeof(CRMSentenceStimulus),
            typeof(CRMBabble),
            typeof(DichoticSentencesStimulus),
            typeof(DigitSequenceStimulus),
            typeof(GapDetectionStimulus),
            typeof(WaveformCompositionStimulus),
            typeof(NyquestPackedTonesStimulus),
            typeof(WhiteNoiseStimulus),
            typeof(PulsedPuretoneStimulus),
            typeof(CustomImportStimulus))]
        public List<StimulusBase> Stimuli { get; set; }

        [OverrideDefaultOrdering(100)]
        [AppendSelection(typeof(TransformCollection))]
        public TransformCollection TransformCollection { get; set; }
        /// <summary>
        /// A no-op when the parent is missing or is not an AssessmentInfo, so a collection used on
        /// its own never starts a phase.
        /// </summary>
        public void InitiatePhase(GenerationPhase trial)
        {
            if(GetParent() is AssessmentInfo assessmentInfo)
            {
                assessmentInfo.InitiatePhase(trial);
            }
        }
        /// <summary>
        /// The getter is passed on rather than invoked here, so AssessmentInfo decides when and how
        /// often to create the Random instances.
        /// </summary>
        public void InitializeAllRandomizers(Func<System.Random> randomizerGetter)
        {
            if(GetParent() is AssessmentInfo assessmentInfo)
            {
                assessmentInfo.InitializeRandomizers(randomizerGetter);
            }
        }

        public StimulusCollectionRenderer ConstructSound()
        {
            // Same as ConstructSound(4); the fixed limit is the only difference from the other
            // overload.
            var stimCollection = new StimulusCollectionRenderer(this, 4); 
            return stimCollection;

        }

        public StimulusCollectionRenderer ConstructSound(int maxCount)
        {
            var stimCollection = new StimulusCollectionRenderer(this, maxCount);
            return stimCollection;

        }

        /// <summary>
        /// Enumerable.All returns true for an empty list, so a collection with no stimuli reports
        /// that all required modules are present; a null Stimuli throws ArgumentNullException.
        /// </summary>
        public virtual bool GetHasRequiredModules()
        {
            return Stimuli.All((x) =>
            {
                return x.GetHasRequiredModules();
            });
        }

        /// <summary>
        /// Only the first matching branch runs for each stimulus, so a stimulus that implements
        /// ISpatialReleaseLanguageUser is never also counted as dichotic or digits. Nothing is
        /// deduplicated here, so two stimuli that need the same module add it twice unless the
        /// collection itself ignores duplicates.
        /// </summary>
        public void PopulateModuleTypes(ICollection<ModuleType> moduleCollection)
        {
            foreach(StimulusBase x in Stimuli)
            {
                if(x is ISpatialReleaseLanguageUser srelUser)
                {
                    for(TalkerLanguage lang = TalkerLanguage.English; lang < TalkerLanguage.MAX; lang++)
                    {
                        if(srelUser.GetUsesLanguage(lang))
                        {
                            // Relies on the enum ordering: each language's module is
                            // CoordinateResponse_EN shifted by the integer value of lang, so the
                            // ModuleType entries must follow the TalkerLanguage order.
                            moduleCollection.Add(ModuleType.CoordinateResponse_EN + (int)lang);
                        }
                    }
                }
                else if(x is DichoticSentencesStimulus dich)
                {
                    moduleCollection.Add(ModuleType.DichoticSentences);
                }
                else if(x is DigitSequenceStimulus digi)
                {
                    moduleCollection.Add(ModuleType.Digits);
                }
            }
        }

        public bool HasLevelRegulation()
        {
            // True if the transforms regulate level, or if every stimulus does. Because All is
            // true on an empty list, a collection with no stimuli also returns true, and a null
            // TransformCollection throws before the stimuli are checked.
            return TransformCollection.HasLevelRegulation() ||  Stimuli.All(x => x.HasLevelRegulation());
        }
    }
}
