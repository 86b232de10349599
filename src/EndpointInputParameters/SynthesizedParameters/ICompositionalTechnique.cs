using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using System.Collections.Generic;

namespace Stimuli.Synthesized
{
    /// <summary>
    /// Specifies how the sine components that have been generated are combined into the signal.
    /// </summary>
    [PropertyGroupTitle("Compositional Technique"), PropertyGroupInfo("How the sine components are combined to generate the signal.")]
    public interface ICompositionalTechnique : IPropertyGroup
    {
        /// <summary>
        /// Combines many components into one stream. The overload below handles a single tone
        /// without wrapping it in a collection.
        /// </summary>
        IBGCStream GetStream(IEnumerable<ComplexCarrierTone> components);
        IBGCStream GetStream(ComplexCarrierTone component);
    }
}
