/*
 * Provides spoken digit audio for AVDAT from its own module data directory, using the same
 * download-and-extract flow as the ACT library. Digits are found by exact file name. They are
 * loaded and processed on first request, and the result is cached per digit, a null result
 * included. Processing matches the ACT chain except that there is no final normalizing step.
 */
namespace AVDAT
{
    using RALNOFEN.Audio;
    using RALNOFEN.Audio.Windowing;
    using RALNOFEN.IO;
    using RALNOFEN.IO.Compression;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using UnityEngine;

    /// <summary>
    /// Provides methods for accessing AVDAT stimuli
    /// </summary>
    public static class AVDATLibrary
    {
        private const string BASE_ADDRESS = "https://stimuli.example/PART/Modules";

        private const int MONO_SILENT_SAMPLES = 1024;
        private const float WINDOW_DURATION = 0.02f;

        #region Properties & Fields
        /// <summary>
        /// Cached module path, filled on first access to AvdatModuleDirectory.
        /// </summary>
        private static string avdatModuleDirectory = null;
        private static string AvdatModuleDirectory
        {
            get
            {
                return avdatModuleDirectory ?? (avdatModuleDirectory = DataManagement.PathForDataSubDirectory("Modules", "AVDAT"));
            }
        }

        /// <summary>
        /// Treats the module as present when the file for digit 1 exists.
        /// </summary>
        public static bool IsDigitsAvailable => DigitFilePath(1) != null;

        public static bool IsAvailable => IsDigitsAvailable;

        #endregion Properties & Fields

        /// <summary>
        /// Cache per digit. A stored null records a failed load and is returned without retrying,
        /// and a cached stream is returned as the same instance to every caller.
        /// </summary>
        private static readonly Dictionary<int, IBGCStream> digitStreams = new Dictionary<int, IBGCStream>();

        public static IBGCStream GetDigitTrack(int digit)
        {
            return GetDigitData(digit);
        }

        /// <summary>
        /// Empties or creates the module directory, downloads "AVDAT.zip" into it and extracts it,
        /// then deletes the archive. On any failure the archive and the directory are deleted and
        /// the error is rethrown wrapped.
        /// </summary>
        public static async Task Download()
        {
            var archiveName = Path.Combine(AvdatModuleDirectory, "AVDAT.zip");
            if (File.Exists(archiveName))
            {
                File.Delete(archiveName);
            }

            if (!Directory.Exists(AvdatModuleDirectory))
            {
                Directory.CreateDirectory(AvdatModuleDirectory);
            }
            else if (Directory.GetFiles(AvdatModuleDirectory).Length > 0)
            {
                Directory.Delete(AvdatModuleDirectory, true);
                Directory.CreateDirectory(AvdatModuleDirectory);
            }

            var downloadUri = new Uri($"{BASE_ADDRESS}/AVDAT.zip");
            try
            {
                using (var client = new HttpClient())
                using (var response = await client.GetAsync(downloadUri))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new WebException($"Failed to retrieve DichoticSentences resource: {response}");
                    }

                    using (var fileStream = new FileStream(archiveName, FileMode.Create))
                    {
                        await response.Content.CopyToAsync(fileStream);
                    }
                }

                if (!File.Exists(archiveName))
                {
                    throw new FileNotFoundException($"Downloaded DichoticSentences archive appears to not exist.");
                }

                if (!Zip.DecompressFile(archiveName, AvdatModuleDirectory))
                {
                    throw new Exception("Unable to unarchive asset: " + archiveName);
                }

                File.Delete(archiveName);
            }
            catch (Exception e)
            {
                if (File.Exists(archiveName))
                {
                    try
                    {
                        File.Delete(archiveName);
                    }
                    catch (Exception del)
                    {
                        Debug.LogException(del);
                    }
                }
                if (Directory.Exists(AvdatModuleDirectory))
                {
                    try
                    {
                        Directory.Delete(AvdatModuleDirectory, true);
                    }
                    catch (Exception del)
                    {
                        Debug.LogException(del);
                    }
                }
                throw new Exception("Failed to acquire AVDAT stimuli", e);
            }
        }

        /// <summary>
        /// Exact name with a two-digit number, so digit 7 matches only "Digit_07.wav". Exceptions
        /// such as a missing directory give null.
        /// </summary>
        private static string DigitFilePath(int digit)
        {
            try
            {
                return Directory.EnumerateFiles(AvdatModuleDirectory, $"Digit_{digit:D2}.wav", SearchOption.TopDirectoryOnly).FirstOrDefault();
            }
            catch { }
            return null;
        }

        /// <summary>
        /// The cache is checked first, so each digit's file is read at most once per run whether it
        /// succeeds or fails.
        /// </summary>
        private static IBGCStream GetDigitData(int digit)
        {
            if (digitStreams.TryGetValue(digit, out var stream))
            {
                return stream;
            }

            var filename = DigitFilePath(digit);
            if (string.IsNullOrEmpty(filename))
            {
                digitStreams[digit] = null;
                return null;
            }

            if (!WaveEncoding.LoadRALNOFENStream(filename, out stream))
            {
                digitStreams[digit] = null;
                return null;
            }

            // Standardizes RMS, applies the Hamming window (20 ms in samples) and centres with
            // 1024 silent samples on each side; unlike the ACT tracks, the result is not
            // normalized.
            var labeled = stream.StandardizeRMS(0.0078125).Window(Function.Hamming, (int)(WINDOW_DURATION * stream.SamplingRate)).Center(MONO_SILENT_SAMPLES, MONO_SILENT_SAMPLES);
            digitStreams[digit] = labeled;
            return labeled;
        }
    }
}
