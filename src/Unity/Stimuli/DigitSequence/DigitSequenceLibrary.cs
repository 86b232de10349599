/*
 * Manages the spoken digit recordings on disk. DownloadDigits fetches an archive into the module
 * data directory and unpacks it, GetDigitsAvailable checks that two clips exist, and GetDigitClip
 * loads one WAV file per digit and shapes it for DigitSequenceRenderer, which joins the clips with
 * silences. All methods share one directory path, which is computed once and cached in a static
 * field.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Audio.Synthesis;
using RALNOFEN.Audio.Windowing;
using RALNOFEN.IO;
using RALNOFEN.IO.Compression;
using UnityEngine;

namespace Stimuli.DigitSequence
{
	public static class DigitSequenceLibrary
	{
		private const string BASE_ADDRESS = @"https://downloads.example/Modules";
		private const int MONO_SILENT_SAMPLES = 1024;
		/// <summary>
		/// At 44.1 kHz this gives a Hamming window of roughly 882 samples, and the int cast drops
		/// any fraction.
		/// </summary>
		private const float WINDOW_DURATION = 0.02f;

		private static string digitsModuleDirectory;

		/// <summary>
		/// The folder is resolved on first use and stored, so later calls reuse the same path.
		/// </summary>
		private static string DigitsModuleDirectory => digitsModuleDirectory ?? (digitsModuleDirectory = DataManagement.PathForDataSubDirectory("Modules", "Digits"));
		
		/// <summary>
		/// Each call reloads and reprocesses the file from disk, and it throws if that digit's file
		/// is missing.
		/// </summary>
		public static IBGCStream GetDigitClip(int digit)
		{
			return GetPreparedData(digit);
		}

		/// <summary>
		/// This function is for acquiring additional modules.
		/// </summary>
		public static async Task DownloadDigits()
		{
			string archiveName = Path.Combine(DigitsModuleDirectory, "Digits.zip");

			//clean up before trying to write the file.
			if (File.Exists(archiveName))
				File.Delete(archiveName);

			// An existing directory with files is wiped and recreated so that a new extraction
			// never mixes with older clips. A directory with no top-level files is reused as it
			// is.
			if (!Directory.Exists(DigitsModuleDirectory))
				Directory.CreateDirectory(DigitsModuleDirectory);
			else if (Directory.GetFiles(DigitsModuleDirectory).Length > 0)
			{
				Directory.Delete(DigitsModuleDirectory, true);
				Directory.CreateDirectory(DigitsModuleDirectory);
			}

			// The download location.
			var uri = new Uri(@"https://downloads.example/Modules/Digits.zip");

			// Attempt the download.
			try
			{
				using (var webClient = new HttpClient())
				{
					using(var response = await webClient.GetAsync(uri))
					{
						if (response.IsSuccessStatusCode)
						{
							// CreateNew fails if the file already exists, which is why any earlier
							// archive is deleted first.
							using (var fileStream = new FileStream(archiveName, FileMode.CreateNew))
								await response.Content.CopyToAsync(fileStream);
						}
						else
							throw new WebException($"Failed to retrieve Digits resource: {response}");
					}
				}

				// Final check of file.
				if (!File.Exists(archiveName))
					throw new FileNotFoundException("Downloaded Digits archive appears to not exist.");
				// The archive is unpacked into the same directory that holds it and then deleted,
				// leaving only the extracted clips.
				if (!Zip.DecompressFile(archiveName, DigitsModuleDirectory))
					throw new Exception("Unable to unarchive asset: " + archiveName);

				// Cleanup
				File.Delete(archiveName);
			}
			catch (Exception e)
			{
				// Playing safe here; cleanup anything that was left behind.

				if (File.Exists(archiveName))
				{
					// Each cleanup step catches and logs its own error, so the original failure is
					// still the one that gets wrapped and rethrown.
					try
					{
						File.Delete(archiveName);
					}
					catch (Exception ex)
					{
						Debug.LogException(ex);
					}
				}

				// Removing the whole directory means GetDigitsAvailable reports false after any
				// failed attempt.
				if (Directory.Exists(DigitsModuleDirectory))
				{
					try
					{
						Directory.Delete(DigitsModuleDirectory, true);
					}
					catch (Exception ex)
					{
						Debug.LogException(ex);
					}
				}

				// Wrap and rethrow the original exception.
				throw new Exception("Failed to acquire Digits stimuli", e);
			}
		}

		/// <summary>
		/// Checks the directory to see if the Digits clips exist before trying to load them. Use this before trying to construct a Digit Sequence.
		/// </summary>
		public static bool GetDigitsAvailable() =>
			File.Exists(Path.Combine(DigitsModuleDirectory, "Digit_01.wav")) &&
			File.Exists(Path.Combine(DigitsModuleDirectory, "Digit_02.wav"));

		private static IBGCStream GetPreparedData(int digit)
		{
			// The D2 format pads the digit to two places, so 7 maps to Digit_07.wav.
			string digitFile = Path.Combine(DigitsModuleDirectory, $"Digit_{digit:D2}.wav");
			
			if(!File.Exists(digitFile))
				throw new RALNOFEN.Parameters.Exceptions.ParameterizedCompositionException($"Tried to load nonexistant Digit stimulus: {digit}", nameof(DigitSequenceLibrary));
			
			WaveEncoding.LoadRALNOFENStream(digitFile, out var waveStream);
			// The clip is scaled to a standard RMS, tapered with a Hamming window of
			// WINDOW_DURATION, and then centred with MONO_SILENT_SAMPLES passed as both arguments.
			return waveStream
				.StandardizeRMS()
				.Window(Function.Hamming, (int)(WINDOW_DURATION * waveStream.SamplingRate))
				.Center(MONO_SILENT_SAMPLES, MONO_SILENT_SAMPLES);
		}
	}
}
