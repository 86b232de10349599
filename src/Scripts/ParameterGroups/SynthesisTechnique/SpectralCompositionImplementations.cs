/*
 * Decides which carrier frequencies a synthesized stimulus contains. Each ISpectralComposition
 * turns its selected frequency, count, bandwidth and constraint sources into a sequence of
 * frequencies. That sequence is either one value, a harmonic series clipped by an
 * ISpectralConstraints, or ComponentCount values spread linearly or geometrically between two
 * edges. The sequences come from iterators, so the sources are read only when enumeration starts,
 * and again on each later enumeration.
 */
using System;
using System.Collections.Generic;
using RALNOFEN.Parameters;
using RALNOFEN.Scale.Interface;
using UnityEngine;
using UnityEngine.Assertions;
using RALNOFEN.Audio.Synthesis;
using RALNOFEN.Audio;
using static System.Math;

namespace Stimuli.Synthesized
{
    [PropertyGroupInfo("A single frequency")]
    [PropertyChoiceTitle("Single Waveform", "", ChoiceRenderingModifier.None)]
    public class SingleFrequencyComposition : StimulusPropertyGroup, ISpectralComposition
    {
        [AppendSelection(
            typeof(FixedFrequency),
            typeof(Roving123Frequency), 
            typeof(ControlledFrequency))]
        [PropertyGroupTitle("Frequency", "")]
        public IFrequency Frequency { get; set; }

        IEnumerable<double> ISpectralComposition.GetFrequencies()
        {
            yield return Frequency.GetFrequency();
        }
    }

    [PropertyGroupInfo("Frequencies selected as harmonics of a base frequency.")]
    [PropertyChoiceTitle("Harmonic Complex", "", ChoiceRenderingModifier.None)]
    public class HarmonicComplexComposition : StimulusPropertyGroup, ISpectralComposition
    {
        [AppendSelection(
            typeof(FixedFrequency_Low),
            typeof(Roving123Frequency_Low),
            typeof(ControlledFrequency_Low))]
        [PropertyGroupTitle("Base Frequency", "")]
        public IFrequency BaseFrequency { get; set; }

        [AppendSelection(
            typeof(FixedHarmonicCount),
            typeof(RovingHarmonicCount),
            typeof(ControlledHarmonicCount))]
        public IHarmonicCount HarmonicCount { get; set; }

        /// <summary>
        /// Supplies the lower and upper frequency limits that shift where the harmonic series
        /// starts and where it is cut off.
        /// </summary>
        [AppendSelection(
            typeof(NoSpectralConstraints),
            typeof(SpectralConstraintLowerBound),
            typeof(SpectralConstraintUpperBound),
            typeof(SpectralConstraintRange))]
        public ISpectralConstraints SpectralConstraints { get; set; }

        IEnumerable<double> ISpectralComposition.GetFrequencies()
        {
            double fundamentalFreq = BaseFrequency.GetFrequency();
            int harmonicCount = HarmonicCount.GetCount();
            (double lowerBound, double upperBound) = SpectralConstraints.GetLimits();

            // firstIndex is the harmonic number of the first component, and upperbound is the
            // exclusive loop limit; this upperbound is separate from upperBound, which is the
            // frequency ceiling.
            var firstIndex = 1;
            var upperbound = harmonicCount + 1;
            // When the fundamental lies below the lower limit, the series starts at the first
            // harmonic at or above that limit and yields harmonicCount components. For example, a
            // 200 Hz fundamental, a 500 Hz limit and 15 harmonics give firstIndex ceil(2.5) = 3
            // and harmonics 3 to 17, which is 600 to 3400 Hz. A fundamental equal to the limit
            // keeps firstIndex at 1.
            if (fundamentalFreq < lowerBound)
            {
                firstIndex = (int) Math.Ceiling(lowerBound / fundamentalFreq);
                upperbound = harmonicCount;
            }

            for (int i = 0; i < upperbound; i++)
            {
                double component = fundamentalFreq * (i + firstIndex);
                // With a positive fundamental the components rise with the index, so the first one
                // above the ceiling ends the series. A component equal to the ceiling is kept, so
                // a 200 Hz fundamental under a 2000 Hz ceiling stops after 2000 Hz, the tenth
                // harmonic.
                if (component > upperBound)
                {

                    yield break;
                }
                yield return component;
            }
        }
    }
    
    /// <summary>
    /// Defaults to 1000 components spaced logarithmically across a band that is derived from a
    /// centre frequency.
    /// </summary>
    [PropertyGroupInfo("Frequencies distributed over a band defined by a central value and a range")]
    [PropertyChoiceTitle("Spectral Band", "", ChoiceRenderingModifier.None)]
    [EnumDropdownDisplay("FrequencyDistribution", "Frequency Distribution", (int)FrequencyDistribution.LOGARITHMIC, "FrequencyDistributionChoices")]
    [IntFieldDisplay("ComponentCount", "Component Count", 1000, 0, 100000, "components")]
    public class SpectralBandComposition : StimulusPropertyGroup, ISpectralComposition
    {
        [AppendSelection(
            typeof(FixedFrequency),
            typeof(Roving123Frequency),
            typeof(ControlledFrequency))]
        [PropertyGroupTitle("Center Frequency", "")]
        public IFrequency CenterFrequency { get; set; }

        /// <summary>
        /// GetRange turns the centre frequency into the band's two edges, which the methods below
        /// use as a and b.
        /// </summary>
        [AppendSelection(
            typeof(FixedExponentialBandwidth),
            typeof(FixedLinearBandwidth),
            typeof(RovingExponentialBandwidth),
            typeof(RovingLinearBandwidth),
            typeof(ControlledExponentialBandwidth),
            typeof(ControlledLinearBandwidth))]
        public IBandwidth Bandwidth { get; set; }

        [DisplayInputField("ComponentCount")]
        public int ComponentCount { get; set; }
        [DisplayInputFieldKey("ComponentCount")]
        public string ComponentCountKey { get; set; }

        [DisplayInputField("FrequencyDistribution")]
        public FrequencyDistribution FrequencyDistribution { get; set; } = FrequencyDistribution.LOGARITHMIC;

        IEnumerable<double> ISpectralComposition.GetFrequencies()
        {
            // The switch runs at call time, so an unknown distribution throws immediately. The
            // chosen iterator reads the centre and bandwidth only when it is enumerated.
            switch (FrequencyDistribution)
            {
                case FrequencyDistribution.LOGARITHMIC:
                    return ExponentialDistribution();
                case FrequencyDistribution.LINEAR:
                    return LinearDistribution();
                default:
                    throw new System.Exception($"Unexpected FrequencyDistribution: {FrequencyDistribution}");
            }
        }
        private IEnumerable<double> LinearDistribution()
        {
            (double a, double b) = Bandwidth.GetRange(CenterFrequency.GetFrequency());

            // n components leave n - 1 gaps, so edges of 500 and 1500 Hz with 5 components give a
            // 250 Hz step: 500, 750, 1000, 1250 and 1500. With one component the division is by
            // zero, but only a is yielded before the loop ends.
            double freqDiff = (b - a) / (ComponentCount - 1);

            double freq = a;
            for (int component = 0; component < ComponentCount; component++)
            {
                yield return freq;
                // Repeated addition lets rounding build up, so the last value may differ slightly
                // from b.
                freq += freqDiff;
            }
        }

        private IEnumerable<double> ExponentialDistribution()
        {
            (double a, double b) = Bandwidth.GetRange(CenterFrequency.GetFrequency());

            // Sets a constant ratio between neighbours: edges of 250 and 4000 Hz with 5 components
            // give 16^(1/4) = 2, which yields 250, 500, 1000, 2000 and 4000 Hz.
            double freqRatio = Math.Pow(b / a, 1.0 / (ComponentCount - 1));
            // A non-finite ratio is replaced by 1, which repeats a for every component; for
            // instance, a lower edge of 0 makes b / a infinite. With one component the exponent is
            // infinite, but only a is yielded either way.
            if (double.IsNaN(freqRatio) || double.IsInfinity(freqRatio))
            {
                freqRatio = 1.0;
            }

            double freq = a;
            for (int carrierTone = 0; carrierTone < ComponentCount; carrierTone++)
            {
                yield return freq;
                freq *= freqRatio;
            }
        }
    }

    [PropertyGroupInfo("Frequencies distributed over a band defined by the lower and upper bound")]
    [PropertyChoiceTitle("Spectral Range", "", ChoiceRenderingModifier.None)]
    [EnumDropdownDisplay("FrequencyDistribution", "Frequency Distribution", (int)FrequencyDistribution.LOGARITHMIC, "FrequencyDistributionChoices")]
    [IntFieldDisplay("ComponentCount", "Component Count", 1000, 0, 100000, "components")]
    public class SpectralRangeComposition : StimulusPropertyGroup, ISpectralComposition
    {
        /// <summary>
        /// The lower edge uses the _Low variants and the upper edge uses the 1000 Hz variants, so
        /// the default range is 200 to 1000 Hz.
        /// </summary>
        [AppendSelection(
            typeof(FixedFrequency_Low),
            typeof(Roving123Frequency_Low),
            typeof(ControlledFrequency_Low))]
        [PropertyGroupTitle("Lower Bound Frequency", "")]
        public IFrequency LowerBoundFrequency { get; set; }

        [AppendSelection(
            typeof(FixedFrequency),
            typeof(Roving123Frequency),
            typeof(ControlledFrequency))]
        [PropertyGroupTitle("Upper Bound Frequency", "")]
        public IFrequency UpperBoundFrequency { get; set; }

        [DisplayInputField("ComponentCount")]
        public int ComponentCount { get; set; }
        [DisplayInputFieldKey("ComponentCount")]
        public string ComponentCountKey { get; set; }

        [DisplayInputField("FrequencyDistribution")]
        public FrequencyDistribution FrequencyDistribution { get; set; } = FrequencyDistribution.LOGARITHMIC;

        /// <summary>
        /// As in SpectralBandComposition, the switch throws at call time for an unknown value, and
        /// the edges are read only when the chosen sequence is enumerated.
        /// </summary>
        IEnumerable<double> ISpectralComposition.GetFrequencies()
        {
            switch (FrequencyDistribution)
            {
                case FrequencyDistribution.LOGARITHMIC:
                    return ExponentialDistribution();
                case FrequencyDistribution.LINEAR:
                    return LinearDistribution();
                default:
                    throw new System.Exception($"Unexpected FrequencyDistribution: {FrequencyDistribution}");
            }
        }
        private IEnumerable<double> LinearDistribution()
        {
            double a = LowerBoundFrequency.GetFrequency();
            double b = UpperBoundFrequency.GetFrequency();

            // The same n - 1 gap rule applies: 200 to 1000 Hz with 5 components steps by 200 Hz.
            // An upper edge set below the lower one gives a negative step, so the values fall.
            double freqDiff = (b - a) / (ComponentCount - 1);

            double freq = a;
            for (int component = 0; component < ComponentCount; component++)
            {
                yield return freq;
                freq += freqDiff;
            }
        }

        private IEnumerable<double> ExponentialDistribution()
        {
            double a = LowerBoundFrequency.GetFrequency();
            double b = UpperBoundFrequency.GetFrequency();

            // Uses the same geometric spacing: 200 to 1000 Hz with 3 components gives a ratio of
            // √5 ≈ 2.236, producing 200, about 447 and 1000 Hz. Non-finite ratios fall back to 1
            // as in the band version.
            double freqRatio = Math.Pow(b / a, 1.0 / (ComponentCount - 1));
            if (double.IsNaN(freqRatio) || double.IsInfinity(freqRatio))
            {
                freqRatio = 1.0;
            }

            double freq = a;
            for (int carrierTone = 0; carrierTone < ComponentCount; carrierTone++)
            {
                yield return freq;
                freq *= freqRatio;
            }
        }
    }

    /// <summary>
    /// Returns limits of 0 and double.MaxValue, so a positive fundamental never triggers the
    /// lower-limit shift and no harmonic passes the ceiling.
    /// </summary>
    [PropertyChoiceTitle("None", "", ChoiceRenderingModifier.None)]
    [PropertyChoiceInfo("No spectral constraints are applied")]
    public class NoSpectralConstraints : StimulusPropertyGroup, ISpectralConstraints
    {
        (double lowerBound, double upperBound) ISpectralConstraints.GetLimits()
        {
            return (0, double.MaxValue);
        }
    }

    /// <summary>
    /// Returns the entered value as the lower limit with no ceiling. The default of 500 Hz, against
    /// a 200 Hz fundamental, starts the series at the third harmonic.
    /// </summary>
    [PropertyChoiceTitle("Lower Bound", "", ChoiceRenderingModifier.None)]
    [PropertyChoiceInfo("Harmonics are only created (and counted) above the lower bound.")]
    [DoubleFieldDisplay("Value", "Frequency Lower Bound", min:0.0, max:100000, defaultValue: 500, units:"Hz")]
    public class SpectralConstraintLowerBound : SimpleValueStore<double>, ISpectralConstraints
    {
        (double lowerBound, double upperBound) ISpectralConstraints.GetLimits()
        {
            return (Value, double.MaxValue);
        }
    }

    /// <summary>
    /// Returns 0 and the entered value, so only the cut-off applies; the default of 2000 Hz keeps
    /// harmonics up to and including 2000 Hz.
    /// </summary>
    [PropertyChoiceTitle("Upper Bound", "", ChoiceRenderingModifier.None)]
    [PropertyChoiceInfo("The harmonic series will be truncated at the upper bound.")]
    [DoubleFieldDisplay("Value", "Frequency Upper Bound", min:0.0, max:100000, defaultValue: 2000, units:"Hz")]
    public class SpectralConstraintUpperBound : SimpleValueStore<double>, ISpectralConstraints
    {
        (double lowerBound, double upperBound) ISpectralConstraints.GetLimits()
        {
            return (0, Value);
        }
    }
}
