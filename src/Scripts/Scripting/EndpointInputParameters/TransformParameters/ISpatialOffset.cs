/*
 * Supplies a single spatial offset value as a property group.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
    [PropertyGroupTitle("Spatial Offset")]
    public interface ISpatialOffset : IPropertyGroup
    {
        double GetOffset();
    }
}
