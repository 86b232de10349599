// Working replacement of the RALNOFEN tools library: the trial algorithms a task can choose.
using System;
using System.Collections.Generic;
using System.Linq;
using LightJson;

namespace RALNOFEN.Parameters.Algorithms.SimpleStaircase
{
    [PropertyChoiceTitle("Simple Staircase", "SimpleStaircase")]
    [PropertyChoiceInfo("An up-down staircase with a fixed step size.  The threshold is the mean step of the last reversals.")]
    [IntFieldDisplay("InitialStep", "Initial Step", 0)]
    [IntFieldDisplay("StepSize", "Step Size", 1, 1, 10000, "steps")]
    [IntFieldDisplay("CorrectToStepUp", "Correct Responses To Step Up", 2, 1, 100, "")]
    [IntFieldDisplay("IncorrectToStepDown", "Incorrect Responses To Step Down", 1, 1, 100, "")]
    [IntFieldDisplay("ReversalsToEnd", "Reversals To End", 10, 1, 1000, "reversals")]
    [IntFieldDisplay("ReversalsToAverage", "Reversals To Average", 6, 1, 1000, "reversals")]
    [IntFieldDisplay("MaxTrials", "Maximum Trials", 100, 1, 100000, "trials")]
    public class SimpleStaircaseAlgorithm : StaircaseAlgorithm
    {
        [DisplayInputField("StepSize")]
        public int FixedStepSize { get; set; } = 1;

        [DisplayInputField("ReversalsToEnd")]
        public int ReversalsToEnd { get; set; } = 10;

        [DisplayInputField("ReversalsToAverage")]
        public int ReversalsToAverage { get; set; } = 6;

        protected override int StepSize => FixedStepSize;

        public override bool IsDone()
        {
            return reversalSteps.Count >= ReversalsToEnd || TrialCount >= MaxTrials;
        }

        protected override double ComputeThreshold()
        {
            return Mean(reversalSteps, ReversalsToAverage, CurrentStep);
        }
    }
}

namespace RALNOFEN.Parameters.Algorithms.StagedStaircase
{
    [PropertyChoiceTitle("Staged Staircase", "StagedStaircase")]
    [PropertyChoiceInfo("An up-down staircase whose step size halves at each reversal down to the minimum step size.  " +
        "The threshold is the mean step of the reversals at the minimum step size.")]
    [IntFieldDisplay("InitialStep", "Initial Step", 0)]
    [IntFieldDisplay("InitialStepSize", "Initial Step Size", 4, 1, 10000, "steps")]
    [IntFieldDisplay("MinimumStepSize", "Minimum Step Size", 1, 1, 10000, "steps")]
    [IntFieldDisplay("CorrectToStepUp", "Correct Responses To Step Up", 2, 1, 100, "")]
    [IntFieldDisplay("IncorrectToStepDown", "Incorrect Responses To Step Down", 1, 1, 100, "")]
    [IntFieldDisplay("FinalReversals", "Reversals At Minimum Step Size", 6, 1, 1000, "reversals")]
    [IntFieldDisplay("MaxTrials", "Maximum Trials", 100, 1, 100000, "trials")]
    public class StagedStaircaseAlgorithm : StaircaseAlgorithm
    {
        private int stepSize = 1;

        [DisplayInputField("InitialStepSize")]
        public int InitialStepSize { get; set; } = 4;

        [DisplayInputField("MinimumStepSize")]
        public int MinimumStepSize { get; set; } = 1;

        [DisplayInputField("FinalReversals")]
        public int FinalReversals { get; set; } = 6;

        protected override int StepSize => stepSize;

        protected override void OnInitialize()
        {
            base.OnInitialize();
            stepSize = Math.Max(1, InitialStepSize);
        }

        protected override void OnReversal()
        {
            stepSize = Math.Max(Math.Max(1, MinimumStepSize), stepSize / 2);
        }

        private IEnumerable<int> FinalStageReversals()
        {
            int minimum = Math.Max(1, MinimumStepSize);
            return reversalSteps.Where((x, i) => reversalStepSizes[i] <= minimum);
        }

        public override bool IsDone()
        {
            return FinalStageReversals().Count() >= FinalReversals || TrialCount >= MaxTrials;
        }

        protected override double ComputeThreshold()
        {
            List<int> final = FinalStageReversals().ToList();
            return final.Count > 0 ? final.Average() : Mean(reversalSteps, reversalSteps.Count, CurrentStep);
        }
    }
}

namespace RALNOFEN.Parameters.Algorithms.AdaptiveScan
{
    [PropertyChoiceTitle("Adaptive Scan", "AdaptiveScan")]
    [PropertyChoiceInfo("Scans up in large steps until the first error, then runs a one-up one-down staircase in fine steps.")]
    [IntFieldDisplay("InitialStep", "Initial Step", 0)]
    [IntFieldDisplay("ScanStepSize", "Scan Step Size", 4, 1, 10000, "steps")]
    [IntFieldDisplay("FineStepSize", "Fine Step Size", 1, 1, 10000, "steps")]
    [IntFieldDisplay("ReversalsToEnd", "Reversals To End", 8, 1, 1000, "reversals")]
    [IntFieldDisplay("MaxTrials", "Maximum Trials", 100, 1, 100000, "trials")]
    public class AdaptiveScanAlgorithm : StaircaseAlgorithm
    {
        private bool scanning = true;

        [DisplayInputField("ScanStepSize")]
        public int ScanStepSize { get; set; } = 4;

        [DisplayInputField("FineStepSize")]
        public int FineStepSize { get; set; } = 1;

        [DisplayInputField("ReversalsToEnd")]
        public int ReversalsToEnd { get; set; } = 8;

        protected override int StepSize => scanning ? ScanStepSize : FineStepSize;

        protected override void OnInitialize()
        {
            base.OnInitialize();
            CorrectToStepUp = 1;
            IncorrectToStepDown = 1;
            scanning = true;
        }

        protected override void OnResult(bool correct)
        {
            if (scanning && !correct)
            {
                scanning = false;
                SetStep(CurrentStep - Math.Max(1, ScanStepSize / 2));
                return;
            }
            base.OnResult(correct);
        }

        public override bool IsDone()
        {
            return reversalSteps.Count >= ReversalsToEnd || TrialCount >= MaxTrials;
        }

        protected override double ComputeThreshold()
        {
            return Mean(reversalSteps, reversalSteps.Count, CurrentStep);
        }
    }
}

namespace RALNOFEN.Parameters.Algorithms.ModifiedHughsonWestlake
{
    [PropertyChoiceTitle("Modified Hughson-Westlake", "ModifiedHughsonWestlake")]
    [PropertyChoiceInfo("Audiometric threshold search: harder by the down step after each detection, easier by the up step after each miss.  " +
        "The threshold is the first step detected the required number of times on ascending presentations.")]
    [IntFieldDisplay("InitialStep", "Initial Step", 0)]
    [IntFieldDisplay("StepDown", "Step Size After Detection", 2, 1, 1000, "steps")]
    [IntFieldDisplay("StepUp", "Step Size After Miss", 1, 1, 1000, "steps")]
    [IntFieldDisplay("AscendingHits", "Ascending Detections For Threshold", 2, 1, 100, "")]
    [IntFieldDisplay("MaxTrials", "Maximum Trials", 50, 1, 100000, "trials")]
    public class ModifiedHughsonWestlakeAlgorithm : BinaryOutcomeAlgorithm
    {
        private readonly Dictionary<int, int> ascendingHits = new Dictionary<int, int>();
        private bool ascending;
        private int? threshold;

        [DisplayInputField("InitialStep")]
        public int InitialStep { get; set; }

        [DisplayInputField("StepDown")]
        public int StepDown { get; set; } = 2;

        [DisplayInputField("StepUp")]
        public int StepUp { get; set; } = 1;

        [DisplayInputField("AscendingHits")]
        public int AscendingHits { get; set; } = 2;

        [DisplayInputField("MaxTrials")]
        public int MaxTrials { get; set; } = 50;

        protected override int InitialStepValue => InitialStep;

        protected override void OnInitialize()
        {
            ascendingHits.Clear();
            ascending = false;
            threshold = null;
        }

        protected override void OnResult(bool correct)
        {
            if (correct)
            {
                if (ascending)
                {
                    ascendingHits.TryGetValue(CurrentStep, out int hits);
                    ascendingHits[CurrentStep] = ++hits;
                    if (hits >= AscendingHits)
                    {
                        threshold = CurrentStep;
                        return;
                    }
                }
                ascending = false;
                SetStep(CurrentStep + Math.Max(1, StepDown));
            }
            else
            {
                ascending = true;
                SetStep(CurrentStep - Math.Max(1, StepUp));
            }
        }

        public override bool IsDone()
        {
            return threshold.HasValue || TrialCount >= MaxTrials;
        }

        protected override double ComputeThreshold()
        {
            if (threshold.HasValue)
            {
                return threshold.Value;
            }
            return ascendingHits.Count > 0 ? ascendingHits.OrderByDescending(x => x.Value).ThenByDescending(x => x.Key).First().Key : CurrentStep;
        }
    }
}

namespace RALNOFEN.Parameters.Algorithms.FixedPresentation
{
    [PropertyChoiceTitle("Fixed Presentation", "FixedPresentation")]
    [PropertyChoiceInfo("Presents every trial at one step.")]
    [IntFieldDisplay("Step", "Step", 0)]
    [IntFieldDisplay("Trials", "Trial Count", 20, 1, 100000, "trials")]
    [StringFieldDisplay("PercentCorrect", "Percent Correct Output", "")]
    public class FixedPresentationAlgorithm : BinaryOutcomeAlgorithm
    {
        [DisplayInputField("Step")]
        public int Step { get; set; }

        [DisplayInputField("Trials")]
        public int Trials { get; set; } = 20;

        [DisplayOutputFieldKey("PercentCorrect")]
        public string PercentCorrectKey { get; set; }

        [OutputField("PercentCorrect")]
        public double PercentCorrect { get; set; }

        protected override int InitialStepValue => Step;

        protected override void OnResult(bool correct)
        {
            PercentCorrect = 100.0 * outcomes.Count(x => x) / outcomes.Count;
        }

        public override bool IsDone()
        {
            return TrialCount >= Trials;
        }

        protected override double ComputeThreshold()
        {
            return Step;
        }
    }
}

namespace RALNOFEN.Parameters.Algorithms.Progressive
{
    [PropertyChoiceTitle("Progressive", "Progressive")]
    [PropertyChoiceInfo("Rises by the step increment after each block of trials, until the allowed number of errors is made or the final step is passed.  " +
        "The threshold is the highest step answered correctly.")]
    [IntFieldDisplay("InitialStep", "Initial Step", 0)]
    [IntFieldDisplay("StepIncrement", "Step Increment", 1, 1, 10000, "steps")]
    [IntFieldDisplay("TrialsPerStep", "Trials Per Step", 1, 1, 1000, "trials")]
    [IntFieldDisplay("FinalStep", "Final Step", 20)]
    [IntFieldDisplay("AllowedErrors", "Errors To End", 3, 1, 10000, "errors")]
    public class ProgressiveAlgorithm : BinaryOutcomeAlgorithm
    {
        private bool outOfBounds;

        [DisplayInputField("InitialStep")]
        public int InitialStep { get; set; }

        [DisplayInputField("StepIncrement")]
        public int StepIncrement { get; set; } = 1;

        [DisplayInputField("TrialsPerStep")]
        public int TrialsPerStep { get; set; } = 1;

        [DisplayInputField("FinalStep")]
        public int FinalStep { get; set; } = 20;

        [DisplayInputField("AllowedErrors")]
        public int AllowedErrors { get; set; } = 3;

        protected override int InitialStepValue => InitialStep;

        protected override void OnInitialize()
        {
            outOfBounds = false;
        }

        protected override void OnResult(bool correct)
        {
            if (TrialCount % Math.Max(1, TrialsPerStep) == 0)
            {
                outOfBounds = (SetStep(CurrentStep + Math.Max(1, StepIncrement)) & StepStatus.OutOfBounds) != 0;
            }
        }

        public override bool IsDone()
        {
            return outcomes.Count(x => !x) >= AllowedErrors || CurrentStep > FinalStep || outOfBounds;
        }

        protected override double ComputeThreshold()
        {
            var correctSteps = trialSteps.Where((x, i) => outcomes[i]).ToList();
            return correctSteps.Count > 0 ? correctSteps.Max() : InitialStep;
        }
    }
}

namespace RALNOFEN.Parameters.Algorithms.ConstantStimulus
{
    [PropertyChoiceTitle("Constant Stimulus", "ConstantStimulus")]
    [PropertyChoiceInfo("Presents each step from the lowest to the highest step the given number of times in random order.  " +
        "The threshold is the step where the proportion correct crosses halfway between chance and perfect.")]
    [IntFieldDisplay("LowestStep", "Lowest Step", 0)]
    [IntFieldDisplay("HighestStep", "Highest Step", 10)]
    [IntFieldDisplay("StepIncrement", "Step Increment", 2, 1, 10000, "steps")]
    [IntFieldDisplay("Repetitions", "Repetitions Per Step", 5, 1, 10000, "trials")]
    public class ConstantStimulusAlgorithm : BinaryOutcomeAlgorithm
    {
        private readonly List<int> schedule = new List<int>();

        [DisplayInputField("LowestStep")]
        public int LowestStep { get; set; }

        [DisplayInputField("HighestStep")]
        public int HighestStep { get; set; } = 10;

        [DisplayInputField("StepIncrement")]
        public int StepIncrement { get; set; } = 2;

        [DisplayInputField("Repetitions")]
        public int Repetitions { get; set; } = 5;

        protected override int InitialStepValue => schedule.Count > 0 ? schedule[0] : LowestStep;

        protected override void OnInitialize()
        {
            schedule.Clear();
            for (int step = Math.Min(LowestStep, HighestStep); step <= Math.Max(LowestStep, HighestStep); step += Math.Max(1, StepIncrement))
            {
                for (int i = 0; i < Math.Max(1, Repetitions); i++)
                {
                    schedule.Add(step);
                }
            }
            for (int i = schedule.Count - 1; i > 0; i--)
            {
                int j = Randomizer.Next(i + 1);
                (schedule[i], schedule[j]) = (schedule[j], schedule[i]);
            }
            if (schedule.Count > 0)
            {
                SetStep(schedule[0]);
            }
        }

        protected override void OnResult(bool correct)
        {
            if (TrialCount < schedule.Count)
            {
                SetStep(schedule[TrialCount]);
            }
        }

        public override bool IsDone()
        {
            return TrialCount >= schedule.Count;
        }

        protected override double ComputeThreshold()
        {
            double criterion = (1.0 + chanceRate) / 2.0;
            var points = trialSteps.Select((step, i) => (step, correct: outcomes[i]))
                .GroupBy(x => x.step)
                .OrderBy(g => g.Key)
                .Select(g => (step: (double)g.Key, p: g.Count(x => x.correct) / (double)g.Count()))
                .ToList();
            if (points.Count == 0)
            {
                return LowestStep;
            }
            for (int i = 1; i < points.Count; i++)
            {
                (double s0, double p0) = points[i - 1];
                (double s1, double p1) = points[i];
                if ((p0 >= criterion && p1 < criterion) || (p0 < criterion && p1 >= criterion))
                {
                    return s0 + (s1 - s0) * (criterion - p0) / (p1 - p0);
                }
            }
            return points.All(x => x.p >= criterion) ? points.Last().step : points.First().step;
        }
    }
}
