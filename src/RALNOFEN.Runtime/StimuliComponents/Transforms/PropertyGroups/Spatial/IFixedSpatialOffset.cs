/*
 * Returns the stored Value as the spatial offset in degrees, which defaults to 0.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
    [DoubleFieldDisplay("Value", "Spatial Offset", 0, -90, 90, "°")]
    public class FixedSpatialOffset : SimpleValueStore<double>, ISpatialOffset
    {
        double ISpatialOffset.GetOffset()
        {
            return Value;
        }
    }
}
