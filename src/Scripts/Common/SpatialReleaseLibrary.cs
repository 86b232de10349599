/*
 * Downloads per-talker CRM sentence recordings as zip archives into a local module folder and
 * loads single sentence clips from there. DownloadCRMTalker readies an empty folder for one talker
 * and language, fetches and unpacks the archive, and removes partial results on failure.
 * GetCRMTalkerAvailable and GetCRMAvailable inspect those folders. GetSRClip builds a wav path
 * from the same folder names and returns a processed stream.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Windowing;
using RALNOFEN.IO;
using RALNOFEN.IO.Compression;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
	public static class SpatialReleaseLibrary
	{
		private const string BASE_ADDRESS = "https://downloads.example/PART/Modules";

		private const int MONO_SILENT_SAMPLES = 1024;
		/// <summary>
		/// Window length in seconds; times the sampling rate it becomes a sample count, e.g. 0.02 ×
		/// 44100 Hz = 882 samples.
		/// </summary>
		private const float WINDOW_DURATION = 0.02f;

		private static string crmModuleDirectory;
		/// <summary>
		/// Resolved on first access and cached for later calls.
		/// </summary>
		private static string CRMModuleDirectory => crmModuleDirectory ?? (crmModuleDirectory = DataManagement.PathForDataSubDirectory("Modules", "CRMCorpus"));

		public static IBGCStream GetSRClip(SpatialReleaseTrackInfo trackInfo)
		{
			return GetPreparedData(trackInfo);
		}

		public static async Task DownloadCRMTalker(Talker talker, TalkerLanguage language)
		{
			var talkerAsset = talker.ToAssetName(language);

			var archiveName = Path.Combine(CRMModuleDirectory, $"{talkerAsset}.zip");
			// A leftover archive must be removed, because the download opens this path with
			// FileMode.CreateNew, which throws if the file exists.
			if (File.Exists(archiveName))
			{
				File.Delete(archiveName);
			}

			var talkerDirectory = Path.Combine(CRMModuleDirectory, talkerAsset);
			// Leaves an existing talker folder that has no top-level files untouched; otherwise it
			// is recreated empty.
			if (!Directory.Exists(talkerDirectory))
			{
				Directory.CreateDirectory(talkerDirectory);
			}
			else if (Directory.GetFiles(talkerDirectory).Length != 0)
			{
				Directory.Delete(talkerDirectory, true);
				Directory.CreateDirectory(talkerDirectory);
			}

			var url = new Uri($"{BASE_ADDRESS}/{talkerAsset}.zip");
			try
			{
				using (var client = new HttpClient())
				{
					using (var response = await client.GetAsync(url))
					{
						if (response.IsSuccessStatusCode)
						{
							using (var fileStream = new FileStream(archiveName, FileMode.CreateNew))
							{
								await response.Content.CopyToAsync(fileStream);
							}
						}
						else
						{
							// A non-success status becomes a WebException, which the catch below
							// cleans up after and wraps.
							throw new WebException($"Failed to retrieve {talker} resource: {response}");
						}
					}
				}

				if (!File.Exists(archiveName))
				{
					throw new FileNotFoundException("Downloaded Archive does not exist", archiveName);
				}

				if (!Zip.DecompressFile(archiveName, talkerDirectory))
				{
					throw new Exception("Unable to unarchive asset: " + archiveName);
				}

				File.Delete(archiveName);
			}
			catch (Exception ex)
			{
				// Every failure in download, write or unpack ends here; archive and folder are
				// both removed, and cleanup errors are only logged so the original exception stays
				// the inner one.
				if (File.Exists(archiveName))
				{
					try
					{
						File.Delete(archiveName);
					}
					catch (Exception deleteException)
					{
						Debug.LogException(deleteException);
					}
				}

				if (Directory.Exists(talkerDirectory))
				{
					try
					{
						Directory.Delete(talkerDirectory, true);
					}
					catch (Exception pathException)
					{
						Debug.LogException(pathException);
					}
				}

				throw new Exception("Failed to acquire SpatialRelease stimuli", ex);
			}
		}

		public static bool GetCRMTalkerAvailable(Talker talker, TalkerLanguage language)
		{
			// True as soon as the folder exists, even if it is empty, whereas GetCRMAvailable also
			// requires files in each folder.
			return Directory.Exists(Path.Combine(CRMModuleDirectory, talker.ToAssetName(language)));
		}

		public static bool GetCRMAvailable(TalkerLanguage language)
		{
			// One missing or empty talker folder makes the whole language unavailable.
			for (var talker = Talker._0; talker < Talker.MAX; talker++)
			{
				var talkerDirectory = Path.Combine(CRMModuleDirectory, talker.ToAssetName(language));
				if (!Directory.Exists(talkerDirectory) || Directory.GetFiles(talkerDirectory).Length == 0)
				{
					return false;
				}
			}
			return true;
		}

		private static IBGCStream GetPreparedData(SpatialReleaseTrackInfo trackInfo)
		{
			// Example: Spanish talker _3 with Ringo, Red and _3 reads TalkerSP3/010102.wav.
			WaveEncoding.LoadRALNOFENStream(Path.Combine(CRMModuleDirectory,
				trackInfo.talker.ToAssetName(trackInfo.language),
				trackInfo.callsign.ToFilename()
				+ trackInfo.color.ToFilename()
				+ trackInfo.number.ToFilename()
				+ ".wav"), out var rawStream);
			// Order: RMS standardization, then a Hann window of WINDOW_DURATION in samples, then
			// Center with MONO_SILENT_SAMPLES for both arguments.
			return rawStream.StandardizeRMS().Window(Function.Hann, (int)(WINDOW_DURATION * rawStream.SamplingRate)).Center(MONO_SILENT_SAMPLES, MONO_SILENT_SAMPLES);
		}
	}
}
