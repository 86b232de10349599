/*
 * Supplies the modulation envelope stream and converts a whole number of cycles into a time value.
 */
using RALNOFEN.Audio.Envelopes;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.AmplitudeModulation
{
    [PropertyGroupTitle("Modulation Form"), PropertyGroupInfo("The base form of the modulation.")]
    public interface IAmplitudeModulator : IPropertyGroup
    {
        IBGCEnvelopeStream GetEnvelope();

        double TimeToCycleCount(int cycles);
    }
}
