/*
 * Runs one spatial-release listening task as a Unity panel, driven by a small state machine.
 * BeginTask must be called first: it sets up the assessment, stimulus renderer, adaptive algorithm
 * and log file, then queues AwaitingStartSignal. Update polls the current state (whether sounds
 * are ready, Go presses, clip playback, responses) and records the next state in newTaskState.
 * HandleTaskTransition then runs that state's entry actions and commits it. A colour/number button
 * press is checked against the target, logged and passed to the algorithm. When the algorithm
 * reports done, the task logs its outputs and advances the battery; quitting aborts the battery
 * instead.
 */
using System;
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
using Stimuli;
using Stimuli.PreBuiltNoise;
using Stimuli.SpatialRelease;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Controller for Barcode Spatial Release Task
/// </summary>
public class SpatialReleaseEngine : ModePanel
{
	#region Inspector
	/// <summary>
	/// Plays each trial's stimulus; Update polls its IsPlaying to learn when presentation has
	/// finished.
	/// </summary>
	[Header("Engine References")]
	[SerializeField] private RALNOFENClipPlayer clipPlayer;

	/// <summary>
	/// Awake and SetTaskButtonsInteractable index all four rows by the blue row's length, so every
	/// row needs at least that many buttons; each index is cast to a SelectionNumber.
	/// </summary>
	[Header("Task Buttons")]
	[SerializeField] private SRButtons blueButtons;
	[SerializeField] private SRButtons redButtons;
	[SerializeField] private SRButtons whiteButtons;
	[SerializeField] private SRButtons greenButtons;

	[Header("Task Displays")]
	[SerializeField] private Text parameterDisplay;
	[SerializeField] private Text feedbackText; 

	[Header("Control Elements")]
	[SerializeField] private Button quitButton;
	[SerializeField] private Button goButton;

	[Header("Row Labels")]
	[SerializeField] private Text blueRowLabelText;
	[SerializeField] private Text redRowLabelText;
	[SerializeField] private Text whiteRowLabelText;
	[SerializeField] private Text greenRowLabelText;

	/// <summary>
	/// Marked Serializable so each row's button array can be assigned in the inspector as a field
	/// of this struct.
	/// </summary>
	[Serializable]
	private struct SRButtons
	{
		public SRButtons(Button[] buttons)
		{
			this.buttons = buttons;
		}

		public Button[] buttons;
	}

	#endregion
	#region Local Vars
	/// <summary>
	/// Set by ConfirmQuit; the next Update sends control to HandleTaskTransition, which forces Menu
	/// and aborts the battery.
	/// </summary>
	private bool quitting;
	/// <summary>
	/// Set by the Go button, or on entry to AwaitingGoSignal when autoprogress is on.
	/// </summary>
	private bool readyToGo;
	/// <summary>
	/// Set by a response and cleared on entering Stimulus; Stimulus and AwaitingResponse poll it to
	/// move to ITI.
	/// </summary>
	private bool taskButtonPressed;
	private bool showParams;
	private bool showFeedback;
	/// <summary>
	/// When true, response buttons are enabled as playback starts; otherwise only after the clip
	/// ends.
	/// </summary>
	private bool interruptible;
	private bool autoprogress;

	// Current Assessment
	private ConfigurationOptions configurationOptions;
	private AssessmentInfo assessment;
	private ICRMGridTask CRMGridTask;
	private IBinaryOutcomeAlgorithm algorithm;
	private StimulusCollectionRenderer stim;
	private SpatialReleaseRenderer spatialReleaseStim;
	private GlobalRuntimeContext scriptContext;
	private IBGCStream stimulus;
	private int trialNum;
	private TaskState taskState;
	private float fStateTimer;
	/// <summary>
	/// A one-element set is passed to BuildSet, so each build yields a single clip, which
	/// GetClips().First() takes.
	/// </summary>
	private readonly bool[] trialSet = {true};
	private string assessmentName = "";
	private double taskStartTime = -1;
	private double presentationTime = -1;
	/// <summary>
	/// MAX is the sentinel for no pending transition.
	/// </summary>
	private TaskState newTaskState = TaskState.MAX;

	public enum TaskState
	{
		Menu,
		AwaitingStartSignal,
		AwaitingStimulus,
		AwaitingGoSignal,
		Stimulus,
		AwaitingResponse,
		ITI,
		MAX
	}

	/// <summary>
	/// These attributes declare the editable strings and their defaults; ApplyConfiguration reads
	/// the filled-in values through BatteryManager.
	/// </summary>
	[PropertyChoiceTitle("Spatial Release Options", "SpatialReleaseOptions", ChoiceRenderingModifier.NoDropdown)]
	[StringFieldDisplay("GoButtonText", "Go Button Text", "Go")]
	[StringFieldDisplay("QuitButtonText", "Quit Button Text", "Quit")]
	[StringFieldDisplay("ParameterDisplayText", "Parameter Display Text", "Parameters")]
	[StringFieldDisplay("FeedbackCorrectText", "Feedback Correct Text", "Correct")]
	[StringFieldDisplay("FeedbackIncorrectText", "Feedback Incorrect Text", "Incorrect")]
	[StringFieldDisplay("BlueRowLabelText", "Blue Row Label Text", "Blue")]
	[StringFieldDisplay("RedRowLabelText", "Red Row Label Text", "Red")]
	[StringFieldDisplay("WhiteRowLabelText", "White Row Label Text", "White")]
	[StringFieldDisplay("GreenRowLabelText", "Green Row Label Text", "Green")]
	public class ConfigurationOptions :
		CommonPropertyGroup, IBatteryStageConfiguration
	{
		public string BatteryStageName => "Spatial Release";

		[DisplayInputField("GoButtonText")]
		public String GoButtonText { get; set; }

		[DisplayInputField("QuitButtonText")]
		public String QuitButtonText { get; set; }

		[DisplayInputField("ParameterDisplayText")]
		public String ParameterDisplayText { get; set; }

		[DisplayInputField("FeedbackCorrectText")]
		public String FeedbackCorrectText { get; set; }

		[DisplayInputField("FeedbackIncorrectText")]
		public String FeedbackIncorrectText { get; set; }

		[DisplayInputField("BlueRowLabelText")]
		public String BlueRowLabelText { get; set; }

		[DisplayInputField("RedRowLabelText")]
		public String RedRowLabelText { get; set; }

		[DisplayInputField("WhiteRowLabelText")]
		public String WhiteRowLabelText { get; set; }

		[DisplayInputField("GreenRowLabelText")]
		public String GreenRowLabelText { get; set; }
	}

	#endregion
	#region Unity Lifecycle

	private void Awake()
	{
		quitButton.onClick.AddListener(QuitButtonPressed);
		goButton.onClick.AddListener(GoButtonPressed);
		for (int index = 0; index < blueButtons.buttons.Length; index++)
		{
			// Copies the loop index so each lambda captures its own value; a C# for-loop variable
			// is shared, so capturing index would give every button the final value.
			int number = index;
			blueButtons.buttons[index].onClick.AddListener(
				() => SRButtonPressed(SelectionColor.Blue, (SelectionNumber)number));
			redButtons.buttons[index].onClick.AddListener(() => SRButtonPressed(SelectionColor.Red, (SelectionNumber)number));
			whiteButtons.buttons[index].onClick.AddListener(() => SRButtonPressed(SelectionColor.White, (SelectionNumber)number));
			greenButtons.buttons[index].onClick.AddListener(() => SRButtonPressed(SelectionColor.Green, (SelectionNumber)number));
		}

		// The quit button starts hidden.
		quitButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// A pending transition or quit is handled first, and the frame's polling is skipped. A
	/// transition chosen during this frame's polling is applied at the end of the same frame.
	/// </summary>
	private void Update()
	{
		//if currently ending run
		if (quitting || newTaskState != TaskState.MAX)
		{
			HandleTaskTransition();
			return;
		}

		switch (taskState)
		{
			case TaskState.AwaitingStartSignal:
				// Starts only once Go has been pressed and every sound has finished building.
				if (!readyToGo || !stim.AllSoundsReady)
					break;

				// ConfirmQuit sets quitting, so the next Update aborts the battery behind the
				// modal. The report is cleared so it is not shown again.
				if (!string.IsNullOrEmpty(stim.errorReport))
				{
					ConfirmQuit();
					ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Stimulus Error",
						stim.errorReport);
					stim.errorReport = null;

					break;
				}

				// The state does not change while cached exceptions are present.
				if (stim.cachedExceptions.Count > 0)
					break;

				stimulus = stim.GetClips().First();
				newTaskState = TaskState.Stimulus;
				break;

			// Waits out the interval. For example, an interval of 1.5 set at time 10.0 holds until
			// Time.time exceeds 11.5.
			case TaskState.ITI:
				if (Time.time <= fStateTimer)
					break;

				// Completion: outputs are logged, player data is saved and Menu is queued;
				// entering Menu advances the battery stage.
				if (algorithm.IsDone())
				{
					var outcomes = assessment.PopulateOutputs(scriptContext);
					LogManager.LogAssessment(assessmentName, taskStartTime, outcomes,
						scriptContext.Serialize(), null);
					PlayerData.Save();
					newTaskState = TaskState.Menu;
					ContinuousClipPlayer.Stop();
					break;
				}

				// If the next trial's sound finished building during the interval, go straight to
				// AwaitingGoSignal; otherwise wait in AwaitingStimulus.
				if (stim.AllSoundsReady)
				{
					if (!string.IsNullOrEmpty(stim.errorReport))
					{
						ConfirmQuit();
						ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Stimulus Error",
							stim.errorReport);
						stim.errorReport = null;
						break;
					}

					if (stim.cachedExceptions.Count > 0)
						break;

					stimulus = stim.GetClips().First();
					newTaskState = TaskState.AwaitingGoSignal;
				}
				else
				{
					newTaskState = TaskState.AwaitingStimulus;
				}

				break;

			case TaskState.AwaitingStimulus:
				if (!stim.AllSoundsReady)
					break;

				if (!string.IsNullOrEmpty(stim.errorReport))
				{
					ConfirmQuit();
					ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Stimulus Error",
						stim.errorReport);
					stim.errorReport = null;
					break;
				}

				if (stim.cachedExceptions.Count > 0)
					break;

				stimulus = stim.GetClips().First();
				newTaskState = TaskState.AwaitingGoSignal;

				break;

			// Entering this state sets readyToGo from autoprogress, so with auto-advance the state
			// passes through on the next frame.
			case TaskState.AwaitingGoSignal:
				if (!readyToGo)
					break;

				newTaskState = TaskState.Stimulus;
				break;

			// A press during playback is possible only when interruptible has enabled the buttons;
			// otherwise wait for the clip to end.
			case TaskState.Stimulus:
				if (taskButtonPressed)
				{
					newTaskState = TaskState.ITI;
					break;
				}

				if (clipPlayer.IsPlaying)
					break;
				newTaskState = TaskState.AwaitingResponse;
				break;

			case TaskState.AwaitingResponse:
				if (taskButtonPressed)
					newTaskState = TaskState.ITI;
				break;

			case TaskState.Menu:
				break;

			default:
				Debug.LogError($"Unexpected TaskState: {taskState}");
				break;
		}

		if (newTaskState != TaskState.MAX)
			HandleTaskTransition();
	}

	#endregion
	#region Task Control

	/// <summary>
	/// Runs the entry actions for newTaskState, then makes it current and resets the pending state
	/// to MAX. Quitting overrides any pending state with Menu.
	/// </summary>
	public void HandleTaskTransition()
	{
		if (quitting) newTaskState = TaskState.Menu;

		switch (newTaskState)
		{
			// Menu returns early after committing. quitting is reset before AbortBattery so a
			// later run does not start out quitting.
			case TaskState.Menu:
				taskState = newTaskState;
				newTaskState = TaskState.MAX;

				if (quitting)
				{
					quitting = false;
					BatteryManager.AbortBattery();
				}
				else
				{
					BatteryManager.AdvanceBatteryStage();
				}

				return;

			// Shows and enables Go and clears readyToGo, so the start waits for a real press.
			case TaskState.AwaitingStartSignal:
				readyToGo = false;
				goButton.gameObject.SetActive(true);
				goButton.interactable = true;
				break;

			// Starts building the next trial's sound at once so it can load during the interval,
			// and refreshes the parameter display after the response was submitted.
			case TaskState.ITI:
				stim.BuildSet(trialSet);
				fStateTimer = Time.time + (float)CRMGridTask.InterTrialInterval;
				if (showParams) parameterDisplay.text = assessment.GetControlledParameterDisplay();
				break;

			// Hides the previous trial's feedback and re-enables Go. With autoprogress the trial
			// continues without a press.
			case TaskState.AwaitingGoSignal:
				feedbackText.gameObject.SetActive(false);
				readyToGo = autoprogress;
				goButton.interactable = true;
				break;

			// Stamps presentationTime for the trial log and clears the response flag before
			// playback starts.
			case TaskState.Stimulus:
				presentationTime = Epoch.Time;
				taskButtonPressed = false;

				if (interruptible)
					SetTaskButtonsInteractable(true);
				clipPlayer.PlayStream(stimulus, false);
				break;

			// Non-interruptible tasks enable responses only here, after playback; interruptible
			// ones already did so in Stimulus.
			case TaskState.AwaitingResponse:

				if (interruptible) break;

				SetTaskButtonsInteractable(true);
				break;

			case TaskState.AwaitingStimulus:
				break;

			default:
				Debug.LogError($"Unexpected TaskState: {newTaskState}");
				break;
		}

		taskState = newTaskState;
		newTaskState = TaskState.MAX;
	}
	#endregion
	#region Button Callbacks
	/// <summary>
	/// Works on assessmentInfo.Clone(). ApplyConfiguration runs before the type check, so labels
	/// are set even when the configuration is rejected. On rejection, stim and algorithm stay unset
	/// and the battery advances once the modal is closed.
	/// </summary>
	public void BeginTask(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
	{
		this.scriptContext = scriptContext;
		assessment = assessmentInfo.Clone();

		// init parameters
		assessment.InitializeParameters(scriptContext);

		//casting to ICRMGridTask
		CRMGridTask = assessment.TaskConfiguration as ICRMGridTask;

		ApplyConfiguration();

		if (CRMGridTask == null)
		{
			ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Unknown Failure",
				"SpatialReleaseGenerator received inappropriate Stimulus type.  Report to developer.",
				_ => BatteryManager.AdvanceBatteryStage());
			return;
		}

		// Requests one sound and takes its spatial-release renderer, which SRButtonPressed uses to
		// verify and describe the target.
		stim = assessment.StimulusCollection.ConstructSound(1);
		spatialReleaseStim = stim.GetSRRenderer();

		// init scripts
		assessment.InitializeScripts(scriptContext);

		//get adaptive task parameters
		algorithm = CRMGridTask.GetAlgorithm();

		//step size
		algorithm.Initialize(.03125);

		//initialize results, setting up assessment results if necessary
		assessment.InitializeAssessment();

		// Trial numbers count from zero for each run.
		trialNum = 0;

		//log task start time
		taskStartTime = Epoch.Time;

		//set up assessment logging
		assessmentName = assessment.Name;
		// Unnamed assessments are named from stimulus titles; for example, titles A and B give
		// "Custom_A_B" before sanitising, with "CustomAssessment" as the fallback.
		if (string.IsNullOrEmpty(assessmentName))
			assessmentName = "Custom_" +
							 string.Join("_", assessment.StimulusCollection.Stimuli
								 .Select(x => x.ItemTitle));

		assessmentName = FilePath.SanitizeForFilename(assessmentName, ' ', "CustomAssessment");

		LogManager.CreateNewAssessmentLogFile(assessmentName, TaskType.CRMGrid, assessment,
			scriptContext.Serialize());

		// Queued rather than applied; the next Update commits it.
		newTaskState = TaskState.AwaitingStartSignal;

		showParams = assessment.TestingFeatures.GetDisplayParameters();

		showFeedback = assessment.TestingFeatures.GetDisplayFeedback();

		parameterDisplay.gameObject.SetActive(showParams);

		if (showParams)
			parameterDisplay.text = assessment.GetControlledParameterDisplay();

		interruptible = CRMGridTask.Interruptible;
		autoprogress = CRMGridTask.AutoAdvance;
		feedbackText.gameObject.SetActive(false);
		// Responses stay disabled until a stimulus is presented.
		SetTaskButtonsInteractable(false);

		// Starts building the first trial; AwaitingStartSignal waits for AllSoundsReady.
		stim.BuildSet(trialSet);
	}

	/// <summary>
	/// Asks for confirmation; only Yes leads to ConfirmQuit.
	/// </summary>
	private void QuitButtonPressed()
	{
		ModalDialog.ShowSimpleModal(ModalDialog.Mode.Choice, "Confirm Quit",
			"Are you sure you want to quit the current battery?",
			response =>
			{
				switch (response)
				{
					case ModalDialog.Response.Yes:
						ConfirmQuit();
						break;
					case ModalDialog.Response.No:
						break;
					default:
						Debug.LogError($"Unexpected ModalDialog.Response: {response}");
						break;
				}
			});
	}

	/// <summary>
	/// Stops both players and raises the flag; the abort itself happens in the next Update.
	/// </summary>
	private void ConfirmQuit()
	{
		clipPlayer.Stop(false);
		ContinuousClipPlayer.Stop();
		quitting = true;
	}

	/// <summary>
	/// With autoprogress the button is hidden after the first press, since later trials start on
	/// their own.
	/// </summary>
	private void GoButtonPressed()
	{
		goButton.interactable = false;
		goButton.gameObject.SetActive(!autoprogress);
		readyToGo = true;
	}

	private void SetTaskButtonsInteractable(bool interactable)
	{
		for (int i = 0; i < blueButtons.buttons.Length; i++)
		{
			blueButtons.buttons[i].interactable = interactable;
			redButtons.buttons[i].interactable = interactable;
			whiteButtons.buttons[i].interactable = interactable;
			greenButtons.buttons[i].interactable = interactable;
		}
	}

	/// <summary>
	/// Order matters: logging comes before SubmitTrialResult, so the logged parameters and metadata
	/// describe the trial as presented. The log records presentationTime and the response time.
	/// </summary>
	private void SRButtonPressed(SelectionColor color, SelectionNumber number)
	{
		bool isCorrect = spatialReleaseStim.VerifyTarget(color, number);

		//log trial
		LogManager.LogSRTrial(trialNum,
			spatialReleaseStim.GetTargetTrackInfo(),
			spatialReleaseStim.GetTargetMaskerAInfo(),
			spatialReleaseStim.GetTargetMaskerBInfo(),
			color, number, isCorrect,
			presentationTime, Epoch.Time,
			assessment.GetLoggedParameters(),
			algorithm.GetTrialMetaData());

		if (showFeedback)
		{
			feedbackText.gameObject.SetActive(true);
			feedbackText.text = isCorrect
				? configurationOptions.FeedbackCorrectText
				: configurationOptions.FeedbackIncorrectText;
		}

		// Stops playback so an interrupting response cuts the stimulus short.
		clipPlayer.Stop(false);

		//give result to algorithm
		algorithm.SubmitTrialResult(isCorrect);

		//advance trial num
		trialNum++;

		//disable selections
		SetTaskButtonsInteractable(false);
		// Raised last; the Stimulus or AwaitingResponse state sees it on the next Update and moves
		// to ITI.
		taskButtonPressed = true;
	}
	#endregion
	#region Misc 
	public override void FocusAcquired()
	{
	}

	/// <summary>
	/// Clears both players, cleans up the assessment and drops the per-run references, so a new
	/// BeginTask is needed before the panel runs again.
	/// </summary>
	public override void FocusLost()
	{
		clipPlayer.Clear();
		ContinuousClipPlayer.Clear();

		assessment.Cleanup();
		stimulus = null;
		stim = null;
		assessment = null;
		algorithm = null;
		CRMGridTask = null;
	}

	#endregion

	#region Configuration Application

	/// <summary>
	/// Copies the configured strings onto the button, display and row-label components through
	/// their localisation helpers.
	/// </summary>
	private void ApplyConfiguration()
	{
		configurationOptions = BatteryManager.GetConfiguration<ConfigurationOptions>();

		quitButton.GetComponent<LocalizedButton>().SetText(configurationOptions.QuitButtonText);
		goButton.GetComponent<LocalizedButton>().SetText(configurationOptions.GoButtonText);
		parameterDisplay.GetComponent<LocalizedText>().SetText(configurationOptions.ParameterDisplayText);

		blueRowLabelText.GetComponent<LocalizedText>().SetText(configurationOptions.BlueRowLabelText);
		redRowLabelText.GetComponent<LocalizedText>().SetText(configurationOptions.RedRowLabelText);
		whiteRowLabelText.GetComponent<LocalizedText>().SetText(configurationOptions.WhiteRowLabelText);
		greenRowLabelText.GetComponent<LocalizedText>().SetText(configurationOptions.GreenRowLabelText);
	}
	#endregion
}
