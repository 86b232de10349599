/*
 * Writes one row per yes-no trial under a single default column layout, and adds headers for the
 * task type, the serialized assessment and the script context. The constructor keeps the
 * serialized assessment and the given context for ConstructAdditionalHeaders. The log name comes
 * from the caller rather than from a fixed string.
 */
using System;

using LightJson;

using RALNOFEN.IO.Logging;
using RALNOFEN.Users;
using RALNOFEN.Utility;

using Stimuli;
using Study;

/// <summary>
/// Handles the logging of yes-no task data.
/// </summary>
public class YesNoTaskLog : Logger {
	public override string Name { get; }

	private readonly JsonObject assessment;
	private readonly JsonObject scriptContext;

	/// <summary>
	/// Initializes this object, including writing column mapping to drive.
	/// </summary>
	public YesNoTaskLog(string name, AssessmentInfo assessment, JsonObject scriptContext)
		: base (ApplicationData.Name, ApplicationData.Version, PlayerData.LoggingName, RALNOFENScience.Organization, RALNOFENScience.Study, SettingsMenu.BatteryNumber, new int[] { SettingsMenu.RunNumber }, RALNOFENScience.PushLogs, "|") {
        Name = name;
		this.assessment = assessment.Serialize();
		this.scriptContext = scriptContext;
    }

	protected override JsonObject ConstructColumnMapping() {
		return new JsonObject
		{
			{ "default", new JsonArray("Trial", "Response", "IsCatch", "PresentationTime", "ResponseWindowStartTime", "ResponseTime", "Parameters") },
		};
	}

	protected override JsonObject ConstructValueMapping() {
		return new JsonObject
		{
		};
	}

	protected override JsonObject ConstructAdditionalHeaders() {
		return new JsonObject
		{
			{"TaskType", TaskType.YesNo.ToPresentationName()},
			{"Assessment", assessment},
			{"ScriptContext", scriptContext},
		};
	}

	public void LogYesNoTrial(int trial, int response, bool catchTrial, double presentationTime, double responseWindowStartTime, double responseTime, JsonObject parameters) {
		// Arguments follow the default column order: catchTrial fills IsCatch, and the parameters
		// object becomes one JSON string in Parameters.
		PushLine(trial, response, catchTrial, presentationTime, responseWindowStartTime, responseTime, JsonValueToString(parameters));
	}
}
