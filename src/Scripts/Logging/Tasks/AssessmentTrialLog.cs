// The trial log of an auditory assessment (CRM grid and pipes, dichotic sentences, interval tasks).
using System.Collections.Generic;
using System.Linq;

using LightJson;

using RALNOFEN.IO.Logging;
using RALNOFEN.Users;
using RALNOFEN.Utility;

using Stimuli;
using Stimuli.SpatialRelease;
using Study;

/// <summary>
/// Handles the logging of the trials of an assessment.
/// </summary>
public class AssessmentTrialLog : Logger {
	/// <summary>
	/// Set from the constructor's name argument, so each assessment's log is named after that
	/// assessment rather than fixed like BatteryEvents.
	/// </summary>
	public override string Name { get; }

	private readonly TaskType taskType;
	private readonly JsonObject assessment;
	private readonly JsonObject scriptContext;

	/// <summary>
	/// SettingsMenu.BatteryNumber and RunNumber are read once, when the log is created by
	/// CreateNewAssessmentLogFile.
	/// </summary>
	public AssessmentTrialLog(string name, TaskType taskType, AssessmentInfo assessment, JsonObject scriptContext)
		: base (ApplicationData.Name, ApplicationData.Version, PlayerData.LoggingName, RALNOFENScience.Organization, RALNOFENScience.Study, SettingsMenu.BatteryNumber, new int[] { SettingsMenu.RunNumber }, RALNOFENScience.PushLogs, "|") {
		Name = name;
		this.taskType = taskType;
		// The assessment is kept in serialized JsonObject form for the Assessment header.
		this.assessment = assessment.Serialize();
		this.scriptContext = scriptContext;
	}

	/// <summary>
	/// Each key is an event name that the Log* methods pass first to PushLine, and each array lists
	/// that line's columns. The PushLine arguments must follow this order exactly, so a new field
	/// needs a change both here and in its Log* method.
	/// </summary>
	protected override JsonObject ConstructColumnMapping() {
		return new JsonObject
		{
			{ "SRTrial", new JsonArray("Event", "Trial", "Target", "MaskerA", "MaskerB", "Color", "Number", "Correct", "PresentationTime", "ResponseTime", "Parameters", "AlgorithmData") },
			{ "PipesTrial", new JsonArray("Event", "Trial", "Grid", "GridTrial", "Target", "MaskerA", "MaskerB", "Color", "Number", "Correct", "PresentationTime", "ResponseTime", "Parameters", "AlgorithmData") },
			{ "PipesNewGrid", new JsonArray("Event", "t", "CorrectGrid", "CellCorrect") },
			{ "PipesSolvePressed", new JsonArray("Event", "t", "SolvePressesRemaining") },
			{ "PipesSolveInput", new JsonArray("Event", "t", "SolvePress", "Color", "Number") },
			{ "PipesGridComplete", new JsonArray("Event", "t", "Solved") },
			{ "PipesAlgorithmComplete", new JsonArray("Event", "t", "Outputs") },
			{ "DichoticSentenceTrial", new JsonArray("Event", "Trial", "Targets", "Responses", "Correct", "PresentationTime", "ResponseTimes", "Parameters") },
			{ "IntervalTrial", new JsonArray("Event", "Trial", "Stimulus", "Response", "Correct", "IntervalTimes", "ResponseTime", "Parameters") },
		};
	}

	/// <summary>
	/// The Color and Number columns hold enum integers. This mapping gives the enum names behind
	/// those numbers for readers of the log.
	/// </summary>
	protected override JsonObject ConstructValueMapping() {
		return new JsonObject
		{
			{ "Color", EnumUtility.ToJsonObject<SelectionColor>() },
			{ "Number", EnumUtility.ToJsonObject<SelectionNumber>() },
		};
	}

	protected override JsonObject ConstructAdditionalHeaders() {
		return new JsonObject
		{
			{"TaskType", taskType.ToPresentationName()},
			{"Assessment", assessment},
			{"ScriptContext", scriptContext},
		};
	}

	/// <summary>
	/// Packs one track into a single column as talker, callsign, color, number and enabled,
	/// separated by commas. enabled is written as 1 or 0, and the other four use their default
	/// string form.
	/// </summary>
	private static string Track(SpatialReleaseTrackInfo track) {
		return $"{track.talker},{track.callsign},{track.color},{track.number},{(track.enabled ? 1 : 0)}";
	}

	public void LogSRTrial(int trial, SpatialReleaseTrackInfo target, SpatialReleaseTrackInfo maskerA, SpatialReleaseTrackInfo maskerB,
		SelectionColor color, SelectionNumber number, bool correct, double presentationTime, double responseTime, JsonObject parameters, JsonObject algorithmData) {
		// color and number are cast to int so they line up with the value mapping. parameters and
		// algorithmData are written as JSON text.
		PushLine("SRTrial", trial, Track(target), Track(maskerA), Track(maskerB), (int)color, (int)number, correct,
			presentationTime, responseTime, JsonValueToString(parameters), JsonValueToString(algorithmData));
	}

	public void LogPipesTrial(int trial, int grid, int gridTrial, SpatialReleaseTrackInfo target, SpatialReleaseTrackInfo maskerA, SpatialReleaseTrackInfo maskerB,
		SelectionColor color, SelectionNumber number, bool correct, double presentationTime, double responseTime, JsonObject parameters, JsonObject algorithmData) {
		PushLine("PipesTrial", trial, grid, gridTrial, Track(target), Track(maskerA), Track(maskerB), (int)color, (int)number, correct,
			presentationTime, responseTime, JsonValueToString(parameters), JsonValueToString(algorithmData));
	}

	public void LogPipesNewGrid(JsonArray correctGrid, JsonArray cellCorrect) {
		// The Pipes grid events put Epoch.Time in the "t" column in place of a trial number.
		PushLine("PipesNewGrid", Epoch.Time, JsonValueToString(correctGrid), JsonValueToString(cellCorrect));
	}

	public void LogPipesSolvePressed(int solvePressesRemaining) {
		PushLine("PipesSolvePressed", Epoch.Time, solvePressesRemaining);
	}

	public void LogPipesSolveInput(int solvePress, SelectionColor color, SelectionNumber number) {
		PushLine("PipesSolveInput", Epoch.Time, solvePress, (int)color, (int)number);
	}

	public void LogPipesGridComplete(bool solved) {
		PushLine("PipesGridComplete", Epoch.Time, solved);
	}

	public void LogPipesAlgorithmComplete(JsonArray outputs) {
		PushLine("PipesAlgorithmComplete", Epoch.Time, JsonValueToString(outputs));
	}

	public void LogDichoticSentenceTrial(int trial, IEnumerable<int> targets, IEnumerable<int> responses, bool correct, double presentationTime,
		IEnumerable<double> responseTimes, JsonObject parameters) {
		// The lists are joined with commas. Response times are formatted with the invariant
		// culture, so 1.25 is always written 1.25 and never 1,25, which would split into two
		// values in a comma-separated list.
		PushLine("DichoticSentenceTrial", trial, string.Join(",", targets), string.Join(",", responses), correct, presentationTime,
			string.Join(",", responseTimes.Select(t => t.ToString(System.Globalization.CultureInfo.InvariantCulture))), JsonValueToString(parameters));
	}

	public void LogIntervalTrial(int trial, int stimulus, int response, bool correct, JsonArray intervalTimes, double responseTime, JsonObject parameters) {
		PushLine("IntervalTrial", trial, stimulus, response, correct, JsonValueToString(intervalTimes), responseTime, JsonValueToString(parameters));
	}
}
