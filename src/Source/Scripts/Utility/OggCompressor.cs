/*
 * Encodes float PCM samples to Ogg Vorbis and writes the Ogg pages to a caller-supplied stream.
 * The constructor sets up a variable-bit-rate encoder, queues the three Vorbis header packets and
 * force-flushes them, so the headers sit on their own pages ahead of any audio. CompressSamples
 * splits interleaved input into per-channel arrays and feeds the encoder in chunks, forwarding
 * each ready packet and writing out full pages. Close (also reached through Dispose) ends the
 * stream, drains the remaining packets and forces out the last page. It then nulls the state, so
 * later CompressSamples calls throw ObjectDisposedException. outStream itself is only written to
 * here and is never closed.
 */
using System;
using System.IO;
using OggVorbisEncoder;

namespace ACT.Utility
{
    public class OggCompressor : IDisposable
    {
        /// <summary>
        /// The number of samples per channel handed to the encoder in each WriteData call.
        /// </summary>
        private const int WriteBufferSize = 512;

        private readonly Stream outStream;
        private readonly int numChannels;

        /// <summary>
        /// Set to null by Close; a null value marks the compressor as closed.
        /// </summary>
        private OggStream oggStream;
        private ProcessingState processingState;

        public OggCompressor(Stream outStream, int numChannels, int sampleRate, float quality = 0.5f)
        {
            this.outStream = outStream;
            this.numChannels = numChannels;

            var vorbisInfo = VorbisInfo.InitVariableBitRate(numChannels, sampleRate, quality);

            // set up a Ogg stream to be written out to
            int serial = new Random().Next();
            // Each instance uses a randomly chosen serial number for its logical Ogg stream.
            oggStream = new OggStream(serial);

            // =========================================================
			// HEADER
			// =========================================================
			// build the 3 header packets
			// and make sure they each end up on their own Ogg page
			var headerBuilder = new HeaderPacketBuilder();

			var commentHeader = new Comments();
			// Every output carries this fixed ARTIST tag in its comment header.
			commentHeader.AddTag("ARTIST", "TEST");
       
			var infoPacket = headerBuilder.BuildInfoPacket(vorbisInfo);
			var commentsPacket = headerBuilder.BuildCommentsPacket(commentHeader);
			var booksPacket = headerBuilder.BuildBooksPacket(vorbisInfo);

			oggStream.PacketIn(infoPacket);
			oggStream.PacketIn(commentsPacket);
			oggStream.PacketIn(booksPacket);

            // Forcing the flush pushes out the header pages now, even though they are not full, so
            // audio packets never share a page with them.
            FlushPages(true);

            // =========================================================
			// BODY (Audio Data)
			// =========================================================

			// instantiate the ProcessingState we'll be using to actually encode the data
            processingState = ProcessingState.Create(vorbisInfo);
        }

        /// <summary>
        /// Expects interleaved input, with the channel index varying fastest. With stereo, [L0, R0,
        /// L1, R1] becomes {L0, L1} and {R0, R1}. Integer division drops a trailing partial frame.
        /// Mono input is used as-is, without copying.
        /// </summary>
        public void CompressSamples(float[] samples)
        {
            if (oggStream == null)
            {
                throw new ObjectDisposedException("OggCompressor");
            }

            float[][] buffer;
            if (numChannels == 1)
            {
                buffer = new[] { samples };
            }
            else
            {
                buffer = new float[numChannels][];
                int numSamples = samples.Length / numChannels;
                for (int chan = 0; chan < numChannels; chan++)
                {
                    buffer[chan] = new float[numSamples];
                    for (int j = 0; j < numSamples; j++)
                    {
                        buffer[chan][j] = samples[j * numChannels + chan];
                    }
                }
            }

            // Per-channel sample count. For example, 1300 gives chunks of 512, 512 and 276
            // starting at 0, 512 and 1024.
            int channelSamples = buffer[0].Length;

            // Write data in chunks of size WriteBufferSize. The last chunk is handled separately
            for (int i = 0; i < channelSamples; i += WriteBufferSize) {
                // How many samples remain after writing initial WRITE_BUFFER_SIZE chunks
                int remainingSamples = channelSamples - i;
                // WRITE_BUFFER_SIZE, if enough remain, otherwise whatever is left over
                int writeSize = remainingSamples >= WriteBufferSize ? WriteBufferSize : remainingSamples;                
                // Write data                
                processingState.WriteData(buffer, writeSize, i);
                // Drains every packet the encoder has ready before the next chunk. It stops early
                // once the Ogg stream reports it is finished.
                while (true)
                {
                    OggPacket packet = default(OggPacket);
                    if (oggStream.Finished || !processingState.PacketOut(ref packet))
                    {
                        break;
                    }

                    oggStream.PacketIn(packet);
                    // An unforced flush emits only complete pages; a partly filled page stays
                    // buffered until later packets or Close.
                    FlushPages(false);
                }
            }
        }

        private void FlushPages(bool force)
        {
            // Each page is written as its header bytes followed by its body bytes.
            while (oggStream.PageOut(out OggPage page, force))
            {
                outStream.Write(page.Header, 0, page.Header.Length);
                outStream.Write(page.Body, 0, page.Body.Length);
            }
        }

        /// <summary>
        /// Safe to call more than once, because both fields are nulled and checked.
        /// </summary>
        public void Close()
        {
            if (processingState != null)
            {
                processingState.WriteEndOfStream();
                // After the end-of-stream mark, the encoder still holds packets, and they must be
                // moved into the Ogg stream before the final flush.
                while (oggStream != null && !oggStream.Finished)
                {
                    OggPacket packet = default(OggPacket);
                    if (!processingState.PacketOut(ref packet))
                    {
                        break;
                    }

                    oggStream.PacketIn(packet);
                    FlushPages(false);
                }
                processingState = null;
            }

            if (oggStream != null)
            {
                // Forces out the last, possibly partial, page so the file ends properly.
                FlushPages(true);

                oggStream = null;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
