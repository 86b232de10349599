// The dial task engine, a parameter stepped up and down until the listener settles on a value.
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

public class DialTaskEngine : ModePanel
{
	[Header("Engine References")]
	[SerializeField] private RALNOFENClipPlayer clipPlayer;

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

	private AssessmentInfo assessment;
	private IDialTaskParameters dialTask;
	private IResponseCollectionAlgorithm algorithm;
	private StimulusCollectionRenderer stim;
	private GlobalRuntimeContext scriptContext;

	private string assessmentName;
	private double taskStartTime;
	private bool showParams;

	private int step;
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
		this.scriptContext = scriptContext;

		assessment = assessmentInfo.Clone();
		assessment.InitializeParameters(scriptContext);
		dialTask = assessment.TaskConfiguration as IDialTaskParameters;

		if (dialTask == null)
		{
			ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Unknown Failure",
				"DialTaskEngine received inappropriate Stimulus type.  Report to developer.",
				_ => BatteryManager.AdvanceBatteryStage());
			return;
		}

		stim = assessment.StimulusCollection.ConstructSound(1);
		assessment.InitializeScripts(scriptContext);
		algorithm = dialTask.GetAlgorithm();
		algorithm.Initialize();
		assessment.InitializeAssessment();

		responses.Clear();
		taskStartTime = Epoch.Time;
		assessmentName = assessment.Name;
		if (string.IsNullOrEmpty(assessmentName)) assessmentName = "Custom_" + string.Join("_", assessment.StimulusCollection.Stimuli.Select(x => x.ItemTitle));
		assessmentName = FilePath.SanitizeForFilename(assessmentName);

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
			dialTask.SetStepValue(step);
			UpdateStepDisplay();
			submitted = false;
			SetControlsEnabled(true);
			double presentationTime = Epoch.Time;

			// Replay the stimulus at the current step until the listener submits
			while (!submitted)
			{
				stepChanged = false;
				stim.BuildSet(new[] { true });
				yield return new WaitUntil(() => stim.AllSoundsReady);
				if (StimulusFailed()) yield break;

				if (showParams) ParameterDisplay.text = assessment.GetControlledParameterDisplay();

				clipPlayer.PlayStream(stim.GetClips().First());
				yield return new WaitWhile(() => clipPlayer.IsPlaying && !stepChanged && !submitted);
				clipPlayer.Stop();

				float pauseEnd = Time.time + (float)dialTask.InterStimulusDuration;
				yield return new WaitUntil(() => stepChanged || submitted || Time.time >= pauseEnd);
			}

			SetControlsEnabled(false);
			responses.Add(step);

			LogManager.LogIntervalTrial(trial, dialTask.InitialStepValue, step, true, new JsonArray { presentationTime, Epoch.Time },
				Epoch.Time, assessment.GetLoggedParameters());
			algorithm.SubmitTrialResult(step);
		}

		dialTask.SetOutputStepValue(responses.Count > 0 ? responses.Average() : 0.0);

		JsonArray outputs = assessment.PopulateOutputs(scriptContext);
		LogManager.LogAssessment(assessmentName, taskStartTime, outputs, scriptContext.Serialize(), new JsonObject { ["Responses"] = new JsonArray(responses.Select(x => (JsonValue)x).ToArray()) });
		PlayerData.Save();
		ContinuousClipPlayer.Stop();
		BatteryManager.AdvanceBatteryStage();
	}

	private void TryStep(int newStep)
	{
		if (newStep < 0) return;

		StepStatus status = dialTask.SetStepValue(newStep);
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
			increaseButton.interactable = (status & StepStatus.UpperBound) == 0 && step + 1 < dialTask.StepRange;
			decreaseButton.interactable = (status & StepStatus.LowerBound) == 0 && step > 0;
		}
	}

	private void UpdateStepDisplay()
	{
		stepText.text = dialTask.MaskBounds ? "" : $"{step + 1} / {dialTask.StepRange}";
	}

	private void SetControlsEnabled(bool enabled)
	{
		increaseButton.interactable = enabled;
		decreaseButton.interactable = enabled;
		submitButton.interactable = enabled;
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
		dialTask = null;
	}
}
