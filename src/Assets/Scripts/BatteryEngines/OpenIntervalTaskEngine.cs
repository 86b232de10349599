// The open interval task engine, a press of the button whenever the sound is heard.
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
/// Runs an open interval task: after a pre-stimulus interval each trial plays a stimulus and opens
/// a response window, and a press of the response button inside it counts as a hit. Presses at any
/// other time are counted as false alarms, and past the forgiven number an error message is shown.
/// The shared fields windowOpen, hit and responseTime link the button handler to the RunTask
/// coroutine, which logs each trial, feeds the hit to a binary outcome algorithm and stops when it
/// reports done. At the end the trial count, mean hit response time and false alarm count go to the
/// task and into the summary.
/// </summary>
public class OpenIntervalTaskEngine : AssessmentTaskEngine
{
	[Header("Task Displays")]
	[SerializeField] private Text instructionsText;
	[SerializeField] private Text messageText;
	[SerializeField] private Text ParameterDisplay;

	[Header("Control Elements")]
	[SerializeField] private Button responseButton;
	[SerializeField] private Text responseButtonText;
	[SerializeField] private Button quitButton;

	private ConfigurationOptions configurationOptions;

	private IOpenIntervalTask openIntervalTask;
	private IBinaryOutcomeAlgorithm algorithm;

	private bool showFeedback;

	// Presses are hits inside the response window and false alarms outside it
	private bool windowOpen;
	/// <summary>
	/// Set by the first press in the window; later presses in the same window change nothing.
	/// </summary>
	private bool hit;
	private double responseTime;
	private int falseAlarmCount;
	/// <summary>
	/// False alarms since the last error message; it is reset to zero when the message is shown.
	/// </summary>
	private int unforgivenFalseAlarms;

	private void Awake()
	{
		responseButton.onClick.AddListener(ResponsePressed);
		quitButton.onClick.AddListener(QuitButtonPressed);
		quitButton.gameObject.SetActive(false);
	}

	public void BeginTask(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
	{
		CloneAssessment(assessmentInfo, scriptContext);
		openIntervalTask = assessment.TaskConfiguration as IOpenIntervalTask;

		// Runs before the type check, so the button label comes from the stage configuration even
		// for a rejected task.
		ApplyConfiguration();

		if (RejectTask(openIntervalTask)) return;

		stim = assessment.StimulusCollection.ConstructSound(1);
		assessment.InitializeScripts(scriptContext);
		algorithm = openIntervalTask.GetAlgorithm();
		algorithm.Initialize(0.0);
		assessment.InitializeAssessment();

		NameAssessment();

		LogManager.CreateNewAssessmentLogFile(assessmentName, TaskType.OpenInterval, assessment, scriptContext.Serialize());

		instructionsText.text = openIntervalTask.InstructionsText;
		showParams = assessment.TestingFeatures.GetDisplayParameters();
		showFeedback = assessment.TestingFeatures.GetDisplayFeedback();
		ParameterDisplay.gameObject.SetActive(showParams);
		messageText.gameObject.SetActive(false);
		falseAlarmCount = 0;
		unforgivenFalseAlarms = 0;
		// The button stays enabled for the whole task, so presses between windows, including
		// during the pre-stimulus interval and feedback, count as false alarms.
		responseButton.interactable = true;

		StartCoroutine(RunTask());
	}

	private IEnumerator RunTask()
	{
		int trialCount = 0;
		int hitCount = 0;
		double totalResponseTime = 0;

		for (int trial = 0; !algorithm.IsDone(); trial++)
		{
			stim.BuildSet(new[] { true });
			yield return new WaitForSeconds((float)openIntervalTask.GetPreStimulusInterval());
			yield return new WaitUntil(() => stim.AllSoundsReady);
			if (StimulusFailed()) yield break;

			if (showParams) ParameterDisplay.text = assessment.GetControlledParameterDisplay();

			double presentationTime = Epoch.Time;
			hit = false;
			// The window opens before the sound starts, so a press at the very start of playback
			// still counts as a hit.
			windowOpen = true;
			clipPlayer.PlayStream(stim.GetClips().First());

			// The window is timed in game time from the start of playback, separately from the
			// sound's length; it closes at its end or at the first hit.
			float windowEnd = Time.time + (float)openIntervalTask.ResponseTimeInterval;
			yield return new WaitUntil(() => hit || Time.time >= windowEnd);
			windowOpen = false;
			// Stops the sound if a hit came before it ended.
			clipPlayer.Stop();

			trialCount++;
			if (hit)
			{
				hitCount++;
				// Response time is measured from presentation; for example a press at 12.40 after
				// presentation at 12.00 adds 0.40 in the units of Epoch.Time.
				totalResponseTime += responseTime - presentationTime;
			}

			// The expected response is 1; a miss logs 0 as the response and -1 in place of the
			// response time.
			LogManager.LogIntervalTrial(trial, 1, hit ? 1 : 0, hit, new JsonArray { presentationTime, hit ? responseTime : -1 },
				Epoch.Time, assessment.GetLoggedParameters());
			algorithm.SubmitTrialResult(hit);

			if (showFeedback)
			{
				// Feedback holds the trial loop for its duration, so the next trial's pre-stimulus
				// wait starts after it.
				yield return ShowMessage(hit ? configurationOptions.HitText : configurationOptions.MissText, openIntervalTask.FeedbackDuration);
			}
		}

		// Mean response time over hits only; for example hits at 0.3 and 0.5 give 0.4, and with no
		// hits 0 is passed.
		openIntervalTask.NotifyStats(trialCount, hitCount > 0 ? totalResponseTime / hitCount : 0, falseAlarmCount);

		JsonObject summary = new JsonObject
		{
			["Trials"] = trialCount,
			["Hits"] = hitCount,
			["FalseAlarms"] = falseAlarmCount
		};
		FinishAssessment(summary);
	}

	private IEnumerator ShowMessage(string message, double duration)
	{
		messageText.gameObject.SetActive(true);
		messageText.text = message;
		yield return new WaitForSeconds((float)duration);
		messageText.gameObject.SetActive(false);
	}

	private void ResponsePressed()
	{
		// Presses before a task is set, or after ReleaseTask, are ignored.
		if (openIntervalTask == null) return;

		if (windowOpen)
		{
			if (!hit)
			{
				hit = true;
				responseTime = Epoch.Time;
			}
			return;
		}

		falseAlarmCount++;
		// The count is raised before the comparison, so with two forgiven the third false alarm
		// shows the message and restarts the count.
		if (++unforgivenFalseAlarms > openIntervalTask.GetFalseAlarmsForgiven())
		{
			unforgivenFalseAlarms = 0;
			// Runs as its own coroutine, so the trial loop continues while the error text is
			// shown.
			StartCoroutine(ShowMessage(openIntervalTask.ErrorText, openIntervalTask.ErrorTextDuration));
		}
	}

	protected override void ReleaseTask()
	{
		algorithm = null;
		openIntervalTask = null;
	}

	private void ApplyConfiguration()
	{
		configurationOptions = BatteryManager.GetConfiguration<ConfigurationOptions>();

		responseButtonText.text = configurationOptions.ResponseButtonText;
	}

	[PropertyChoiceTitle("Open Interval Options", "OpenIntervalOptions")]
	[StringFieldDisplay(nameof(ResponseButtonText), "Response Button Text", "I heard it")]
	[StringFieldDisplay(nameof(HitText), "Hit Feedback Text", "Heard")]
	[StringFieldDisplay(nameof(MissText), "Miss Feedback Text", "Missed")]
	public class ConfigurationOptions : CommonPropertyGroup, IBatteryStageConfiguration
	{
		public string BatteryStageName => "Open Interval";

		[DisplayInputField(nameof(ResponseButtonText))]
		public string ResponseButtonText { get; set; }

		[DisplayInputField(nameof(HitText))]
		public string HitText { get; set; }

		[DisplayInputField(nameof(MissText))]
		public string MissText { get; set; }
	}
}
