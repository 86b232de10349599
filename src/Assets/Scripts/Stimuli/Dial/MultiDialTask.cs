/*
 * Holds the settings of a dial task and hands them to the running task through explicit interface
 * members, converting the inter-trial duration from milliseconds to seconds on the way. The same
 * object acts as a single control source: templates registered through
 * RegisterControlledParameters are kept in a shared set, stepped at once to the initial step,
 * moved together by SetStepValue, and finalized with the value given to SetOutputStepValue when
 * PopulateScriptContext runs. CleanupLinks empties the set, so a later registration starts with no
 * templates. The initial step and inter-stimulus duration come from selectable fixed or roving
 * strategies.
 */
using System.Collections.Generic;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Parameters.Algorithms.FixedCollection;
using RALNOFEN.Parameters.Exceptions;
using RALNOFEN.Scripting;

namespace Stimuli.Dial
{
    /// <summary>
    /// Each display attribute binds a key to a default and an allowed range. For example, StepRange
    /// defaults to 10 within 1 to 10000, and InterTrialDuration is entered in milliseconds.
    /// </summary>
    [PropertyChoiceTitle("Dial", ""),
     StringFieldDisplay("TitleText", "Title", ""),
     StringFieldDisplay("IncreaseText", "Step Up Label", ""),
     StringFieldDisplay("DecreaseText", "Step Down Label", ""),
     BoolDisplay("MaskBounds", "Mask Bounds", false),
     IntFieldDisplay("StepRange", "Step Range", 10, 1, 10000, "steps"),
     DoubleFieldDisplay("RotationsPerStep", "Rotations Per Step", 0.05, 0.000125, 1.0, ""),
     DoubleFieldDisplay("InterTrialDuration", "InterTrial Duration", 500.0, 0.0, 100000, "ms")]
    public class DialTask : StimulusPropertyGroup, ITaskConfiguration, IDialTaskParameters, IResponseCollectionTask, IControlSource
    {
        [DisplayInputField("TitleText")] public string TitleText {get;set;}
        [DisplayInputField("IncreaseText")] public string IncreaseText {get;set;}
        [DisplayInputField("DecreaseText")] public string DecreaseText {get;set;}
        [DisplayInputField("MaskBounds")] public bool MaskBounds {get;set;}
        [DisplayInputField("InterTrialDuration")] public double InterTrialDuration {get;set;}
        /// <summary>
        /// The chosen strategy is asked again on every read of
        /// IDialTaskParameters.InterStimulusDuration, so a roving choice can give a new value each
        /// time.
        /// </summary>
        [AppendSelection(typeof(FixedInterStimulusDuration), typeof(RovingInterStimulusDuration))] public IInterStimulusDuration InterStimulusDuration {get;set;}
        [DisplayInputField("StepRange")] public int StepRange { get; set; }
        [DisplayInputFieldKey("StepRange")] public string StepRangeKey { get; set; }
        /// <summary>
        /// The default of 0.05 rotations per step gives 1 / 0.05 = 20 steps for a full turn of the
        /// dial.
        /// </summary>
        [DisplayInputField("RotationsPerStep")] public double RotationsPerStep {get;set;}
        [DisplayInputFieldKey("RotationsPerStep")] public string RotationsPerStepKey {get;set;}
        [AppendSelection(typeof(FixedStepValue), typeof(RovingStepValue))] public IStepValue InitialStepValue {get;set;}
        [AppendSelection(typeof(FixedCollectionAlgorithm), typeof(ExpandingCollectionAlgorithm), typeof(ScriptedCollectionAlgorithm))]
        public IResponseCollectionAlgorithm Algorithm { get; set; }

        TaskType ITaskConfiguration.GetTaskType()
        {
            return TaskType.DialTask;
        }

        IAlgorithm ITaskConfiguration.GetAlgorithm()
        {
            return Algorithm;
        }

        string IDialTaskParameters.TitleText
        {
            get{return TitleText;}
        }

        string IDialTaskParameters.IncreaseText
        {
            get{return IncreaseText;}
        }

        string IDialTaskParameters.DecreaseText
        {
            get{return DecreaseText;}
        }

        bool IDialTaskParameters.MaskBounds
        {
            get {return MaskBounds;}
        }

        double IDialTaskParameters.InterTrialDuration
        {
            // The field is in milliseconds and the interface reports seconds, so the default of
            // 500 ms is returned as 0.5.
            get {return 0.001 * InterTrialDuration;}
        }

        double IDialTaskParameters.InterStimulusDuration
        {
            get{return InterStimulusDuration.GetDuration();}
        }

        double IDialTaskParameters.RotationsPerStep
        {
            get{return RotationsPerStep;}
        }

        int IDialTaskParameters.StepRange
        {
            get{return StepRange;}
        }

        int IDialTaskParameters.InitialStepValue
        {
            get{return InitialStepValue.GetStepValue();}
        }

        /// <summary>
        /// Moves every controlled template to stepNumber only if all of them accept it; otherwise
        /// nothing is moved and OutOfBounds is returned.
        /// </summary>
        StepStatus IDialTaskParameters.SetStepValue(int stepNumber)
        {
            // With StepRange 10, steps up to 9 pass this check and step 10 or higher is refused.
            // Only this upper limit is checked here; any other limit is left to each template's
            // CouldStepTo.
            if(stepNumber >= StepRange)
            {
                return StepStatus.OutOfBounds;
            }

            // All templates are asked before any is stepped, so a refusal from one cannot leave
            // the others at the new step.
            bool couldStepTo = true;
            foreach(ControlledParameterTemplate template in controlledParameters)
            {
                couldStepTo &= template.CouldStepTo(stepNumber);
            }
            if(!couldStepTo)
            {
                return StepStatus.OutOfBounds;
            }

            // The outcomes of all templates are combined bitwise. With no registered templates the
            // loop does not run and the result stays None.
            StepStatus stepOutcome = StepStatus.None;
            foreach(ControlledParameterTemplate template in controlledParameters)
            {
                stepOutcome |= template.StepTo(stepNumber);
            }
            return stepOutcome;
        }

        IResponseCollectionAlgorithm IResponseCollectionTask.GetAlgorithm()
        {
            return Algorithm;
        }

        void IResponseCollectionTask.SetOutputStepValue(double stepValue)
        {
            // Kept until PopulateScriptContext, which hands it to every template. If this is never
            // called, the field keeps its default of 0.0.
            outputStepValue = stepValue;
        }

        int IControlSource.GetSourceCount()
        {
            return 1;
        }

        string IControlSource.GetSourcePathDisplayName(int index)
        {
            // Only index 0 is valid, because GetSourceCount reports a single source. Any other
            // index throws with this group's path.
            if(index != 0)
            {
                throw new ParameterizedCompositionException(string.Format("Unexpected Source index: {0}", index), this.GetGroupPath(false));
            }
            return "Dial Parameter";
        }

        void IControlSource.RegisterControlledParameters(IEnumerable<ControlledParameterTemplate> controlledTemplates)
        {
            // Adding a template already in the set leaves the set unchanged, but the template is
            // still stepped again. Each template is stepped with a fresh GetStepValue call.
            foreach(ControlledParameterTemplate template in controlledTemplates)
            {
                controlledParameters.Add(template);
                template.StepTo(InitialStepValue.GetStepValue());
            }
        }

        void IControlSource.CleanupLinks()
        {
            // Drops every link. Until templates are registered again, SetStepValue and
            // PopulateScriptContext have nothing to act on.
            controlledParameters.Clear();
        }

        void IControlSource.PopulateScriptContext(GlobalRuntimeContext scriptContext)
        {
            // Each template is finalized with the stored output step value before it writes its
            // outputs into the script context.
            foreach(ControlledParameterTemplate template in controlledParameters)
            {
                template.FinalizeParameters(outputStepValue);
                template.PopulateScriptContextOutputs(scriptContext);
            }
        }
        
        /// <summary>
        /// A set keeps each template at most once, so a later SetStepValue steps it once per call.
        /// </summary>
        readonly HashSet<ControlledParameterTemplate> controlledParameters = new HashSet<ControlledParameterTemplate>();
        double outputStepValue;
    }

    /// <summary>
    /// Returns the configured initial step unchanged. The default is 0, within the range 0 to
    /// 10000.
    /// </summary>
    [IntFieldDisplay("Value", "Initial Step", 0, 0, 10000, "")]
    public class FixedStepValue : SimpleValueStore<int>, IStepValue
    {
        int IStepValue.GetStepValue()
        {
            return Value;
        }
    }

    /// <summary>
    /// Returns the value drawn by the randomizing base class from its bounds, central value and
    /// radius settings.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23"),
     IntFieldDisplay("LowerBound", "Initial Step Lower Bound", 0, 0, 10000, ""),
     IntFieldDisplay("UpperBound", "Initial Step Upper Bound", 10, 0, 10000, ""),
     IntFieldDisplay("CentralValue", "Initial Step Central Value", 5, 1, 10000, ""),
     IntFieldDisplay("RovingRadius", "Initial Step Roving Radius", 3, 0, 10000, "")]
    public class RovingStepValue : RandomizingIntProperty, IStepValue
    {
        int IStepValue.GetStepValue()
        {
            return IntValue;
        }
    }
}
