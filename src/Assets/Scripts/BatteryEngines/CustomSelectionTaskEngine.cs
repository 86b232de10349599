// The custom selection task engine, a stimulus answered by one of up to four labelled buttons.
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
/// Runs a selection task in which each trial plays one rendered stimulus and waits for the listener
/// to press one of up to four buttons, whose zero-based index is the response. BeginTask clones the
/// assessment, sets up the stimulus renderer, the response collection algorithm and the log, then
/// starts the RunTask coroutine. The button listeners set the shared selection field that the
/// coroutine waits on. Trials repeat until the algorithm reports done, after which the mean of all
/// choices goes to the task configuration and the base class finishes the assessment.
/// </summary>
public class CustomSelectionTaskEngine : AssessmentTaskEngine
{
	[Header("Task Displays")]
	[SerializeField] private Text instructionsText;
	[SerializeField] private Text ParameterDisplay;

	[Header("Control Elements")]
	[SerializeField] private Button button1, button2, button3, button4;
	[SerializeField] private Text button1Text, button2Text, button3Text, button4Text;
	[SerializeField] private Button quitButton;

	private Button[] selectionButtons;

	private ICustomSelectionTask selectionTask;
	private IResponseCollectionAlgorithm algorithm;

	/// <summary>
	/// -1 means no choice yet; RunTask resets it before enabling the buttons and then waits for a
	/// value of 0 or more.
	/// </summary>
	private int selection = -1;
	private readonly List<int> responses = new List<int>();

	private void Awake()
	{
		selectionButtons = new[] { button1, button2, button3, button4 };
		for (int i = 0; i < selectionButtons.Length; i++)
		{
			// The loop variable is copied so each listener keeps its own index; a lambda capturing
			// i directly would see its final value, 4, for every button.
			int choice = i;
			selectionButtons[i].onClick.AddListener(() => selection = choice);
		}
		quitButton.onClick.AddListener(QuitButtonPressed);
		quitButton.gameObject.SetActive(false);
	}

	public void BeginTask(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
	{
		CloneAssessment(assessmentInfo, scriptContext);
		selectionTask = assessment.TaskConfiguration as ICustomSelectionTask;

		// When the configuration is not a custom selection task, the rejection dialog advances the
		// battery and nothing below runs.
		if (RejectTask(selectionTask)) return;

		stim = assessment.StimulusCollection.ConstructSound(1);
		assessment.InitializeScripts(scriptContext);
		algorithm = selectionTask.GetAlgorithm();
		algorithm.Initialize();
		assessment.InitializeAssessment();

		responses.Clear();
		NameAssessment();

		LogManager.CreateNewAssessmentLogFile(assessmentName, TaskType.CustomSelection, assessment, scriptContext.Serialize());

		// Buttons without a label are not offered
		instructionsText.text = selectionTask.InstructionsText;
		string[] labels = { selectionTask.Button1Text, selectionTask.Button2Text, selectionTask.Button3Text, selectionTask.Button4Text };
		Text[] labelTexts = { button1Text, button2Text, button3Text, button4Text };
		for (int i = 0; i < selectionButtons.Length; i++)
		{
			labelTexts[i].text = labels[i];
			selectionButtons[i].gameObject.SetActive(!string.IsNullOrEmpty(labels[i]));
		}

		showParams = assessment.TestingFeatures.GetDisplayParameters();
		ParameterDisplay.gameObject.SetActive(showParams);

		// Buttons start disabled; RunTask enables them only after the stimulus and the
		// inter-stimulus delay.
		SetButtonsEnabled(false);
		StartCoroutine(RunTask());
	}

	private IEnumerator RunTask()
	{
		for (int trial = 0; !algorithm.IsDone(); trial++)
		{
			// The build starts before the inter-trial wait so rendering can overlap it;
			// AllSoundsReady then holds the trial until the sound is ready.
			stim.BuildSet(new[] { true });
			yield return new WaitForSeconds((float)selectionTask.InterTrialDuration);
			yield return new WaitUntil(() => stim.AllSoundsReady);
			if (StimulusFailed()) yield break;

			if (showParams) ParameterDisplay.text = assessment.GetControlledParameterDisplay();

			double presentationTime = Epoch.Time;
			clipPlayer.PlayStream(stim.GetClips().First());
			yield return new WaitWhile(() => clipPlayer.IsPlaying);
			yield return new WaitForSeconds((float)selectionTask.InterStimulusDelay);

			selection = -1;
			SetButtonsEnabled(true);
			// Clicks on a non-interactable Button don't fire onClick, so selection can only change
			// inside this window.
			yield return new WaitUntil(() => selection >= 0);
			SetButtonsEnabled(false);

			responses.Add(selection);
			// Every trial is logged with 0 in the expected slot and marked correct, with the
			// choice as the response and the presentation and response times.
			LogManager.LogIntervalTrial(trial, 0, selection, true, new JsonArray { presentationTime, Epoch.Time },
				Epoch.Time, assessment.GetLoggedParameters());
			algorithm.SubmitTrialResult(selection);
		}

		// Mean of the zero-based choices; for example presses 0, 2 and 3 give 1.67. With no trials
		// 0.0 is passed, since Average throws on an empty list.
		selectionTask.SubmitAverageResponse(responses.Count > 0 ? responses.Average() : 0.0);

		FinishAssessment(null);
	}

	private void SetButtonsEnabled(bool enabled)
	{
		foreach (Button button in selectionButtons) button.interactable = enabled;
	}

	protected override void ReleaseTask()
	{
		algorithm = null;
		selectionTask = null;
	}
}
