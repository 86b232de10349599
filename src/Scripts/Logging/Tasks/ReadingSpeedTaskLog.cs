/*
 * Logs a reading speed task as timestamped event rows. Each row's first value names its event and
 * so selects one of three column layouts: Start carries the task parameters, Trial carries the
 * words shown, and End carries only the time.
 */
using LightJson;

using RALNOFEN.IO.Logging;
using RALNOFEN.Users;
using RALNOFEN.Utility;

using Study;

/// <summary>
/// Handles the logging of reading speed task data.
/// </summary>
public class ReadingSpeedTaskLog : Logger {
	public override string Name { get { return "ReadingSpeedTaskEvents"; } }

	/// <summary>
	/// Initializes this object, including writing column mapping to drive.
	/// </summary>
	public ReadingSpeedTaskLog()
		: base (ApplicationData.Name, ApplicationData.Version, PlayerData.LoggingName, RALNOFENScience.Organization, RALNOFENScience.Study, SettingsMenu.BatteryNumber, new int[] { SettingsMenu.RunNumber }, RALNOFENScience.PushLogs, "|") {
    }

	protected override JsonObject ConstructColumnMapping() {
		return new JsonObject
		{
			{ "Start", new JsonArray("Event", "t", "Parameters") },
			{ "End", new JsonArray("Event", "t") },
			{ "Trial", new JsonArray("Event", "t", "Words") },
		};
	}

	protected override JsonObject ConstructValueMapping() {
		return new JsonObject
		{
		};
	}

	public void LogStart(JsonObject parameters) {
		// Parameters are written as a JSON string so the whole object fits in the single
		// Parameters column.
		PushLineBuffered("Start", Epoch.Time, JsonValueToString(parameters));
	}

	public void LogEnd() {
		PushLine("End", Epoch.Time);
	}

	public void LogTrial(string words) {
		// The words string is written as given and fills the Words column.
		PushLine("Trial", Epoch.Time, words);
	}
}
