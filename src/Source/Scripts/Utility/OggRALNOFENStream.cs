/*
 * Wraps an NVorbis VorbisReader as a RALNOFENStream that serves decoded, interleaved float
 * samples, with seeking and per-channel RMS levels. The constructor opens the reader and sizes a
 * decode buffer of about half a second. If no RMS values are supplied, it decodes the whole stream
 * once to compute them and then seeks back to the start. Read and ReadNextSample serve samples
 * from the buffer and refill it from the reader. The position field, counted in interleaved
 * samples, is what HasMoreSamples, Read and Seek compare against. Decode failures are logged and
 * leave vorbisReader null. The properties then fall back to 1 channel, 0 samples and 44100 Hz, and
 * Read returns 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALNOFEN.Audio;
using RALNOFEN.Mathematics;
using NVorbis;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ACT.Utility
{
    internal class OggRALNOFENStream : RALNOFENStream
    {
        private readonly VorbisReader vorbisReader;
        /// <summary>
        /// Counts interleaved samples (all channels) handed out so far, in the same units as
        /// TotalSamples.
        /// </summary>
        private int position = 0;

        /// <summary>
        /// Holds decoded interleaved samples. bufferPosition is the next unread index, and
        /// bufferAvailable is how many remain from there.
        /// </summary>
        private readonly float[] buffer;
        private int bufferPosition;
        private int bufferAvailable;

        /// <summary>
        /// Either supplied by the caller or computed by the full decode pass in the constructor.
        /// </summary>
        private readonly double[] channelRMS;

        public override int Channels => vorbisReader?.Channels ?? 1;
        public override int TotalSamples => ChannelSamples * Channels;
        public override int ChannelSamples => (int)(vorbisReader?.TotalSamples ?? 0);
        public override float SamplingRate => vorbisReader?.SampleRate ?? 44100;

        public OggRALNOFENStream(Stream stream, bool closeOnDispose = true) : this(stream, null, closeOnDispose) { }

        public OggRALNOFENStream(Stream stream, double[] channelRMS, bool closeOnDispose = true)
        {
            if (stream == null)
            {
                Debug.LogError("Stream is null!");
                return;
            }

            try
            {
                vorbisReader = new VorbisReader(stream, closeOnDispose);
                int channels = Channels;
                // This is half a second of frames. For example, stereo at 44100 Hz gives 44100
                // floats. Rounding up keeps the size a whole number of frames: 3 channels at 44101
                // Hz gives 66151, which is raised to 66153.
                int desiredBufferSize = (channels * vorbisReader.SampleRate) / 2;
                if (desiredBufferSize % channels != 0)
                {
                    desiredBufferSize += (channels - (desiredBufferSize % channels));
                }

                int streamSize = (int)vorbisReader.TotalSamples;
                // The buffer is capped at the reader's TotalSamples, so a short clip gets a
                // smaller buffer.
                int actualBufferSize = desiredBufferSize < streamSize ? desiredBufferSize : streamSize;
                buffer = new float[actualBufferSize];

                if (channelRMS == null)
                {
                    // One accumulator per channel collects squared samples. Each channel's RMS is
                    // then the square root of their mean.
                    StatsAccumulator[] acc = new StatsAccumulator[channels];
                    for (int i = 0; i < channels; i++) { acc[i] = new StatsAccumulator(); }
                    int samples;
                    while ((samples = vorbisReader.ReadSamples(buffer, 0, buffer.Length)) > 0)
                    {
                        for (int i = 0; i < samples; i += channels)
                        {
                            for (int j = 0; j < channels; j++)
                            {
                                float x = buffer[i + j];
                                acc[j].Append(x * x);
                            }
                        }
                    }

                    // The RMS pass consumed the whole stream, so the reader is rewound before
                    // normal reading starts.
                    vorbisReader.SeekTo(0, SeekOrigin.Begin);
                    channelRMS = acc.Select(x => Math.Sqrt(x.Mean)).ToArray();
                }
                this.channelRMS = channelRMS;
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed to decode vorbis stream: {e}");
                // With the reader null, the stream behaves as empty rather than throwing on later
                // calls.
                vorbisReader = null;
            }
        }

        /// <summary>
        /// Returns the stored array, which is null if construction ended before it was assigned.
        /// </summary>
        public override IEnumerable<double> GetChannelRMS() { return channelRMS; }

        public bool HasMoreSamples()
        {
            return position < TotalSamples;
        }

        /// <summary>
        /// Copies straight out of the buffer when it holds more than count. Otherwise it drains the
        /// buffer, refills it and loops. For example, count 100 with 30 buffered copies 30,
        /// refills, then copies 70. When a drain exactly satisfies count, the refill still happens
        /// and is kept for the next call.
        /// </summary>
        public override int Read(float[] data, int offset, int count)
        {
            if (vorbisReader == null || position >= TotalSamples)
            {
                return 0;
            }

            int read = 0;
            while (count > 0)
            {
                if (bufferAvailable > count)
                {
                    Array.Copy(buffer, bufferPosition, data, offset, count);
                    bufferPosition += count;
                    bufferAvailable -= count;
                    position += count;
                    read += count;
                    return read;
                }

                if (bufferAvailable > 0)
                {
                    Array.Copy(buffer, bufferPosition, data, offset, bufferAvailable);
                    offset += bufferAvailable;
                    count -= bufferAvailable;

                    read += bufferAvailable;
                    position += bufferAvailable;
                    bufferAvailable = 0;
                }

                bufferAvailable = vorbisReader.ReadSamples(buffer, 0, buffer.Length);
                bufferPosition = 0;

                if (bufferAvailable == 0)
                {
                    // The reader has no more samples, so a short count is returned.
                    break;
                }
            }

            return read;
        }

        /// <summary>
        /// Returns 0.0f once position reaches TotalSamples or the reader yields nothing. After a
        /// refill it recurses once to serve the first new sample.
        /// </summary>
        public float ReadNextSample()
        {
            if (position == TotalSamples)
            {
                return 0.0f;
            }

            if (bufferAvailable > 0)
            {
                bufferAvailable--;
                position++;
                return buffer[bufferPosition++];
            }

            bufferAvailable = vorbisReader.ReadSamples(buffer, 0, buffer.Length);
            bufferPosition = 0;
            if (bufferAvailable > 0)
            {
                return ReadNextSample();
            }

            return 0.0f;
        }

        public override void Reset()
        {
            Seek(0);
        }

        /// <summary>
        /// A forward seek that lands inside the buffered data just skips ahead, with no reader
        /// seek. Any other target clears the buffer and passes newPosition to the reader's SeekTo.
        /// </summary>
        public override void Seek(int newPosition)
        {
            if (vorbisReader == null) { return; }

            int delta = newPosition - position;
            if (delta >= 0 && delta < bufferAvailable)
            {
                bufferPosition += delta;
                bufferAvailable -= delta;
                position += delta;
                return;
            }

            position = newPosition;
            bufferAvailable = 0;
            bufferPosition = 0;
            vorbisReader.SeekTo(newPosition, SeekOrigin.Begin);
        }

        public override void Dispose()
        {
            // With closeOnDispose true, disposing the reader also closes the stream it was given.
            vorbisReader?.Dispose();
        }
    }
}
