// An auditory assessment (task configuration, stimuli, testing features, stage precursor) as a property group.
using System;
using System.Collections.Generic;
using System.Linq;
using LightJson;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Scripting;
using Stimuli.DichoticSentences;
using Stimuli.DigitSequence;
using Stimuli.Dial;
using Stimuli.OpenInterval;
using Stimuli.REABXTask;
using Stimuli.YesNo;

namespace Stimuli
{
    /// <summary>
    /// Holds one assessment's task, stimuli, testing features and precursor. The methods below form
    /// a run cycle: InitializeScripts, InitializeAssessment, PopulateOutputs and Cleanup.
    /// </summary>
    [PropertyGroupTitle("Assessment", "")]
    [PropertyChoiceTitle("Assessment", "")]
    [StringFieldDisplay("Name", "Assessment Name")]
    public class AssessmentInfo : CommonPropertyGroup
    {
        [DisplayInputField("Name")]
        public string Name { get; set; }

        [AppendSelection(
            typeof(FourInterval),
            typeof(FourIntervalChoice),
            typeof(ThreeInterval),
            typeof(CRMGrid),
            typeof(CRMPipes),
            typeof(SpaceRacePipes),
            typeof(DigitSequenceTask),
            typeof(DSITask),
            typeof(REABX),
            typeof(DialTask),
            typeof(YesNoTask),
            typeof(OpenIntervalTask),
            typeof(CustomSelectionTask))]
        public ITaskConfiguration TaskConfiguration { get; set; }

        [AppendSelection(typeof(StimulusCollection))]
        public StimulusCollection StimulusCollection { get; set; }

        [AppendSelection(typeof(TestingFeatures))]
        public ITestingFeatures TestingFeatures { get; set; }

        [AppendSelection(typeof(AlwaysRunPrecursor), typeof(StringComparisonPrecursor))]
        public IStagePrecursor StagePrecursor { get; set; }

        /// <summary>
        /// This is true for assessments loaded from the standard folder. AssessmentSerialization
        /// refuses to overwrite those and clears the flag whenever an assessment is saved.
        /// </summary>
        public bool standard = false;

        public TaskType TaskType => TaskConfiguration.GetTaskType();

        public AssessmentInfo()
        {
        }

        /// <summary>
        /// Reads the JSON first and then sets the flag, so the value passed in is the one that
        /// stands.
        /// </summary>
        public AssessmentInfo(JsonObject assessmentData, bool standard)
        {
            Deserialize(assessmentData);
            this.standard = standard;
        }

        /// <summary>
        /// Builds the copy from this object's own serialized JSON. The copy keeps the same standard
        /// flag and parent, so group paths resolve as they do for the original.
        /// </summary>
        public AssessmentInfo Clone()
        {
            var clone = new AssessmentInfo(Serialize(), standard);
            clone.SetParent(GetParent());
            return clone;
        }

        public bool HasLevelRegulation() => StimulusCollection.HasLevelRegulation();

        public bool GetHasRequiredModules() => StimulusCollection.GetHasRequiredModules();

        public void PopulateModuleTypes(ICollection<ModuleType> moduleTypes) => StimulusCollection.PopulateModuleTypes(moduleTypes);

        //Script-driven groups run once the battery's variables are read in
        public void InitializeScripts(GlobalRuntimeContext scriptContext)
        {
            // Groups with a higher InitPriority initialize first, so 5 runs before 1. Ties keep
            // their order from GetAll, because OrderByDescending is stable.
            foreach (IBescriptedPropertyGroup group in this.GetAll<IBescriptedPropertyGroup>().OrderByDescending(x => x.InitPriority).ToList())
            {
                group.Initialize(scriptContext);
            }
        }

        //Links each controlled parameter to the control source (the algorithm) that steps it
        public void InitializeAssessment()
        {
            this.LinkControlSources();
        }

        /// <summary>
        /// Each line has the form "group path: value at the current step".
        /// </summary>
        public IEnumerable<string> GetControlledParameterLines()
        {
            return this.GetAll<ControlledParameterTemplate>().Select(x => $"{x.GetGroupPath()}: {x.ValueAtStep(x.CurrentStep)}");
        }

        public string GetControlledParameterDisplay() => string.Join("\n", GetControlledParameterLines());

        /// <summary>
        /// The result is keyed by group path, so two templates with the same path would leave only
        /// the last value.
        /// </summary>
        public JsonObject GetLoggedParameters()
        {
            var parameters = new JsonObject();
            foreach (ControlledParameterTemplate template in this.GetAll<ControlledParameterTemplate>())
            {
                parameters[template.GetGroupPath()] = PropertyGroupExtensions.ToJson(template.ValueAtStep(template.CurrentStep));
            }
            return parameters;
        }

        //The algorithm's results and the output fields go to the battery's variables, and are returned for the log
        public JsonArray PopulateOutputs(GlobalRuntimeContext scriptContext)
        {
            // Both populate steps write into scriptContext before the keys are read back, so the
            // log shows the values just stored. A key that was never set is logged as null.
            this.PopulateControlSourceOutputs(scriptContext);
            this.PopulateScriptContextOutputs(scriptContext);

            var outputs = new JsonArray();
            foreach (KeyInfo info in this.GetOutputKeyInfos())
            {
                outputs.Add(new JsonObject
                {
                    ["Key"] = info.key,
                    ["Value"] = scriptContext.VariableExists(info.key) ? PropertyGroupExtensions.ToJson(scriptContext.GetRawValue(info.key)) : JsonValue.Null,
                });
            }
            return outputs;
        }

        /// <summary>
        /// Undoes the links made by InitializeAssessment.
        /// </summary>
        public void Cleanup()
        {
            this.CleanupControlLinks();
        }
    }
}
