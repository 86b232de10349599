// The one place that opens, writes and closes the logs of sessions, batteries and tasks.
using System;
using System.Collections.Generic;
using System.IO;

using LightJson;

using Cognitive.CorsiBlocks;
using Cognitive.DogsAndMonkeys;
using Cognitive.MatrixReasoning;
using RALNOFEN.IO;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using Stimuli;
using Stimuli.SpatialRelease;
using Study;

/// <summary>
/// LogManager keeps three tiers of logs: one session log, one battery log and the current task's
/// logs. The session and battery logs are created on first write through the Session and Battery
/// properties. Each Create* method closes every task log before opening its own, so only one task's
/// logs are open at a time. Task-level Log* calls use ?. and are dropped silently when their log is
/// not open.
/// </summary>
public static class LogManager
{
    #region Logs

    // Session log: lives until the session ends
    private static SessionLog sessionLog;

    // Battery log: lives until the next battery starts
    private static BatteryEventLog batteryLog;

    // Task logs: live until the next task starts
    private static AssessmentTrialLog assessmentLog;
    /// <summary>
    /// The Corsi task writes two files, a per-trial block log and a per-press action log.
    /// CreateNewCorsiBlocksLog creates both together, and ClearTaskLogs closes both together.
    /// </summary>
    private static CorsiBlockLog corsiBlockLog;
    private static CorsiActionLog corsiActionLog;
    private static DogsAndMonkeysLog dogsAndMonkeysLog;
    private static MatrixReasoningLog matrixReasoningLog;

    /// <summary>
    /// Created on first use, so after ClearAllLogs the next session call starts a new SessionLog
    /// instead of failing on null.
    /// </summary>
    private static SessionLog Session => sessionLog ?? (sessionLog = new SessionLog());

    /// <summary>
    /// Created on first use. The BatteryEventLog constructor reads SettingsMenu.BatteryNumber and
    /// RunNumber at that moment, so a new battery number must be set before the first stage is
    /// logged after ClearBatteryLogs. A number set after that point only reaches a log that is
    /// created after the next clear.
    /// </summary>
    private static BatteryEventLog Battery => batteryLog ?? (batteryLog = new BatteryEventLog());

    /// <summary>
    /// Runs before every Create* method, so a previous task's file of any type is closed when a new
    /// task starts. A second call in a row finds only nulls and does nothing.
    /// </summary>
    public static void ClearTaskLogs()
    {
        // Each file is closed before its reference is dropped. Nulling the field alone would
        // discard the logger without calling CloseFile.
        assessmentLog?.CloseFile();
        corsiBlockLog?.CloseFile();
        corsiActionLog?.CloseFile();
        dogsAndMonkeysLog?.CloseFile();
        matrixReasoningLog?.CloseFile();
        // With the fields null, the matching Log* forwarders below become no-ops until the next
        // Create* call.
        assessmentLog = null;
        corsiBlockLog = null;
        corsiActionLog = null;
        dogsAndMonkeysLog = null;
        matrixReasoningLog = null;
    }

    /// <summary>
    /// The cascade order is task logs first, then the battery log. A battery's task logs therefore
    /// never outlive the battery log they belong to.
    /// </summary>
    public static void ClearBatteryLogs()
    {
        ClearTaskLogs();
        batteryLog?.CloseFile();
        batteryLog = null;
    }

    /// <summary>
    /// Full teardown. The session log is rebuilt lazily by the next session-level call.
    /// </summary>
    public static void ClearAllLogs()
    {
        ClearBatteryLogs();
        sessionLog?.CloseFile();
        sessionLog = null;
    }

    #endregion

    #region Session

    /// <summary>
    /// The session-level calls forward to the lazily created session log, so they never hit a null
    /// log.
    /// </summary>
    public static void LogSessionBattery(string batteryName, int batteryNumber, bool finished) => Session.LogBattery(batteryName, batteryNumber, finished);

    public static void LogScript() => Session.LogScript();

    public static void LogMessage() => Session.LogMessage();

    public static void LogEnd() => Session.LogEnd();

    #endregion

    #region Assessments

    /// <summary>
    /// Clearing first closes any open Corsi, DogsAndMonkeys, MatrixReasoning or earlier assessment
    /// log. After this call the new assessment log is the only open task log.
    /// </summary>
    public static void CreateNewAssessmentLogFile(string assessmentName, TaskType taskType, AssessmentInfo assessment, JsonObject scriptContext)
    {
        ClearTaskLogs();
        assessmentLog = new AssessmentTrialLog(assessmentName, taskType, assessment, scriptContext);
    }

    /// <summary>
    /// A null summary is replaced by an empty JsonObject, so the Summary column always receives an
    /// object. The argument order after startTime must match the Assessment column list in
    /// BatteryEventLog: Name, Outputs, ScriptContext, Summary.
    /// </summary>
    public static void LogAssessment(string assessmentName, double startTime, JsonArray outputs, JsonObject scriptContext, JsonObject summary = null)
    {
        Battery.LogStage("Assessment", startTime, assessmentName, outputs, scriptContext, summary ?? new JsonObject());
    }

    public static void LogSRTrial(int trial, SpatialReleaseTrackInfo target, SpatialReleaseTrackInfo maskerA, SpatialReleaseTrackInfo maskerB,
        SelectionColor color, SelectionNumber number, bool correct, double presentationTime, double responseTime, JsonObject parameters, JsonObject algorithmData)
    {
        // If no assessment log is open, because no assessment log was created or the logs were
        // cleared, the trial is not recorded.
        assessmentLog?.LogSRTrial(trial, target, maskerA, maskerB, color, number, correct, presentationTime, responseTime, parameters, algorithmData);
    }

    public static void LogPipesTrial(int trial, int grid, int gridTrial, SpatialReleaseTrackInfo target, SpatialReleaseTrackInfo maskerA, SpatialReleaseTrackInfo maskerB,
        SelectionColor color, SelectionNumber number, bool correct, double presentationTime, double responseTime, JsonObject parameters, JsonObject algorithmData)
    {
        assessmentLog?.LogPipesTrial(trial, grid, gridTrial, target, maskerA, maskerB, color, number, correct, presentationTime, responseTime, parameters, algorithmData);
    }

    public static void LogPipesNewGrid(JsonArray correctGrid, JsonArray cellCorrect) => assessmentLog?.LogPipesNewGrid(correctGrid, cellCorrect);

    public static void LogPipesSolvePressed(int solvePressesRemaining) => assessmentLog?.LogPipesSolvePressed(solvePressesRemaining);

    public static void LogPipesSolveInput(int solvePress, SelectionColor color, SelectionNumber number) => assessmentLog?.LogPipesSolveInput(solvePress, color, number);

    public static void LogPipesGridComplete(bool solved) => assessmentLog?.LogPipesGridComplete(solved);

    public static void LogPipesAlgorithmComplete(JsonArray outputs) => assessmentLog?.LogPipesAlgorithmComplete(outputs);

    public static void LogDichoticSentenceTrial(int trial, IEnumerable<int> targets, IEnumerable<int> responses, bool correct, double presentationTime,
        IEnumerable<double> responseTimes, JsonObject parameters)
    {
        assessmentLog?.LogDichoticSentenceTrial(trial, targets, responses, correct, presentationTime, responseTimes, parameters);
    }

    public static void LogIntervalTrial(int trial, int stimulus, int response, bool correct, JsonArray intervalTimes, double responseTime, JsonObject parameters)
    {
        assessmentLog?.LogIntervalTrial(trial, stimulus, response, correct, intervalTimes, responseTime, parameters);
    }

    #endregion

    #region Cognitive Tasks

    public static void CreateNewCorsiBlocksLog()
    {
        ClearTaskLogs();
        corsiBlockLog = new CorsiBlockLog();
        corsiActionLog = new CorsiActionLog();
    }

    public static void LogCorsiBlockTrial(CorsiStage stage, int trial, string targetSequence, string responseSequence, bool isPerfect, int clearCount,
        double presentationTime, double responseStartTime)
    {
        // Epoch.Time is taken here, at the moment of the call, and appended as the line's write
        // time after the caller's own times.
        corsiBlockLog?.LogCorsiBlockTrial(stage, trial, targetSequence, responseSequence, isPerfect, clearCount, presentationTime, responseStartTime, Epoch.Time);
    }

    public static void LogCorsiAction(int trial, ActionId action, int buttonPressed, bool timeOut, double dwellTime)
    {
        // The ActionId enum is written as its integer value.
        corsiActionLog?.LogCorsiAction(trial, (int)action, buttonPressed, timeOut, dwellTime, Epoch.Time);
    }

    public static void LogCorsiBlockSummary(CorsiStimulusType stimulusType, int longestForward, int longestReverse, int hits, int misses, int noResponse,
        int imperfectSequences, int correctInCorrectSpot, int correctInWrongSpot, int distractorHits, int distractorMisses, int distractorNoResponse,
        CorsiTask task, double startTime)
    {
        // Both enums are written by ToString as their names. The twelve counts follow in the exact
        // order of the CorsiBlocks columns after Event, Run, StartTime and EndTime. Reordering
        // these arguments silently shifts every value into the wrong column.
        Battery.LogStage("CorsiBlocks", startTime, stimulusType.ToString(), task.ToString(), longestForward, longestReverse, hits, misses, noResponse,
            imperfectSequences, correctInCorrectSpot, correctInWrongSpot, distractorHits, distractorMisses, distractorNoResponse);
    }

    public static void CreateNewDogsAndMonkeysLog()
    {
        ClearTaskLogs();
        dogsAndMonkeysLog = new DogsAndMonkeysLog();
    }

    public static void LogDogsAndMonkeysTrial(DogsAndMonkeysEngine.Stage stage, int trial, bool target, int stimPos, int choicePos, bool isCorrect, double presentationTime)
    {
        dogsAndMonkeysLog?.LogDogsAndMonkeysTrial(stage, trial, target, stimPos, choicePos, isCorrect, presentationTime, Epoch.Time);
    }

    public static void LogDogsAndMonkeysSummary(int hits, int misses, int noResponse, double startTime)
    {
        // Gives three values, which with the four fixed entries fill the seven DogsAndMonkeys
        // columns.
        Battery.LogStage("DogsAndMonkeys", startTime, hits, misses, noResponse);
    }

    public static void CreateNewMatrixReasoningLog()
    {
        ClearTaskLogs();
        matrixReasoningLog = new MatrixReasoningLog();
    }

    public static void LogMatrixReasoningAction(MatrixReasoningEngine.Stage stage, int problemNumber, int currentResponse, int correctResponse, int navigationDirection)
    {
        matrixReasoningLog?.LogMatrixReasoningAction(stage, problemNumber, currentResponse, correctResponse, navigationDirection, Epoch.Time);
    }

    public static void LogMatrixReasoningSummary(string problemSet, int correct, int incorrect, int noResponse, double startTime)
    {
        Battery.LogStage("MatrixReasoning", startTime, problemSet, correct, incorrect, noResponse);
    }

    /// <summary>
    /// Each Battery.LogStage call below passes its event name and then its values in the column
    /// order defined for that name in BatteryEventLog.ConstructColumnMapping.
    /// </summary>
    public static void LogTrailMakingInstructions(double startTime, JsonObject parameters) => Battery.LogStage("TrailMakingInstructions", startTime, parameters);

    public static void LogTrailMakingDemonstration(double startTime, double demonstrationEndTime, JsonObject parameters, JsonObject circleInfo)
    {
        Battery.LogStage("TrailMakingDemonstration", startTime, demonstrationEndTime, parameters, circleInfo);
    }

    public static void LogTrailMakingTask(double startTime, double firstCorrectCircleTime, double finalCorrectCircleTime, JsonObject parameters,
        JsonObject intermediateSummary, JsonObject summary)
    {
        Battery.LogStage("TrailMakingTask", startTime, firstCorrectCircleTime, finalCorrectCircleTime, parameters, intermediateSummary, summary);
    }

    public static void LogWordListInstructions(double startTime, JsonObject parameters) => Battery.LogStage("WordListInstructions", startTime, parameters);

    public static void LogWordListShowWords(double startTime, JsonObject parameters, JsonArray words) => Battery.LogStage("WordListShowWords", startTime, parameters, words);

    public static void LogWordListRecall(double startTime, JsonObject parameters, JsonObject recording) => Battery.LogStage("WordListRecall", startTime, parameters, recording);

    public static void LogWordListRecognition(double startTime, double firstAnswerTime, double lastAnswerTime, JsonObject parameters, JsonObject results)
    {
        Battery.LogStage("WordListRecognition", startTime, firstAnswerTime, lastAnswerTime, parameters, results);
    }

    public static void LogWordListPlayback(double startTime, double clipStartTime, double clipEndTime, string clipName, JsonObject parameters)
    {
        Battery.LogStage("WordListPlayback", startTime, clipStartTime, clipEndTime, clipName, parameters);
    }

    public static void LogWordPairTraining(double startTime, JsonObject parameters, JsonArray pairs) => Battery.LogStage("WordPairTraining", startTime, parameters, pairs);

    public static void LogWordPairRecall(double startTime, JsonObject parameters, JsonArray pairs) => Battery.LogStage("WordPairRecall", startTime, parameters, pairs);

    public static void LogImagesRecall(double startTime, JsonObject parameters, JsonArray images) => Battery.LogStage("ImagesRecall", startTime, parameters, images);

    public static void LogWordListMultipleChoiceRecall(double startTime, int correct, int total, JsonObject parameters, JsonArray answers)
    {
        Battery.LogStage("WordListMultipleChoiceRecall", startTime, correct, total, parameters, answers);
    }

    public static void LogDrawingInstructions(double startTime, JsonObject parameters) => Battery.LogStage("DrawingInstructions", startTime, parameters);

    public static void LogDrawingTask(double startTime, JsonObject parameters, JsonArray images) => Battery.LogStage("DrawingTask", startTime, parameters, images);

    /// <summary>
    /// eventLogFile is a string, so LogStage writes it raw into the EventLog column rather than as
    /// quoted JSON.
    /// </summary>
    public static void LogAvdatTask(double startTime, JsonObject parameters, string eventLogFile, JsonObject results)
    {
        Battery.LogStage("AvdatTask", startTime, parameters, eventLogFile, results);
    }

    public static void LogQuestionnaireTask(double startTime, JsonObject parameters, JsonArray answers) => Battery.LogStage("QuestionnaireTask", startTime, parameters, answers);

    #endregion

    #region Stages and Errors

    /// <summary>
    /// Inputs share one Input row layout. The title tells the rows apart.
    /// </summary>
    public static void LogInput(string title, double startTime, JsonObject values) => Battery.LogStage("Input", startTime, title, values);

    /// <summary>
    /// Goes to the battery log, not the task log, so exceptions are recorded even when no task log
    /// is open. Null parts are written as empty strings.
    /// </summary>
    public static void LogException(string message, string source, string stackTrace, string context) => Battery.LogException(message, source, stackTrace, context);

    #endregion

    #region Binary Files

    // Where a task's file (a drawing, a screenshot) goes: beside the user's logs, named by battery, run, label and index
    public static string GetBinaryFileWritePath(int index, string label, string extension)
    {
        // When PushLogs is set the file goes to the user's staging directory, otherwise to the
        // permanent one, keyed by PlayerData.LoggingName.
        string directory = RALNOFENScience.PushLogs
            ? LogDirectories.UserStagingDirectory(PlayerData.LoggingName)
            : LogDirectories.UserPermanentDirectory(PlayerData.LoggingName);
        // extension must include its dot, because it is appended directly. For example, battery 3,
        // run 1, label "drawing", index 2 and ".png" give <yyyyMMdd_HHmmss>_B3_R1_drawing_2.png.
        // Before the first stage RunNumber is -1, giving R-1. The timestamp is local time to the
        // second.
        string fileName = FilePath.SanitizeForFilename($"{DateTime.Now:yyyyMMdd_HHmmss}_B{SettingsMenu.BatteryNumber}_R{SettingsMenu.RunNumber}_{label}_{index}{extension}");
        return FilePath.NextAvailableFilePath(Path.Combine(directory, fileName));
    }

    /// <summary>
    /// Builds the path, writes the bytes and returns the path so the caller can record where the
    /// file went, for example in a stage's JSON.
    /// </summary>
    public static string LogBinaryFile(byte[] data, int index, string label, string extension)
    {
        string path = GetBinaryFileWritePath(index, label, extension);
        LogBinaryFile(data, path);
        return path;
    }

    public static void LogBinaryFile(byte[] data, string path)
    {
        // The directory is created first because File.WriteAllBytes throws when the folder is
        // missing. CreateDirectory does nothing if the folder already exists. WriteAllBytes
        // replaces any existing file at the path.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, data);
    }

    #endregion
}
