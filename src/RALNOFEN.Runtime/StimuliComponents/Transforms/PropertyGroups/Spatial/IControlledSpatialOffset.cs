/*
 * Supplies a spatial offset in degrees from a ControlledSimpleDoubleProperty and returns GetValue
 * unchanged. The attributes limit entries to -90 to 90 degrees, with a default base of 10 and a
 * maximum of 30.
 */
using UnityEngine;

using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
    [DoubleFieldDisplay("BaseValue", "Base Spatial Offset", 10, -90, 90, "°")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Spatial Offset", 0, -90, 90, "°")]
    [DoubleFieldDisplay("Min", "Minimum Spatial Offset", 0, -90, 90, "°")]
    [DoubleFieldDisplay("Max", "Maximum Spatial Offset", 30, -90, 90, "°")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 100, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 100, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 1, 0, 180, "°")]
    public class ControlledSpatialOffset : ControlledSimpleDoubleProperty, ISpatialOffset
    {
        double ISpatialOffset.GetOffset()
        {
            return GetValue();
        }
    }
}
