// Stand-in for the program's module file hosts: generates each module file in the layout its library reads (synthetic tones and images).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace StandIn.Server
{
    // The module files, by the name the program downloads them under:
    //   Talker{,SP}{0-7}.zip   CRM talkers (SpatialReleaseLibrary): {callsign}{color}{number}.wav, each 00-07/00-03/00-07
    //   Digits.zip             DigitSequenceLibrary: Digit_01.wav ... Digit_09.wav
    //   DSI.zip                DichoticSentencesLibrary: DSI_1.wav ... DSI_6.wav
    //   AVDAT.zip              AVDATLibrary: Digit_00.wav ... Digit_09.wav
    //   ACT.zip                ACTLibrary: {1-8}{A,B}-{word}.wav, Q{1-8}-*.ogg, Story{1,2}-*.ogg, Boston/NewBoston{01-23}-*.png
    //   TEN+noise+HDA-200.wav  PreBuiltNoiseLibrary: mono noise
    //   ShipleyWords.json      the word list's multiple choice words: {"words": [{"prompt", "correct", "choices"}]}
    // WAV files are 16-bit PCM mono at 44100 Hz; Ogg files are Vorbis (a tone); PNG files are 8-bit RGBA.
    public static class ModuleFiles
    {
        public const int SamplingRate = 44100;

        private static readonly string[] PairWords =
            { "baby", "cries", "obey", "inch", "north", "south", "fruit", "apple", "school", "grocery", "rose", "flower", "up", "down", "metal", "iron" };

        private static readonly string[][] Shipley =
        {
            new[] { "talk", "draw", "eat", "speak", "sleep" },
            new[] { "permit", "allow", "sew", "cut", "drive" },
            new[] { "pardon", "forgive", "pound", "divide", "tell" },
            new[] { "couch", "pin", "eraser", "sofa", "glass" },
        };

        public static bool Exists(string name)
        {
            return Generator(name) != null;
        }

        public static string ContentType(string name)
        {
            switch (Path.GetExtension(name))
            {
                case ".zip": return "application/zip";
                case ".wav": return "audio/wav";
                case ".json": return "application/json";
                default: return "application/octet-stream";
            }
        }

        public static byte[] Generate(string name)
        {
            return Generator(name)();
        }

        private static Func<byte[]> Generator(string name)
        {
            switch (name)
            {
                case "Digits.zip":
                    return () => Zip(Enumerable.Range(1, 9).Select(d => ($"Digit_{d:D2}.wav", Tone(300 + 50 * d, 0.3))));
                case "AVDAT.zip":
                    return () => Zip(Enumerable.Range(0, 10).Select(d => ($"Digit_{d:D2}.wav", Tone(300 + 50 * d, 0.3))));
                case "DSI.zip":
                    return () => Zip(Enumerable.Range(1, 6).Select(s => ($"DSI_{s}.wav", Tone(200 + 40 * s, 0.8))));
                case "ACT.zip":
                    return Act;
                case "TEN+noise+HDA-200.wav":
                    return () => Wav(Noise(2.0));
                case "ShipleyWords.json":
                    return ShipleyWords;
            }
            if (name.StartsWith("Talker") && name.EndsWith(".zip"))
            {
                string id = name.Substring(6, name.Length - 10);
                if (id.Length == 1 && id[0] >= '0' && id[0] <= '7' || id.Length == 3 && id.StartsWith("SP") && id[2] >= '0' && id[2] <= '7')
                {
                    int talker = id[id.Length - 1] - '0';
                    return () => Talker(talker);
                }
            }
            return null;
        }

        private static byte[] Talker(int talker)
        {
            List<(string, byte[])> files = new List<(string, byte[])>();
            for (int callsign = 0; callsign < 8; callsign++)
            {
                for (int color = 0; color < 4; color++)
                {
                    for (int number = 0; number < 8; number++)
                    {
                        double frequency = 441 * (1 + (callsign + color + number + talker) % 8);
                        files.Add(($"{callsign:D2}{color:D2}{number:D2}.wav", Tone(frequency, 0.05)));
                    }
                }
            }
            return Zip(files);
        }

        private static byte[] Act()
        {
            List<(string, byte[])> files = new List<(string, byte[])>();
            for (int pair = 1; pair <= 8; pair++)
            {
                files.Add(($"{pair}A-{PairWords[2 * pair - 2]}.wav", Tone(300 + 40 * pair, 0.4)));
                files.Add(($"{pair}B-{PairWords[2 * pair - 1]}.wav", Tone(320 + 40 * pair, 0.4)));
            }
            for (int q = 1; q <= 8; q++)
            {
                files.Add(($"Q{q}-question.ogg", OggVorbis.Tone(SamplingRate, 0.5, 4 + q)));
            }
            for (int s = 1; s <= 2; s++)
            {
                files.Add(($"Story{s}-story.ogg", OggVorbis.Tone(SamplingRate, 1.0, 8 + s)));
            }
            for (int i = 1; i <= 23; i++)
            {
                files.Add(($"Boston{i:D2}-picture.png", Png(8, 8, i)));
                files.Add(($"NewBoston{i:D2}-picture.png", Png(8, 8, 100 + i)));
            }
            return Zip(files);
        }

        private static byte[] ShipleyWords()
        {
            var words = Shipley.Select(w => new Dictionary<string, object>
            {
                ["prompt"] = w[0].ToUpperInvariant(),
                ["correct"] = w[1],
                ["choices"] = w.Skip(1).OrderBy(c => c, StringComparer.Ordinal).ToArray()
            }).ToArray();
            return JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, object> { ["words"] = words });
        }

        // A sine tone with 10 ms ramps.
        public static float[] ToneSamples(double frequency, double seconds)
        {
            int count = (int)(seconds * SamplingRate);
            int ramp = SamplingRate / 100;
            float[] samples = new float[count];
            for (int i = 0; i < count; i++)
            {
                double gain = Math.Min(1.0, Math.Min(i, count - 1 - i) / (double)ramp);
                samples[i] = (float)(0.5 * gain * Math.Sin(2 * Math.PI * frequency * i / SamplingRate));
            }
            return samples;
        }

        private static byte[] Tone(double frequency, double seconds)
        {
            return Wav(ToneSamples(frequency, seconds));
        }

        private static float[] Noise(double seconds)
        {
            Random random = new Random(200);
            float[] samples = new float[(int)(seconds * SamplingRate)];
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] = (float)(0.25 * (random.NextDouble() * 2 - 1));
            }
            return samples;
        }

        public static byte[] Wav(float[] samples)
        {
            MemoryStream stream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(stream, Encoding.ASCII, true))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + samples.Length * 2);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(SamplingRate);
                writer.Write(SamplingRate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(samples.Length * 2);
                foreach (float sample in samples)
                {
                    writer.Write((short)Math.Round(Math.Clamp(sample, -1f, 1f) * 32767));
                }
            }
            return stream.ToArray();
        }

        private static byte[] Zip(IEnumerable<(string name, byte[] data)> files)
        {
            MemoryStream stream = new MemoryStream();
            using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach ((string name, byte[] data) in files)
                {
                    using (Stream entry = zip.CreateEntry(name, CompressionLevel.Fastest).Open())
                    {
                        entry.Write(data, 0, data.Length);
                    }
                }
            }
            return stream.ToArray();
        }

        // An 8-bit RGBA PNG of a colour made from seed.
        public static byte[] Png(int width, int height, int seed)
        {
            byte[] raw = new byte[height * (1 + 4 * width)];
            for (int y = 0; y < height; y++)
            {
                int row = y * (1 + 4 * width);
                for (int x = 0; x < width; x++)
                {
                    raw[row + 1 + 4 * x] = (byte)(seed * 37 + x * 16);
                    raw[row + 2 + 4 * x] = (byte)(seed * 91 + y * 16);
                    raw[row + 3 + 4 * x] = (byte)(seed * 53);
                    raw[row + 4 + 4 * x] = 255;
                }
            }
            MemoryStream compressed = new MemoryStream();
            using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
            {
                zlib.Write(raw, 0, raw.Length);
            }

            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] header = new byte[13];
            WriteBigEndian(header, 0, (uint)width);
            WriteBigEndian(header, 4, (uint)height);
            header[8] = 8;
            header[9] = 6;
            PngChunk(png, "IHDR", header);
            PngChunk(png, "IDAT", compressed.ToArray());
            PngChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void PngChunk(Stream png, string type, byte[] data)
        {
            byte[] chunk = new byte[12 + data.Length];
            WriteBigEndian(chunk, 0, (uint)data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
            Array.Copy(data, 0, chunk, 8, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= chunk[i];
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            WriteBigEndian(chunk, 8 + data.Length, ~crc);
            png.Write(chunk, 0, chunk.Length);
        }

        private static void WriteBigEndian(byte[] d, int o, uint value)
        {
            d[o] = (byte)(value >> 24);
            d[o + 1] = (byte)(value >> 16);
            d[o + 2] = (byte)(value >> 8);
            d[o + 3] = (byte)value;
        }
    }
}
