/*
 * Writes one pipe-delimited row per REABX trial under a single "default" column layout, and adds
 * header fields for the task type, the serialized assessment and the script context. The
 * constructor stores the serialized assessment and the context so that ConstructAdditionalHeaders
 * can return them. The base Logger gets its session identity from the application, player, study
 * and settings values.
 */
using System;

using LightJson;

using RALNOFEN.IO.Logging;
using RALNOFEN.Users;
using RALNOFEN.Utility;

using Stimuli;
using Study;

/// <summary>
/// Handles the logging of REABX task data.
/// </summary>
public class REABXTaskLog : Logger {
	public override string Name { get; }

	private readonly JsonObject assessment;
	private readonly JsonObject scriptContext;

	/// <summary>
	/// Initializes this object, including writing column mapping to drive.
	/// </summary>
	public REABXTaskLog(string name, AssessmentInfo assessment, JsonObject scriptContext)
		: base (ApplicationData.Name, ApplicationData.Version, PlayerData.LoggingName, RALNOFENScience.Organization, RALNOFENScience.Study, SettingsMenu.BatteryNumber, new int[] { SettingsMenu.RunNumber }, RALNOFENScience.PushLogs, "|") {
        Name = name;
		// Serialized once here, so the header is built from this stored JsonObject rather than
		// from the AssessmentInfo.
		this.assessment = assessment.Serialize();
		this.scriptContext = scriptContext;
    }

	protected override JsonObject ConstructColumnMapping() {
		return new JsonObject
		{
			{ "default", new JsonArray("Block", "Trial", "StimulusCategory", "ResponseCategory", "CorrectResponse", "PresentationTime", "ResponseTime", "Parameters") },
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
			{"TaskType", TaskType.REABX.ToPresentationName()},
			{"Assessment", assessment},
			{"ScriptContext", scriptContext},
		};
	}

	public void LogREABXTrial(int block, int trial, int stimulusCategory, int responseCategory, bool correctResponse, double presentationTime, double responseTime, JsonObject parameters) {
		// Values follow the same order as the default columns, and the parameters object is turned
		// into one string for the Parameters field.
		PushLine(block, trial, stimulusCategory, responseCategory, correctResponse, presentationTime, responseTime, JsonValueToString(parameters));
	}
}
