// The reading speed task engine, a story shown a sentence at a time and timed per sentence.
using System.Collections;
using System.Linq;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using Stimuli;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a story one sentence at a time. Each sentence waits for Next and is logged, then the panel
/// advances the battery once every sentence is done.
/// </summary>
public class ReadingSpeedTaskEngine : ModePanel
{
	[Header("Task Displays")]
	[SerializeField] private Text storyText;

	[Header("Control Elements")]
	[SerializeField] private Button nextButton;
	[SerializeField] private Text nextButtonText;
	[SerializeField] private Button quitButton;

	private ConfigurationOptions configurationOptions;

	private ReadingSpeedTaskLog eventLog;
	/// <summary>
	/// Set by the Next button and cleared before each sentence, so a press made during the delay
	/// does not skip the next one.
	/// </summary>
	private bool nextPressed;

	/// <summary>
	/// A line break also ends a sentence.
	/// </summary>
	private static readonly char[] SentenceEnds = { '.', '!', '?', '\n' };

	private void Awake()
	{
		nextButton.onClick.AddListener(() => nextPressed = true);
		quitButton.onClick.AddListener(QuitButtonPressed);
		quitButton.gameObject.SetActive(false);
	}

	public void BeginTask(ReadingSpeedStageInfo stageInfo, GlobalRuntimeContext scriptContext)
	{
		stageInfo.InitializeParameters(scriptContext);
		ApplyConfiguration();

		eventLog = new ReadingSpeedTaskLog();
		eventLog.LogStart(stageInfo.Serialize());

		StartCoroutine(RunTask(stageInfo));
	}

	private IEnumerator RunTask(ReadingSpeedStageInfo stageInfo)
	{
		// Split after each sentence end, keeping its punctuation
		string story = stageInfo.Story ?? "";
		var sentences = new System.Collections.Generic.List<string>();
		int start = 0;
		// "Hi. Bye!" splits at index 2 into "Hi.", then at index 7 into "Bye!" after trimming; the
		// empty tail is filtered out. Each dot of "Wait..." ends its own piece, giving "Wait.",
		// "." and ".".
		for (int i = 0; i < story.Length; i++)
		{
			if (SentenceEnds.Contains(story[i]))
			{
				sentences.Add(story.Substring(start, i + 1 - start).Trim());
				start = i + 1;
			}
		}
		// Keeps any text after the last sentence end.
		sentences.Add(story.Substring(start).Trim());

		// An empty or null story shows nothing and ends the stage at once.
		foreach (string sentence in sentences.Where(s => s.Length > 0))
		{
			storyText.text = sentence;
			nextPressed = false;
			nextButton.interactable = true;
			yield return new WaitUntil(() => nextPressed);
			nextButton.interactable = false;

			eventLog.LogTrial(sentence);

			// The text is fully off for the delay before the next sentence
			storyText.text = "";
			// Delay is in milliseconds, so 500 waits 0.5 s.
			yield return new WaitForSeconds(stageInfo.Delay / 1000f);
		}

		EndTask();
		BatteryManager.AdvanceBatteryStage();
	}

	private void EndTask()
	{
		// The null check lets completion, quit and focus loss all call this, while the log is
		// ended and closed only once.
		if (eventLog != null)
		{
			eventLog.LogEnd();
			eventLog.CloseFile();
			eventLog = null;
		}
	}

	private void QuitButtonPressed()
	{
		ModalDialog.ShowSimpleModal(ModalDialog.Mode.OKCancel, "Confirm Quit", "Are you sure you want to quit the current battery?",
			response =>
			{
				if (response == ModalDialog.Response.OK)
				{
					// Stopping the loop first keeps it from writing to a closed log or advancing
					// the battery after the abort.
					StopAllCoroutines();
					EndTask();
					BatteryManager.AbortBattery();
				}
			});
	}

	public override void FocusAcquired() { }

	/// <summary>
	/// Losing focus closes the log without advancing the battery.
	/// </summary>
	public override void FocusLost()
	{
		StopAllCoroutines();
		EndTask();
	}

	private void ApplyConfiguration()
	{
		configurationOptions = BatteryManager.GetConfiguration<ConfigurationOptions>();

		nextButtonText.text = configurationOptions.NextButtonText;
	}

	/// <summary>
	/// The Next button label, defaulting to Next.
	/// </summary>
	[PropertyChoiceTitle("Reading Speed Options", "ReadingSpeedOptions")]
	[StringFieldDisplay(nameof(NextButtonText), "Next Button Text", "Next")]
	public class ConfigurationOptions : CommonPropertyGroup, IBatteryStageConfiguration
	{
		public string BatteryStageName => "Reading Speed";

		[DisplayInputField(nameof(NextButtonText))]
		public string NextButtonText { get; set; }
	}
}
