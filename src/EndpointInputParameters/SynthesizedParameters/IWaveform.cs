/*
 * Turns carrier tones into an audio stream, with overloads for a whole set of components or a
 * single one.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using System.Collections.Generic;

namespace Stimuli.Synthesized
{
    [PropertyGroupTitle("Waveform"), PropertyGroupInfo("The waveform of the components.")]
    public interface IWaveform : IPropertyGroup
    {
        IBGCStream GetStream(IEnumerable<ComplexCarrierTone> components);
        IBGCStream GetStream(ComplexCarrierTone component);
    }
}
