// The event log of a drawing stage (pen down, drag, up, clear, submit).
using LightJson;

using RALNOFEN.IO.Logging;
using RALNOFEN.Users;
using RALNOFEN.Utility;

using Study;

/// <summary>
/// Handles the logging of drawing task events.
/// </summary>
public class DrawingTaskLog : Logger {
	public override string Name { get { return "DrawingTaskEvents"; } }

	/// <summary>
	/// The current run number is wrapped in a one-element array, and the battery number is passed
	/// beside it.
	/// </summary>
	public DrawingTaskLog()
		: base (ApplicationData.Name, ApplicationData.Version, PlayerData.LoggingName, RALNOFENScience.Organization, RALNOFENScience.Study, SettingsMenu.BatteryNumber, new int[] { SettingsMenu.RunNumber }, RALNOFENScience.PushLogs, "|") {
	}

	/// <summary>
	/// Each event name maps to its own column list, and the Log methods below pass their values in
	/// that same order; for example, a drag writes Event, t, x, y and then p, which holds the
	/// pressure.
	/// </summary>
	protected override JsonObject ConstructColumnMapping() {
		return new JsonObject
		{
			{ "Start", new JsonArray("Event", "t", "Parameters") },
			{ "End", new JsonArray("Event", "t") },
			{ "Down", new JsonArray("Event", "t", "x", "y") },
			{ "Drag", new JsonArray("Event", "t", "x", "y", "p") },
			{ "Up", new JsonArray("Event", "t", "x", "y") },
			{ "Clear", new JsonArray("Event", "t") },
			{ "Submit", new JsonArray("Event", "t") },
		};
	}

	/// <summary>
	/// Returns an empty mapping, so this log declares no value mappings of its own.
	/// </summary>
	protected override JsonObject ConstructValueMapping() {
		return new JsonObject
		{
		};
	}

	/// <summary>
	/// The whole stage parameter object is turned into one JSON text and stored in the single
	/// Parameters column.
	/// </summary>
	public void LogStart(JsonObject parameters) {
		PushLineBuffered("Start", Epoch.Time, JsonValueToString(parameters));
	}

	public void LogEnd() {
		PushLine("End", Epoch.Time);
	}

	public void LogDown(int x, int y) {
		PushLineBuffered("Down", Epoch.Time, x, y);
	}

	/// <summary>
	/// Drag is the only event that carries a fifth value, the pen pressure.
	/// </summary>
	public void LogDrag(int x, int y, double pressure) {
		PushLineBuffered("Drag", Epoch.Time, x, y, pressure);
	}

	public void LogUp(int x, int y) {
		PushLine("Up", Epoch.Time, x, y);
	}

	public void LogClear() {
		PushLine("Clear", Epoch.Time);
	}

	public void LogSubmit() {
		PushLine("Submit", Epoch.Time);
	}
}
