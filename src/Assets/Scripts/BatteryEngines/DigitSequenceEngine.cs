// The digit sequence task engine, a spoken sequence of digits typed back on a keypad.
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
using Stimuli.DigitSequence;
using Stimuli.PreBuiltNoise;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs a digit sequence task in which each trial plays a rendered digit sequence and collects
/// digits from a ten-button keypad until as many have been entered as the sequence holds. The
/// renderer checks the entry, the hit or miss goes to a binary outcome algorithm, and trials repeat
/// until it reports done, ending with a hits and misses summary. Button listeners feed the shared
/// entered list behind the acceptingDigits gate, which the RunTask coroutine opens, reads and
/// resets. Instruction and feedback texts come from the stage's ConfigurationOptions, read before
/// the task type is checked.
/// </summary>
public class DigitSequenceEngine : AssessmentTaskEngine
{
	[Header("Task Displays")]
	[SerializeField] private Text instructionsText;
	[SerializeField] private Text responseText;
	[SerializeField] private Text feedbackText;
	[SerializeField] private Text ParameterDisplay;

	[Header("Control Elements")]
	[SerializeField] private Button digit0Button, digit1Button, digit2Button, digit3Button, digit4Button,
		digit5Button, digit6Button, digit7Button, digit8Button, digit9Button;
	[SerializeField] private Button clearButton;
	[SerializeField] private Button quitButton;

	private Button[] digitButtons;

	private ConfigurationOptions configurationOptions;

	private IDigitSequenceTask digitTask;
	private IBinaryOutcomeAlgorithm algorithm;
	private DigitSequenceRenderer digitRenderer;

	/// <summary>
	/// Gate checked by DigitPressed in addition to the buttons' interactable state;
	/// SetKeypadEnabled keeps both in step.
	/// </summary>
	private bool acceptingDigits;
	private int hits;
	private int misses;
	private readonly List<int> entered = new List<int>();

	private void Awake()
	{
		digitButtons = new[] { digit0Button, digit1Button, digit2Button, digit3Button, digit4Button,
			digit5Button, digit6Button, digit7Button, digit8Button, digit9Button };
		for (int i = 0; i < digitButtons.Length; i++)
		{
			// Copied per iteration so each button adds its own digit instead of the loop's final
			// value, 10.
			int digit = i;
			digitButtons[i].onClick.AddListener(() => DigitPressed(digit));
		}
		clearButton.onClick.AddListener(ClearPressed);
		quitButton.onClick.AddListener(QuitButtonPressed);
		quitButton.gameObject.SetActive(false);
	}

	public void BeginTask(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
	{
		CloneAssessment(assessmentInfo, scriptContext);
		digitTask = assessment.TaskConfiguration as IDigitSequenceTask;

		// Runs before the type check, so the instructions are set from the stage configuration
		// even when the task is rejected.
		ApplyConfiguration();

		if (RejectTask(digitTask)) return;

		stim = assessment.StimulusCollection.ConstructSound(1);
		// The digit renderer comes from the constructed sound and later supplies the sequence
		// length, the sequence itself and the check of an entry.
		digitRenderer = stim.GetDigitSequenceRenderer();
		assessment.InitializeScripts(scriptContext);
		algorithm = digitTask.GetAlgorithm();
		algorithm.Initialize(0.0);
		assessment.InitializeAssessment();

		hits = 0;
		misses = 0;
		NameAssessment();

		LogManager.CreateNewAssessmentLogFile(assessmentName, TaskType.DigitSequence, assessment, scriptContext.Serialize());

		showParams = assessment.TestingFeatures.GetDisplayParameters();
		ParameterDisplay.gameObject.SetActive(showParams);
		feedbackText.gameObject.SetActive(false);

		SetKeypadEnabled(false);
		StartCoroutine(RunTask());
	}

	private IEnumerator RunTask()
	{
		for (int trial = 0; !algorithm.IsDone(); trial++)
		{
			// Started before the inter-trial wait so the sequence can be built during it.
			stim.BuildSet(new[] { true });
			yield return new WaitForSeconds((float)digitTask.InterTrialInterval);
			yield return new WaitUntil(() => stim.AllSoundsReady);
			if (StimulusFailed()) yield break;

			if (showParams) ParameterDisplay.text = assessment.GetControlledParameterDisplay();

			entered.Clear();
			responseText.text = "";
			// Read after the set is ready, since this trial's sequence decides how many digits end
			// the entry.
			int length = digitRenderer.GetSequenceLength();

			double presentationTime = Epoch.Time;
			clipPlayer.PlayStream(stim.GetClips().First());

			// An interruptible task takes digits while the sequence still plays
			if (digitTask.Interruptible) SetKeypadEnabled(true);
			// Waits for the sequence to end, or for a first digit, which can only arrive here when
			// the task is interruptible.
			yield return new WaitWhile(() => clipPlayer.IsPlaying && entered.Count == 0);
			SetKeypadEnabled(true);

			// Clear empties the list, so the count can fall and rise again before reaching length;
			// with length 4, the fourth digit ends the wait.
			yield return new WaitUntil(() => entered.Count >= length);
			SetKeypadEnabled(false);
			// Stops the sequence if the digits were finished while it still played.
			clipPlayer.Stop();

			bool correct = digitRenderer.VerifyTarget(entered);
			if (correct) hits++;
			else misses++;

			// The presented and entered sequences are logged as base-ten numbers built by
			// ToNumber.
			LogManager.LogIntervalTrial(trial, ToNumber(digitRenderer.GetSequence()), ToNumber(entered), correct,
				new JsonArray { presentationTime, Epoch.Time }, Epoch.Time, assessment.GetLoggedParameters());
			algorithm.SubmitTrialResult(correct);

			if (digitTask.DisplayFeedback)
			{
				feedbackText.gameObject.SetActive(true);
				feedbackText.text = correct ? configurationOptions.CorrectText : configurationOptions.IncorrectText;
				// Feedback stays up for a fixed one second before the next trial.
				yield return new WaitForSeconds(1f);
				feedbackText.gameObject.SetActive(false);
			}
		}

		FinishAssessment(new JsonObject { ["Hits"] = hits, ["Misses"] = misses });
	}

	private static int ToNumber(IEnumerable<int> digits)
	{
		// Folds the digits left to right, multiplying by ten before each add; 3, 0, 7 gives ((0 ×
		// 10 + 3) × 10 + 0) × 10 + 7 = 307.
		return digits.Aggregate(0, (number, digit) => number * 10 + digit);
	}

	private void SetKeypadEnabled(bool enabled)
	{
		acceptingDigits = enabled;
		foreach (Button button in digitButtons) button.interactable = enabled;
		clearButton.interactable = enabled;
	}

	private void DigitPressed(int digit)
	{
		// Presses while the keypad is off are ignored.
		if (!acceptingDigits) return;
		entered.Add(digit);
		responseText.text = string.Join(" ", entered);
	}

	private void ClearPressed()
	{
		entered.Clear();
		responseText.text = "";
	}

	protected override void ReleaseTask()
	{
		digitRenderer = null;
		algorithm = null;
		digitTask = null;
	}

	private void ApplyConfiguration()
	{
		configurationOptions = BatteryManager.GetConfiguration<ConfigurationOptions>();

		instructionsText.text = configurationOptions.InstructionsText;
	}

	/// <summary>
	/// Stage options read through BatteryManager.GetConfiguration: the instructions and the
	/// feedback texts for correct and incorrect entries. Each StringFieldDisplay pairs a property
	/// name with a label and a text, and each DisplayInputField ties a property to its entry.
	/// </summary>
	[PropertyChoiceTitle("Digit Sequence Options", "DigitSequenceOptions")]
	[StringFieldDisplay(nameof(InstructionsText), "Instructions Text", "Enter the digits in the order you heard them.")]
	[StringFieldDisplay(nameof(CorrectText), "Correct Text", "Correct")]
	[StringFieldDisplay(nameof(IncorrectText), "Incorrect Text", "Incorrect")]
	public class ConfigurationOptions : CommonPropertyGroup, IBatteryStageConfiguration
	{
		public string BatteryStageName => "Digit Sequence";

		[DisplayInputField(nameof(InstructionsText))]
		public string InstructionsText { get; set; }

		[DisplayInputField(nameof(CorrectText))]
		public string CorrectText { get; set; }

		[DisplayInputField(nameof(IncorrectText))]
		public string IncorrectText { get; set; }
	}
}
