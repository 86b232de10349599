/*
 * Marks the softer-ear level as disabled by returning NaN for any target level instead of a number
 * in dB.
 */
using UnityEngine;

using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
    [PropertyChoiceTitle("Disabled")]
    public class DisabledSofterEarLevel : StimulusPropertyGroup, ISofterEarLevel
    {
        double ISofterEarLevel.GetLevel(double targetLevel)
        {
            return double.NaN;
        }
    }
}
