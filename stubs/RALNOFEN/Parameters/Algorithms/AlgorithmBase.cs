// Working replacement of the RALNOFEN tools library: trial algorithms and the control sources that step controlled values.
using System.Collections.Generic;
using System.Linq;
using LightJson;
using RALNOFEN.Scripting;

namespace RALNOFEN.Parameters
{
    //Drives controlled values (ControlledParameterTemplate) through their steps
    public interface IControlSource
    {
        int GetSourceCount();
        string GetSourcePathDisplayName(int index);
        void RegisterControlledParameters(IEnumerable<ControlledParameterTemplate> controlledTemplates);
        void CleanupLinks();
        void PopulateScriptContext(GlobalRuntimeContext scriptContext);
    }

    public static class ControlSourceExtensions
    {
        //Registers every controlled value of the tree with the control source channel it names (channels numbered
        //over the tree's control sources in order)
        public static void LinkControlSources(this IPropertyGroup root)
        {
            var channels = new List<(IControlSource source, int index)>();
            foreach (IControlSource source in root.GetAll<IControlSource>())
            {
                for (int i = 0; i < source.GetSourceCount(); i++)
                {
                    channels.Add((source, i));
                }
            }
            if (channels.Count == 0)
            {
                return;
            }
            foreach (IGrouping<IControlSource, ControlledParameterTemplate> group in root.GetAll<ControlledParameterTemplate>()
                .GroupBy(t => channels[System.Math.Min(System.Math.Max(t.ControlSource, 0), channels.Count - 1)].source))
            {
                group.Key.RegisterControlledParameters(group.ToList());
            }
        }

        public static void PopulateControlSourceOutputs(this IPropertyGroup root, GlobalRuntimeContext scriptContext)
        {
            foreach (IControlSource source in root.GetAll<IControlSource>())
            {
                source.PopulateScriptContext(scriptContext);
            }
        }

        public static void CleanupControlLinks(this IPropertyGroup root)
        {
            foreach (IControlSource source in root.GetAll<IControlSource>())
            {
                source.CleanupLinks();
            }
        }

        //The display names of all control source channels of the tree, in channel order
        public static List<string> GetControlSourceNames(this IPropertyGroup root)
        {
            var names = new List<string>();
            foreach (IControlSource source in root.GetAll<IControlSource>())
            {
                for (int i = 0; i < source.GetSourceCount(); i++)
                {
                    names.Add(source.GetSourcePathDisplayName(i));
                }
            }
            return names;
        }
    }
}

namespace RALNOFEN.Parameters.Algorithms
{
    [PropertyGroupTitle("Algorithm")]
    public interface IAlgorithm : IPropertyGroup
    {
        bool IsDone();
        JsonObject GetTrialMetaData();
    }

    //Steps the controlled values from correct/incorrect outcomes; the chance rate is the guessing rate of the task
    [PropertyGroupTitle("Algorithm")]
    public interface IBinaryOutcomeAlgorithm : IAlgorithm
    {
        void Initialize(double chanceRate);
        void SubmitTrialResult(bool result);
    }

    //Collects a response per trial
    [PropertyGroupTitle("Algorithm")]
    public interface IResponseCollectionAlgorithm : IAlgorithm
    {
        void Initialize();
        void SubmitTrialResult(double response);
    }

    //Holds the registered controlled values and the current step; higher steps are harder
    [StringFieldDisplay("ThresholdOutput", "Threshold Step Output", "")]
    public abstract class AlgorithmBase : RandomizingStimulusPropertyGroup, IControlSource
    {
        protected readonly List<ControlledParameterTemplate> controlledParameters = new List<ControlledParameterTemplate>();
        protected readonly List<bool> outcomes = new List<bool>();
        protected readonly List<int> trialSteps = new List<int>();

        [DisplayOutputFieldKey("ThresholdOutput")]
        public string ThresholdOutputKey { get; set; }

        [OutputField("ThresholdOutput")]
        public double ThresholdStep { get; set; }

        public int CurrentStep { get; protected set; }

        public int TrialCount => outcomes.Count;

        protected double chanceRate;

        protected virtual int InitialStepValue => 0;

        public abstract bool IsDone();

        //The step that summarizes the run so far
        protected abstract double ComputeThreshold();

        public virtual JsonObject GetTrialMetaData()
        {
            return new JsonObject
            {
                { "Algorithm", GroupLayout.ChoiceKey(GetType()) },
                { "Trial", TrialCount },
                { "Step", CurrentStep },
                { "Values", new JsonArray(controlledParameters.Select(p => (JsonValue)p.ValueAtStep(CurrentStep)).ToArray()) }
            };
        }

        protected void Reset(double chanceRate)
        {
            this.chanceRate = chanceRate;
            outcomes.Clear();
            trialSteps.Clear();
            SetStep(InitialStepValue);
        }

        public bool CouldStepTo(int step)
        {
            return controlledParameters.All(p => p.CouldStepTo(step));
        }

        //Moves every controlled value to the step; when one can't go there nothing moves
        protected StepStatus SetStep(int step)
        {
            if (!CouldStepTo(step))
            {
                return StepStatus.OutOfBounds | (step < CurrentStep ? StepStatus.LowerBound : StepStatus.UpperBound);
            }
            StepStatus status = StepStatus.None;
            foreach (ControlledParameterTemplate parameter in controlledParameters)
            {
                status |= parameter.StepTo(step);
            }
            CurrentStep = step;
            return status;
        }

        protected void RecordOutcome(bool correct)
        {
            outcomes.Add(correct);
            trialSteps.Add(CurrentStep);
        }

        int IControlSource.GetSourceCount()
        {
            return 1;
        }

        string IControlSource.GetSourcePathDisplayName(int index)
        {
            return this.GetGroupPath();
        }

        void IControlSource.RegisterControlledParameters(IEnumerable<ControlledParameterTemplate> controlledTemplates)
        {
            foreach (ControlledParameterTemplate template in controlledTemplates)
            {
                if (!controlledParameters.Contains(template))
                {
                    controlledParameters.Add(template);
                }
                template.StepTo(CurrentStep);
            }
        }

        void IControlSource.CleanupLinks()
        {
            controlledParameters.Clear();
        }

        void IControlSource.PopulateScriptContext(GlobalRuntimeContext scriptContext)
        {
            ThresholdStep = ComputeThreshold();
            foreach (ControlledParameterTemplate template in controlledParameters)
            {
                template.FinalizeParameters(ThresholdStep);
                template.PopulateScriptContextOutputs(scriptContext);
            }
            if (!string.IsNullOrEmpty(ThresholdOutputKey))
            {
                scriptContext.AddOrSetValue(ThresholdOutputKey, typeof(double), ThresholdStep);
            }
        }
    }

    public abstract class BinaryOutcomeAlgorithm : AlgorithmBase, IBinaryOutcomeAlgorithm
    {
        public void Initialize(double chanceRate)
        {
            Reset(chanceRate);
            OnInitialize();
        }

        public void SubmitTrialResult(bool result)
        {
            RecordOutcome(result);
            OnResult(result);
        }

        protected virtual void OnInitialize()
        {
        }

        protected abstract void OnResult(bool correct);

        public override JsonObject GetTrialMetaData()
        {
            JsonObject data = base.GetTrialMetaData();
            data.Add("Correct", outcomes.Count(x => x));
            return data;
        }
    }

    //Up-down staircase: after CorrectToStepUp correct responses in a row the step rises (harder), after
    //IncorrectToStepDown incorrect ones it falls; a change of direction is a reversal
    public abstract class StaircaseAlgorithm : BinaryOutcomeAlgorithm
    {
        protected readonly List<int> reversalSteps = new List<int>();
        protected readonly List<int> reversalStepSizes = new List<int>();
        private int correctRun;
        private int incorrectRun;
        private int lastDirection;

        [DisplayInputField("InitialStep")]
        public int InitialStep { get; set; }

        [DisplayInputField("CorrectToStepUp")]
        public int CorrectToStepUp { get; set; } = 2;

        [DisplayInputField("IncorrectToStepDown")]
        public int IncorrectToStepDown { get; set; } = 1;

        [DisplayInputField("MaxTrials")]
        public int MaxTrials { get; set; } = 100;

        protected override int InitialStepValue => InitialStep;

        protected abstract int StepSize { get; }

        protected virtual void OnReversal()
        {
        }

        protected override void OnInitialize()
        {
            reversalSteps.Clear();
            reversalStepSizes.Clear();
            correctRun = 0;
            incorrectRun = 0;
            lastDirection = 0;
        }

        protected override void OnResult(bool correct)
        {
            if (correct)
            {
                incorrectRun = 0;
                if (++correctRun >= System.Math.Max(1, CorrectToStepUp))
                {
                    correctRun = 0;
                    Move(1);
                }
            }
            else
            {
                correctRun = 0;
                if (++incorrectRun >= System.Math.Max(1, IncorrectToStepDown))
                {
                    incorrectRun = 0;
                    Move(-1);
                }
            }
        }

        protected void Move(int direction)
        {
            if (lastDirection != 0 && direction != lastDirection)
            {
                reversalSteps.Add(CurrentStep);
                reversalStepSizes.Add(StepSize);
                OnReversal();
            }
            lastDirection = direction;
            SetStep(CurrentStep + direction * System.Math.Max(1, StepSize));
        }

        protected static double Mean(IEnumerable<int> steps, int lastCount, double fallback)
        {
            List<int> list = steps.ToList();
            if (list.Count == 0)
            {
                return fallback;
            }
            return list.Skip(System.Math.Max(0, list.Count - System.Math.Max(1, lastCount))).Average();
        }

        public override JsonObject GetTrialMetaData()
        {
            JsonObject data = base.GetTrialMetaData();
            data.Add("Reversals", reversalSteps.Count);
            data.Add("StepSize", StepSize);
            return data;
        }
    }
}
