// Working replacement of the RALNOFEN tools library: stored, roving and algorithm-controlled values.
using System;
using System.Threading;
using RALNOFEN.Scripting;

namespace RALNOFEN.Parameters
{
    #region Stored values

    public class SimpleValueStore<T> : StimulusPropertyGroup
    {
        [DisplayInputField("Value")]
        public T Value { get; set; }

        [DisplayInputField("StandardValue")]
        public T StandardValue { get; set; }

        public T Standard => StandardValue;

        //Without a behavior of its own, the standard keeps the stored standard value
        private SplitStandardBehavior<T> standardBehavior;
        public IStandardBehavior<T> StandardBehavior
        {
            get
            {
                if (standardBehavior == null)
                {
                    standardBehavior = new SplitStandardBehavior<T>();
                    standardBehavior.SetParent(this);
                }
                return standardBehavior;
            }
        }
    }

    public class SimpleDoubleValueStore : SimpleValueStore<double>
    {
        public double GetValue()
        {
            return Value;
        }

        public double GetValue(bool target)
        {
            return target ? Value : StandardValue;
        }
    }

    public class SimpleIntValueStore : SimpleValueStore<int>
    {
        public int GetValue()
        {
            return Value;
        }

        public int GetValue(bool target)
        {
            return target ? Value : StandardValue;
        }
    }

    //How the standard (non-target) value follows the target value
    [PropertyGroupTitle("Standard Behavior")]
    public interface IStandardBehavior<T> : IPropertyGroup
    {
        T GetStandard(T target);
    }

    [PropertyChoiceTitle("Mirrored", "Mirrored")]
    [PropertyChoiceInfo("The standard takes the target's value.")]
    public class MirroredStandardBehavior<T> : StimulusPropertyGroup, IStandardBehavior<T>
    {
        public T GetStandard(T target)
        {
            return target;
        }
    }

    [PropertyChoiceTitle("Split", "Split")]
    [PropertyChoiceInfo("The standard takes its own value.")]
    public class SplitStandardBehavior<T> : StimulusPropertyGroup, IStandardBehavior<T>
    {
        public T GetStandard(T target)
        {
            return GetParent() is SimpleValueStore<T> store ? store.StandardValue : target;
        }
    }

    [PropertyGroupTitle("Value Behavior")]
    public interface ISimpleValueBehavior<T> : IPropertyGroup
    {
        T GetValue();
    }

    [PropertyChoiceTitle("Fixed", "Fixed")]
    [DoubleFieldDisplay("Value", "Value", 0.0)]
    public class FixedSimpleValueBehavior<T> : SimpleValueStore<T>, ISimpleValueBehavior<T>
    {
        public T GetValue()
        {
            return Value;
        }
    }

    [PropertyChoiceTitle("Roving", "Roving")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq0123")]
    [DoubleFieldDisplay("LowerBound", "Lower Bound", 0.0)]
    [DoubleFieldDisplay("UpperBound", "Upper Bound", 1000.0)]
    [DoubleFieldDisplay("CentralValue", "Central Value", 500.0)]
    [DoubleFieldDisplay("RovingRadius", "Roving Radius", 100.0, 0.0)]
    public class RovingSimpleDoubleValueBehavior : RandomizingLinearDoubleProperty, ISimpleValueBehavior<double>
    {
        public double GetValue()
        {
            return DoubleValue;
        }
    }

    [PropertyChoiceTitle("Roving", "Roving")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq0123")]
    [IntFieldDisplay("LowerBound", "Lower Bound", 1)]
    [IntFieldDisplay("UpperBound", "Upper Bound", 10)]
    [IntFieldDisplay("CentralValue", "Central Value", 5)]
    [IntFieldDisplay("RovingRadius", "Roving Radius", 2, 0)]
    public class RovingIntValueBehavior : RandomizingIntProperty, ISimpleValueBehavior<int>
    {
        public int GetValue()
        {
            return IntValue;
        }
    }

    [PropertyGroupTitle("Roving Behavior")]
    public interface IRovingIntBehavior : IPropertyGroup
    {
        int GetRandomValue(Random randomizer);
    }

    [PropertyChoiceTitle("Radial", "Radial")]
    [IntFieldDisplay("CentralValue", "Central Value", 5, 0)]
    [IntFieldDisplay("RovingRadius", "Roving Radius", 2, 0)]
    public class RadialIntRove : StimulusPropertyGroup, IRovingIntBehavior
    {
        [DisplayInputField("CentralValue")]
        public int CentralValue { get; set; }

        [DisplayInputField("RovingRadius")]
        public int RovingRadius { get; set; }

        public int GetRandomValue(Random randomizer)
        {
            return randomizer.Next(CentralValue - RovingRadius, CentralValue + RovingRadius + 1);
        }
    }

    [PropertyChoiceTitle("Range", "Range")]
    [IntFieldDisplay("LowerBound", "Lower Bound", 3, 0)]
    [IntFieldDisplay("UpperBound", "Upper Bound", 7, 0)]
    public class RangeIntRove : StimulusPropertyGroup, IRovingIntBehavior
    {
        [DisplayInputField("LowerBound")]
        public int LowerBound { get; set; }

        [DisplayInputField("UpperBound")]
        public int UpperBound { get; set; }

        public int GetRandomValue(Random randomizer)
        {
            return randomizer.Next(Math.Min(LowerBound, UpperBound), Math.Max(LowerBound, UpperBound) + 1);
        }
    }

    #endregion

    #region Roving values

    //A value drawn again at its generation frequency: per call, per rendering thread, per trial or once per run
    public abstract class RovingValue<T> : RandomizingStimulusPropertyGroup
    {
        private T stored;
        private readonly ThreadLocal<T> perThread = new ThreadLocal<T>();
        private readonly ThreadLocal<bool> threadDrawn = new ThreadLocal<bool>();
        private bool drawn;

        [DisplayInputField("GenerationFrequency")]
        public GenerationFrequency GenerationFrequency { get; set; } = GenerationFrequency.PerTrial;

        protected abstract T Draw();

        protected T CurrentValue
        {
            get
            {
                switch (GenerationFrequency)
                {
                    case GenerationFrequency.PerCall:
                        return Draw();
                    case GenerationFrequency.PerStep:
                        if (!threadDrawn.Value)
                        {
                            perThread.Value = Draw();
                            threadDrawn.Value = true;
                        }
                        return perThread.Value;
                    default:
                        if (!drawn)
                        {
                            stored = Draw();
                            drawn = true;
                        }
                        return stored;
                }
            }
        }

        public override void InitiatePhase(GenerationPhase phase)
        {
            if ((int)phase == (int)GenerationFrequency.PerStep && GenerationFrequency == GenerationFrequency.PerStep)
            {
                perThread.Value = Draw();
                threadDrawn.Value = true;
            }
            else if (phase == GenerationPhase.OneTime || (int)phase == (int)GenerationFrequency)
            {
                stored = Draw();
                drawn = true;
            }
        }
    }

    //Central value roved by up to the radius (offsets drawn with density shaped by the radial factor), kept in bounds
    public class RandomizingDoubleProperty : RovingValue<double>
    {
        [DisplayInputField("LowerBound")]
        public double LowerBound { get; set; }

        [DisplayInputField("UpperBound")]
        public double UpperBound { get; set; } = 1.0;

        [DisplayInputField("CentralValue")]
        public double CentralValue { get; set; }

        [DisplayInputField("RovingRadius")]
        public double RovingRadius { get; set; }

        [DisplayInputField("RovingRadialFactor")]
        public double RovingRadialFactor { get; set; } = 1.0;

        public double DoubleValue => CurrentValue;

        protected virtual double Offset()
        {
            double factor = RovingRadialFactor <= 0.0 ? 1.0 : RovingRadialFactor;
            double magnitude = RovingRadius * Math.Pow(Randomizer.NextDouble(), 1.0 / factor);
            return Randomizer.NextDouble() < 0.5 ? -magnitude : magnitude;
        }

        protected override double Draw()
        {
            double low = Math.Min(LowerBound, UpperBound);
            double high = Math.Max(LowerBound, UpperBound);
            double value = CentralValue;
            for (int attempt = 0; attempt < 32; attempt++)
            {
                value = CentralValue + Offset();
                if (value >= low && value <= high)
                {
                    return value;
                }
            }
            return Math.Min(high, Math.Max(low, value));
        }
    }

    //Central value roved uniformly within the radius, kept in bounds
    public class RandomizingLinearDoubleProperty : RandomizingDoubleProperty
    {
        protected override double Offset()
        {
            return RovingRadius * (2.0 * Randomizer.NextDouble() - 1.0);
        }
    }

    public class RandomizingIntProperty : RovingValue<int>
    {
        [DisplayInputField("LowerBound")]
        public int LowerBound { get; set; }

        [DisplayInputField("UpperBound")]
        public int UpperBound { get; set; } = 1;

        [DisplayInputField("CentralValue")]
        public int CentralValue { get; set; }

        [DisplayInputField("RovingRadius")]
        public int RovingRadius { get; set; }

        public int IntValue => CurrentValue;

        protected override int Draw()
        {
            int low = Math.Max(Math.Min(LowerBound, UpperBound), CentralValue - RovingRadius);
            int high = Math.Min(Math.Max(LowerBound, UpperBound), CentralValue + RovingRadius);
            if (low > high)
            {
                return Math.Min(Math.Max(LowerBound, UpperBound), Math.Max(Math.Min(LowerBound, UpperBound), CentralValue));
            }
            return Randomizer.Next(low, high + 1);
        }
    }

    #endregion

    #region Controlled values

    //A value that an algorithm (its control source) moves in steps; step 0 is the base value and higher steps are harder
    [IntFieldDisplay("ControlSource", "Control Source Channel", 0, 0, 100, "")]
    [StringFieldDisplay("FinalValueKey", "Final Value Output", "")]
    public abstract class ControlledParameterTemplate : StimulusPropertyGroup
    {
        [DisplayInputField("ControlSource")]
        public int ControlSource { get; set; }

        [DisplayOutputFieldKey("FinalValueKey")]
        public string FinalValueKey { get; set; }

        [OutputField("FinalValueKey")]
        public double FinalValue { get; set; }

        public double CurrentStep { get; protected set; }

        public abstract double ValueAtStep(double step);

        public abstract bool StepInBounds(double step);

        public bool CouldStepTo(int step)
        {
            return StepInBounds(step);
        }

        public StepStatus StepTo(int step)
        {
            if (!StepInBounds(step))
            {
                return StepStatus.OutOfBounds | (step < CurrentStep ? StepStatus.LowerBound : StepStatus.UpperBound);
            }
            CurrentStep = step;
            return StepStatus.None;
        }

        public void FinalizeParameters(double stepValue)
        {
            FinalValue = ValueAtStep(stepValue);
        }

        public void PopulateScriptContextOutputs(GlobalRuntimeContext scriptContext)
        {
            if (!string.IsNullOrEmpty(FinalValueKey))
            {
                scriptContext.AddOrSetValue(FinalValueKey, typeof(double), FinalValue);
            }
        }
    }

    //Each step moves the value from the base toward the convergence value; the step size starts at the base step size
    //and shrinks by the major factor every StepsToMajorFactor steps; the value stays within [Min, Max]
    public class ControlledSimpleDoubleProperty : ControlledParameterTemplate
    {
        [DisplayInputField("BaseValue")]
        public double BaseValue { get; set; }

        [DisplayInputField("ConvergenceValue")]
        public double ConvergenceValue { get; set; }

        [DisplayInputField("Min")]
        public double Min { get; set; } = double.MinValue;

        [DisplayInputField("Max")]
        public double Max { get; set; } = double.MaxValue;

        [DisplayInputField("BaseMajorFactor")]
        public double BaseMajorFactor { get; set; } = 1.0;

        [DisplayInputField("StepsToMajorFactor")]
        public double StepsToMajorFactor { get; set; } = 1.0;

        [DisplayInputField("BaseStepSize")]
        public double BaseStepSize { get; set; } = 1.0;

        private double UnclampedValue(double step)
        {
            double direction = ConvergenceValue >= BaseValue ? 1.0 : -1.0;
            double ratio = BaseMajorFactor > 0.0 && StepsToMajorFactor > 0.0 ? Math.Pow(BaseMajorFactor, -1.0 / StepsToMajorFactor) : 1.0;
            double distance = Math.Abs(ratio - 1.0) < 1e-12 ? step * BaseStepSize : BaseStepSize * (1.0 - Math.Pow(ratio, step)) / (1.0 - ratio);
            double value = BaseValue + direction * distance;
            if (step > 0.0 && direction * (value - ConvergenceValue) > 0.0)
            {
                value = ConvergenceValue;
            }
            return value;
        }

        public override double ValueAtStep(double step)
        {
            return Math.Min(Max, Math.Max(Min, UnclampedValue(step)));
        }

        public override bool StepInBounds(double step)
        {
            double value = UnclampedValue(step);
            return value >= Min && value <= Max;
        }

        public double GetValue()
        {
            return ValueAtStep(CurrentStep);
        }
    }

    public class ControlledDoubleProperty : ControlledSimpleDoubleProperty
    {
        [DisplayInputField("StandardValue")]
        public double StandardValue { get; set; }

        public double GetValue(bool target)
        {
            return target ? GetValue() : StandardValue;
        }
    }

    //The value is the base value plus the step, within [Min, Max]
    public class ControlledSimpleIntProperty : ControlledParameterTemplate
    {
        [DisplayInputField("BaseValue")]
        public int BaseValue { get; set; }

        [DisplayInputField("Min")]
        public int Min { get; set; } = int.MinValue;

        [DisplayInputField("Max")]
        public int Max { get; set; } = int.MaxValue;

        public override double ValueAtStep(double step)
        {
            return Math.Min(Max, Math.Max(Min, BaseValue + step));
        }

        public override bool StepInBounds(double step)
        {
            double value = BaseValue + step;
            return value >= Min && value <= Max;
        }

        public int GetValue()
        {
            return (int)Math.Round(ValueAtStep(CurrentStep));
        }
    }

    //The target value is the target template with {0} replaced by the step; the standard value is fixed
    [StringFieldDisplay("TargetValue", "Target Template", "{0}")]
    public class ControlledStringProperty : ControlledParameterTemplate
    {
        [DisplayInputField("StandardValue")]
        public string StandardValue { get; set; }

        [DisplayInputField("TargetValue")]
        public string TargetValue { get; set; } = "{0}";

        public override double ValueAtStep(double step)
        {
            return step;
        }

        public override bool StepInBounds(double step)
        {
            return step >= 0.0;
        }

        public string GetValue(bool target)
        {
            if (!target)
            {
                return StandardValue;
            }
            return (TargetValue ?? "{0}").Replace("{0}", ((int)CurrentStep).ToString());
        }
    }

    #endregion
}
