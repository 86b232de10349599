// The yes/no task engine, with catch trials and response timeouts.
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
/// Runs one assessment as a loop of yes/no trials. Each non-catch answer goes to the algorithm, and
/// the loop stops when the algorithm reports it is done.
/// </summary>
public class YesNoTaskEngine : AssessmentTaskEngine
{
	[Header("Task Displays")]
	[SerializeField] private Text promptText;
	[SerializeField] private Text messageText;
	[SerializeField] private Text ParameterDisplay;

	[Header("Control Elements")]
	[SerializeField] private Button yesButton;
	[SerializeField] private Button noButton;
	[SerializeField] private Text yesButtonText;
	[SerializeField] private Text noButtonText;
	[SerializeField] private Button quitButton;

	private ConfigurationOptions configurationOptions;

	private IYesNoTask yesNoTask;
	private IBinaryOutcomeAlgorithm algorithm;
	private YesNoTaskLog taskLog;

	// 1 yes, 0 no, -1 none yet
	private int response = -1;
	/// <summary>
	/// Epoch time of the last answer. On a timeout it is instead the time the response window
	/// closed.
	/// </summary>
	private double responseTime;

	private void Awake()
	{
		// Respond drops any press while response already holds an answer, so only the first answer
		// in each window counts.
		yesButton.onClick.AddListener(() => Respond(1));
		noButton.onClick.AddListener(() => Respond(0));
		quitButton.onClick.AddListener(QuitButtonPressed);
		quitButton.gameObject.SetActive(false);
	}

	// The space bar answers yes, for the tasks that hide their buttons
	private void Update()
	{
		// Between windows, response still holds the previous answer, so the key is ignored. A
		// press before the first window is overwritten when that window resets response.
		if (Input.GetKeyDown(KeyCode.Space)) Respond(1);
	}

	public void BeginTask(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
	{
		CloneAssessment(assessmentInfo, scriptContext);
		yesNoTask = assessment.TaskConfiguration as IYesNoTask;

		ApplyConfiguration();

		if (RejectTask(yesNoTask)) return;

		// One sound per trial, matching the single flag passed to BuildSet and the single clip
		// taken from GetClips.
		stim = assessment.StimulusCollection.ConstructSound(1);
		assessment.InitializeScripts(scriptContext);
		algorithm = yesNoTask.GetAlgorithm();
		algorithm.Initialize(0.0);
		assessment.InitializeAssessment();

		NameAssessment();

		// Built after NameAssessment because it takes assessmentName.
		taskLog = new YesNoTaskLog(assessmentName, assessment, scriptContext.Serialize());

		showParams = assessment.TestingFeatures.GetDisplayParameters();
		ParameterDisplay.gameObject.SetActive(showParams);
		messageText.gameObject.SetActive(false);
		SetButtonsVisible(false);

		StartCoroutine(RunTask());
	}

	private IEnumerator RunTask()
	{
		int trialCount = 0;
		int timeoutCount = 0;
		int catchTrialCount = 0;
		int falseAlarmCount = 0;
		int unforgivenFalseAlarms = 0;
		double totalResponseTime = 0;
		int answeredCount = 0;

		// Countdown of ordinary trials before the next catch trial, where -1 means there are no
		// catch trials. With a next catch trial of 2, trials 0 and 1 are ordinary (2→1→0), trial 2
		// is a catch trial, and the counter is reloaded there.
		int trialsToCatch = yesNoTask.HasCatchTrials() ? yesNoTask.GetNextCatchTrial() : -1;

		for (int trial = 0; !algorithm.IsDone(); trial++)
		{
			// A catch trial plays the non-target rendering: the right answer is "no"
			bool catchTrial = trialsToCatch == 0;
			if (catchTrial) trialsToCatch = yesNoTask.GetNextCatchTrial();
			else if (trialsToCatch > 0) trialsToCatch--;

			// true builds the target rendering, false the non-target one.
			stim.BuildSet(new[] { !catchTrial });
			yield return new WaitForSeconds((float)yesNoTask.InterTrialInterval);
			yield return new WaitUntil(() => stim.AllSoundsReady);
			// If the stimulus failed, the coroutine ends without logging the trial or finishing
			// the assessment.
			if (StimulusFailed()) yield break;

			if (showParams) ParameterDisplay.text = assessment.GetControlledParameterDisplay();

			promptText.text = yesNoTask.PresentationText;
			double presentationTime = Epoch.Time;
			clipPlayer.PlayStream(stim.GetClips().First());
			yield return new WaitWhile(() => clipPlayer.IsPlaying);

			promptText.text = yesNoTask.ResponseText;
			SetButtonsVisible(!yesNoTask.HideButtons);
			double windowStart = Epoch.Time;
			response = -1;

			// The deadline uses Unity's Time.time, while all logged times use Epoch.Time. It is
			// computed on every trial but only checked when HasTimeout is true; without a timeout
			// the wait lasts until an answer arrives.
			float deadline = Time.time + (float)yesNoTask.Timeout;
			yield return new WaitUntil(() => response >= 0 || (yesNoTask.HasTimeout() && Time.time >= deadline));
			SetButtonsVisible(false);
			promptText.text = "";

			// A timeout leaves response at -1, and that value is logged.
			bool timedOut = response < 0;
			if (timedOut)
			{
				timeoutCount++;
				responseTime = Epoch.Time;
			}
			else
			{
				answeredCount++;
				// Latency runs from the opening of the response window, not from the start of
				// playback. Timeouts are left out of the mean.
				totalResponseTime += responseTime - windowStart;
			}

			taskLog.LogYesNoTrial(trial, response, catchTrial, presentationTime, windowStart, responseTime, assessment.GetLoggedParameters());
			trialCount++;

			// Catch trials never reach the algorithm, so they do not move it toward IsDone. A
			// timed-out catch trial counts as a timeout but shows no timeout message.
			if (catchTrial)
			{
				catchTrialCount++;
				if (response == 1)
				{
					falseAlarmCount++;
					// With 1 false alarm forgiven, the first yes on a catch trial brings the count
					// to 1 and shows no message. The second brings it to 2, which shows the error
					// text and resets the count to 0.
					if (++unforgivenFalseAlarms > yesNoTask.GetFalseAlarmsForgiven())
					{
						unforgivenFalseAlarms = 0;
						yield return ShowMessage(yesNoTask.ErrorText, yesNoTask.ErrorTextDuration);
					}
				}
				continue;
			}

			// A timeout submits false, the same as a no.
			algorithm.SubmitTrialResult(response == 1);

			if (timedOut)
			{
				yield return ShowMessage(yesNoTask.TimeoutText, yesNoTask.TimeoutTextDuration);
			}
		}

		// Mean response time over answered trials only; it is 0 when none were answered.
		yesNoTask.NotifyStats(trialCount, answeredCount > 0 ? totalResponseTime / answeredCount : 0, timeoutCount, catchTrialCount, falseAlarmCount);

		JsonObject summary = new JsonObject
		{
			["Trials"] = trialCount,
			["Timeouts"] = timeoutCount,
			["CatchTrials"] = catchTrialCount,
			["FalseAlarms"] = falseAlarmCount
		};
		FinishAssessment(summary);
	}

	/// <summary>
	/// Because RunTask yields on this, the trial loop pauses for the whole duration.
	/// </summary>
	private IEnumerator ShowMessage(string message, double duration)
	{
		messageText.gameObject.SetActive(true);
		messageText.text = message;
		yield return new WaitForSeconds((float)duration);
		messageText.gameObject.SetActive(false);
	}

	private void SetButtonsVisible(bool visible)
	{
		yesButton.gameObject.SetActive(visible);
		noButton.gameObject.SetActive(visible);
	}

	private void Respond(int answer)
	{
		// A null task means the task was released, so late presses are dropped.
		if (response >= 0 || yesNoTask == null) return;
		responseTime = Epoch.Time;
		response = answer;
	}

	protected override void CloseTaskLog()
	{
		// The log is null if the task stopped before it was created.
		taskLog?.CloseFile();
	}

	protected override void ReleaseTask()
	{
		taskLog = null;
		algorithm = null;
		yesNoTask = null;
	}

	private void ApplyConfiguration()
	{
		configurationOptions = BatteryManager.GetConfiguration<ConfigurationOptions>();

		yesButtonText.text = configurationOptions.YesButtonText;
		noButtonText.text = configurationOptions.NoButtonText;
	}

	/// <summary>
	/// Button labels come from battery configuration, defaulting to Yes and No.
	/// </summary>
	[PropertyChoiceTitle("Yes/No Options", "YesNoOptions")]
	[StringFieldDisplay(nameof(YesButtonText), "Yes Button Text", "Yes")]
	[StringFieldDisplay(nameof(NoButtonText), "No Button Text", "No")]
	public class ConfigurationOptions : CommonPropertyGroup, IBatteryStageConfiguration
	{
		public string BatteryStageName => "Yes/No";

		[DisplayInputField(nameof(YesButtonText))]
		public string YesButtonText { get; set; }

		[DisplayInputField(nameof(NoButtonText))]
		public string NoButtonText { get; set; }
	}
}
