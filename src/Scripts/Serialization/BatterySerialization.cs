using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.IO;
using UnityEngine;
using LightJson;
using RALNOFEN.IO;
using RALNOFEN.Web;
using Stimuli;

using MinigameType = ModuleType;

namespace Serialization
{
	/// <summary>
	/// Keeps an in-memory registry of loaded batteries keyed by name. Standard batteries load from
	/// StandardBatteries and custom batteries load from Batteries.
	/// </summary>
	public static class BatterySerialization
	{

		#region Deserialization

		private const string STANDARD_BATTERY_DIR = "StandardBatteries";
		private const string CUSTOM_BATTERY_DIR = "Batteries";

		// Start at 0 with no data to infer version.  As more versions become available, simple infer older ones and upgrade them.
		// Version 1->2: Fix updated assessments to mark a transition screen at the end if needed (this didn't happen before)
		// Version 2->3: Fix Updated Assessments to ensure mark a transition screen at the end
		// Version 3->4: DogsAndMonkeys and Word List now have attribute Debug
		// Version 4->5: Moved to new format with Type-first
		// Version 5->6: Replaced ConditionVariableName and Condition Variable value with StagePrecursor

		private const int DataFormatVersion = 6;

		/// <summary>
		/// Keys are always unique: DeserializeFile renames duplicates before adding.
		/// </summary>
		private static readonly Dictionary<string, BatteryInfo> batteries = new Dictionary<string, BatteryInfo> ();

		private static class Keys
		{
			public const string DataVersion = "Version";
		}

		public static BatteryInfo GetBattery (string name)
		{
			// Returns null for an unknown name rather than throwing.
			return batteries.ContainsKey (name) ? batteries [name] : null;
		}

		public static IEnumerable<string> GetBatteryNames ()
		{
			return batteries.Values.Select (x => x.Name);
		}

		public static IEnumerable<string> GetVisibleBatteryNames ()
		{
			return GetBatteryNames ().Where (x => !SystemSettings.HiddenBatteries.Contains (x));
		}

		public static void DeserializeAll ()
		{
			// Clearing first lets this run again without duplicate keys. Standard files load
			// first, so on a name clash the custom battery is the one renamed.
			batteries.Clear ();

			// Standard batteries read-only, just load them into memory
			foreach (string potentialBatteryFile in DataManagement.GetDataFiles (STANDARD_BATTERY_DIR)
				.Where (x => x.EndsWith (".json"))) {
				DeserializeFile (potentialBatteryFile, true);
			}

			// Read in custom batteries - Mark modified custom batteries for deletion on exit
			foreach (string potentialBatteryFile in DataManagement.GetDataFiles (CUSTOM_BATTERY_DIR)
				.Where (x => x.EndsWith (".json"))) {
				DeserializeFile (potentialBatteryFile, false);
			}

			// Remove Hidden Batteries that don't exist
			bool dirtySettings = false;
			// ToArray takes a snapshot so entries can be removed from HiddenBatteries while
			// looping.
			foreach (string hiddenBattery in SystemSettings.HiddenBatteries.ToArray ()) {
				if (!batteries.ContainsKey (hiddenBattery)) {
					SystemSettings.HiddenBatteries.Remove (hiddenBattery);
					dirtySettings = true;
				}
			}
			// Settings are written only when a stale hidden name was removed.
			if (dirtySettings) {
				SystemSettings.Serialize ();
			}
		}

		/// <summary>
		/// Deserialize a battery file
		/// </summary>
		/// <param name="filePath">Path of the File</param>
		/// <param name="standard">Is this a standard battery</param>
		private static void DeserializeFile (string filePath, bool standard)
		{
			FileReader.ReadJsonFile (filePath, (batteryData) => {

				// Does this battery require an update?
				if (batteryData [Keys.DataVersion].AsInteger < DataFormatVersion) {

					// In some cases it may be intelligent to break this into batches that give separate progress updates
					// for now this is probably fine
					ApplyBatteryDataUpdates (batteryData);

					// In this one case we want to resave the file, because we need to keep the new data
					FileWriter.WriteJson (filePath, () => batteryData);
				}

				// It is OK to use the name, sequence, and activity from the initial serialization, as deserialize passes a reference (Activites) or copy (Name and Sequence)
				BatteryInfo info = new BatteryInfo (batteryData, standard);

				// Handle duplicate battery names
				if (batteries.ContainsKey (info.Name)) {
					// Picks the first free numeric suffix: if "Memory" and "Memory (1)" exist,
					// this battery becomes "Memory (2)".
					string testName = info.Name;
					int index = 1;
					while (batteries.ContainsKey ($"{testName} ({index})")) {
						index++;
					}
					Debug.LogError ("Battery named " + info.Name + " already loaded.  Moving to " + $"{testName} ({index})" + ".");
					info.Name = $"{testName} ({index})";
				}

				// Setting Filenames
				if (!standard) {

					// check for and correct name/path mismatches
					string desiredFilepath = info.GetDesiredFilePath ();
					// The file is moved only when the target path is free, so an existing file is
					// never overwritten. Otherwise it stays at its current path.
					if (filePath != desiredFilepath && !File.Exists (desiredFilepath)) {
						Debug.LogWarning ("Battery Name/Path Mismatch, corrected: \"" + filePath + "\" to \"" + desiredFilepath + "\"");
						File.Move (filePath, desiredFilepath);
						filePath = desiredFilepath;
					}
				}
				// filePath records where the file actually is, and later deletes and overwrites
				// use it.
				info.filePath = filePath;

				// Add to list of batteries
				batteries.Add (info.Name, info);
			});
		}

		/// <summary>
		/// This should be expanded to accommodate all relevant data formats and depreciation
		/// </summary>
		/// <param name="batteryData"></param>
		private static void ApplyBatteryDataUpdates (JsonObject batteryData)
		{
			// First Data Format Update
			if ((int)batteryData [Keys.DataVersion] < 2) {

				// Each step re-reads the version written by the one before, so a version 1 file
				// passes through every step in order.
				JsonValue stages = batteryData ["Stages"];
				foreach (JsonValue step in stages.AsJsonArray) {

					JsonObject stageData = (JsonObject)step;
					if (stageData ["Type"] == "LocalAssessment") {

						// Get the assessment description data
						stages = stageData ["Assessment"];

						// Recursively go through the assessment description and update it if need be.
						AssessmentSerialization.UpdateAssessmentToVer2 (stages.AsJsonObject);
					}
				}

				// Mark the file as updated to Version 2
				batteryData [Keys.DataVersion] = 2;
			}

			// Second Data Format Update
			if ((int)batteryData [Keys.DataVersion] < 3) {

				JsonValue stages = batteryData ["Stages"];
				foreach (JsonValue step in stages.AsJsonArray) {

					JsonObject stageData = (JsonObject)step;
					if (stageData ["Type"] == "LocalAssessment") {

						// Get the assessment description data
						stages = stageData ["Assessment"];

						// Recursively go through the assessment description and update it if need be.
						AssessmentSerialization.UpdateAssessmentToVer3 (stages.AsJsonObject);
					}
				}

				// Mark the file as updated to Version 3
				batteryData [Keys.DataVersion] = 3;
			}

			// Third Data Format Update
			if ((int)batteryData [Keys.DataVersion] < 4) {

				JsonValue stages = batteryData ["Stages"];
				foreach (JsonValue step in stages.AsJsonArray) {

					JsonObject stageData = (JsonObject)step;
					if (stageData ["Type"] == "LocalAssessment") {

						// Get the assessment description data
						stages = stageData ["Assessment"];

						// Recursively go through the assessment description and update it if need be.
						AssessmentSerialization.UpdateAssessmentToVer4(stages.AsJsonObject);
					}
				}

				// Mark the file as updated to Version 4
				batteryData [Keys.DataVersion] = 4;
			}

			// Fourth Data Format Update (5)
			if ((int)batteryData [Keys.DataVersion] < 5) {

				// Battery is set to custom -- if it comes from a file, updateBattery
				// will override it.
				batteryData.Add ("Type", "Custom");

				JsonValue stages = batteryData ["Stages"];

				foreach (JsonValue stage in stages.AsJsonArray) {
					JsonObject stageData = (JsonObject)stage;

					// Each old stage type is mapped to its new field names. An unknown type throws
					// before the file is rewritten or registered.
					switch (stageData ["Type"].AsString) {
					case "LocalAssessment":
					case "SharedAssessment":
						// no change required
						break;
					case "Instruction":
						stageData.Add ("StageLabel", "Instructions: " + stageData ["Header"].AsString);
						// Joins the old per-line objects, e.g. [{"Text":"A"},{"Text":"B"}] becomes
						// "A\nB".
						string instructions = string.Join ("\n", stageData ["Instructions"].AsJsonArray.Select (x => x.AsJsonObject ["Text"].AsString));
						stageData.Remove ("Instructions");
						stageData.Add ("InstructionsText", instructions);
						break;
					case "SubBattery":
						stageData.Add ("StageLabel", "SubBattery: " + stageData ["StageName"].AsString);
						stageData.Remove ("StageName");
						break;
					case "ConditionalSubBattery":
						stageData.Add ("StageLabel", "Conditional SubBattery: " + stageData ["StageName"].AsString);
						stageData.Remove ("StageName");
						break;
					case "Survey":
						// Each old value is read into its new key before the old key is removed.
						stageData ["Type"] = "Likert";
						stageData.Add ("StageLabel", "Likert: " + stageData ["Label"].AsString);
						stageData.Remove ("Label");
						stageData.Add ("Header", stageData ["Title"].AsString);
						stageData.Remove ("Title");
						stageData.Add ("ResponseVariable", stageData ["OutputKey"].AsString);
						stageData.Remove ("OutputKey");
						break;
					case "Input":
						stageData.Add ("StageLabel", "Input: " + stageData ["Header"].AsString);
						// The same array object is moved to Elements, with each entry tagged and
						// Label renamed to ItemTitle.
						JsonArray entryData = stageData ["Inputs"].AsJsonArray;
						stageData.Remove ("Inputs");
						foreach (var entry in entryData) {
							JsonObject entryObj = (JsonObject)entry;
							entryObj.Add ("Type", "Input Value");
							entryObj.Add ("ItemTitle", entryObj ["Label"].AsString);
							entryObj.Remove ("Label");
						}
						stageData.Add ("Elements", entryData);
						break;
					case "Script":
						stageData.Add ("StageLabel", "Script: " + stageData ["Header"].AsString);
						stageData.Remove ("Header");
						break;
					case "Break":
						stageData.Add ("StageLabel", "Break");
						break;
					case "Report":
						stageData.Add ("StageLabel", "Report: " + stageData ["Header"].AsString);
						JsonArray report = stageData ["Reports"].AsJsonArray;
						stageData.Remove ("Reports");
						foreach (var entry in report) {
							JsonObject reportObj = (JsonObject)entry;
							reportObj.Add ("Type", "Report Value");
							reportObj.Add ("ItemTitle", reportObj ["Label"].AsString);
							reportObj.Remove ("Label");
						}
						stageData.Add ("Elements", report);
						break;
					case "DogsAndMonkeys":
						stageData.Add ("StageLabel", "Dogs & Monkeys: " + stageData ["AssessmentLabel"].AsString);
						stageData.Remove ("AssessmentLabel");
						break;
					case "MatrixReasoning":
						stageData.Add ("StageLabel", "UCMRT: " + stageData ["AssessmentLabel"].AsString);
						stageData.Remove ("AssessmentLabel");
						break;
					case "TrailMakingInstructions":
						stageData.Add ("StageLabel", "Trail Making Instructions: " + stageData ["AssessmentLabel"].AsString);
						stageData.Remove ("AssessmentLabel");
						break;
					case "TrailMakingDemonstration":
						stageData.Add ("StageLabel", "Trail Making Demo: " + stageData ["AssessmentLabel"].AsString);
						stageData.Remove ("AssessmentLabel");
						break;
					case "TrailMakingTask":
						stageData.Add ("StageLabel", "Trail Making Task: " + stageData ["AssessmentLabel"].AsString);
						stageData.Remove ("AssessmentLabel");
						JsonObject errorBehavior = new JsonObject ();
						// A missing StopOnError is treated as false and gives IgnoreErrors. When
						// it is true, the limits and the error variable are copied into
						// ErrorBehavior.
						if (stageData.Get ("StopOnError", false).AsBoolean) {
							errorBehavior.Add ("Type", "StopOnError");
							errorBehavior.Add ("MaximumErrors", stageData ["MaximumErrors"]);
							errorBehavior.Add ("MaximumSeconds", stageData ["MaximumSeconds"]);
							errorBehavior.Add ("ErrorVariable", stageData ["ErrorVariable"]);
						} else {
							errorBehavior.Add ("Type", "IgnoreErrors");
						}

						stageData.Add ("ErrorBehavior", errorBehavior);
						stageData.Remove ("StopOnError");
						break;
					case "WordListInstructions":
						stageData.Add ("StageLabel", stageData ["AssessmentLabel"].AsString);
						stageData.Remove ("AssessmentLabel");
						break;
					case "WordListShowList":
						// Renamed type; ShowContinueArrow is off for the converted stage.
						stageData ["Type"] = "WordListShowWords";
						stageData.Add ("StageLabel", stageData ["AssessmentLabel"].AsString);
						stageData.Remove ("AssessmentLabel");
						stageData.Add ("ShowContinueArrow", false);
						break;
					case "WordListRecall":
						stageData ["Type"] = "Recording";
						stageData.Add ("StageLabel", stageData ["AssessmentLabel"].AsString);
						stageData.Remove ("AssessmentLabel");
						stageData.Add ("ShowContinueArrow", false);
						break;
					default:
						throw new Exception ("Unknown Element: " + stageData ["Type"].AsString);
					}
				}
				batteryData [Keys.DataVersion] = 5;
			}

			// Sixth Data Format Update
			if ((int)batteryData [Keys.DataVersion] < 6) {

				// Globally replace the "ConditionVariableName" and "ConditionVariableValue" with StagePrecursor
				JsonValue stages = batteryData ["Stages"];
				foreach (JsonValue step in stages.AsJsonArray) {

					JsonObject stageData = (JsonObject)step;
					// Only QuestionSingle stages with both condition fields non-blank are
					// converted. The precursor compares the variable named as ValueA with ValueB.
					if (stageData ["Type"] == "QuestionSingle" && !string.IsNullOrWhiteSpace ((string)stageData ["ConditionVariableName"]) && !string.IsNullOrWhiteSpace ((string)stageData ["ConditionVariableValue"])) {

						stageData ["Stage Precursor"] = new JsonObject {
							{ "Type", "String Comparison" },
							{ "ValueB", stageData ["ConditionVariableValue"] },
							{ "RunOnEquality", true },
							{ "Keys", new JsonObject { { "ValueA", stageData ["ConditionVariableName"] } } }
						};
						stageData.Remove ("ConditionVariableName");
						stageData.Remove ("ConditionVariableValue");
					}
				}
				batteryData [Keys.DataVersion] = 6;
			}
		}

		#endregion


		#region Deletion and Writing

		/// <summary>
		/// Returns false only for an unknown name. The entry leaves memory even when no file exists
		/// on disk.
		/// </summary>
		public static bool DeleteBattery (string name)
		{
			if (batteries.ContainsKey (name)) {

				// Remove the battery
				var info = batteries [name];
				batteries.Remove (name);
				if (!string.IsNullOrEmpty (info.filePath) && File.Exists (info.filePath))
					File.Delete (info.filePath);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Without replace, a name clash is reported and nothing is written. With replace, the new
		/// battery takes over the name.
		/// </summary>
		public static SaveDataResult AddBattery (BatteryInfo battery, bool replace = false)
		{
			// Check for existing file matching name
			if (batteries.ContainsKey (battery.Name)) {
				var deleteable = batteries [battery.Name];

				// Check if we should save or not
				if (!replace) {
					if (deleteable.standard)
						return SaveDataResult.AlreadyExistsStandard;
					else
						return SaveDataResult.AlreadyExistsCustom;
				}

				// Replace the battery data, removing custom tag to save.  If deleteable was standard, it needs a new path
				if (deleteable.standard) {
					Debug.Log (String.Format ("new Battery Standard flag: {0}", battery.standard));
					battery.standard = false;
					battery.filePath = FilePath.NextAvailableFilePath (battery.GetDesiredFilePath ());
					if (File.Exists (deleteable.filePath))
						File.Delete (deleteable.filePath);
				} else
					battery.filePath = deleteable.filePath;
				batteries [battery.Name] = battery;

				// Actually write the battery data
				WriteBattery (battery);

				return SaveDataResult.CollisionReplaced;
			} else {
				// A new battery gets a path through NextAvailableFilePath based on its sanitized
				// name.
				battery.filePath = FilePath.NextAvailableFilePath (battery.GetDesiredFilePath ());

				batteries.Add (battery.Name, battery);
				WriteBattery (battery);

				return SaveDataResult.Success;
			}
		}

		/// <summary>
		/// Compares compact JSON text of the given battery against the registered one with the same
		/// name.
		/// </summary>
		public static bool HasUnsavedChanges (BatteryInfo info)
		{
			// Batteries without Stages do not get saved by default, so they do not need comparison
			if (info.StageCount == 0)
				return false;

			// if eithe the battery is not in the batteries (not saved) or the content of the 
			// battery is not the same as the item in the batteries, then there are unsaved
			// changes.
			if (!batteries.ContainsKey(info.Name)) {
				return true;
			} else {
				string json1 = info.Serialize ().ToString (false);
				string json2 = batteries[info.Name].Serialize ().ToString (false);
				return json1 != json2;
			}
		}

		private static void WriteBattery (BatteryInfo battery)
		{ 
			// The version is stamped at write time, so saved files skip the upgrade steps on the
			// next load.
			FileWriter.WriteJson (battery.filePath, () => {
				var data = battery.Serialize();
				data.Add(Keys.DataVersion, DataFormatVersion);
				return data;});
		}

		#endregion


		#region Helpers

		public static string GetSanitizedBatteryFilename (string batteryName)
		{
			return FilePath.SanitizeForFilename (batteryName + ".json", ' ', "Battery.json");
		}

		/// <summary>
		/// The result depends on the standard flag, so that flag must be final before calling this.
		/// </summary>
		static string GetDesiredFilePath (this BatteryInfo battery)
		{
			return DataManagement.PathForDataFile (
				battery.standard ? STANDARD_BATTERY_DIR : CUSTOM_BATTERY_DIR,
				GetSanitizedBatteryFilename (battery.Name)
			);
		}

		#endregion

		#region Battery Info

		public static bool HasBattery (string batteryName)
		{
			return batteries.ContainsKey (batteryName);
		}

		/// <summary>
		/// Lists only direct sub-batteries, plain and conditional, with no recursion. Because this
		/// is an iterator, the not-found exception is thrown on first enumeration, not at the call.
		/// </summary>
		public static IEnumerable<string> GetSubBatteries (string batteryName)
		{
			if (!batteries.ContainsKey (batteryName))
				throw new Exception ("Battery not found: " + batteryName);

			BatteryInfo battery = batteries [batteryName];
			foreach (BatteryStageInfo stage in battery.Stages) {
				SubBatteryStageInfo concreteStage = stage as SubBatteryStageInfo;
				if (concreteStage != null) {
					yield return concreteStage.BatteryName;
					continue;
				}
				ConditionalSubBatteryStageInfo conditionalStage = stage as ConditionalSubBatteryStageInfo;
				if (conditionalStage != null) {
					yield return conditionalStage.BatteryName;
					continue;
				}
			}
		}

		/// <summary>
		/// An iterator as well: an unknown name throws only once enumeration starts.
		/// </summary>
		public static IEnumerable<string> GetSharedAssessments (string batteryName)
		{
			if (!batteries.ContainsKey (batteryName))
				throw new Exception ("Battery not found: " + batteryName);

			foreach (var stage in batteries[batteryName].Stages) {
				SharedAssessmentStageInfo concreteStage = stage as SharedAssessmentStageInfo;
				if (concreteStage != null) {
					yield return concreteStage.AssessmentName;
				}
			}
		}

		/// <summary>
		/// Throws immediately for an unknown name. Types are added to the caller's collection,
		/// which is never cleared here.
		/// </summary>
		public static void GetBatteryDependencies (string batteryName, ICollection<MinigameType> moduleTypes)
		{
			if (!batteries.TryGetValue (batteryName, out BatteryInfo battery))
				throw new Exception ("Battery not found: " + batteryName);

			foreach (BatteryStageInfo stage in battery.Stages) {
				stage.PopulateModuleTypes (moduleTypes);
			}
		}

		public static void GetBatteryURLs (string batteryName, ICollection<string> urls)
		{
			if (!batteries.TryGetValue (batteryName, out BatteryInfo battery))
				throw new Exception ("Battery not found: " + batteryName);

			foreach (BatteryStageInfo stage in battery.Stages) {
				foreach (string url in stage.DirectDownloadURLs ()) {
					urls.Add (url);
				}
			}
		}

		/// <summary>
		/// The batteries parameter hides the static registry in this method. Downloaded files are
		/// not registered until DeserializeAll runs again.
		/// </summary>
		public static void DownloadBatteries (IEnumerable<string> batteries, Action successCallback, Action<int, string> errorCallback)
		{
			AWSServer.GetResources ("PART", "Battery", batteries, "",
				successCallback: (result) => {
					try {
						// Move everything down.  
						foreach ((string key, JsonObject rawData) in result) {
							// Handle file saving
							string fileDest = DataManagement.PathForDataFile ("StandardBatteries", key);

							// Remove old copy of file if it exists (it should not)
							if (File.Exists (fileDest)) {
								// Remove the battery
								File.Delete (fileDest);
							}

							// Write the Serialized Data to a File
							File.WriteAllText (fileDest, rawData.ToString (false));
						}
					} catch (Exception e) {
						// Files written before the failure stay on disk.
						Debug.LogError ("Failure handling GetResources Response: " + e.Message);
						// 200 is passed because the request itself succeeded and only the local
						// handling failed.
						errorCallback?.Invoke (200, e.Message);
						// Returning here keeps the success callback from also running.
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
