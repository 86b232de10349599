/*
 * Wraps an audio stream and checks every sample it reads, throwing when any sample falls outside
 * the range -1 to 1. The channel counts, sample counts and RMS values are taken from the wrapped
 * stream unchanged, so the wrapper changes no audio and only adds the check.
 */
using System.Collections.Generic;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;

namespace Stimuli
{
    public class ClippingMonitor : SimpleRALNOFENFilter
    {
        public override int Channels { get { return stream.Channels; } }
        public override int ChannelSamples { get { return stream.ChannelSamples; } }
        public override int TotalSamples { get { return stream.TotalSamples; } }

        public ClippingMonitor(IBGCStream stream) : base(stream)
        {
        }

        public override IEnumerable<double> GetChannelRMS()
        {
            return stream.GetChannelRMS();
        }

        public override int Read(float[] data, int offset, int count)
        {
            // Only the samples actually read are checked, from offset up to offset plus readAmt.
            // The rest of the buffer is not checked.
            int readAmt = stream.Read(data, offset, count);

            for (int i = offset; i < offset + readAmt; ++i)
            {
                // The limits are inclusive: a sample of exactly 1.0 or -1.0 passes, while 1.0001
                // throws StreamCompositionException.
                if (data[i] > 1 || data[i] < -1)
                {
                    throw new StreamCompositionException("Clipping detected in stream. Levels are set too high for given amplifier/calibration");
                }
            }
            // Returns the wrapped stream's count, so a short read or a read of 0 at the end of the
            // stream is passed on as it is.
            return readAmt;
        }
    }
}
