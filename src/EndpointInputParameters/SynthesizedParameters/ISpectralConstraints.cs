/*
 * Returns a named lower and upper bound on the frequencies considered for rendering; in the
 * attribute's example, components step upward from the 100Hz minimum by the 10Hz base.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Synthesized
{
    [PropertyGroupTitle("Spectral Constraints"), PropertyGroupInfo("Allows the constraining of the frequency range considered for rendering.  Setting a base frequency of 10Hz, a component count of 3, and a Minimum frequency of 100Hz would return 100Hz, 110Hz, and 120Hz")]
    public interface ISpectralConstraints : IPropertyGroup
    {
        (double lowerBound, double upperBound) GetLimits();
    }
}
