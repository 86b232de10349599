// Plain stand-in for the OggVorbisEncoder library: real Ogg pages (with CRC) carrying Vorbis-style headers and raw 16-bit PCM packets, no Vorbis compression.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace OggVorbisEncoder
{
    public class VorbisInfo
    {
        public int Channels { get; private set; }
        public int SampleRate { get; private set; }

        /// <summary>
        /// The quality argument is ignored here, while the library uses it to choose its variable
        /// bit rate setup. Only channels and sample rate are kept.
        /// </summary>
        public static VorbisInfo InitVariableBitRate(int channels, int sampleRate, float quality)
        {
            return new VorbisInfo { Channels = channels, SampleRate = sampleRate };
        }
    }

    public class Comments
    {
        public List<string> UserComments { get; } = new List<string>();

        public void AddTag(string tag, string contents)
        {
            UserComments.Add(tag + "=" + contents);
        }
    }

    public class OggPacket
    {
        public byte[] Data;
        public long GranulePosition;
        public bool EndOfStream;
    }

    public class OggPage
    {
        public byte[] Header;
        public byte[] Body;
    }

    public class HeaderPacketBuilder
    {
        public OggPacket BuildInfoPacket(VorbisInfo info)
        {
            return Packet(1, w =>
            {
                w.Write(0);
                w.Write((byte)info.Channels);
                w.Write(info.SampleRate);
                w.Write(0);
                w.Write(0);
                w.Write(0);
                w.Write((byte)0xB8);
                w.Write((byte)1);
            });
        }

        public OggPacket BuildCommentsPacket(Comments comments)
        {
            return Packet(3, w =>
            {
                // A fixed vendor string takes the place of the library's own vendor string.
                WriteString(w, "OggVorbisEncoder stand-in (raw PCM)");
                w.Write(comments.UserComments.Count);
                foreach (string comment in comments.UserComments)
                {
                    WriteString(w, comment);
                }
                w.Write((byte)1);
            });
        }

        public OggPacket BuildBooksPacket(VorbisInfo info)
        {
            // The setup packet holds only the type byte and marker, with no codebooks. The
            // library's setup packet carries the codebooks a Vorbis decoder needs.
            return Packet(5, w => { });
        }

        private static OggPacket Packet(byte type, Action<BinaryWriter> write)
        {
            MemoryStream stream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(type);
                writer.Write(Encoding.ASCII.GetBytes("vorbis"));
                write(writer);
            }
            return new OggPacket { Data = stream.ToArray() };
        }

        private static void WriteString(BinaryWriter writer, string s)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }
    }

    public class ProcessingState
    {
        private readonly int channels;
        private readonly Queue<OggPacket> packets = new Queue<OggPacket>();
        private long granule;

        private ProcessingState(int channels)
        {
            this.channels = channels;
        }

        public static ProcessingState Create(VorbisInfo info)
        {
            return new ProcessingState(info.Channels);
        }

        public void WriteData(float[][] data, int length, int readOffset)
        {
            byte[] pcm = new byte[length * channels * 2];
            for (int i = 0; i < length; i++)
            {
                for (int c = 0; c < channels; c++)
                {
                    short sample = (short)Math.Round(Math.Clamp(data[c][readOffset + i], -1f, 1f) * short.MaxValue);
                    int at = (i * channels + c) * 2;
                    pcm[at] = (byte)sample;
                    pcm[at + 1] = (byte)(sample >> 8);
                }
            }
            granule += length;
            packets.Enqueue(new OggPacket { Data = pcm, GranulePosition = granule });
        }

        public void WriteEndOfStream()
        {
            packets.Enqueue(new OggPacket { Data = new byte[0], GranulePosition = granule, EndOfStream = true });
        }

        public bool PacketOut(ref OggPacket packet)
        {
            if (packets.Count == 0)
            {
                return false;
            }
            packet = packets.Dequeue();
            return true;
        }
    }

    public class OggStream
    {
        private const int MaxPageBody = 4096;

        private readonly int serial;
        private readonly List<byte> body = new List<byte>();
        private readonly List<byte> lacing = new List<byte>();
        private readonly List<long> granules = new List<long>();
        private readonly List<bool> ends = new List<bool>();
        private int sequence;
        private bool continued;

        public bool Finished { get; private set; }

        public OggStream(int serial)
        {
            this.serial = serial;
        }

        public void PacketIn(OggPacket packet)
        {
            int length = packet.Data.Length;
            body.AddRange(packet.Data);
            for (int left = length; ; left -= 255)
            {
                bool last = left < 255;
                lacing.Add((byte)(last ? left : 255));
                granules.Add(packet.GranulePosition);
                ends.Add(last && packet.EndOfStream);
                if (last)
                {
                    break;
                }
            }
            Finished |= packet.EndOfStream;
        }

        public bool PageOut(out OggPage page, bool force)
        {
            page = null;
            int count = 0;
            int bytes = 0;
            long granule = -1;
            bool full = false;
            while (count < lacing.Count)
            {
                bytes += lacing[count];
                if (lacing[count++] < 255)
                {
                    granule = granules[count - 1];
                    if (sequence == 0)
                    {
                        full = true;
                        break;
                    }
                }
                if (count == 255 || bytes >= MaxPageBody)
                {
                    full = true;
                    break;
                }
            }
            if (count == 0 || !(full || force))
            {
                return false;
            }

            byte[] header = new byte[27 + count];
            Encoding.ASCII.GetBytes("OggS").CopyTo(header, 0);
            header[5] = (byte)((continued ? 1 : 0) | (sequence == 0 ? 2 : 0) | (ends[count - 1] ? 4 : 0));
            BinaryPrimitives.WriteInt64LittleEndian(header.AsSpan(6), granule);
            BinaryPrimitives.WriteInt32LittleEndian(header.AsSpan(14), serial);
            BinaryPrimitives.WriteInt32LittleEndian(header.AsSpan(18), sequence++);
            header[26] = (byte)count;
            lacing.CopyTo(0, header, 27, count);

            page = new OggPage { Header = header, Body = body.GetRange(0, bytes).ToArray() };
            uint crc = Crc(0, page.Header);
            crc = Crc(crc, page.Body);
            BinaryPrimitives.WriteUInt32LittleEndian(header.AsSpan(22), crc);

            continued = lacing[count - 1] == 255;
            body.RemoveRange(0, bytes);
            lacing.RemoveRange(0, count);
            granules.RemoveRange(0, count);
            ends.RemoveRange(0, count);
            return true;
        }

        private static uint Crc(uint crc, byte[] data)
        {
            foreach (byte b in data)
            {
                crc ^= (uint)b << 24;
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 0x80000000) != 0 ? (crc << 1) ^ 0x04C11DB7 : crc << 1;
                }
            }
            return crc;
        }
    }
}
