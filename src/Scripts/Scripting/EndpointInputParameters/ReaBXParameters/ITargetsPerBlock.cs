/*
 * Supplies how many targets appear per block, as an integer property group.
 */
using RALNOFEN.Parameters;

namespace Stimuli.REABXTask
{
    [PropertyGroupTitle("Targets Per Block")]
    public interface ITargetsPerBlock : IPropertyGroup
    {
        int GetTargetsPerBlock();
    }
}
