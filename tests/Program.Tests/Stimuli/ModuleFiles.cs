/*
 * Writes one short sine clip at 1000 Hz, cut to ClipDuration, and copies it to each file name that
 * the module libraries look for. The names are: test and standard under Custom; each callsign,
 * color and number combination for every talker under CRMCorpus; Digits 00 to 09; and DSI 1 to 6.
 * Every copy overwrites, so writing again into the same folder does no harm.
 */
using System;
using System.IO;
using RALNOFEN.Audio;
using RALNOFEN.IO;
using Stimuli.SpatialRelease;

namespace Program.Tests.Stimuli
{
    /// <summary>Tiny module files in the libraries' layout (a short 1 kHz tone each), written to the run's data folder.</summary>
    public static class ModuleFiles
    {
        public const double ClipDuration = 0.25;
        public const int PaddingSamples = 2 * 1024;

        public static void Write()
        {
            string clip = Path.Combine(DataManagement.PathForDataSubDirectory("Modules", "Custom"), "test.wav");
            WaveEncoding.SaveStream(clip, new SineWave(0.5, 1000.0).Truncate(ClipDuration), true);
            File.Copy(clip, Path.Combine(Path.GetDirectoryName(clip), "standard.wav"), true);

            string crm = DataManagement.PathForDataSubDirectory("Modules", "CRMCorpus");
            // Each enum loop stops at its MAX value, so MAX itself never gets a file.
            for (Talker talker = Talker._0; talker < Talker.MAX; talker++)
            {
                string folder = Directory.CreateDirectory(Path.Combine(crm, talker.ToAssetName(TalkerLanguage.English))).FullName;
                for (Callsign c = 0; c < Callsign.MAX; c++)
                    for (SelectionColor k = 0; k < SelectionColor.MAX; k++)
                        for (SelectionNumber n = 0; n < SelectionNumber.MAX; n++)
                            File.Copy(clip, Path.Combine(folder, c.ToFilename() + k.ToFilename() + n.ToFilename() + ".wav"), true);
            }
            string digits = DataManagement.PathForDataSubDirectory("Modules", "Digits");
            for (int d = 0; d <= 9; d++)
                File.Copy(clip, Path.Combine(digits, $"Digit_{d:D2}.wav"), true);
            string dsi = DataManagement.PathForDataSubDirectory("Modules", "DSI");
            for (int s = 1; s <= 6; s++)
                File.Copy(clip, Path.Combine(dsi, $"DSI_{s}.wav"), true);
        }
    }
}
