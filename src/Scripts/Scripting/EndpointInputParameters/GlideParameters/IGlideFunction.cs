using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.Glide
{
    /// <summary>
    /// Specifies the frequency <see cref="Envelopes.Envelope"/> used when creating a glided tone.
    /// </summary>
    [PropertyGroupTitle("Glide Function")]
    public interface IGlideFunction : IPropertyGroup
    {
        //Populates a collection of samples with a normalized frequency envelope from 0.0f to 1.0f.
        void PopulateSamples(float[] samples, ComplexCarrierTone tone, double finalFrequency);
    }
}
