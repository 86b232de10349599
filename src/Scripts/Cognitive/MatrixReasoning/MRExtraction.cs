/*
 * Unpacks the bundled matrix reasoning image archive into the Modules data directory on a
 * background task, but only when needed. PrepareRun makes that choice: it extracts when the stored
 * version is below the current one, the Modules directory is missing, or the file A.001.png is
 * absent. In that case it copies the archive bytes, fixes the output path and deletes the old
 * MatrixReasoning and MRTutorial folders before returning true. ExecuteTask then decompresses off
 * the main thread, and FinishedRunning stores the version only after a successful run, so a failed
 * extraction is tried again next time.
 */
using System.Threading.Tasks;
using UnityEngine;
using RALNOFEN.MonoUtility;
using IO = System.IO;
using RALNOFEN.IO;
using RALNOFEN.IO.Compression;

namespace Cognitive.MatrixReasoning
{
	public class MRExtraction : AsyncInitTask
	{
		/*------------------------------------------------------------------------------
		 * Definitions
		 *------------------------------------------------------------------------------*/
		#region Definitions
		[SerializeField]
		private TextAsset mrImageZip;
		private const string ModulesDirectory = "Modules";
		private const string MRVersionKey = "MRVersion";
		/// <summary>
		/// Raising this forces re-extraction on the next run for any install whose stored value is
		/// lower.
		/// </summary>
		private const int MRVersion = 3;
		#endregion

		/*------------------------------------------------------------------------------
		 * Fields
		 *------------------------------------------------------------------------------*/
		#region Fields
		private byte[] rawData;
		private string outputPath;
		#endregion

		/*------------------------------------------------------------------------------
		 * PrepareRun()
		 *------------------------------------------------------------------------------*/
		protected override bool PrepareRun ()
		{
			if (RALNOFEN.Users.PlayerData.GlobalData.GetInt (MRVersionKey) < MRVersion ||
				!DataManagement.DataDirectoryExists(ModulesDirectory) || 
				!IO.File.Exists (DataManagement.PathForDataFile (IO.Path.Combine (ModulesDirectory, "MatrixReasoning"), "A.001.png"))) {
				// Read and copied here in PrepareRun so the worker in ExecuteTask only touches
				// this array, not the Unity asset.
				rawData = (byte[])mrImageZip.bytes.Clone ();
				outputPath = DataManagement.PathForDataDirectory (ModulesDirectory);
				// Delete the old directories
				if (DataManagement.DataDirectoryExists (IO.Path.Combine (ModulesDirectory, "MatrixReasoning")))
					IO.Directory.Delete (DataManagement.PathForDataDirectory (IO.Path.Combine (ModulesDirectory, "MatrixReasoning")), true);
				if (DataManagement.DataDirectoryExists (IO.Path.Combine (ModulesDirectory, "MRTutorial")))
					IO.Directory.Delete (DataManagement.PathForDataDirectory (IO.Path.Combine (ModulesDirectory, "MRTutorial")), true);
				return true;
			} else
				return false;
		}

		protected override void FinishedRunning (bool runSuccessful)
		{
			if (runSuccessful) {
				RALNOFEN.Users.PlayerData.GlobalData.SetInt (MRVersionKey, MRVersion);
			}
		}

		/*------------------------------------------------------------------------------
		 * ExecuteTask()
		 *------------------------------------------------------------------------------*/
		protected override Task <bool> ExecuteTask ()
		{
			return Task.Run (() => {
				return Zip.DecompressMemory (rawData, outputPath);
			});
		}
	}
}
