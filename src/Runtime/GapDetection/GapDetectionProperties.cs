// The gap duration, depth and position choices and the stimulus filters of the gap detection stimulus.
using System;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Parameters;

namespace Stimuli.GapDetection
{
    /// <summary>
    /// Durations are entered in milliseconds and handed out in seconds through the 0.001 factor;
    /// for example, the default 20 ms becomes 0.02 s.
    /// </summary>
    [PropertyChoiceTitle("Fixed")]
    [DoubleFieldDisplay("Value", "Gap Duration", 20, 0, 10000, "ms")]
    [DoubleFieldDisplay("StandardValue", "Standard Gap Duration", 0, 0, 10000, "ms")]
    public class FixedGapDuration : SimpleDoubleValueStore, IGapDuration
    {
        double IGapDuration.GetDuration(bool target) => 0.001 * GetValue(target);
        /// <summary>
        /// Takes the larger of the target and standard values, so the renderer's margin fits
        /// whichever interval has the longer gap; for example, 20 ms and 0 ms give 0.02 s.
        /// </summary>
        double IGapDuration.GetMaxDuration() => 0.001 * Math.Max(GetValue(true), GetValue(false));
    }

    [PropertyChoiceTitle("Roving")]
    [DoubleFieldDisplay("LowerBound", "Gap Duration Lower Bound", 5, 0, 10000, "ms")]
    [DoubleFieldDisplay("UpperBound", "Gap Duration Upper Bound", 50, 0, 10000, "ms")]
    [DoubleFieldDisplay("CentralValue", "Gap Duration Central Value", 20, 0, 10000, "ms")]
    [DoubleFieldDisplay("RovingRadius", "Gap Duration Roving Radius", 10, 0, 10000, "ms")]
    [DoubleFieldDisplay("RovingRadialFactor", "Gap Duration Roving Radial Factor", 2, 1, 100000, "")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    public class RovingGapDuration : RandomizingDoubleProperty, IGapDuration
    {
        /// <summary>
        /// Ignores target and returns the current randomized value, converted from ms to seconds.
        /// </summary>
        double IGapDuration.GetDuration(bool target) => 0.001 * DoubleValue;
        /// <summary>
        /// Uses the larger bound whatever order the two were entered in; for example, bounds of 5
        /// and 50 ms give 0.05 s.
        /// </summary>
        double IGapDuration.GetMaxDuration() => 0.001 * Math.Max(LowerBound, UpperBound);
    }

    [PropertyChoiceTitle("Controlled")]
    [DoubleFieldDisplay("BaseValue", "Base Gap Duration", 50, 0, 10000, "ms")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Gap Duration", 0, 0, 10000, "ms")]
    [DoubleFieldDisplay("Min", "Minimum Gap Duration", 0, 0, 10000, "ms")]
    [DoubleFieldDisplay("Max", "Maximum Gap Duration", 200, 0, 10000, "ms")]
    [DoubleFieldDisplay("StandardValue", "Standard Gap Duration", 0, 0, 10000, "ms")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 100, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 10000, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 5, 0, 10000, "ms")]
    public class ControlledGapDuration : ControlledDoubleProperty, IGapDuration
    {
        double IGapDuration.GetDuration(bool target) => 0.001 * GetValue(target);
        /// <summary>
        /// The larger of base and convergence is capped at Max, then compared with the standard
        /// value; with the defaults, min(200, max(50, 0)) = 50, max(50, 0) = 50, so the result is
        /// 0.05 s.
        /// </summary>
        double IGapDuration.GetMaxDuration() => 0.001 * Math.Max(Math.Min(Max, Math.Max(BaseValue, ConvergenceValue)), StandardValue);
    }

    [PropertyChoiceTitle("Fixed")]
    [DoubleFieldDisplay("Value", "Gap Depth", 100, 0, 200, "dB")]
    [DoubleFieldDisplay("StandardValue", "Standard Gap Depth", 0, 0, 200, "dB")]
    public class FixedGapDepth : SimpleDoubleValueStore, IGapDepth
    {
        /// <summary>
        /// Depth stays in dB with no unit change, and the renderer turns it into a linear gain.
        /// </summary>
        double IGapDepth.GetDepth(bool target) => GetValue(target);
    }

    [PropertyChoiceTitle("Roving")]
    [DoubleFieldDisplay("LowerBound", "Gap Depth Lower Bound", 10, 0, 200, "dB")]
    [DoubleFieldDisplay("UpperBound", "Gap Depth Upper Bound", 40, 0, 200, "dB")]
    [DoubleFieldDisplay("CentralValue", "Gap Depth Central Value", 20, 0, 200, "dB")]
    [DoubleFieldDisplay("RovingRadius", "Gap Depth Roving Radius", 10, 0, 200, "dB")]
    [DoubleFieldDisplay("RovingRadialFactor", "Gap Depth Roving Radial Factor", 2, 1, 100000, "")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    public class RovingGapDepth : RandomizingDoubleProperty, IGapDepth
    {
        /// <summary>
        /// Returns the same randomized depth for both intervals, since target is not used.
        /// </summary>
        double IGapDepth.GetDepth(bool target) => DoubleValue;
    }

    [PropertyChoiceTitle("Controlled")]
    [DoubleFieldDisplay("BaseValue", "Base Gap Depth", 40, 0, 200, "dB")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Gap Depth", 0, 0, 200, "dB")]
    [DoubleFieldDisplay("Min", "Minimum Gap Depth", 0, 0, 200, "dB")]
    [DoubleFieldDisplay("Max", "Maximum Gap Depth", 100, 0, 200, "dB")]
    [DoubleFieldDisplay("StandardValue", "Standard Gap Depth", 0, 0, 200, "dB")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 100, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 10000, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 4, 0, 200, "dB")]
    public class ControlledGapDepth : ControlledDoubleProperty, IGapDepth
    {
        double IGapDepth.GetDepth(bool target) => GetValue(target);
    }

    [PropertyChoiceTitle("Fixed")]
    [DoubleFieldDisplay("Value", "Gap Offset", 0, -10000, 10000, "ms")]
    [DoubleFieldDisplay("StandardValue", "Standard Gap Offset", 0, -10000, 10000, "ms")]
    public class FixedGapPosition : SimpleDoubleValueStore, IGapPosition
    {
        /// <summary>
        /// Offsets may be negative, down to -10000 ms, which moves the gap before the stimulus
        /// middle; the value is converted to seconds.
        /// </summary>
        double IGapPosition.GetOffset(bool target) => 0.001 * GetValue(target);
    }

    [PropertyChoiceTitle("Roving")]
    [DoubleFieldDisplay("LowerBound", "Gap Offset Lower Bound", -200, -10000, 10000, "ms")]
    [DoubleFieldDisplay("UpperBound", "Gap Offset Upper Bound", 200, -10000, 10000, "ms")]
    [DoubleFieldDisplay("CentralValue", "Gap Offset Central Value", 0, -10000, 10000, "ms")]
    [DoubleFieldDisplay("RovingRadius", "Gap Offset Roving Radius", 200, 0, 10000, "ms")]
    [DoubleFieldDisplay("RovingRadialFactor", "Gap Offset Roving Radial Factor", 1, 1, 100000, "")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    public class RovingGapPosition : RandomizingDoubleProperty, IGapPosition
    {
        /// <summary>
        /// Ignores target and returns the current randomized offset in seconds.
        /// </summary>
        double IGapPosition.GetOffset(bool target) => 0.001 * DoubleValue;
    }

    [PropertyChoiceTitle("None", "NoFilter")]
    public class NoGapStimulusFilter : StimulusPropertyGroup, IGapStimulusFilter
    {
        /// <summary>
        /// Leaves the samples untouched, so the gapped noise goes out unfiltered.
        /// </summary>
        void IGapStimulusFilter.ApplyFilter(float[] samples)
        {
        }
    }

    //Keeps the band between the bounds and restores the stimulus's RMS, so the band carries the level
    [PropertyChoiceTitle("Bandpass", "Bandpass")]
    [DoubleFieldDisplay("LowerBound", "Band Lower Bound", 500, 0, 100000, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Band Upper Bound", 4000, 0, 100000, "Hz")]
    public class BandpassGapStimulusFilter : StimulusPropertyGroup, IGapStimulusFilter
    {
        /// <summary>
        /// Bound in Hz, tied by name to the LowerBound field display declared on the class (default
        /// 500).
        /// </summary>
        [DisplayInputField("LowerBound")]
        public double LowerBound { get; set; }

        /// <summary>
        /// Bound in Hz, tied by name to the UpperBound field display (default 4000).
        /// </summary>
        [DisplayInputField("UpperBound")]
        public double UpperBound { get; set; }

        void IGapStimulusFilter.ApplyFilter(float[] samples)
        {
            // The band is read at the same indexes as samples, so it is expected to be at least as
            // long as the input.
            float[] band = BandProcessing.BandPass(samples, LowerBound, UpperBound, StimulusBase.DefaultSamplingRate);
            double before = 0.0;
            double after = 0.0;
            for (int i = 0; i < samples.Length; i++)
            {
                // Energies are summed in double to keep precision over long buffers; before is the
                // input's energy and after is the band's.
                before += samples[i] * (double)samples[i];
                after += band[i] * (double)band[i];
            }
            // The square root of the energy ratio restores the input RMS; for example, if the band
            // keeps a quarter of the energy, factor is 2. A silent band gives 0 instead of
            // dividing by zero, so the output is all zeros.
            float factor = after > 0.0 ? (float)Math.Sqrt(before / after) : 0.0f;
            for (int i = 0; i < samples.Length; i++)
            {
                // The result is written back into the caller's array, which is how the filtered
                // signal is returned.
                samples[i] = factor * band[i];
            }
        }
    }
}
