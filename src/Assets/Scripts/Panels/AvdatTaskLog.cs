// The event log of an Avdat stage (start, each trial with its key presses, end).
using LightJson;

using RALNOFEN.IO.Logging;
using RALNOFEN.Users;
using RALNOFEN.Utility;

using Study;

/// <summary>
/// Handles the logging of Avdat task events.
/// </summary>
public class AvdatTaskLog : Logger {
	/// <summary>
	/// Log name under which Avdat task events are written.
	/// </summary>
	public override string Name { get { return "AvdatTaskEvents"; } }

	// File name of this log, which the summary log points to
	public string JsonFilename => FilePath == null ? "" : System.IO.Path.GetFileName(FilePath);

	/// <summary>
	/// Identity, study, battery and run come from static settings when the log is built. The run is
	/// passed as a one-element array, and "|" is the last argument.
	/// </summary>
	public AvdatTaskLog()
		: base (ApplicationData.Name, ApplicationData.Version, PlayerData.LoggingName, RALNOFENScience.Organization, RALNOFENScience.Study, SettingsMenu.BatteryNumber, new int[] { SettingsMenu.RunNumber }, RALNOFENScience.PushLogs, "|") {
	}

	/// <summary>
	/// Each event's values are pushed in this column order, event name first. Trial has 13 columns,
	/// and LogTrial pushes "Trial" plus 12 values to match.
	/// </summary>
	protected override JsonObject ConstructColumnMapping() {
		return new JsonObject
		{
			{ "Start", new JsonArray("Event", "t", "Parameters") },
			{ "End", new JsonArray("Event", "t") },
			{ "Trial", new JsonArray("Event", "Trial", "Modality", "Cued", "SequenceStartTime", "TargetSequence", "OtherModalitySequence",
				"InputPresentTime", "InputStartTime", "SubmitTime", "Response", "Correct", "Keypresses") },
		};
	}

	/// <summary>
	/// No value mappings are defined for any column.
	/// </summary>
	protected override JsonObject ConstructValueMapping() {
		return new JsonObject
		{
		};
	}

	public void LogStart(JsonObject parameters) {
		// The stage parameters go into a single column as one serialized string.
		PushLineBuffered("Start", Epoch.Time, JsonValueToString(parameters));
	}

	public void LogEnd() {
		PushLine("End", Epoch.Time);
	}

	public void LogTrial(int trial, string modality, bool cued, double sequenceStartTime, string targetSequence, string otherModalitySequence,
		double inputPresentTime, double inputStartTime, double submitTime, string response, bool correct, JsonArray keypresses) {
		// All key presses of the trial are serialized into the single Keypresses column.
		PushLine("Trial", trial, modality, cued, sequenceStartTime, targetSequence, otherModalitySequence,
			inputPresentTime, inputStartTime, submitTime, response, correct, JsonValueToString(keypresses));
	}
}
