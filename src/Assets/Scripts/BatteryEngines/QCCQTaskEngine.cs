// The QCCQ task engine, two choice intervals framed by a standard cue before and after.
using System.Collections;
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
/// Runs a two-choice interval task in which each trial plays a cue, the two choice intervals and a
/// second cue, then waits for the listener to pick the interval that held the target. The target's
/// position is drawn at random each trial, and the button listeners set the choice field that
/// RunTask waits on. Each trial is logged with its four start times and passed to a binary outcome
/// algorithm as correct or not. Trials repeat until the algorithm reports done.
/// </summary>
public class QCCQTaskEngine : AssessmentTaskEngine
{
	[Header("Task Displays")]
	[SerializeField] private Text ParameterDisplay;
	[SerializeField] private Text feedbackText;

	[Header("Control Elements")]
	[SerializeField] private Button choice1Button;
	[SerializeField] private Button choice2Button;
	[SerializeField] private Button quitButton;
	[SerializeField] private Text quitButtonText;

	private ConfigurationOptions configurationOptions;

	// Rendered slots: the target, the standard of the other choice, and the two cues
	private readonly bool[] trialSet = { true, false, false, false };

	private IIntervalTaskParameters intervalTask;
	private IBinaryOutcomeAlgorithm algorithm;

	private bool showFeedback;

	/// <summary>
	/// -1 until a choice is made; RunTask resets it before enabling the buttons each trial.
	/// </summary>
	private int choice = -1;

	private void Awake()
	{
		choice1Button.onClick.AddListener(() => Choose(0));
		choice2Button.onClick.AddListener(() => Choose(1));
		quitButton.onClick.AddListener(QuitButtonPressed);
		quitButton.gameObject.SetActive(false);
	}

	public void BeginTask(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
	{
		CloneAssessment(assessmentInfo, scriptContext);
		intervalTask = assessment.TaskConfiguration as IIntervalTaskParameters;

		ApplyConfiguration();

		if (RejectTask(intervalTask)) return;

		// Built without a count; each trial's BuildSet with the four entries of trialSet decides
		// what is rendered.
		stim = assessment.StimulusCollection.ConstructSound();
		assessment.InitializeScripts(scriptContext);
		algorithm = intervalTask.GetAlgorithm();
		algorithm.Initialize(0.5);
		assessment.InitializeAssessment();

		NameAssessment();

		// Logs under the assessment's own task type rather than a fixed one.
		LogManager.CreateNewAssessmentLogFile(assessmentName, assessment.TaskType, assessment, scriptContext.Serialize());

		showParams = assessment.TestingFeatures.GetDisplayParameters();
		showFeedback = assessment.TestingFeatures.GetDisplayFeedback();
		ParameterDisplay.gameObject.SetActive(showParams);
		feedbackText.gameObject.SetActive(false);

		SetChoicesEnabled(false);
		StartCoroutine(RunTask());
	}

	private IEnumerator RunTask()
	{
		for (int trial = 0; !algorithm.IsDone(); trial++)
		{
			// Started before the inter-trial wait so rendering can overlap it.
			stim.BuildSet(trialSet);
			yield return new WaitForSeconds((float)intervalTask.InterTrialInterval);
			yield return new WaitUntil(() => stim.AllSoundsReady);
			if (StimulusFailed()) yield break;

			if (showParams) ParameterDisplay.text = assessment.GetControlledParameterDisplay();

			// The clips are equalized and centred with the configured minimum interval, then
			// indexed below in trialSet order: target, other choice, then the two cues.
			IBGCStream[] streams = stim.GetClips().EqualizeAndCenter(intervalTask.MinimumStimulusInterval).ToArray();
			// Random.value lies between 0 and 1, so a value above 0.5 puts the target first and
			// any other value puts it second, about half the time each.
			int target = Random.value > 0.5f ? 0 : 1;

			// Cue, first choice, second choice, cue
			IBGCStream[] order = { streams[2], target == 0 ? streams[0] : streams[1], target == 1 ? streams[0] : streams[1], streams[3] };
			JsonArray times = new JsonArray();
			for (int i = 0; i < order.Length; i++)
			{
				// The pause comes only between sounds, not before the first.
				if (i > 0) yield return new WaitForSeconds((float)intervalTask.InterStimulusInterval);
				// Start time of each of the four sounds, logged with the trial.
				times.Add(Epoch.Time);
				clipPlayer.PlayStream(order[i]);
				yield return new WaitWhile(() => clipPlayer.IsPlaying);
			}

			choice = -1;
			SetChoicesEnabled(true);
			// Choices open only after all four sounds have played.
			yield return new WaitUntil(() => choice >= 0);
			SetChoicesEnabled(false);

			// Choice and target are both 0 for the first interval and 1 for the second.
			bool correct = choice == target;
			LogManager.LogIntervalTrial(trial, target, choice, correct, times, Epoch.Time, assessment.GetLoggedParameters());
			algorithm.SubmitTrialResult(correct);

			if (showFeedback)
			{
				feedbackText.gameObject.SetActive(true);
				feedbackText.text = correct ? "Correct" : "Incorrect";
				yield return new WaitForSeconds((float)intervalTask.FeedbackDuration);
				feedbackText.gameObject.SetActive(false);
			}
		}

		FinishAssessment(null);
	}

	private void SetChoicesEnabled(bool enabled)
	{
		choice1Button.interactable = enabled;
		choice2Button.interactable = enabled;
	}

	private void Choose(int interval)
	{
		// A second press in the same trial is ignored until RunTask resets choice.
		if (choice >= 0) return;
		clipPlayer.Stop();
		choice = interval;
	}

	protected override void ReleaseTask()
	{
		algorithm = null;
		intervalTask = null;
	}

	private void ApplyConfiguration()
	{
		configurationOptions = BatteryManager.GetConfiguration<ConfigurationOptions>();

		quitButtonText.text = configurationOptions.QuitButtonText;
		// When parameters are shown, this text is replaced each trial by the controlled parameter
		// display.
		ParameterDisplay.text = configurationOptions.ParameterDisplayText;
	}

	/// <summary>
	/// Stage options read through BatteryManager.GetConfiguration: the parameter display text and
	/// the quit button text.
	/// </summary>
	[PropertyChoiceTitle("QCCQ Options", "QCCQOptions", ChoiceRenderingModifier.Normal)]
	[StringFieldDisplay("ParameterDisplayText", "Parameter Display Text", "Parameters")]
	[StringFieldDisplay("QuitButtonText", "Quit Button Text", "Quit")]
	public class ConfigurationOptions : CommonPropertyGroup, IBatteryStageConfiguration
	{
		public string BatteryStageName => "QCCQ";

		[DisplayInputField("ParameterDisplayText")]
		public string ParameterDisplayText { get; set; }

		[DisplayInputField("QuitButtonText")]
		public string QuitButtonText { get; set; }
	}
}
