/*
 * Takes an input stream and an amplitude modulator and returns a stream with an optional
 * modulation feature applied.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.AmplitudeModulation
{
    [PropertyGroupTitle("Modulator Feature"), PropertyGroupInfo("Optional modulation features.")]
    public interface IModulatorFeature : IPropertyGroup
    {
        IBGCStream ApplyModulator(IBGCStream inputStream, IAmplitudeModulator modulator);
    }
}
