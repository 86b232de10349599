// The RE-ABX (swipe) task engine, blocks of intervals judged as target or standard.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Audio;
using RALNOFEN.IO;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Scripting;
using RALNOFEN.Utility;
using LightJson;
using Stimuli;
using Stimuli.PreBuiltNoise;
using Stimuli.REABXTask;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs a block-based task in which a target and a standard cue can be played first, then each
/// interval of the block is played and judged by a swipe as target or standard. Each block shuffles
/// a fixed number of targets among its intervals, renders cues and intervals in one set, and gives
/// the binary outcome algorithm one result: whether enough intervals were judged right. Button
/// listeners set response and responseTime, which RunTask waits on, and replay buttons play a cue
/// or the current interval again. Trials go to a task log of this engine, which CloseTaskLog closes
/// when focus is lost.
/// </summary>
public class SwipeTaskEngine : AssessmentTaskEngine
{
	[Header("Task Displays")]
	[SerializeField] private Text labelText;
	[SerializeField] private Text bodyText;
	[SerializeField] private Text ParameterDisplay;
	[SerializeField] private Text feedbackText;

	[Header("Control Elements")]
	[SerializeField] private Button swipeRightButton;
	[SerializeField] private Button swipeLeftButton;
	[SerializeField] private Button swipeUpButton;
	[SerializeField] private Button swipeDownButton;
	[SerializeField] private Button replayTargetButton;
	[SerializeField] private Button replayStandardButton;
	[SerializeField] private Button replayStimulusButton;
	[SerializeField] private Button quitButton;

	// Stimulus slots: the target cue, the standard cue, then the intervals of the block
	private const int TargetCue = 0;
	private const int StandardCue = 1;
	private const int FirstInterval = 2;

	private IREABXTask reabxTask;
	private IBinaryOutcomeAlgorithm algorithm;
	/// <summary>
	/// Opened in BeginTask and closed through CloseTaskLog, which the base class calls before the
	/// assessment is cleaned up.
	/// </summary>
	private REABXTaskLog taskLog;

	private bool showFeedback;

	/// <summary>
	/// Clips of the current block, indexed by the slot constants; null until the first block is
	/// ready and after ReleaseTask, which makes Swipe and Replay ignore presses.
	/// </summary>
	private IBGCStream[] streams;
	/// <summary>
	/// -1 while waiting; 1 for a target judgement, 0 for a standard.
	/// </summary>
	private int response = -1;
	private double responseTime;

	private void Awake()
	{
		swipeRightButton.onClick.AddListener(() => Swipe(SwipeTargetDirection.Right));
		swipeLeftButton.onClick.AddListener(() => Swipe(SwipeTargetDirection.Left));
		swipeUpButton.onClick.AddListener(() => Swipe(SwipeTargetDirection.Up));
		swipeDownButton.onClick.AddListener(() => Swipe(SwipeTargetDirection.Down));
		replayTargetButton.onClick.AddListener(() => Replay(TargetCue));
		replayStandardButton.onClick.AddListener(() => Replay(StandardCue));
		// The lambda reads currentInterval at click time, so it replays the interval of the
		// current trial.
		replayStimulusButton.onClick.AddListener(() => Replay(currentInterval));
		quitButton.onClick.AddListener(QuitButtonPressed);
		quitButton.gameObject.SetActive(false);
	}

	public void BeginTask(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
	{
		CloneAssessment(assessmentInfo, scriptContext);
		reabxTask = assessment.TaskConfiguration as IREABXTask;

		if (RejectTask(reabxTask)) return;

		// One slot per cue plus one per interval; for example 5 trials per block need 7.
		stim = assessment.StimulusCollection.ConstructSound(FirstInterval + reabxTask.TrialsPerBlock);
		assessment.InitializeScripts(scriptContext);
		algorithm = reabxTask.GetAlgorithm();
		algorithm.Initialize(0.5);
		assessment.InitializeAssessment();

		NameAssessment();

		taskLog = new REABXTaskLog(assessmentName, assessment, scriptContext.Serialize());

		showParams = assessment.TestingFeatures.GetDisplayParameters();
		showFeedback = assessment.TestingFeatures.GetDisplayFeedback();
		ParameterDisplay.gameObject.SetActive(showParams);
		feedbackText.gameObject.SetActive(false);

		SetResponseEnabled(false);
		StartCoroutine(RunTask());
	}

	/// <summary>
	/// Starts at the first interval so a replay before any trial still names an interval slot.
	/// </summary>
	private int currentInterval = FirstInterval;

	private IEnumerator RunTask()
	{
		for (int block = 0; !algorithm.IsDone(); block++)
		{
			// Place the targets of the block at random among its intervals
			List<bool> targets = Enumerable.Range(0, reabxTask.TrialsPerBlock).Select(i => i < reabxTask.TargetsPerBlock).ToList();
			// Sorting by a random key shuffles the block; for example 5 trials with 2 targets
			// start as true, true, false, false, false and end in a random order.
			targets = targets.OrderBy(_ => Random.value).ToList();

			// The cues take the first two slots, rendered as target and standard, followed by the
			// block's intervals.
			stim.BuildSet(new[] { true, false }.Concat(targets));
			yield return new WaitUntil(() => stim.AllSoundsReady);
			if (StimulusFailed()) yield break;

			streams = stim.GetClips().ToArray();

			if (showParams) ParameterDisplay.text = assessment.GetControlledParameterDisplay();

			// Cue display is decided per block, so a first-block cue plays only in block 0.
			bool showTarget = ShowCue(reabxTask.ShowTargetCue, block);
			bool showStandard = ShowCue(reabxTask.ShowStandardCue, block);
			replayTargetButton.gameObject.SetActive(showTarget && reabxTask.AllowTargetCueReplay);
			replayStandardButton.gameObject.SetActive(showStandard && reabxTask.AllowStandardCueReplay);
			replayStimulusButton.gameObject.SetActive(reabxTask.AllowStimReplay);

			if (showTarget) yield return PlayCue(TargetCue, reabxTask.TargetLabel, reabxTask.TargetBody);
			if (showStandard) yield return PlayCue(StandardCue, reabxTask.StandardLabel, reabxTask.StandardBody);

			int correctCount = 0;
			for (int trial = 0; trial < targets.Count; trial++)
			{
				currentInterval = FirstInterval + trial;
				labelText.text = reabxTask.StimulusLabel;
				bodyText.text = reabxTask.StimulusBody;

				double presentationTime = Epoch.Time;
				response = -1;
				// Responses open as soon as the interval starts, so a swipe can cut it short;
				// there is no wait for it to end.
				clipPlayer.PlayStream(streams[currentInterval]);
				SetResponseEnabled(true);

				yield return new WaitUntil(() => response >= 0);
				SetResponseEnabled(false);

				int stimulusCategory = targets[trial] ? 1 : 0;
				// For example a swipe in the target direction on a standard interval gives
				// response 1 against category 0, an incorrect trial.
				bool correct = response == stimulusCategory;
				if (correct) correctCount++;

				taskLog.LogREABXTrial(block, trial, stimulusCategory, response, correct, presentationTime, responseTime, assessment.GetLoggedParameters());

				if (showFeedback)
				{
					feedbackText.gameObject.SetActive(true);
					feedbackText.text = correct ? "Correct" : "Incorrect";
				}

				// Feedback stays up for the inter-stimulus interval and is hidden before the next
				// interval.
				yield return new WaitForSeconds((float)reabxTask.InterStimulusInterval);
				feedbackText.gameObject.SetActive(false);
			}

			// One result per block; for example with a threshold of 4, 4 or 5 right out of 5
			// counts as a success.
			algorithm.SubmitTrialResult(correctCount >= reabxTask.CorrectTrialThreshold);
		}

		FinishAssessment(null);
	}

	private static bool ShowCue(PrecursorDisplay display, int block)
	{
		// Always plays in every block, FirstBlock only in block 0, and any other setting never.
		return display == PrecursorDisplay.Always || (display == PrecursorDisplay.FirstBlock && block == 0);
	}

	private IEnumerator PlayCue(int index, string label, string body)
	{
		labelText.text = label;
		bodyText.text = body;
		clipPlayer.PlayStream(streams[index]);
		// The cue plays through and is followed by the inter-stimulus pause before the next sound.
		yield return new WaitWhile(() => clipPlayer.IsPlaying);
		yield return new WaitForSeconds((float)reabxTask.InterStimulusInterval);
	}

	private void SetResponseEnabled(bool enabled)
	{
		swipeRightButton.interactable = enabled;
		swipeLeftButton.interactable = enabled;
		swipeUpButton.interactable = enabled;
		swipeDownButton.interactable = enabled;
	}

	// A swipe towards the target direction calls the interval a target; any other a standard
	private void Swipe(SwipeTargetDirection direction)
	{
		// Only the first swipe of an interval counts.
		if (response >= 0 || streams == null) return;
		clipPlayer.Stop();
		responseTime = Epoch.Time;
		response = direction == reabxTask.SwipeTargetDirection ? 1 : 0;
	}

	private void Replay(int index)
	{
		if (streams == null) return;
		// A replay cuts off whatever is playing.
		clipPlayer.Stop();
		clipPlayer.PlayStream(streams[index]);
	}

	protected override void CloseTaskLog()
	{
		// The null check covers losing focus before any log was opened, as when the task was
		// rejected.
		taskLog?.CloseFile();
	}

	protected override void ReleaseTask()
	{
		taskLog = null;
		streams = null;
		algorithm = null;
		reabxTask = null;
	}
}
