using RALNOFEN.Parameters;

namespace Stimuli.Transforms.AmplitudeModulation
{
    /// <summary>
    /// Specifies the amplitude of modulation
    /// </summary>
    [PropertyGroupTitle("Modulation Amplitude"), PropertyGroupInfo("The amplitude of modulation.")]
    public interface IModulationAmplitude : IPropertyGroup
    {
        /// <summary>
        /// One modulation amplitude shared by all intervals.
        /// </summary>
        double GetAmplitude();
    }
}
