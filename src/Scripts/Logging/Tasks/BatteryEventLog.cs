// The log of a battery's finished stages (assessment outcomes, cognitive task summaries, inputs, errors).
using LightJson;

using RALNOFEN.IO.Logging;
using RALNOFEN.Users;
using RALNOFEN.Utility;

using Study;

/// <summary>
/// Handles the logging of the results of each stage of a battery.
/// </summary>
public class BatteryEventLog : Logger {
	/// <summary>
	/// A fixed name, so every battery's stage log carries the same name and differs only by the
	/// battery and run numbers read at construction.
	/// </summary>
	public override string Name { get { return "BatteryEvents"; } }

	public BatteryEventLog()
		: base (ApplicationData.Name, ApplicationData.Version, PlayerData.LoggingName, RALNOFENScience.Organization, RALNOFENScience.Study, SettingsMenu.BatteryNumber, new int[] { SettingsMenu.RunNumber }, RALNOFENScience.PushLogs, "|") {
	}

	/// <summary>
	/// Each stage row begins with Event, Run, StartTime and EndTime, which LogStage fills itself.
	/// The remaining names must match the order of the values passed by the matching LogManager
	/// call. Exception rows differ, with a single Time column, and are written by LogException
	/// instead.
	/// </summary>
	protected override JsonObject ConstructColumnMapping() {
		return new JsonObject
		{
			{ "Assessment", new JsonArray("Event", "Run", "StartTime", "EndTime", "Name", "Outputs", "ScriptContext", "Summary") },
			{ "CorsiBlocks", new JsonArray("Event", "Run", "StartTime", "EndTime", "StimulusType", "Task", "LongestForward", "LongestReverse", "Hits", "Misses",
				"NoResponse", "ImperfectSequences", "CorrectInCorrectSpot", "CorrectInWrongSpot", "DistractorHits", "DistractorMisses", "DistractorNoResponse") },
			{ "DogsAndMonkeys", new JsonArray("Event", "Run", "StartTime", "EndTime", "Hits", "Misses", "NoResponse") },
			{ "MatrixReasoning", new JsonArray("Event", "Run", "StartTime", "EndTime", "ProblemSet", "Correct", "Incorrect", "NoResponse") },
			{ "TrailMakingInstructions", new JsonArray("Event", "Run", "StartTime", "EndTime", "Parameters") },
			{ "TrailMakingDemonstration", new JsonArray("Event", "Run", "StartTime", "EndTime", "DemonstrationEndTime", "Parameters", "CircleInfo") },
			{ "TrailMakingTask", new JsonArray("Event", "Run", "StartTime", "EndTime", "FirstCorrectCircleTime", "FinalCorrectCircleTime", "Parameters", "IntermediateSummary", "Summary") },
			{ "WordListInstructions", new JsonArray("Event", "Run", "StartTime", "EndTime", "Parameters") },
			{ "WordListShowWords", new JsonArray("Event", "Run", "StartTime", "EndTime", "Parameters", "Words") },
			{ "WordListRecall", new JsonArray("Event", "Run", "StartTime", "EndTime", "Parameters", "Recording") },
			{ "WordListRecognition", new JsonArray("Event", "Run", "StartTime", "EndTime", "FirstAnswerTime", "LastAnswerTime", "Parameters", "Results") },
			{ "WordListPlayback", new JsonArray("Event", "Run", "StartTime", "EndTime", "ClipStartTime", "ClipEndTime", "ClipName", "Parameters") },
			{ "WordPairTraining", new JsonArray("Event", "Run", "StartTime", "EndTime", "Parameters", "Pairs") },
			{ "WordPairRecall", new JsonArray("Event", "Run", "StartTime", "EndTime", "Parameters", "Pairs") },
			{ "ImagesRecall", new JsonArray("Event", "Run", "StartTime", "EndTime", "Parameters", "Images") },
			{ "WordListMultipleChoiceRecall", new JsonArray("Event", "Run", "StartTime", "EndTime", "Correct", "Total", "Parameters", "Answers") },
			{ "DrawingInstructions", new JsonArray("Event", "Run", "StartTime", "EndTime", "Parameters") },
			{ "DrawingTask", new JsonArray("Event", "Run", "StartTime", "EndTime", "Parameters", "Images") },
			{ "AvdatTask", new JsonArray("Event", "Run", "StartTime", "EndTime", "Parameters", "EventLog", "Results") },
			{ "QuestionnaireTask", new JsonArray("Event", "Run", "StartTime", "EndTime", "Parameters", "Answers") },
			{ "Input", new JsonArray("Event", "Run", "StartTime", "EndTime", "Title", "Values") },
			{ "Exception", new JsonArray("Event", "Run", "Time", "Message", "Source", "StackTrace", "Context") },
		};
	}

	/// <summary>
	/// No column here holds enum codes, so there is nothing to map.
	/// </summary>
	protected override JsonObject ConstructValueMapping() {
		return new JsonObject
		{
		};
	}

	// One finished stage: its kind, when it started, then its own columns (JSON values are written as JSON text)
	public void LogStage(string stageEvent, double startTime, params JsonValue[] values) {
		// Four fixed entries come before the caller's values. For example, DogsAndMonkeys passes
		// three counts, giving seven entries for its seven columns.
		var line = new System.IConvertible[values.Length + 4];
		line[0] = stageEvent;
		// RunNumber is read at write time for each row. It can differ from the run number given to
		// the constructor if it changes while this log stays open.
		line[1] = SettingsMenu.RunNumber;
		line[2] = startTime;
		// EndTime is the write time, so a stage is logged when it finishes.
		line[3] = Epoch.Time;
		for (int i = 0; i < values.Length; i++) {
			// Strings are written raw, so a clip name a.wav appears as a.wav and not as "a.wav".
			// Numbers, objects and arrays go through JsonValueToString.
			line[i + 4] = values[i].IsString ? values[i].AsString : JsonValueToString(values[i]);
		}
		PushLine(line);
	}

	public void LogException(string message, string source, string stackTrace, string context) {
		// Null parts become empty strings, so the row always has all its columns.
		PushLine("Exception", SettingsMenu.RunNumber, Epoch.Time, message ?? "", source ?? "", stackTrace ?? "", context ?? "");
	}
}
