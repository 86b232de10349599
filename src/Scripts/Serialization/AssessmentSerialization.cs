// Shared assessments (AssessmentInfo) kept as JSON files in the data folder, beside BatterySerialization.
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using LightJson;
using RALNOFEN.IO;
using RALNOFEN.Web;
using Stimuli;

namespace Serialization
{
	/// <summary>
	/// Keeps every loaded assessment in memory, keyed by name, together with the file each one came
	/// from. DeserializeAll fills both maps, and AddSharedAssessment adds or replaces entries and
	/// writes them to disk.
	/// </summary>
	public static class AssessmentSerialization
	{

		#region Deserialization

		/// <summary>
		/// Files in this folder load with standard set to true, and saving can never replace them.
		/// Files in the folder below load as custom and can be overwritten.
		/// </summary>
		private const string STANDARD_ASSESSMENT_DIR = "StandardAssessments";
		private const string CUSTOM_ASSESSMENT_DIR = "Assessments";

		// Versions 2 to 4 follow the battery file versions that carried assessments inside LocalAssessment stages.
		private const int DataFormatVersion = 4;

		/// <summary>
		/// This map and filePaths always change together under the same key, so every loaded name
		/// has a file path to write back to.
		/// </summary>
		private static readonly Dictionary<string, AssessmentInfo> assessments = new Dictionary<string, AssessmentInfo> ();
		private static readonly Dictionary<string, string> filePaths = new Dictionary<string, string> ();

		private static class Keys
		{
			public const string DataVersion = "Version";
		}

		// Callers edit and run what they get, so each gets its own copy
		public static AssessmentInfo GetSharedAssessment (string name)
		{
			// Returns a clone, so a caller's edits never reach the stored copy. An unknown name
			// gives null.
			return assessments.ContainsKey (name) ? assessments [name].Clone () : null;
		}

		public static IEnumerable<string> GetSharedAssessmentNames ()
		{
			return assessments.Values.Select (x => x.Name);
		}

		public static bool HasAssessment (string name)
		{
			return assessments.ContainsKey (name);
		}

		public static void DeserializeAll ()
		{
			// Both maps are emptied first, so a reload drops names whose files are gone.
			assessments.Clear ();
			filePaths.Clear ();

			// Standard files are read before custom ones. A custom file that reuses a standard
			// name is therefore the one that gets renamed.
			foreach (string potentialFile in DataManagement.GetDataFiles (STANDARD_ASSESSMENT_DIR)
				.Where (x => x.EndsWith (".json"))) {
				DeserializeFile (potentialFile, true);
			}

			foreach (string potentialFile in DataManagement.GetDataFiles (CUSTOM_ASSESSMENT_DIR)
				.Where (x => x.EndsWith (".json"))) {
				DeserializeFile (potentialFile, false);
			}
		}

		private static void DeserializeFile (string filePath, bool standard)
		{
			FileReader.ReadJsonFile (filePath, (assessmentData) => {

				// A file older than version 4 goes through every update step in order and is then
				// stamped 4. Only custom files are written back; standard files are upgraded in
				// memory again on each load.
				if (assessmentData [Keys.DataVersion].AsInteger < DataFormatVersion) {
					UpdateAssessmentToVer2 (assessmentData);
					UpdateAssessmentToVer3 (assessmentData);
					UpdateAssessmentToVer4 (assessmentData);
					assessmentData [Keys.DataVersion] = DataFormatVersion;
					if (!standard)
						FileWriter.WriteJson (filePath, () => assessmentData);
				}

				AssessmentInfo info = new AssessmentInfo (assessmentData, standard);

				// Handle duplicate assessment names
				if (string.IsNullOrEmpty (info.Name))
					info.Name = Path.GetFileNameWithoutExtension (filePath);
				// The duplicate takes the first free suffix. For example, if "Test" and "Test (1)"
				// are already loaded, index climbs to 2 and the new entry becomes "Test (2)".
				if (assessments.ContainsKey (info.Name)) {
					string testName = info.Name;
					int index = 1;
					while (assessments.ContainsKey ($"{testName} ({index})")) {
						index++;
					}
					Debug.LogError ("Assessment named " + info.Name + " already loaded.  Moving to " + $"{testName} ({index})" + ".");
					info.Name = $"{testName} ({index})";
				}

				assessments.Add (info.Name, info);
				filePaths.Add (info.Name, filePath);
			});
		}

		// The layouts before version 2 are not described anywhere the program reads: these carry the data forward as it is,
		// since the property group reading fills every missing field with its default.
		public static void UpdateAssessmentToVer2 (JsonObject assessmentData)
		{
		}

		public static void UpdateAssessmentToVer3 (JsonObject assessmentData)
		{
		}

		public static void UpdateAssessmentToVer4 (JsonObject assessmentData)
		{
		}

		#endregion


		#region Deletion and Writing

		/// <summary>
		/// Returns NOT_FOUND for an empty name and NO_OVERWRITE_STANDARD when the name belongs to a
		/// standard assessment. For a custom name it returns OVERWRITE_QUERY_NEEDED unless replace
		/// is true. Otherwise it saves and returns OVERWRITE or CREATE.
		/// </summary>
		public static SaveDataResult AddSharedAssessment (AssessmentInfo assessment, bool replace = false)
		{
			if (string.IsNullOrEmpty (assessment.Name))
				return SaveDataResult.NOT_FOUND;

			if (assessments.ContainsKey (assessment.Name)) {
				var existing = assessments [assessment.Name];
				if (existing.standard)
					return SaveDataResult.NO_OVERWRITE_STANDARD;
				if (!replace)
					return SaveDataResult.OVERWRITE_QUERY_NEEDED;

				// Clearing the flag makes a saved copy of a standard assessment count as custom.
				// Replacing reuses the existing entry's file path.
				assessment.standard = false;
				assessments [assessment.Name] = assessment;
				WriteAssessment (assessment, filePaths [assessment.Name]);
				return SaveDataResult.OVERWRITE;
			}

			assessment.standard = false;
			// The name is made filename-safe, with an "Assessment.json" fallback. The resulting
			// path is stored in filePaths, so later overwrites go to this same file.
			string filePath = FilePath.NextAvailableFilePath (DataManagement.PathForDataFile (CUSTOM_ASSESSMENT_DIR,
				FilePath.SanitizeForFilename (assessment.Name + ".json", ' ', "Assessment.json")));
			assessments.Add (assessment.Name, assessment);
			filePaths.Add (assessment.Name, filePath);
			WriteAssessment (assessment, filePath);
			return SaveDataResult.CREATE;
		}

		private static void WriteAssessment (AssessmentInfo assessment, string filePath)
		{
			// The current version is stamped on every write, so the file reloads without running
			// the update steps.
			FileWriter.WriteJson (filePath, () => {
				var data = assessment.Serialize ();
				data [Keys.DataVersion] = DataFormatVersion;
				return data;
			});
		}

		/// <summary>
		/// Downloaded files go into the standard folder and replace any file with the same key.
		/// They only reach the in-memory maps on the next DeserializeAll.
		/// </summary>
		public static void DownloadAssessments (IEnumerable<string> assessmentFiles, Action successCallback, Action<int, string> errorCallback)
		{
			AWSServer.GetResources ("PART", "Assessment", assessmentFiles, "",
				successCallback: (result) => {
					try {
						foreach ((string key, JsonObject rawData) in result) {
							string fileDest = DataManagement.PathForDataFile (STANDARD_ASSESSMENT_DIR, key);
							if (File.Exists (fileDest)) {
								File.Delete (fileDest);
							}
							File.WriteAllText (fileDest, rawData.ToString (false));
						}
					} catch (Exception e) {
						// An exception stops the loop, and any files already written stay on disk.
						// errorCallback receives 200 and the message, and successCallback is not
						// called.
						Debug.LogError ("Failure handling GetResources Response: " + e.Message);
						errorCallback?.Invoke (200, e.Message);
						return;
					}
					successCallback?.Invoke ();
				},
				errorCallback: errorCallback
			);
		}

		#endregion
	}
}
