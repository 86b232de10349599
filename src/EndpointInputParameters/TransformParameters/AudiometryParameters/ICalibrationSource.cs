using RALNOFEN.Audio.Audiometry;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.Audiometry
{
    /// <summary>
    /// Allows the definition of the source used to perform level calibrations.
    /// </summary>
    [PropertyGroupTitle("Calibration Source")]
    public interface ICalibrationSource : IPropertyGroup
    {
        AudiometricCalibration.CalibrationSet GetCalibrationSet();
        /// <summary>
        /// Frequency used together with the calibration set above when calibrating levels.
        /// </summary>
        double GetFrequency();
    }
}
