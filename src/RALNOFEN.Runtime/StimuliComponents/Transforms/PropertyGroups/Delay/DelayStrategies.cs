// Delays of a stimulus by a whole number of samples or by a time.
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.Delay
{
    [PropertyChoiceTitle("Sample Shift", "")]
    [PropertyChoiceInfo("Delays the stimulus by a whole number of samples.")]
    [IntFieldDisplay("SampleShift", "Sample Shift", 10, 0, 1000000, "samples")]
    public class SampleShiftDelayStrategy : StimulusPropertyGroup, IDelayStrategy
    {
        [DisplayInputField("SampleShift")]
        public int SampleShift { get; set; }
        [DisplayInputFieldKey("SampleShift")]
        public string SampleShiftKey { get; set; }

        /// <summary>
        /// A shift of 0 skips the Center wrapper and returns the same stream object, so a zero
        /// delay adds no processing.
        /// </summary>
        IBGCStream IDelayStrategy.ApplyDelay(IBGCStream stream) => SampleShift > 0 ? stream.Center(SampleShift, 0) : stream;
    }

    [PropertyChoiceTitle("Time Shift", "")]
    [PropertyChoiceInfo("Delays the stimulus by a duration.")]
    [DoubleFieldDisplay("TimeShift", "Time Shift", 10.0, 0.0, 100000.0, "ms")]
    public class TimeShiftDelayStrategy : StimulusPropertyGroup, IDelayStrategy
    {
        [DisplayInputField("TimeShift")]
        public double TimeShift { get; set; }
        [DisplayInputFieldKey("TimeShift")]
        public string TimeShiftKey { get; set; }

        /// <summary>
        /// TimeShift is in milliseconds and converted to seconds, so the default 10 ms becomes 0.01
        /// s. Unlike the sample shift, a zero value is still passed through TimeShift.
        /// </summary>
        IBGCStream IDelayStrategy.ApplyDelay(IBGCStream stream) => stream.TimeShift(0.001 * TimeShift);
    }
}
