/*
 * Harmonic-count sources for the harmonic complex; each returns the current integer from its
 * inherited fixed, randomizing or controlled parameter base.
 */
using RALNOFEN.Parameters;
using UnityEngine;
using UnityEngine.Assertions;
using RALNOFEN.Scale.Interface;

namespace Stimuli.Synthesized
{
    /// <summary>
    /// The default is 15 harmonics, and zero is accepted here.
    /// </summary>
    [IntFieldDisplay("Value", "Harmonic Count", 15, 0, 10000, "harmonics")]
    public class FixedHarmonicCount : SimpleValueStore<int>, IHarmonicCount
    {
        int IHarmonicCount.GetCount()
        {
            return Value;
        }
    }

    /// <summary>
    /// The bounds and centre must be at least 1, while the radius may be 0. The defaults span 5 to
    /// 20 around a centre of 10.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 1, "GenFreq123")]
    [IntFieldDisplay("LowerBound", "Harmonic Count Lower Bound", 5, 1, 10000, "harmonics")]
    [IntFieldDisplay("UpperBound", "Harmonic Count Upper Bound", 20, 1, 10000, "harmonics")]
    [IntFieldDisplay("CentralValue", "Harmonic Count Central Value", 10, 1, 10000, "harmonics")]
    [IntFieldDisplay("RovingRadius", "Harmonic Count Roving Radius", 5, 0, 10000, "harmonics")]
    public class RovingHarmonicCount : RandomizingIntProperty, IHarmonicCount
    {
        int IHarmonicCount.GetCount()
        {
            return IntValue;
        }
    }

    /// <summary>
    /// Only base, min and max are exposed, with defaults of 15 within 2 to 30.
    /// </summary>
    [IntFieldDisplay("BaseValue", "Base Harmonic Count", 15, 1, 10000, "harmonics")]
    [IntFieldDisplay("Min", "Minimum Harmonic Count", 2, 1, 10000, "harmonics")]
    [IntFieldDisplay("Max", "Maximum Harmonic Count", 30, 1, 10000, "harmonics")]
    public class ControlledHarmonicCount : ControlledSimpleIntProperty, IHarmonicCount
    {
        int IHarmonicCount.GetCount()
        {
            return GetValue();
        }
    }
}
