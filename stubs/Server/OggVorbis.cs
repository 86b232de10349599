// Stand-in for the program's module file hosts: writes small Ogg Vorbis files (a steady tone) that a Vorbis decoder reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace StandIn.Server
{
    // A minimal Vorbis I stream: mono, one block size (256), a floor 1 with only its two end points, and a residue that
    // puts one spectral line in every block, so the decoded signal is a tone at (bin + 0.5) * rate / 256 Hz.
    public static class OggVorbis
    {
        private const int BlockExponent = 8;
        private const int HalfBlock = 1 << (BlockExponent - 1);
        private const int PartitionSize = 8;
        private const int FloorY = 63;

        public static byte[] Tone(int samplingRate, double seconds, int bin)
        {
            List<byte[]> audio = new List<byte[]>();
            int packets = (int)Math.Ceiling(seconds * samplingRate / HalfBlock) + 1;
            for (int i = 0; i < packets; i++)
            {
                audio.Add(AudioPacket(bin));
            }

            MemoryStream ogg = new MemoryStream();
            int sequence = 0;
            const int serial = 0x50524F47;
            WritePage(ogg, new[] { IdentificationHeader(samplingRate) }, 0x02, 0, serial, sequence++);
            WritePage(ogg, new[] { CommentHeader(), SetupHeader() }, 0x00, 0, serial, sequence++);
            const int perPage = 64;
            for (int first = 0; first < packets; first += perPage)
            {
                int count = Math.Min(perPage, packets - first);
                List<byte[]> page = audio.GetRange(first, count);
                long granule = (long)HalfBlock * (first + count - 1);
                WritePage(ogg, page, (byte)(first + count == packets ? 0x04 : 0x00), granule, serial, sequence++);
            }
            return ogg.ToArray();
        }

        private static byte[] IdentificationHeader(int samplingRate)
        {
            BitWriter w = new BitWriter();
            w.Write(1, 8);
            w.WriteAscii("vorbis");
            w.Write(0, 32);
            w.Write(1, 8);
            w.Write((uint)samplingRate, 32);
            w.Write(0, 32);
            w.Write(0, 32);
            w.Write(0, 32);
            w.Write(BlockExponent, 4);
            w.Write(BlockExponent, 4);
            w.Write(1, 1);
            return w.ToArray();
        }

        private static byte[] CommentHeader()
        {
            const string vendor = "Program stand-in server";
            BitWriter w = new BitWriter();
            w.Write(3, 8);
            w.WriteAscii("vorbis");
            w.Write((uint)vendor.Length, 32);
            w.WriteAscii(vendor);
            w.Write(0, 32);
            w.Write(1, 1);
            return w.ToArray();
        }

        private static byte[] SetupHeader()
        {
            BitWriter w = new BitWriter();
            w.Write(5, 8);
            w.WriteAscii("vorbis");

            // Two codebooks, each two entries of one bit: 0 the residue classes, 1 the residue values 0 and 1.
            w.Write(2 - 1, 8);
            for (int book = 0; book < 2; book++)
            {
                w.Write(0x564342, 24);
                w.Write(1, 16);
                w.Write(2, 24);
                w.Write(0, 1);
                w.Write(0, 1);
                w.Write(0, 5);
                w.Write(0, 5);
                if (book == 0)
                {
                    w.Write(0, 4);
                }
                else
                {
                    w.Write(1, 4);
                    w.Write(Float32(0), 32);
                    w.Write(Float32(1), 32);
                    w.Write(1 - 1, 4);
                    w.Write(0, 1);
                    w.Write(0, 1);
                    w.Write(1, 1);
                }
            }

            // Time domain transforms: one placeholder.
            w.Write(0, 6);
            w.Write(0, 16);

            // One floor 1: no partitions, multiplier 4, end point at 128.
            w.Write(0, 6);
            w.Write(1, 16);
            w.Write(0, 5);
            w.Write(4 - 1, 2);
            w.Write(BlockExponent - 1, 4);

            // One residue 1 over the whole half block: class 0 is silent, class 1 decodes book 1 in the first pass.
            w.Write(0, 6);
            w.Write(1, 16);
            w.Write(0, 24);
            w.Write(HalfBlock, 24);
            w.Write(PartitionSize - 1, 24);
            w.Write(2 - 1, 6);
            w.Write(0, 8);
            w.Write(0, 3);
            w.Write(0, 1);
            w.Write(1, 3);
            w.Write(0, 1);
            w.Write(1, 8);

            // One mapping: one submap, no coupling.
            w.Write(0, 6);
            w.Write(0, 16);
            w.Write(0, 1);
            w.Write(0, 1);
            w.Write(0, 2);
            w.Write(0, 8);
            w.Write(0, 8);
            w.Write(0, 8);

            // One mode: short blocks, mapping 0.
            w.Write(0, 6);
            w.Write(0, 1);
            w.Write(0, 16);
            w.Write(0, 16);
            w.Write(0, 8);

            w.Write(1, 1);
            return w.ToArray();
        }

        private static byte[] AudioPacket(int bin)
        {
            BitWriter w = new BitWriter();
            w.Write(0, 1);
            // Floor: used, flat at FloorY.
            w.Write(1, 1);
            w.Write(FloorY, 6);
            w.Write(FloorY, 6);
            // Residue: each partition's class, and the values of the one holding the bin.
            for (int partition = 0; partition < HalfBlock / PartitionSize; partition++)
            {
                bool line = bin / PartitionSize == partition;
                w.Write(line ? 1u : 0u, 1);
                if (line)
                {
                    for (int i = 0; i < PartitionSize; i++)
                    {
                        w.Write(partition * PartitionSize + i == bin ? 1u : 0u, 1);
                    }
                }
            }
            return w.ToArray();
        }

        // Vorbis float32: 21-bit mantissa, exponent biased by 788, sign.
        private static uint Float32(int integer)
        {
            return integer == 0 ? 0u : (uint)(788 << 21 | integer);
        }

        private static void WritePage(Stream output, IList<byte[]> packets, byte flags, long granule, int serial, int sequence)
        {
            List<byte> lacing = new List<byte>();
            MemoryStream body = new MemoryStream();
            foreach (byte[] packet in packets)
            {
                int left = packet.Length;
                while (left >= 255)
                {
                    lacing.Add(255);
                    left -= 255;
                }
                lacing.Add((byte)left);
                body.Write(packet, 0, packet.Length);
            }
            if (lacing.Count > 255)
            {
                throw new InvalidOperationException("Too many segments on one page");
            }

            byte[] page = new byte[27 + lacing.Count + body.Length];
            Encoding.ASCII.GetBytes("OggS", 0, 4, page, 0);
            page[5] = flags;
            BitConverter.TryWriteBytes(new Span<byte>(page, 6, 8), granule);
            BitConverter.TryWriteBytes(new Span<byte>(page, 14, 4), serial);
            BitConverter.TryWriteBytes(new Span<byte>(page, 18, 4), sequence);
            page[26] = (byte)lacing.Count;
            lacing.CopyTo(page, 27);
            body.ToArray().CopyTo(page, 27 + lacing.Count);
            BitConverter.TryWriteBytes(new Span<byte>(page, 22, 4), Crc(page));
            output.Write(page, 0, page.Length);
        }

        private static uint Crc(byte[] data)
        {
            uint crc = 0;
            foreach (byte b in data)
            {
                crc ^= (uint)b << 24;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 0x80000000) != 0 ? (crc << 1) ^ 0x04C11DB7 : crc << 1;
                }
            }
            return crc;
        }

        private sealed class BitWriter
        {
            private readonly List<byte> bytes = new List<byte>();
            private int bit;

            public void Write(uint value, int count)
            {
                for (int i = 0; i < count; i++)
                {
                    if (bit == 0)
                    {
                        bytes.Add(0);
                    }
                    if ((value >> i & 1) != 0)
                    {
                        bytes[bytes.Count - 1] |= (byte)(1 << bit);
                    }
                    bit = (bit + 1) & 7;
                }
            }

            public void Write(int value, int count)
            {
                Write((uint)value, count);
            }

            public void WriteAscii(string text)
            {
                foreach (char c in text)
                {
                    Write(c, 8);
                }
            }

            public byte[] ToArray()
            {
                return bytes.ToArray();
            }
        }
    }
}
