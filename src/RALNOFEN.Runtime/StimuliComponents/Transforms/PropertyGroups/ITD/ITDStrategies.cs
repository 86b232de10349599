// The ways of giving a stimulus an interaural time difference (sample shift, time delay, phase re-encoding).
using System;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.ITDInjector
{
    /// <summary>
    /// The two simple strategies turn their setting into seconds and leave the delay to the
    /// stream's ApplyITD. The phase re-encoder builds both ears itself.
    /// </summary>
    [PropertyGroupTitle("ITD Strategy", "")]
    public interface IITDStrategy : IPropertyGroup
    {
        IBGCStream ApplyITD(IBGCStream stream, AudioChannel leadingChannel);
    }

    [PropertyChoiceTitle("Sample Shift", "")]
    [IntFieldDisplay("SampleShift", "ITD", 10, 0, 100000, "samples")]
    public class SampleShiftITDStrategy : StimulusPropertyGroup, IITDStrategy
    {
        [DisplayInputField("SampleShift")]
        public int SampleShift { get; set; }

        /// <summary>
        /// The double cast avoids integer division: 10 samples at 44100 Hz give about 0.000227 s.
        /// </summary>
        IBGCStream IITDStrategy.ApplyITD(IBGCStream stream, AudioChannel leadingChannel) =>
            stream.ApplyITD(SampleShift / (double)stream.SamplingRate, leadingChannel);
    }

    [PropertyChoiceTitle("Time Delay", "")]
    [DoubleFieldDisplay("Delay", "ITD", 0.5, 0.0, 10000.0, "ms")]
    public class TimeDelayITDStrategy : StimulusPropertyGroup, IITDStrategy
    {
        [DisplayInputField("Delay")]
        public double Delay { get; set; }
        [DisplayInputFieldKey("Delay")]
        public string DelayKey { get; set; }

        /// <summary>
        /// Delay is in milliseconds, so 0.5 ms becomes 0.0005 s.
        /// </summary>
        IBGCStream IITDStrategy.ApplyITD(IBGCStream stream, AudioChannel leadingChannel) =>
            stream.ApplyITD(0.001 * Delay, leadingChannel);
    }

    [PropertyChoiceTitle("Phase Re-encoder", "")]
    [PropertyChoiceInfo("Shifts the phase of every component of the lagging ear by the ITD, for sub-sample delays.  Finite mono streams only.")]
    [DoubleFieldDisplay("Delay", "ITD", 0.5, 0.0, 10000.0, "ms")]
    public class PhaseReencoderITDStrategy : StimulusPropertyGroup, IITDStrategy
    {
        [DisplayInputField("Delay")]
        public double Delay { get; set; }
        [DisplayInputFieldKey("Delay")]
        public string DelayKey { get; set; }

        IBGCStream IITDStrategy.ApplyITD(IBGCStream stream, AudioChannel leadingChannel)
        {
            // A ChannelSamples of int.MaxValue is treated as an endless stream, which could not be
            // read whole below.
            if (stream.Channels != 1 || stream.ChannelSamples == int.MaxValue)
            {
                throw new RALNOFEN.Parameters.Exceptions.ParameterizedCompositionException(
                    "Phase re-encoding needs a finite mono stream.  Apply a Truncator first.", this.GetGroupPath());
            }
            float[] samples = RALNOFENStream.ReadAll(stream);
            // The delay in samples may be fractional: 0.5 ms at 44100 Hz is 22.05 samples.
            float[] lagging = PhaseDelay(samples, 0.001 * Delay * stream.SamplingRate);
            IBGCStream lead = new SimpleAudioClip(samples, 1, stream.SamplingRate);
            IBGCStream lag = new SimpleAudioClip(lagging, 1, stream.SamplingRate);
            return leadingChannel == AudioChannel.Right ? new StreamMergeFilter(lag, lead) : new StreamMergeFilter(lead, lag);
        }

        //Delays the samples by a (fractional) number of samples as a linear phase shift of their spectrum
        private static float[] PhaseDelay(float[] samples, double delaySamples)
        {
            // The transform length is the smallest power of two that holds the samples plus the
            // delay rounded up, so the shift does not wrap onto the start. For example, 1000
            // samples and a delay of 22.05 need 1023, which gives 1024.
            int length = 1;
            while (length < samples.Length + (int)Math.Ceiling(delaySamples)) length <<= 1;
            var spectrum = new Complex64[length];
            for (int i = 0; i < samples.Length; i++) spectrum[i] = samples[i];
            Fourier.Forward(spectrum);
            for (int k = 0; k < length; k++)
            {
                // Bins above half the length stand for negative frequencies. With length 8, bins 5
                // to 7 become -3 to -1, so those bins get the opposite phase turn of their
                // positive partners.
                int bin = k <= length / 2 ? k : k - length;
                spectrum[k] = spectrum[k] * Complex64.FromPolarCoordinates(1.0, -2.0 * Math.PI * bin * delaySamples / length);
            }
            Fourier.Inverse(spectrum);
            var output = new float[samples.Length];
            // Only the real part of the first samples.Length values is kept, so the delayed tail
            // past the input's end is dropped.
            for (int i = 0; i < output.Length; i++) output[i] = (float)spectrum[i].Real;
            return output;
        }
    }
}
