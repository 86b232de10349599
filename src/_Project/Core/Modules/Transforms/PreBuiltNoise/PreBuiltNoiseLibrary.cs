/*
 * Downloads and serves a prebuilt noise recording stored under a PreBuiltNoise data folder.
 * DownloadTEN replaces any existing file with a fresh HTTP download, and on failure it deletes any
 * partial file before rethrowing the error wrapped. The samples are loaded and RMS-normalized
 * once, on first use, into rawNoiseSamples. They are then shared by FillBuffer, which copies a
 * random slice, and by GetContinuousRefClip, which wraps them in a cross-fading clip with per-ear
 * factors.
 */
using RALNOFEN.Audio;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using RALNOFEN.IO;
using Random = System.Random;
using Debug = UnityEngine.Debug;
using RALNOFEN.Mathematics;

namespace Stimuli.PreBuiltNoise
{
	public static class PreBuiltNoiseLibrary
	{
		private const string FILE_ADDRESS = "https://files.example/PART/Modules/TEN+noise+HDA-200.wav";
		private const string TEN_FILE_NAME = "TEN noise HDA-200.wav";
		private static string tenModuleDirectory;
		private static string TENModuleDirectory => tenModuleDirectory ??
													(tenModuleDirectory = DataManagement.PathForDataSubDirectory("Modules","PreBuiltNoise"));

		public static async Task DownloadTEN()
		{
			var filePath = Path.Combine(TENModuleDirectory, TEN_FILE_NAME);
			if (File.Exists(filePath))
			{
				File.Delete(filePath);
			}

			var address = new Uri(FILE_ADDRESS);
			try
			{
				using (var httpClient = new HttpClient())
				using (var response = await httpClient.GetAsync(address))
				{
					if (response.IsSuccessStatusCode)
					{
						using (var fileStream = new FileStream(filePath, FileMode.CreateNew))
						{
							await response.Content.CopyToAsync(fileStream);
						}
					}
					else
					{
						throw new WebException($"Failed to retrieve TENoise resource: {response}");
					}
				}
			}
			catch (Exception e)
			{
				if (File.Exists(filePath))
				{
					try
					{
						File.Delete(filePath);
					}
					catch (Exception ioe)
					{
						Debug.LogException(ioe);
					}
				}

				throw new Exception("Failed to acquire TENoise stimulus", e);
			}
		}

		public static bool GetTENAvailable() => File.Exists(Path.Combine(TENModuleDirectory, TEN_FILE_NAME));

		private static void CheckLoadRawSamples()
		{
			// Loaded samples stay cached in this static field, and nothing here resets it, so a
			// file replaced by a later download is not reread.
			if (rawNoiseSamples == null)
			{
				var path = Path.Combine(TENModuleDirectory, TEN_FILE_NAME);
				if (!File.Exists(path))
				{
					Debug.LogError("TENoise file doesn't exist: " + path);
					throw new FileNotFoundException("TENoise file doesn't exist: " + path, path);
				}

				WaveEncoding.LoadFile(path, out var samplingRate, out rawNoiseSamples);
				Normalization.NormalizeRMSMono(rawNoiseSamples);
			}
		}

		public static void FillBuffer(float[] buffer)
		{
			CheckLoadRawSamples();
			var maxSampleStart = rawNoiseSamples.Length - buffer.Length;
			// The start index is twice a random value drawn up to half the spare length, so it is
			// always even; with 10000 samples and a 1000-sample buffer, maxSampleStart is 9000, so
			// the start is even and at most 9000. The buffer must not be longer than the sample
			// array.
			var baseSampleIndex = 2 * CustomRandom.Next(0, maxSampleStart/2);
			System.Array.Copy(rawNoiseSamples, baseSampleIndex, buffer, 0, buffer.Length);
		}

		public static CrossFadingRefClip GetContinuousRefClip(double leftFactor, double rightFactor)
		{
			CheckLoadRawSamples();
			return new CrossFadingRefClip(rawNoiseSamples, leftFactor, rightFactor);
		}

		private static float[] rawNoiseSamples;
	}
}
