/*
 * Writes matrix-reasoning actions as log rows with six columns: stage, problem number, current and
 * correct response, navigation direction and time.
 */
using System;
using RALNOFEN.IO.Logging;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using LightJson;
using Study;

namespace Cognitive.MatrixReasoning
{
	/// <summary>
	/// A log for Matrix Reasoning data events.
	/// </summary>
	public class MatrixReasoningLog : Logger
	{
		public override string Name => "MatrixReasoningLog";

		public MatrixReasoningLog() : base(ApplicationData.Name, ApplicationData.Version, PlayerData.LoggingName, RALNOFENScience.Organization, RALNOFENScience.Study, SettingsMenu.BatteryNumber, new int[] { SettingsMenu.RunNumber }, RALNOFENScience.PushLogs, "|")
		{
		}

		protected override JsonObject ConstructColumnMapping()
        {
			var jsonObj = new JsonObject();

			// Column names must stay in the same order as the values pushed in
			// LogMatrixReasoningAction.
			jsonObj.Add("default", new JsonArray() { "Stage", "ProblemNumber", "CurrentResponse", "CorrectResponse", "NavDirection", "Time" });

			return jsonObj;
        }

		protected override JsonObject ConstructValueMapping()
        {
			var jsonObj = new JsonObject();

			jsonObj.Add("Stage", EnumUtility.ToJsonObject<MatrixReasoningEngine.Stage>("", true));            

			return jsonObj;
        }

		public void LogMatrixReasoningAction(MatrixReasoningEngine.Stage stage, int problemNumber, int currentResponse, int correctResponse, int navigationDirection, double time
			)
		{
			// The stage is stored as its integer value, which the Stage value mapping above turns
			// back into a name.
			PushLine(new IConvertible[] { (int)stage, problemNumber, currentResponse, correctResponse, navigationDirection, time });
		}
	}
}
