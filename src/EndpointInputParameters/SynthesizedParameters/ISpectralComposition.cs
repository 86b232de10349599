/*
 * Exposes one method returning a sequence of frequencies; how they are chosen is left entirely to
 * the implementing property group.
 */
using RALNOFEN.Parameters;
using System.Collections.Generic;

namespace Stimuli.Synthesized
{
    /// <summary>
    /// Configures how frequencies are selected
    /// </summary>
    [PropertyGroupTitle("Spectral Composition"), PropertyGroupInfo("Stipulates how frequencies are selected")]
    public interface ISpectralComposition : IPropertyGroup
    {
        IEnumerable<double> GetFrequencies();
    }
}
