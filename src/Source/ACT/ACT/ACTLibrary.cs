/*
 * Locates, downloads and prepares the ACT stimuli: spoken word pairs (WAV), questions and stories
 * (Ogg), and two sets of Boston picture images (PNG), all read from one module data directory.
 * Download replaces that directory with the contents of a fetched zip archive, and every lookup
 * afterwards finds its file by a name pattern in the directory's top level. Audio passes through
 * the same chain of RMS standardizing, Hamming windowing, centring with silent padding and
 * normalizing before it is returned. Ogg loads share a lazily filled per-file, per-channel RMS
 * table. Name-to-index maps and fixed order tables turn configured names into sequences of tracks
 * or images.
 */
namespace ACT
{
    using ACT.Utility;
    using RALNOFEN.Audio;
    using RALNOFEN.Audio.Windowing;
    using RALNOFEN.IO;
    using RALNOFEN.IO.Compression;
    using RALNOFEN.Mathematics;
    using NVorbis;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using UnityEngine;

    /// <summary>
    /// Provides methods for accessing ACT stimuli
    /// </summary>
    public static class ACTLibrary
    {
        /// <summary>
        /// Pairs a stimulus file's name, without directory or extension, with its processed audio
        /// stream, so callers can label what they play.
        /// </summary>
        public class RALNOFENStreamInfo
        {
            public readonly string filename;
            public readonly IBGCStream stream;

            public RALNOFENStreamInfo(string filename, IBGCStream stream)
            {
                this.filename = filename;
                this.stream = stream;
            }
        }

        /// <summary>
        /// Root address; Download appends "/ACT.zip" to it to build the archive's address.
        /// </summary>
        private const string BASE_ADDRESS = "https://stimuli.example/PART/Modules";

        /// <summary>
        /// Number of silent samples passed to Center for both the leading and trailing padding of
        /// every processed track.
        /// </summary>
        private const int MONO_SILENT_SAMPLES = 1024;

        /// <summary>
        /// Window length in seconds, turned into samples per stream: at a 44100 Hz sampling rate,
        /// (int)(0.02 * 44100) gives 882 samples.
        /// </summary>
        private const float WINDOW_DURATION = 0.02f;

        #region Properties & Fields
        /// <summary>
        /// Cached module path, filled on first use of ActModuleDirectory so the data-directory
        /// lookup runs only once.
        /// </summary>
        private static string actModuleDirectory = null;

        private static string ActModuleDirectory
        {
            get
            {
                return actModuleDirectory ?? (actModuleDirectory = DataManagement.PathForDataSubDirectory("Modules", "ACT"));
            }
        }

        #endregion Properties & Fields

        /// <summary>
        /// Per-channel RMS of each Ogg file, keyed by full file path as returned by
        /// Directory.EnumerateFiles, so OggFilePath results can be looked up directly. It also
        /// serves as the lock object for its first fill.
        /// </summary>
        private static readonly Dictionary<string, double[]> rmsLookup = new Dictionary<string, double[]>();

        /// <summary>
        /// Maps question names to zero-based indices; GetQuestionTrack adds one, so "Panama" (1)
        /// loads the file with prefix "Q2".
        /// </summary>
        private static readonly Dictionary<string, int> questionNames = new Dictionary<string, int>
        {
            { "Presidents", 0 },
            { "Panama", 1 },
            { "Labor Day", 2 },
            { "King", 3 },
            { "Clothes", 4 },
            { "Envelope", 5 },
            { "Borrow", 6 },
            { "Movies", 7 },
        };

        /// <summary>
        /// Maps story names to zero-based indices; "Robert Miller" (1) loads the file with prefix
        /// "Story2".
        /// </summary>
        private static readonly Dictionary<string, int> storyNames = new Dictionary<string, int>
        {
            { "Anna Thompson", 0 },
            { "Robert Miller", 1 },
        };

        /// <summary>
        /// Each index selects the matching row of both wordPairTrainOrders and
        /// wordPairRecallOrders.
        /// </summary>
        private static readonly Dictionary<string, int> wordPairOrderNames = new Dictionary<string, int>
        {
            { "Set 1", 0 },
            { "Set 2", 1 },
            { "Set 3", 2 },
            { "Recall Delayed", 3 },
        };

        /// <summary>
        /// Each row is a permutation of the eight zero-based pair indices 0–7, giving the
        /// presentation order for training.
        /// </summary>
        private static readonly int[][] wordPairTrainOrders = new int[][]
        {
            new int[] { 0, 1, 2, 3, 4, 5, 6, 7 },
            new int[] { 4, 7, 5, 6, 3, 0, 2, 1 },
            new int[] { 1, 2, 3, 4, 7, 6, 5, 0 },
            new int[] { 4, 0, 3, 7, 1, 2, 5, 6 },
        };

        /// <summary>
        /// Recall orders for the same rows. The fourth row ("Recall Delayed") matches its training
        /// row, while the other rows reorder the pairs.
        /// </summary>
        private static readonly int[][] wordPairRecallOrders = new int[][]
        {
            new int[] { 6, 5, 4, 1, 7, 0, 3, 2 },
            new int[] { 7, 1, 0, 3, 4, 2, 6, 5 },
            new int[] { 5, 6, 1, 0, 2, 3, 4, 7 },
            new int[] { 4, 0, 3, 7, 1, 2, 5, 6 },
        };

        /// <summary>
        /// Maps image set names to rows of bostonSetOrder.
        /// </summary>
        private static readonly Dictionary<string, int> bostonSetNames = new Dictionary<string, int>
        {
            { "ADPR", 0 },
            { "CERAD", 1 },
            { "R21", 2 },
            { "All", 3 },
        };

        /// <summary>
        /// Zero-based image indices per set. The third row is 0–22 without 4 and 7 (21 images), and
        /// the fourth is all 23.
        /// </summary>
        private static readonly int[][] bostonSetOrder = new int[][]
        {
            new int[] { 4, 7, 11, 12, 13, 17, 19, 20, 21, 22 },
            new int[] { 0, 1, 2, 3, 5, 6, 8, 9, 10, 12, 14, 15, 16, 18, 21 },
            Enumerable.Range(0, 23).Where(i => i != 4 && i != 7).ToArray(),
            Enumerable.Range(0, 23).ToArray(),
        };

        #region Properties
        /// <summary>
        /// Returns true if Word Pair tracks are loaded and ready
        /// </summary>
        public static bool IsWordPairAvailable => WordPairFilePath(1, 0) != null;

        /// <summary>
        /// Returns true if Question tracks are loaded and ready
        /// </summary>
        public static bool IsQuestionAvailable => OggFilePath("Q1") != null;

        /// <summary>
        /// Returns true if Story tracks are loaded and ready
        /// </summary>
        public static bool IsStoryAvailable => OggFilePath("Story1") != null;

        /// <summary>
        /// Returns true if Boston images are loaded and ready
        /// </summary>
        public static bool IsBostonImageAvailable => BostonFilePath(1) != null && NewBostonFilePath(1) != null;

        /// <summary>
        /// Returns true if all module resources are loaded and ready
        /// </summary>
        public static bool IsAvailable => IsWordPairAvailable && IsQuestionAvailable && IsStoryAvailable && IsBostonImageAvailable;
        #endregion Properties

        /// <summary>
        /// Converts the zero-based pair index to the one-based number used in file names; pair 0,
        /// word 1 looks for "1B-*.wav".
        /// </summary>
        public static string GetWordPairPath(int pairIndex, int wordIndex)
        {
            return WordPairFilePath(pairIndex + 1, wordIndex);
        }

        /// <summary>
        /// Loads and processes the track anew on every call; the result is null when the file is
        /// missing or can't be decoded.
        /// </summary>
        public static RALNOFENStreamInfo GetWordPairTrack(int pairIndex, int wordIndex)
        {
            return GetWordPairData(pairIndex + 1, wordIndex);
        }

        public static IBGCStream GetQuestionTrack(string questionName)
        {
            return GetQuestionTrack(GetQuestionIndex(questionName));
        }

        /// <summary>
        /// Zero-based index to one-based prefix: index 0 becomes "Q1". Matching is by prefix, so
        /// the first enumerated file beginning with that text is used.
        /// </summary>
        public static IBGCStream GetQuestionTrack(int questionIndex)
        {
            return GetOggData($"Q{questionIndex + 1}");
        }

        public static IBGCStream GetStoryTrack(string storyName)
        {
            return GetStoryTrack(GetStoryIndex(storyName));
        }

        public static IBGCStream GetStoryTrack(int storyIndex)
        {
            return GetOggData($"Story{storyIndex + 1}");
        }

        /// <summary>
        /// Never returns null; a missing or unreadable image comes back as Texture2D.redTexture.
        /// </summary>
        public static Texture2D GetBostonImage(int imageIndex)
        {
            return GetBostonData(imageIndex + 1);
        }

        public static Texture2D GetNewBostonImage(int imageIndex)
        {
            return GetNewBostonData(imageIndex + 1);
        }

        public static IEnumerable<string> GetQuestionNames()
        {
            return questionNames.Keys;
        }

        /// <summary>
        /// An unknown name logs an error and falls back to index 0 instead of throwing, so the
        /// first question is used.
        /// </summary>
        public static int GetQuestionIndex(string questionName)
        {
            if (questionNames.TryGetValue(questionName, out var index))
            {
                return index;
            }
            Debug.LogError($"Unknown question name: {questionName}");
            return 0;
        }

        public static IEnumerable<string> GetStoryNames()
        {
            return storyNames.Keys;
        }

        /// <summary>
        /// An unknown name logs an error and falls back to the first story.
        /// </summary>
        public static int GetStoryIndex(string storyName)
        {
            if (storyNames.TryGetValue(storyName, out var index))
            {
                return index;
            }
            Debug.LogError($"Unknown story name: {storyName}");
            return 0;
        }

        public static IEnumerable<string> GetWordPairOrderNames()
        {
            return wordPairOrderNames.Keys;
        }

        /// <summary>
        /// An unknown name logs an error and falls back to the "Set 1" orders.
        /// </summary>
        public static int GetWordPairOrderIndex(string wordPairOrderName)
        {
            if (wordPairOrderNames.TryGetValue(wordPairOrderName, out var index))
            {
                return index;
            }
            Debug.LogError($"Unknown word pair order name: {wordPairOrderName}");
            return 0;
        }

        /// <summary>
        /// Lazy iterator: each enumeration reloads and reprocesses both words of each of the eight
        /// pairs from disk. An out-of-range order index yields nothing, and a missing file appears
        /// as a null element of the tuple.
        /// </summary>
        public static IEnumerable<(RALNOFENStreamInfo first, RALNOFENStreamInfo second)> GetTrainingWordPairs(int wordPairOrderIndex)
        {
            if (wordPairOrderIndex >= 0 && wordPairOrderIndex < wordPairTrainOrders.Length)
            {
                var indices = wordPairTrainOrders[wordPairOrderIndex];
                foreach (var index in indices)
                {
                    var first = GetWordPairTrack(index, 0);
                    var second = GetWordPairTrack(index, 1);
                    yield return (first, second);
                }
            }
        }

        /// <summary>
        /// Yields the first word's audio together with the second word's file name as its label: a
        /// file "3B-x.wav" gives the label "3B-x". If the second file is missing the label is null.
        /// The range check is made against the training table, which has the same four rows.
        /// </summary>
        public static IEnumerable<(RALNOFENStreamInfo word, string label)> GetRecallWords(int wordPairOrderIndex)
        {
            if (wordPairOrderIndex >= 0 && wordPairOrderIndex < wordPairTrainOrders.Length)
            {
                var indices = wordPairRecallOrders[wordPairOrderIndex];
                foreach (var index in indices)
                {
                    var word = GetWordPairTrack(index, 0);
                    // Only the path of the second word is read here; its audio is never loaded.
                    var label = Path.GetFileNameWithoutExtension(GetWordPairPath(index, 1));
                    yield return (word, label);
                }
            }
        }

        public static IEnumerable<string> GetBostonSetNames()
        {
            return bostonSetNames.Keys;
        }

        /// <summary>
        /// An unknown name logs an error and falls back to index 0, the first set.
        /// </summary>
        public static int GetBostonSetIndex(string bostonSetName)
        {
            if (bostonSetNames.TryGetValue(bostonSetName, out var index))
            {
                return index;
            }
            Debug.LogError($"Unknown Boston set name: {bostonSetName}");
            return 0;
        }

        /// <summary>
        /// The set index is not range-checked. Because this is an iterator, an invalid index throws
        /// IndexOutOfRangeException only when enumeration starts.
        /// </summary>
        public static IEnumerable<Texture2D> GetBostonImages(int bostonSetIndex, bool useNewImages)
        {
            foreach (var index in bostonSetOrder[bostonSetIndex])
            {
                yield return useNewImages ? GetNewBostonImage(index) : GetBostonImage(index);
            }
        }

        /// <summary>
        /// Replaces the module directory with the contents of the downloaded archive. The archive
        /// is written inside that directory, so the reset has to happen before the download begins.
        /// On any failure both the archive and the whole directory are removed and the error is
        /// rethrown wrapped, leaving the availability checks false and no partial set behind.
        /// </summary>
        public static async Task Download()
        {
            var archiveName = Path.Combine(ActModuleDirectory, "ACT.zip");
            // Removes an archive left by an earlier interrupted run before the directory check
            // below.
            if (File.Exists(archiveName))
            {
                File.Delete(archiveName);
            }

            if (!Directory.Exists(ActModuleDirectory))
            {
                Directory.CreateDirectory(ActModuleDirectory);
            }
            else if (Directory.GetFiles(ActModuleDirectory).Length > 0)
            {
                Directory.Delete(ActModuleDirectory, true);
                Directory.CreateDirectory(ActModuleDirectory);
            }

            var downloadUri = new Uri($"{BASE_ADDRESS}/ACT.zip");
            try
            {
                using (var client = new HttpClient())
                using (var response = await client.GetAsync(downloadUri))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new WebException($"Failed to retrieve DichoticSentences resource: {response}");
                    }

                    // FileMode.Create truncates any existing file, and the using block closes the
                    // stream before the archive is checked and extracted.
                    using (var fileStream = new FileStream(archiveName, FileMode.Create))
                    {
                        await response.Content.CopyToAsync(fileStream);
                    }
                }

                if (!File.Exists(archiveName))
                {
                    throw new FileNotFoundException($"Downloaded DichoticSentences archive appears to not exist.");
                }

                if (!Zip.DecompressFile(archiveName, ActModuleDirectory))
                {
                    throw new Exception("Unable to unarchive asset: " + archiveName);
                }

                // On success only the extracted files stay in the module directory.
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
                if (Directory.Exists(ActModuleDirectory))
                {
                    try
                    {
                        Directory.Delete(ActModuleDirectory, true);
                    }
                    catch (Exception del)
                    {
                        Debug.LogException(del);
                    }
                }
                throw new Exception("Failed to acquire ACT stimuli", e);
            }
        }

        /// <summary>
        /// Builds patterns such as "2A-*.wav" from the one-based pair number and a letter ('A' + 0
        /// = 'A', 'A' + 1 = 'B'). Any enumeration exception, such as a missing directory, is
        /// swallowed and reported as null, which is what the availability checks rely on.
        /// </summary>
        private static string WordPairFilePath(int pairIndex, int wordIndex)
        {
            try
            {
                var pattern = $"{pairIndex}{(char)('A' + wordIndex)}-*.wav";
                return Directory.EnumerateFiles(ActModuleDirectory, pattern, SearchOption.TopDirectoryOnly).FirstOrDefault();
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Loads a WAV through WaveEncoding and runs it through the shared processing chain. A
        /// missing file and a failed decode both return null rather than throw.
        /// </summary>
        private static RALNOFENStreamInfo GetWordPairData(int pairIndex, int wordIndex)
        {
            var filename = WordPairFilePath(pairIndex, wordIndex);
            if (string.IsNullOrEmpty(filename))
            {
                return null;
            }

            if (!WaveEncoding.LoadRALNOFENStream(filename, out var stream))
            {
                return null;
            }

            // Order matters: RMS is standardized first, the Hamming window length comes from the
            // source sampling rate, centring adds the silent padding, and normalizing comes last.
            var processed = stream.StandardizeRMS(0.0078125).Window(Function.Hamming, (int)(WINDOW_DURATION * stream.SamplingRate)).Center(MONO_SILENT_SAMPLES, MONO_SILENT_SAMPLES).Normalize(80.0, true);

            return new RALNOFENStreamInfo(Path.GetFileNameWithoutExtension(filename), processed);
        }

        /// <summary>
        /// Decodes every top-level Ogg file once and stores the square root of the mean squared
        /// sample for each channel. Files that fail to decode are logged and left out, so a later
        /// lookup for them finds nothing.
        /// </summary>
        private static void FillRMSLookup()
        {
            const int BUFFER_LENGTH = 8192;
            // Buffer of 16384 interleaved floats, refilled by each ReadSamples call until it
            // returns 0.
            var SAMPLES = new float[BUFFER_LENGTH * 2];

            foreach (var filename in Directory.EnumerateFiles(ActModuleDirectory, "*.ogg", SearchOption.TopDirectoryOnly))
            {
                try
                {
                    using (var reader = new VorbisReader(File.OpenRead(filename), true))
                    {
                        var channels = reader.Channels;
                        var stats = new StatsAccumulator[channels];
                        for (var i = 0; i < channels; ++i)
                        {
                            stats[i] = new StatsAccumulator();
                        }
                        int samplesRead;
                        while ((samplesRead = reader.ReadSamples(SAMPLES, 0, SAMPLES.Length)) > 0)
                        {
                            var endIndex = samplesRead;
                            // Samples are interleaved, so each step of channels covers one frame
                            // and offset i within it belongs to channel i.
                            for (var index = 0; index < endIndex; index += channels)
                            {
                                for (var i = 0; i < channels; ++i)
                                {
                                    var value = SAMPLES[index + i];
                                    stats[i].Append(value * value);
                                }
                            }
                        }
                        // RMS per channel: a channel whose mean square is 0.25 gets 0.5.
                        rmsLookup[filename] = stats.Select(x => Math.Sqrt(x.Mean)).ToArray();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError($"Error calculating RMS for ogg file: {e}");
                }
            }
        }

        /// <summary>
        /// Unlike WordPairFilePath there is no catch here, so a missing directory throws;
        /// GetOggData catches that and returns null.
        /// </summary>
        private static string OggFilePath(string filePrefix)
        {
            return Directory.EnumerateFiles(ActModuleDirectory, $"{filePrefix}*.ogg", SearchOption.TopDirectoryOnly).FirstOrDefault();
        }

        /// <summary>
        /// Builds an Ogg stream seeded with the file's precomputed RMS values and runs the same
        /// processing chain as the word pairs. Every failure is logged and gives null.
        /// </summary>
        private static IBGCStream GetOggData(string filePrefix)
        {
            // The lock makes concurrent first calls fill the table only once. If no Ogg file is
            // found or all fail, the table stays empty and the scan runs again on the next call.
            lock (rmsLookup)
            {
                if (rmsLookup.Count == 0)
                {
                    FillRMSLookup();
                }
            }

            try
            {
                var filename = OggFilePath(filePrefix);
                if (filename == null)
                {
                    throw new FileNotFoundException($"Ogg file does not exist with prefix: {filePrefix}");
                }

                // A file missing from the table leaves rmsSequence null, and that null is passed
                // to the stream constructor.
                rmsLookup.TryGetValue(filename, out var rmsSequence);
                var stream = new OggRALNOFENStream(File.OpenRead(filename), rmsSequence, true);

                return stream.StandardizeRMS(0.0078125).Window(Function.Hamming, (int)(WINDOW_DURATION * stream.SamplingRate)).Center(MONO_SILENT_SAMPLES, MONO_SILENT_SAMPLES).Normalize(80.0, true);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error getting Ogg data: {e}");
            }
            return null;
        }

        /// <summary>
        /// Pads the one-based index to two digits: image index 4 becomes 5 and matches
        /// "Boston05-*.png".
        /// </summary>
        private static string BostonFilePath(int imageIndex)
        {
            return Directory.EnumerateFiles(ActModuleDirectory, $"Boston{imageIndex:00}-*.png", SearchOption.TopDirectoryOnly).FirstOrDefault();
        }

        /// <summary>
        /// Reads a PNG into a new texture named after its file. Any failure is logged and gives
        /// Texture2D.redTexture, so callers never get null.
        /// </summary>
        private static Texture2D GetBostonData(int imageIndex)
        {
            try
            {
                var filname = BostonFilePath(imageIndex);
                if (filname == null)
                {
                    throw new FileNotFoundException($"Boston image file does not exist: \"Boston{imageIndex}-*.png\"");
                }

                var bytes = File.ReadAllBytes(filname);
                // The 4×4 size is only a placeholder; LoadImage resizes the texture to the image,
                // and its true argument marks the texture non-readable after upload.
                var texture = new Texture2D(4, 4);
                if (!texture.LoadImage(bytes, true))
                {
                    throw new InvalidDataException($"LoadImage failed for file: {filname}");
                }
                texture.name = Path.GetFileNameWithoutExtension(filname);
                return texture;
            }
            catch (Exception e)
            {
                Debug.LogError($"Error getting Boston texture data (index {imageIndex}): {e}");
            }
            return Texture2D.redTexture;
        }

        /// <summary>
        /// Same two-digit, one-based pattern as BostonFilePath, using the "NewBoston" prefix.
        /// </summary>
        private static string NewBostonFilePath(int imageIndex)
        {
            return Directory.EnumerateFiles(ActModuleDirectory, $"NewBoston{imageIndex:00}-*.png", SearchOption.TopDirectoryOnly).FirstOrDefault();
        }

        /// <summary>
        /// Mirrors GetBostonData for the NewBoston files, with the same red-texture fallback.
        /// </summary>
        private static Texture2D GetNewBostonData(int imageIndex)
        {
            try
            {
                var filname = NewBostonFilePath(imageIndex);
                if (filname == null)
                {
                    throw new FileNotFoundException($"Boston image file does not exist: \"NewBoston{imageIndex}-*.png\"");
                }

                var bytes = File.ReadAllBytes(filname);
                var texture = new Texture2D(4, 4);
                if (!texture.LoadImage(bytes, true))
                {
                    throw new InvalidDataException($"LoadImage failed for file: {filname}");
                }
                texture.name = Path.GetFileNameWithoutExtension(filname);
                return texture;
            }
            catch (Exception e)
            {
                Debug.LogError($"Error getting New Boston texture data (index {imageIndex}): {e}");
            }
            return Texture2D.redTexture;
        }
    }
}
