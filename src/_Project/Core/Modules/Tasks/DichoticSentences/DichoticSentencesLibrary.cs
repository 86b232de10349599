/*
 * Downloads, unpacks and loads the dichotic sentence recordings kept in a DSI folder under the
 * data directory. DownloadDichoticSentences fetches one zip archive over HTTP, unpacks it into
 * that folder and deletes the archive; on any failure it removes both the archive and the folder,
 * then rethrows the error wrapped. GetSentenceTrack loads a sentence by zero-based index,
 * standardizes its RMS, windows its edges and pads it with silence.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using RALNOFEN.Audio;
using RALNOFEN.IO;
using RALNOFEN.IO.Compression;
using Debug = UnityEngine.Debug;

namespace Stimuli.DichoticSentences
{
	/// <summary>
	/// Shared logic for static library storage/retrieval of DichoticSentences stimuli.
	/// </summary>
	public static class DichoticSentencesLibrary
	{
		/// <summary>
		/// The web address holding DichoticSentences archive file.
		/// </summary>
		private const string BASE_ADDRESS = "https://files.example/PART/Modules";
		private const int MONO_SILENT_SAMPLES = 1024; //silent 1024 padding on tracks, to keep the segments separate
		private const float WINDOW_DURATION = .02f; //20ms windowing on tracks, to prevent popping
		private static string dsiModuleDirectory;
		/// <summary>
		/// Resolved on first use and then cached in dsiModuleDirectory.
		/// </summary>
		private static string DSIModuleDirectory => dsiModuleDirectory ??
													(dsiModuleDirectory = DataManagement.PathForDataSubDirectory("Modules","DSI"));

		public static IBGCStream GetSentenceTrack(int sentenceIndex)
		{
			return GetPreparedData(sentenceIndex);
		}

		public static async Task DownloadDichoticSentences()
		{
			string archiveName = Path.Combine(DSIModuleDirectory, "DSI.zip");
			if (File.Exists(archiveName))
			{
				File.Delete(archiveName);
			}

			// Clears earlier content so the folder holds only files from this archive; a folder
			// holding only subdirectories has no top-level files and is kept as is.
			if (!Directory.Exists(DSIModuleDirectory))
			{
				Directory.CreateDirectory(DSIModuleDirectory);
			}
			else if (Directory.GetFiles(DSIModuleDirectory).Length != 0)
			{
				Directory.Delete(DSIModuleDirectory, true);
				Directory.CreateDirectory(DSIModuleDirectory);
			}

			var address = new Uri(BASE_ADDRESS + "/DSI.zip");
			try
			{
				using (var httpClient = new HttpClient())
				using (var response = await httpClient.GetAsync(address))
				{
					if (response.IsSuccessStatusCode)
					{
						// CreateNew throws if the file already exists, which the deletion at the
						// start prevents.
						using (var fileStream = new FileStream(archiveName, FileMode.CreateNew))
						{
							await response.Content.CopyToAsync(fileStream);
						}
					}
					else
					{
						throw new WebException($"Failed to retrieve DichoticSentences resource: {response}");
					}
				}

				if (!File.Exists(archiveName))
				{
					throw new FileNotFoundException("Downloaded DichoticSentences archive appears to not exist.");
				}

				if (!Zip.DecompressFile(archiveName, DSIModuleDirectory))
				{
					throw new Exception("Unable to unarchive asset: " + archiveName);
				}

				File.Delete(archiveName);
			}
			catch (Exception e)
			{
				// Removes partial results so GetDichoticSentencesAvailable does not report a
				// half-finished download; cleanup errors are logged rather than thrown, so the
				// original error is the one rethrown.
				if (File.Exists(archiveName))
				{
					try
					{
						File.Delete(archiveName);
					}
					catch (Exception ioe)
					{
						Debug.LogException(ioe);
					}
				}

				if (Directory.Exists(DSIModuleDirectory))
				{
					try
					{
						Directory.Delete(DSIModuleDirectory, true);
					}
					catch (Exception ioe)
					{
						Debug.LogException(ioe);
					}
				}

				throw new Exception("Failed to acquire DichoticSentences stimuli", e);
			}
		}

		/// <summary>
		/// Checks only DSI_1.wav, the file GetPreparedData loads for index 0.
		/// </summary>
		public static bool GetDichoticSentencesAvailable() => File.Exists(Path.Combine(DSIModuleDirectory,"DSI_1.wav"));

		private static IBGCStream GetPreparedData(int sentenceIndex)
		{
			// The file number is one more than the index, so index 0 loads DSI_1.wav and index 5
			// loads DSI_6.wav.
			WaveEncoding.LoadRALNOFENStream(Path.Combine(DSIModuleDirectory,$"DSI_{sentenceIndex+1}.wav"),out var track);
			// The window length is 0.02 s times the sampling rate, for example 882 samples at
			// 44100 Hz; 1024 silent samples are then added on each side.
			return track.StandardizeRMS(0.0078125)
				.Window(RALNOFEN.Audio.Windowing.Function.Sine, (int)(WINDOW_DURATION * track.SamplingRate))
				.Center(MONO_SILENT_SAMPLES, MONO_SILENT_SAMPLES);
		}
	}
}
