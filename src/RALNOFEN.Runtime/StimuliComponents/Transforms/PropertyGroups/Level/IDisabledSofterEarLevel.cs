using UnityEngine;

using RALNOFEN.Parameters;
using RALNOFEN.Mathematics.Staircases;
using RALNOFEN.Parameters.Randomized.Staircases;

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
