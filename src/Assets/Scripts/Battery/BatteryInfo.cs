/*
 * Holds a battery: a name, a description and a list of stages. It is built either from JSON
 * through the (JsonObject, bool) constructor or from a name plus stages. In the second case each
 * stage goes through AddClone, which serializes it and rebuilds it into Stages. Clone round-trips
 * the whole battery through Serialize and the JSON constructor, and can turn shared assessment
 * stages into local ones. Loose stage copies go through the static CreateStageClone, which
 * CloneBatteryStageInfo also calls.
 */
using System;
using System.Linq;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using RALNOFEN.Users;
using LightJson;
using LightJson.Serialization;
using System.Collections.Generic;
using Serialization;
using UnityEngine;

namespace Stimuli
{
    [PropertyGroupTitle ("Battery")]
    [PropertyChoiceTitle ("Custom")]
    [StringFieldDisplay ("Name","Battery Name")]
    [MultiLineStringFieldDisplay ("Description","Battery Description")]
    public class BatteryInfo : CommonPropertyGroup
    {
        [DisplayInputField("Name")]
        public string Name{
            get;
            set;
        }

        [DisplayInputField("Description")]
        public string Description{
            get;
            set;
        }

        [PropertyGroupList("Stages", true)]
        [AppendAddition(typeof(LocalAssessmentStageInfo),
            typeof(SharedAssessmentStageInfo),
            typeof(SubBatteryStageInfo),
            typeof(ConditionalSubBatteryStageInfo),
            typeof(InstructionsStageInfo),
            typeof(SurveyStageInfo),
            typeof(InputStageInfo),
            typeof(ScriptStageInfo),
            typeof(BreakStageInfo),
            typeof(ReportStageInfo),
            typeof(ConfigurationStageInfo),
            typeof(IncrementProgressStageInfo),
            typeof(DogsAndMonkeysStageInfo),
            typeof(CorsiBlocksStageInfo),
            typeof(MatrixReasoningStageInfo),
            typeof(VisualizationStageInfo),
            typeof(ACT.TrailMaking.TrailMakingInstructionsStageInfo),
            typeof(ACT.TrailMaking.TrailMakingDemonstrationStageInfo),
            typeof(ACT.TrailMaking.TrailMakingTaskStageInfo),
            typeof(ACT.WordList.WordListInstructionsStageInfo),
            typeof(ACT.WordList.WordListShowWordsStageInfo),
            typeof(ACT.WordList.WordListRecallStageInfo),
            typeof(ACT.WordList.WordListRecognitionStageInfo),
            typeof(ACT.WordList.WordListPlayAudioStageInfo),
            typeof(ACT.WordList.WordListWordPairStageInfo),
            typeof(ACT.WordList.WordListWordPairRecallStageInfo),
            typeof(ACT.WordList.WordListBostonImagesStageInfo),
            typeof(ACT.WordList.WordListMultipleChoiceStageInfo),
            typeof(ACT.Drawing.DrawingInstructionsStageInfo),
            typeof(ACT.Drawing.DrawingCopyStageInfo),
            typeof(ACT.Drawing.DrawingFreehandStageInfo),
            typeof(ACT.Question.QuestionSingleStageInfo),
            typeof(ACT.Question.QuestionMultiStageInfo),
            typeof(AvdatStageInfo),
            typeof(ReadingSpeedStageInfo),
            typeof(PipesStageInfo),
            typeof(SpaceRaceStageInfo),
            typeof(SpaceRaceTutorialStageInfo),
            typeof(Stimuli.Pod.PodInitializationStageInfo))]
        public List<BatteryStageInfo> Stages { get; set; }

        public int StageCount => Stages.Count;

        /// <summary>
        /// Defaults to false. The JSON constructor sets it from its argument, and Clone passes
        /// false, so a clone is not marked standard.
        /// </summary>
        public bool standard = false;

        public string filePath = "";

        public BatteryInfo()
        {
        }

        public BatteryInfo(JsonObject batteryData, bool standard)
        {
            Deserialize (batteryData);
            // This is assigned after Deserialize, so the caller's flag is the value that stands.
            this.standard = standard;
        }

        public BatteryInfo(string name)
        {
            Name = name;
            this.BuildPartialPropertyGroup ();
        }

        public BatteryInfo(string name, string description, IEnumerable<BatteryStageInfo> stageInfo)
        {
            Name = name;
            Description = description;
            // The group is set up before the loop. Each stage is then added through AddClone, so
            // the list gets items rebuilt from the stages' JSON rather than the passed objects.
            this.BuildPartialPropertyGroup ();
            foreach (BatteryStageInfo s in stageInfo) {
                AddClone (s);
            }
        }

        public BatteryInfo(string name, BatteryStageInfo stageInfo)
        {
            Name = name;
            this.BuildPartialPropertyGroup ();
            AddClone (stageInfo);
        }

        /// <summary>
        /// Serializes the battery, overwrites Name with the trimmed newName ("  Copy " becomes
        /// "Copy") and rebuilds it with standard false. With forceLocal, each
        /// SharedAssessmentStageInfo in the copy is replaced by a LocalAssessmentStageInfo that
        /// wraps a clone of its assessment.
        /// </summary>
        public BatteryInfo Clone(string newName, bool forceLocal = false)
        {
            JsonObject serialized = Serialize ();
            serialized["Name"] = newName.Trim ();
            BatteryInfo clone = new BatteryInfo (serialized, false);
            if (forceLocal) {
                for (int i = 0; i < clone.Stages.Count; i++) {
                    if (clone.Stages[i] is SharedAssessmentStageInfo) {
                        clone.Stages[i] = new LocalAssessmentStageInfo (((SharedAssessmentStageInfo)clone.Stages[i]).GetAssessment ().Clone ());
                        // The replacement is constructed directly rather than deserialized into
                        // the clone, so its parent is set by hand.
                        clone.Stages[i].SetParent (clone);
                    }
                }
            }

            return clone;
        }

        public List<BatteryStageInfo> GetStagesListDeepClone()
        {
            return Stages.Select (CreateStageClone).ToList ();
        }

        /// <summary>
        /// Out-of-range indices give null instead of throwing. With three stages, 3 or -1 returns
        /// null and 2 returns a copy of the last stage.
        /// </summary>
        public BatteryStageInfo GetOrphanedStageClone(int index)
        {
            if (index < 0 || index >= Stages.Count) {
                return null;
            }
            return CreateStageClone (Stages[index]);
        }

        public static BatteryStageInfo CreateStageClone(BatteryStageInfo stage)
        {
            // Passes the Stages PropertyInfo as the list the stage belongs to. The as cast yields
            // null if the copy is not a BatteryStageInfo.
            return stage.CloneOrphanListItem (typeof(BatteryInfo).GetProperty (nameof (Stages))) as BatteryStageInfo;
        }

        public void AddClone(BatteryStageInfo batteryStageInfo)
        {
            // Appends a copy: the stage's serialized form is rebuilt into Stages by
            // DeserializeListItem, instead of the instance itself being added.
            this.DeserializeListItem (GetType().GetProperty(nameof(Stages)), Stages, batteryStageInfo.Serialize());
        }
    }
}
