/*
 * Supplies a two-element time-delay pair for IITD. The disabled choice returns two zeros. The
 * enabled choice combines a leading-ear selection with one of three delay sources (fixed, roving
 * or controlled), each converting milliseconds to seconds. When the left channel leads, zero goes
 * in the first element; when the right leads, it goes in the second, with the delay in the other.
 * AppendSelection lists the concrete types offered for each slot.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using UnityEngine;

namespace Stimuli.MultiBurst
{
    [PropertyChoiceTitle("Disabled", "")]
    public class DisabledITD : StimulusPropertyGroup, IITD
    {
        /// <summary>
        /// A new double[2] holds two zeros, so neither element carries a delay.
        /// </summary>
        double[] IITD.GetTimeDelays() => new double[2];
    }

    [PropertyChoiceTitle("Enabled", "")]
    public class EnabledITD : StimulusPropertyGroup, IITD
    {
        [AppendSelection(
            new[] {typeof(LeftLeadingEar), typeof(RightLeadingEar), typeof(RandomLeadingEar)}
        )]
        public ILeadingEar LeadingEar { get; set; }

        [AppendSelection(
            new[] {typeof(FixedTimeDelay), typeof(RovingTimeDelay), typeof(ControlledTimeDelay)}
        )]
        public ITimeDelay TimeDelay { get; set; }

        /// <summary>
        /// Each call queries both selections anew, reading the delay first and then the leading
        /// channel.
        /// </summary>
        double[] IITD.GetTimeDelays()
        {
            var delay = TimeDelay.GetTimeDelay();
            var leadingChannel = LeadingEar.Channel();
            switch (leadingChannel)
            {
                // With the left channel leading, a 20 ms delay gives {0, 0.02}.
                case AudioChannel.Left:
                    return new[] {0.0, delay};
                case AudioChannel.Right:
                    return new[] {delay, 0.0};
                // Any other channel value is logged and treated as no delay in either element.
                default:
                    Debug.LogError($"Unexpected AudioChannel: {leadingChannel}");
                    return new double[2];
            }
        }
    }

    [DoubleFieldDisplay(
        nameof(FixedTimeDelay.Value), "Time Delay", 20, 0, 10000, "ms")]
    public class FixedTimeDelay : SimpleValueStore<double>, ITimeDelay
    {
        /// <summary>
        /// 20 ms becomes 0.02.
        /// </summary>
        double ITimeDelay.GetTimeDelay() => 0.001 * Value;
    }

    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq023")]
    [DoubleFieldDisplay(
        nameof(RovingTimeDelay.LowerBound), "Time Delay Lower Bound",
        15, 0, 10000, "ms")]
    [DoubleFieldDisplay(
        nameof(RovingTimeDelay.UpperBound), "Time Delay Upper Bound",
        25, 0, 10000, "ms")]
    [DoubleFieldDisplay(
        nameof(RovingTimeDelay.CentralValue), "Time Delay Central Value",
        20, 0, 10000, "ms")]
    [DoubleFieldDisplay(
        nameof(RovingTimeDelay.RovingRadius), "Time Delay Roving Radius",
        5, 0, 10000, "ms")]
    [DoubleFieldDisplay(
        nameof(RovingTimeDelay.RovingRadialFactor), "Time Delay Roving Radial Factor",
        2, 1, 100000, "")]
    public class RovingTimeDelay : RandomizingDoubleProperty, ITimeDelay
    {
        /// <summary>
        /// The current roving value in ms, scaled to seconds.
        /// </summary>
        double ITimeDelay.GetTimeDelay() => 0.001 * DoubleValue;
    }

    [DoubleFieldDisplay(
        nameof(ControlledTimeDelay.BaseValue), "Base Time Delay", 20, 0,
        10000, "ms")]
    [DoubleFieldDisplay(
        nameof(ControlledTimeDelay.ConvergenceValue), "Convergence Time Delay", 0, 0,
        10000, "ms")]
    [DoubleFieldDisplay(
        nameof(ControlledTimeDelay.Min), "Minimum Time Delay", 0, 
        0, 10000, "ms")]
    [DoubleFieldDisplay(
        nameof(ControlledTimeDelay.Max), "Maximum Time Delay", 10000, 
        0, 10000, "ms")]
    [DoubleFieldDisplay(
        nameof(ControlledTimeDelay.BaseMajorFactor),
        "Base Major Factor", 2, 1, 100, "")]
    [DoubleFieldDisplay(
        nameof(ControlledTimeDelay.StepsToMajorFactor),
        "Steps To Major Factor", 10, 1, 10000, "")]
    [DoubleFieldDisplay(
        nameof(ControlledTimeDelay.BaseStepSize),
        "Base Step Size", 2, 0, 10000, "ms")]
    public class ControlledTimeDelay : ControlledSimpleDoubleProperty, ITimeDelay
    {
        /// <summary>
        /// GetValue supplies the controlled value in ms, and the result is in seconds.
        /// </summary>
        double ITimeDelay.GetTimeDelay() => 0.001 * GetValue();        
    }
}
