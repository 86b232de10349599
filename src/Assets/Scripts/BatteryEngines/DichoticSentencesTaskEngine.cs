/*
 * Runs a dichotic sentences listening task as a panel. BeginTask clones and initializes an
 * assessment, builds a stimulus renderer and an adaptive binary-outcome algorithm, then queues the
 * ITI state. Each frame, Update polls the current state and requests the next one through
 * newTaskState, and HandleTaskTransition applies that state's entry actions and commits it. A
 * trial plays one stream and enables the response buttons; on the second press, ResponseClicked
 * scores the pair, logs it, feeds the algorithm and picks Feedback or ITI. When the algorithm
 * reports done, the assessment is logged and the panel returns to Menu, which advances the
 * battery, while quitting forces Menu and aborts the battery instead.
 */
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Audio;
using RALNOFEN.IO;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Scripting;
using RALNOFEN.Scripting.Info;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using LightJson;
using Stimuli;
using Stimuli.DichoticSentences;
using Stimuli.PreBuiltNoise;
using UnityEngine;
using UnityEngine.UI;

public class DichoticSentencesTaskEngine : ModePanel {

	/// <summary>
	/// MAX is not a real state; in newTaskState it means no transition is pending.
	/// </summary>
	public enum TaskState { Menu, Stimulus, AwaitingResponse, Feedback, ITI, AwaitingStimulus, MAX }


	[Header("Engine References")]
	[SerializeField] RALNOFENClipPlayer clipPlayer;

	[Header("Task Displays")]
	[SerializeField] private Text ParameterDisplay;
	[SerializeField] private Text feedbackText;

	[Header("Control Elements")]
	[SerializeField] Button[] taskButtons;
	[SerializeField] Button quitButton;

	/// <summary>
	/// Set by ConfirmQuit; both Update and HandleTaskTransition check it so that any pending
	/// request is replaced by Menu and the battery is aborted.
	/// </summary>
	private bool quitting;

	private bool showParams;
	private bool showFeedback;

	private bool maskSentences;

	private int hits;
	private int misses;

	private double taskStartTime = -1;
	private double presentationTime = -1;

	private string assessmentName = "";

	private AssessmentInfo assessment;
	private ISentenceTaskParameters sentenceTask;
	private IBinaryOutcomeAlgorithm algorithm;
	/// <summary>
	/// A single-entry set passed to stim.BuildSet on every ITI entry; only the first clip from
	/// GetClips is played.
	/// </summary>
	private readonly bool[] trialSet = { true };
	private StimulusCollectionRenderer stim;

	private DichoticSentencesRenderer dichoticSentencesStim;

	/// <summary>
	/// Responses for the current trial, in press order; a trial is scored after exactly two
	/// presses, and both lists are cleared on ITI and Stimulus entry.
	/// </summary>
	private readonly List<int> taskResponses = new List<int>(2);
	private readonly List<double> taskResponseTimes = new List<double>(2);
	private GlobalRuntimeContext scriptContext;
	private IBGCStream stimulus;
	private int trialNum;

	private TaskState taskState;
	/// <summary>
	/// Requested state not yet applied; HandleTaskTransition resets it to MAX after committing.
	/// </summary>
	private TaskState newTaskState;
	/// <summary>
	/// Absolute Time.time deadline shared by ITI and Feedback; for example, entering ITI at time 10
	/// with an interval of 1.5 gives 11.5.
	/// </summary>
	private float stateTimer;

	void Awake () {
		taskState = TaskState.Menu;
		newTaskState = TaskState.MAX;

		trialNum = 0;
		quitButton.onClick.AddListener(QuitButtonPressed);
		for (var i = 0; i < taskButtons.Length; i++) {
			var tempI = i;
			// tempI gives each listener its own copy of the index, because the loop variable i is
			// a single variable shared by every lambda.
			taskButtons[i].onClick.AddListener(() => ResponseClicked(tempI));
		}
		quitButton.gameObject.SetActive(false);
	}

	void Update () {
		// A pending request or a quit is applied first, and the return skips state polling for
		// this frame.
		if (quitting || newTaskState != TaskState.MAX)
			{ HandleTaskTransition(); return; }

		switch (taskState) {
			case TaskState.ITI:
				// Completion and stimulus readiness are only checked once the interval has
				// elapsed.
				if (Time.time <= stateTimer)
					break;


				// If we're done, save out a log.
				if (algorithm.IsDone()) {
					var raw_assessmentInfo = assessment.PopulateOutputs(scriptContext);
					var raw_assessmentSummary = new JsonObject
						{
							["Hits"] = hits,
							["Misses"] = misses
						};
					LogManager.LogAssessment(assessmentName, taskStartTime, raw_assessmentInfo, scriptContext.Serialize(), raw_assessmentSummary);
					PlayerData.Save();
					newTaskState = TaskState.Menu;
					ContinuousClipPlayer.Stop();
					break;
				}

				// If the sound built on ITI entry is ready, the task goes straight to Stimulus;
				// otherwise AwaitingStimulus keeps polling.
				if (stim.AllSoundsReady) {
					// ConfirmQuit only sets quitting, so the next frame transitions to Menu and
					// aborts the battery; clearing errorReport stops the dialog from being shown
					// again.
					if (!string.IsNullOrEmpty(stim.errorReport)) {
						ConfirmQuit();
						ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Stimulus Error", stim.errorReport, null);
						stim.errorReport = null;
						break;
					}

					// With cached exceptions no transition is requested, so the task stays in this
					// state and repeats the check on every frame.
					if (stim.cachedExceptions.Count > 0) break;
					newTaskState = TaskState.Stimulus;
				}
				else
					newTaskState = TaskState.AwaitingStimulus;

				break;
			case TaskState.AwaitingStimulus:
				if (!stim.AllSoundsReady)
					break;
				if (!string.IsNullOrEmpty(stim.errorReport)) {
					ConfirmQuit();
					ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Stimulus Error", stim.errorReport, null);
					stim.errorReport = null;
					break;
				}
				if (stim.cachedExceptions.Count > 0) break;
				newTaskState = TaskState.Stimulus;
				break;
			case TaskState.Stimulus:
				if (clipPlayer.IsPlaying) break;
				newTaskState = TaskState.AwaitingResponse;
				break;
			case TaskState.AwaitingResponse:
				if (taskResponses.Count != 2) break;
				newTaskState = TaskState.ITI;
				break;
			case TaskState.Feedback:
				if (Time.time <= stateTimer)
					break;
				// Feedback text is hidden only here, once the feedback deadline passes.
				feedbackText.gameObject.SetActive(false);
				newTaskState = TaskState.ITI;
				break;
			case TaskState.Menu:
				break;
			default:
				Debug.LogError("Unexpected TaskState: " + taskState);
				break;
		}
		// Requests made this frame are applied at once rather than on the next frame.
		if (newTaskState != TaskState.MAX) HandleTaskTransition();
	}

	public void HandleTaskTransition() {
		// A quit overrides whatever state was requested.
		if (quitting)
			newTaskState = TaskState.Menu;

		var lastState = newTaskState;

		switch (lastState) {
			// This branch commits the state itself and returns, skipping the shared commit at the
			// end, and clears quitting so the next task starts normally.
			case TaskState.Menu:
				for (var i = 0; i < taskButtons.Length; i++)
					taskButtons[i].interactable = false;
				taskState = newTaskState;
				newTaskState = TaskState.MAX;
				if (quitting) {
					quitting = false;
					BatteryManager.AbortBattery();
				}
				else
					BatteryManager.AdvanceBatteryStage();
				return;
			case TaskState.ITI:
				// The next trial's sound is built during the interval, and readiness is later
				// checked through AllSoundsReady.
				stim.BuildSet(trialSet);

				stateTimer = Time.time + (float)sentenceTask.InterTrialInterval;

				taskResponses.Clear();
				taskResponseTimes.Clear();

				for (var i = 0; i < taskButtons.Length; i++) {
					taskButtons[i].interactable = false;
					// With masking, button labels stay hidden until AwaitingResponse re-enables
					// them.
					if (maskSentences)
						taskButtons[i].GetComponentInChildren<Text>().enabled = false;
				}

				if (showParams) {
					ParameterDisplay.text = assessment.GetControlledParameterDisplay();
				}
				break;
			case TaskState.Stimulus:
				// The presentation time uses the same Epoch clock as the response times, and both
				// are logged with the trial.
				presentationTime = Epoch.Time;
				taskResponses.Clear();
				taskResponseTimes.Clear();
				stimulus = stim.GetClips().First();
				clipPlayer.PlayStream(stimulus, false);
				break;
			case TaskState.AwaitingResponse:
				for (var i = 0; i < taskButtons.Length; i++) {
					taskButtons[i].interactable = true;
					if (maskSentences)
						taskButtons[i].GetComponentInChildren<Text>().enabled = true;
				}
				break;
			case TaskState.Feedback:
			case TaskState.AwaitingStimulus:
				break;
			default:
				Debug.LogError("Unexpected TaskState: " + newTaskState);
				break;
		}
		taskState = newTaskState;
		newTaskState = TaskState.MAX;
	}

	#region StateController Callbacks

	public void BeginTask(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext) {
		this.scriptContext = scriptContext;

		assessment = assessmentInfo.Clone();
		assessment.InitializeParameters(scriptContext);

		sentenceTask = assessment.TaskConfiguration as ISentenceTaskParameters;

		// A configuration of the wrong kind shows a dialog, and the battery advances when it is
		// dismissed; no trial state is queued.
		if (sentenceTask == null) {
			ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Unknown Failure",
					"DichoticSentencesTask received inappropriate Stimulus type.  Report to developer.",
					_ => BatteryManager.AdvanceBatteryStage()
			);
			return;
		}

		stim = assessment.StimulusCollection.ConstructSound(1);
		// The sentence renderer comes from the same collection and is used later to score
		// responses and log targets.
		dichoticSentencesStim = stim.GetDSIRenderer();

		assessment.InitializeScripts(scriptContext);

		algorithm = sentenceTask.GetAlgorithm();
		algorithm.Initialize(0.06666666666666667);

		assessment.InitializeAssessment();


		trialNum = 0;
		hits = 0;
		misses = 0;
		taskStartTime = Epoch.Time;

		assessmentName = assessment.Name;
		// For example, an unnamed assessment with stimuli titled A and B gets Custom_A_B before
		// sanitizing.
		if (string.IsNullOrEmpty(assessmentName)) assessmentName = "Custom_" + string.Join("_", assessment.StimulusCollection.Stimuli.Select(x => x.ItemTitle));
		assessmentName = FilePath.SanitizeForFilename(assessmentName, ' ', "CustomAssessment");


		LogManager.CreateNewAssessmentLogFile(assessmentName, TaskType.DSI, assessment, scriptContext.Serialize());

		maskSentences = sentenceTask.MaskSentences;

		// Starting in ITI means the first trial also waits one inter-trial interval, and ITI entry
		// builds its stimulus.
		newTaskState = TaskState.ITI;

		showParams = assessment.TestingFeatures.GetDisplayParameters();
		showFeedback = assessment.TestingFeatures.GetDisplayFeedback();

		ParameterDisplay.gameObject.SetActive(showParams);

		if (showParams) ParameterDisplay.text = assessment.GetControlledParameterDisplay();
		for (var i = 0; i < taskButtons.Length; i++) {
			taskButtons[i].interactable = false;
			taskButtons[i].GetComponentInChildren<Text>().enabled = !maskSentences;
		}

		feedbackText.gameObject.SetActive(false);
	}


	// Called when user presses a Response Button.
	public void ResponseClicked (int sentence) {
		// Pressing a button stops any playback still running.
		clipPlayer.Stop(false);

		taskResponses.Add(sentence);
		taskResponseTimes.Add(Epoch.Time);

		// Disabling the pressed button prevents the same sentence from being chosen twice in one
		// trial.
		taskButtons[sentence].interactable = false;

		if (taskResponses.Count != 2)
			return;

		var correct = dichoticSentencesStim.VerifyTargets(taskResponses);

		if (correct)
			hits++;
		else
			misses++;

		// trialNum is incremented only after logging, so the first trial is logged as 0.
		LogManager.LogDichoticSentenceTrial(trialNum, dichoticSentencesStim.GetTargets(), taskResponses, correct, presentationTime, taskResponseTimes, assessment.GetLoggedParameters());

		algorithm.SubmitTrialResult(correct);

		if (showFeedback) {
			feedbackText.gameObject.SetActive(true);
			feedbackText.text = correct ? "Correct" : "Incorrect";
			// The Feedback state leaves at this deadline, and its Update case then moves on to
			// ITI.
			stateTimer = Time.time + (float)sentenceTask.FeedbackDuration;
			newTaskState = TaskState.Feedback;
		}
		else
			newTaskState = TaskState.ITI;

		trialNum++;
	}
	#endregion

	public override void FocusAcquired () {}

	/// <summary>
	/// Releases the assessment and renderers, so BeginTask must run again before any further trial.
	/// </summary>
	public override void FocusLost () {
		clipPlayer.Clear();
		ContinuousClipPlayer.Clear();
		assessment.Cleanup();
		stimulus = null;
		stim = null;
		assessment = null;
		algorithm = null;
		sentenceTask = null;
	}
		
	void QuitButtonPressed () {
		ModalDialog.ShowSimpleModal(ModalDialog.Mode.OKCancel,
				"Confirm Quit", "Are you sure you want to quit the current battery?",
				response => {
					switch (response) {
						case ModalDialog.Response.OK:
							ConfirmQuit();
							break;
						case ModalDialog.Response.Cancel:
							break;
						default:
							UnityEngine.Debug.LogError("Unexpected ModalDialog.Response: " + response);
							break;
					}
				}
		);
	}

	/// <summary>
	/// Audio stops immediately, but the move to Menu and the battery abort happen on the next
	/// Update through HandleTaskTransition.
	/// </summary>
	void ConfirmQuit () {
		clipPlayer.Stop(false);
		ContinuousClipPlayer.Stop();
		quitting = true;
	}
}
