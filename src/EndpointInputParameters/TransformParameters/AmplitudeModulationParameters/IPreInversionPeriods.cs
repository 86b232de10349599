/*
 * Supplies how many whole modulator periods pass before interaural inversion, as an integer count.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.AmplitudeModulation
{
    [PropertyGroupTitle("Pre-Inversion Periods"), PropertyGroupInfo("The number of full modulator periods prior to interaural inversion.")]
    public interface IPreInversionPeriods : IPropertyGroup
    {
        int GetPeriodCount();
    }
}
