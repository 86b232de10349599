/*
 * Logs a trail making task as a stream of timestamped event rows, where each row's first value
 * names the event and picks its column layout. Start records the task parameters and the circle
 * layout as JSON strings. Pointer down, drag and up rows carry coordinates, and drag rows add
 * pressure. Circle entry and exit rows carry the circle label and position, and the remaining
 * events carry only a time. Start, Down, Drag, EnterCircle and ExitCircle go through
 * PushLineBuffered, and the others go through PushLine.
 */
using RALNOFEN.IO.Logging;
using LightJson;

using RALNOFEN.Users;
using RALNOFEN.Utility;

using Study;

/// <summary>
/// Handles the logging of trail making task data.
/// </summary>
public class TrailMakingTaskLog : Logger {
	public override string Name { get { return "TrailMakingTaskEvents"; } }

	/// <summary>
	/// Initializes this object, including writing column mapping to drive.
	/// </summary>
	public TrailMakingTaskLog()
		: base (ApplicationData.Name, ApplicationData.Version, PlayerData.LoggingName, RALNOFENScience.Organization, RALNOFENScience.Study, SettingsMenu.BatteryNumber, new int[] { SettingsMenu.RunNumber }, RALNOFENScience.PushLogs, "|") {
    }

	protected override JsonObject ConstructColumnMapping() {
		return new JsonObject
		{
			{ "Start", new JsonArray("Event", "t", "Parameters", "CircleInfo") },
			{ "End", new JsonArray("Event", "t") },
			{ "Down", new JsonArray("Event", "t", "x", "y") },
			{ "Drag", new JsonArray("Event", "t", "x", "y", "p") },
			{ "Up", new JsonArray("Event", "t", "x", "y") },
			{ "EnterCircle", new JsonArray("Event", "t", "label", "x", "y", "correct") },
			{ "ExitCircle", new JsonArray("Event", "t", "label", "x", "y") },
			{ "ErrorHelp", new JsonArray("Event", "t") },
			{ "TimeUp", new JsonArray("Event", "t") },
			{ "TooManyErrors", new JsonArray("Event", "t") },
			{ "Restart", new JsonArray("Event", "t") },
		};
	}

	protected override JsonObject ConstructValueMapping() {
		return new JsonObject
		{
		};
	}

	public void LogStart(JsonObject parameters, JsonObject circleInfo) {
		PushLineBuffered("Start", Epoch.Time, JsonValueToString(parameters), JsonValueToString(circleInfo));
	}

	public void LogEnd() {
		PushLine("End", Epoch.Time);
	}

	public void LogDown(int x, int y) {
		PushLineBuffered("Down", Epoch.Time, x, y);
	}

	public void LogDrag(int x, int y, double pressure) {
		// The pressure value fills the p column, which is the only column these rows have beyond
		// the Down and Up layout.
		PushLineBuffered("Drag", Epoch.Time, x, y, pressure);
	}

	public void LogUp(int x, int y) {
		PushLine("Up", Epoch.Time, x, y);
	}

	public void LogEnterCircle(string label, int x, int y, bool correct) {
		// The flag is logged as a number, so a correct entry writes 1 and a wrong one writes 0 in
		// the correct column.
		PushLineBuffered("EnterCircle", Epoch.Time, label, x, y, correct ? 1 : 0);
	}

	public void LogExitCircle(string label, int x, int y) {
		PushLineBuffered("ExitCircle", Epoch.Time, label, x, y);
	}

	public void LogErrorHelp() {
		PushLine("ErrorHelp", Epoch.Time);
	}

	public void LogTimeUp() {
		PushLine("TimeUp", Epoch.Time);
	}

	public void LogTooManyErrors() {
		PushLine("TooManyErrors", Epoch.Time);
	}

	public void LogRestart() {
		PushLine("Restart", Epoch.Time);
	}
}
