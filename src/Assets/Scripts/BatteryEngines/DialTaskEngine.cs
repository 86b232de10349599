// The dial task engine, a parameter stepped up and down until the listener settles on a value.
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
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs a dial task in which each trial starts the controlled parameter at the configured initial
/// step, replays the stimulus at the current step, and lets the listener move the step up or down
/// until they submit. The increase, decrease and submit listeners change step, stepChanged and
/// submitted, which the RunTask coroutine polls to cut playback short and rebuild the sound. Each
/// submitted step is logged and passed to the response collection algorithm. When the algorithm
/// reports done, the mean step becomes the output value before the base class finishes the
/// assessment.
/// </summary>
public class DialTaskEngine : AssessmentTaskEngine
{
	[Header("Task Displays")]
	[SerializeField] private Text titleText;
	[SerializeField] private Text stepText;
	[SerializeField] private Text ParameterDisplay;

	[Header("Control Elements")]
	[SerializeField] private Button increaseButton;
	[SerializeField] private Text increaseButtonText;
	[SerializeField] private Button decreaseButton;
	[SerializeField] private Text decreaseButtonText;
	[SerializeField] private Button submitButton;
	[SerializeField] private Button quitButton;

	private IDialTaskParameters dialTask;
	private IResponseCollectionAlgorithm algorithm;

	/// <summary>
	/// Zero-based index of the current step; the display shows it one higher.
	/// </summary>
	private int step;
	/// <summary>
	/// Set by TryStep and cleared before each rebuild, so a change ends the playing sound or the
	/// pause and the stimulus is rebuilt at the new step.
	/// </summary>
	private bool stepChanged;
	private bool submitted;
	private readonly List<int> responses = new List<int>();

	private void Awake()
	{
		increaseButton.onClick.AddListener(() => TryStep(step + 1));
		decreaseButton.onClick.AddListener(() => TryStep(step - 1));
		submitButton.onClick.AddListener(() => submitted = true);
		quitButton.onClick.AddListener(QuitButtonPressed);
		quitButton.gameObject.SetActive(false);
	}

	public void BeginTask(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
	{
		CloneAssessment(assessmentInfo, scriptContext);
		dialTask = assessment.TaskConfiguration as IDialTaskParameters;

		if (RejectTask(dialTask)) return;

		stim = assessment.StimulusCollection.ConstructSound(1);
		assessment.InitializeScripts(scriptContext);
		algorithm = dialTask.GetAlgorithm();
		algorithm.Initialize();
		assessment.InitializeAssessment();

		responses.Clear();
		NameAssessment();

		LogManager.CreateNewAssessmentLogFile(assessmentName, TaskType.DialTask, assessment, scriptContext.Serialize());

		titleText.text = dialTask.TitleText;
		increaseButtonText.text = dialTask.IncreaseText;
		decreaseButtonText.text = dialTask.DecreaseText;
		showParams = assessment.TestingFeatures.GetDisplayParameters();
		ParameterDisplay.gameObject.SetActive(showParams);

		StartCoroutine(RunTask());
	}

	private IEnumerator RunTask()
	{
		for (int trial = 0; !algorithm.IsDone(); trial++)
		{
			yield return new WaitForSeconds((float)dialTask.InterTrialDuration);

			step = dialTask.InitialStepValue;
			// The step is pushed into the task before the first build so the first stimulus is
			// rendered at the initial value.
			dialTask.SetStepValue(step);
			UpdateStepDisplay();
			submitted = false;
			SetControlsEnabled(true);
			double presentationTime = Epoch.Time;

			// Replay the stimulus at the current step until the listener submits
			while (!submitted)
			{
				stepChanged = false;
				// Rebuilding on every pass renders the stimulus at whatever step TryStep last set.
				stim.BuildSet(new[] { true });
				yield return new WaitUntil(() => stim.AllSoundsReady);
				if (StimulusFailed()) yield break;

				if (showParams) ParameterDisplay.text = assessment.GetControlledParameterDisplay();

				clipPlayer.PlayStream(stim.GetClips().First());
				// Playback ends early on a step change or a submission; the Stop then silences any
				// sound still playing.
				yield return new WaitWhile(() => clipPlayer.IsPlaying && !stepChanged && !submitted);
				clipPlayer.Stop();

				float pauseEnd = Time.time + (float)dialTask.InterStimulusDuration;
				// The pause before the next replay also ends at once on a step change or a
				// submission.
				yield return new WaitUntil(() => stepChanged || submitted || Time.time >= pauseEnd);
			}

			SetControlsEnabled(false);
			responses.Add(step);

			LogManager.LogIntervalTrial(trial, dialTask.InitialStepValue, step, true, new JsonArray { presentationTime, Epoch.Time },
				Epoch.Time, assessment.GetLoggedParameters());
			algorithm.SubmitTrialResult(step);
		}

		// Mean submitted step; for example steps 3, 5 and 4 give 4.0. It is 0.0 when no trial ran.
		dialTask.SetOutputStepValue(responses.Count > 0 ? responses.Average() : 0.0);

		FinishAssessment(new JsonObject { ["Responses"] = new JsonArray(responses.Select(x => (JsonValue)x).ToArray()) });
	}

	private void TryStep(int newStep)
	{
		// Steps below zero are dropped without asking the task.
		if (newStep < 0) return;

		StepStatus status = dialTask.SetStepValue(newStep);
		// The status is a set of flags. An out-of-bounds value is undone by restoring the previous
		// step in the task, leaving step and the display unchanged.
		if ((status & StepStatus.OutOfBounds) != 0)
		{
			dialTask.SetStepValue(step);
			return;
		}

		step = newStep;
		stepChanged = true;
		UpdateStepDisplay();

		// Unmasked bounds show as the buttons that can no longer step
		if (!dialTask.MaskBounds)
		{
			// With bounds shown, each button is disabled once its bound is reached; for example
			// with StepRange 10, reaching step 9 turns off increase because 9 + 1 is not below 10.
			increaseButton.interactable = (status & StepStatus.UpperBound) == 0 && step + 1 < dialTask.StepRange;
			decreaseButton.interactable = (status & StepStatus.LowerBound) == 0 && step > 0;
		}
	}

	private void UpdateStepDisplay()
	{
		// Masked bounds hide the position; otherwise, for example, step 0 of a range of 10 shows
		// as 1 / 10.
		stepText.text = dialTask.MaskBounds ? "" : $"{step + 1} / {dialTask.StepRange}";
	}

	private void SetControlsEnabled(bool enabled)
	{
		increaseButton.interactable = enabled;
		decreaseButton.interactable = enabled;
		submitButton.interactable = enabled;
	}

	protected override void ReleaseTask()
	{
		algorithm = null;
		dialTask = null;
	}
}
