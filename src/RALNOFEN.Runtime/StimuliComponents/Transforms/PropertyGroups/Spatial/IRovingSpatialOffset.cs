/*
 * Takes the spatial offset in degrees from a RandomizingLinearDoubleProperty and returns
 * DoubleValue. The display defaults set generation per step, bounds of -20 to 20 degrees, a center
 * of 0 and a radius of 10.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationFrequency.PerStep, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Spatial Offset Lower Bound", -20, -90, 90, "°")]
    [DoubleFieldDisplay("UpperBound", "Spatial Offset Upper Bound", 20, -90, 90, "°")]
    [DoubleFieldDisplay("CentralValue", "Spatial Offset Central Value", 0, -90, 90, "°")]
    [DoubleFieldDisplay("RovingRadius", "Spatial Offset Roving Radius", 10, 0, 180, "°")]
    public class RovingSpatialOffset : RandomizingLinearDoubleProperty, ISpatialOffset
    {
        double ISpatialOffset.GetOffset()
        {
            return DoubleValue;
        }
    }
}
