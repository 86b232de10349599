/*
 * Returns an array of time delays under the ITD group title.
 */
using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
    [PropertyGroupTitle("ITD")]
    public interface IITD : IPropertyGroup
    {
        double[] GetTimeDelays();
    }
}
