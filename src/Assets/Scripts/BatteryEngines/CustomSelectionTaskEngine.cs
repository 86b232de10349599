// The custom selection task engine, a stimulus answered by one of up to four labelled buttons.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Audio;
using RALNOFEN.IO;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using LightJson;
using Stimuli;
using Stimuli.PreBuiltNoise;
using UnityEngine;
using UnityEngine.UI;

public class CustomSelectionTaskEngine : ModePanel
{
	[Header("Engine References")]
	[SerializeField] private RALNOFENClipPlayer clipPlayer;

	[Header("Task Displays")]
	[SerializeField] private Text instructionsText;
	[SerializeField] private Text ParameterDisplay;

	[Header("Control Elements")]
	[SerializeField] private Button button1, button2, button3, button4;
	[SerializeField] private Text button1Text, button2Text, button3Text, button4Text;
	[SerializeField] private Button quitButton;

	private Button[] selectionButtons;

	private AssessmentInfo assessment;
	private ICustomSelectionTask selectionTask;
	private IResponseCollectionAlgorithm algorithm;
	private StimulusCollectionRenderer stim;
	private GlobalRuntimeContext scriptContext;

	private string assessmentName;
	private double taskStartTime;
	private bool showParams;

	private int selection = -1;
	private readonly List<int> responses = new List<int>();

	private void Awake()
	{
		selectionButtons = new[] { button1, button2, button3, button4 };
		for (int i = 0; i < selectionButtons.Length; i++)
		{
			int choice = i;
			selectionButtons[i].onClick.AddListener(() => selection = choice);
		}
		quitButton.onClick.AddListener(QuitButtonPressed);
		quitButton.gameObject.SetActive(false);
	}

	public void BeginTask(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
	{
		this.scriptContext = scriptContext;

		assessment = assessmentInfo.Clone();
		assessment.InitializeParameters(scriptContext);
		selectionTask = assessment.TaskConfiguration as ICustomSelectionTask;

		if (selectionTask == null)
		{
			ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Unknown Failure",
				"CustomSelectionTaskEngine received inappropriate Stimulus type.  Report to developer.",
				_ => BatteryManager.AdvanceBatteryStage());
			return;
		}

		stim = assessment.StimulusCollection.ConstructSound(1);
		assessment.InitializeScripts(scriptContext);
		algorithm = selectionTask.GetAlgorithm();
		algorithm.Initialize();
		assessment.InitializeAssessment();

		responses.Clear();
		taskStartTime = Epoch.Time;
		assessmentName = assessment.Name;
		if (string.IsNullOrEmpty(assessmentName)) assessmentName = "Custom_" + string.Join("_", assessment.StimulusCollection.Stimuli.Select(x => x.ItemTitle));
		assessmentName = FilePath.SanitizeForFilename(assessmentName);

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

		SetButtonsEnabled(false);
		StartCoroutine(RunTask());
	}

	private IEnumerator RunTask()
	{
		for (int trial = 0; !algorithm.IsDone(); trial++)
		{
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
			yield return new WaitUntil(() => selection >= 0);
			SetButtonsEnabled(false);

			responses.Add(selection);
			LogManager.LogIntervalTrial(trial, 0, selection, true, new JsonArray { presentationTime, Epoch.Time },
				Epoch.Time, assessment.GetLoggedParameters());
			algorithm.SubmitTrialResult(selection);
		}

		selectionTask.SubmitAverageResponse(responses.Count > 0 ? responses.Average() : 0.0);

		JsonArray outputs = assessment.PopulateOutputs(scriptContext);
		LogManager.LogAssessment(assessmentName, taskStartTime, outputs, scriptContext.Serialize(), null);
		PlayerData.Save();
		ContinuousClipPlayer.Stop();
		BatteryManager.AdvanceBatteryStage();
	}

	private void SetButtonsEnabled(bool enabled)
	{
		foreach (Button button in selectionButtons) button.interactable = enabled;
	}

	private bool StimulusFailed()
	{
		if (string.IsNullOrEmpty(stim.errorReport) && stim.cachedExceptions.Count == 0) return false;

		string report = stim.errorReport ?? stim.cachedExceptions.Peek().Message;
		stim.errorReport = null;
		stim.cachedExceptions.Clear();
		ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Stimulus Error", report);
		ConfirmQuit();
		return true;
	}

	private void QuitButtonPressed()
	{
		ModalDialog.ShowSimpleModal(ModalDialog.Mode.OKCancel, "Confirm Quit", "Are you sure you want to quit the current battery?",
			response =>
			{
				if (response == ModalDialog.Response.OK) ConfirmQuit();
			});
	}

	private void ConfirmQuit()
	{
		StopAllCoroutines();
		clipPlayer.Stop();
		ContinuousClipPlayer.Stop();
		BatteryManager.AbortBattery();
	}

	public override void FocusAcquired() { }

	public override void FocusLost()
	{
		StopAllCoroutines();
		clipPlayer.Clear();
		ContinuousClipPlayer.Clear();
		assessment?.Cleanup();
		stim = null;
		assessment = null;
		algorithm = null;
		selectionTask = null;
	}
}
