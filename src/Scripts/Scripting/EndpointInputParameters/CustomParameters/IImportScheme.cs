/*
 * Supplies a file path string, chosen per call by the target flag.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Custom
{
    [PropertyGroupTitle("Import Scheme")]
    public interface IImportScheme : IPropertyGroup
    {
        string GetFilepath(bool target);
    }
}
