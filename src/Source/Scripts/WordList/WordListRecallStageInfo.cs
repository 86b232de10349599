/*
 * Holds the settings of a free-recording stage: title, instructions, a strict time limit (default
 * 90 s) and a delay before the continue button appears (default 30 s). The display attributes
 * bound both times at zero or above.
 */
using System.Collections.Generic;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace ACT.WordList
{
	/// <summary>
	/// Unlike the ACT audio and word-pair stages, this one adds no module type.
	/// </summary>
	[PropertyChoiceTitle("ACT: Recording", "Recording"), PropertyChoiceInfo("Use the default microphone to record whatever the user says.")]
	[StringFieldDisplay("StageLabel", "Stage Label", "Word List Recall")]
	[StringFieldDisplay("TitleText", "Title Text", "Recording")]
	[StringFieldDisplay("InstructionsText", "Instructions", "Say the words")]
	[IntFieldDisplay("RecallTimeLimit", "Strict Time Limit", 90, 0, 2147483647, "s")]
	[IntFieldDisplay("ShowDoneButtonDelay", "Show Continue Button Delay", 30, 0, 2147483647, "s")]
	public class WordListRecallStageInfo : WordListBaseStageInfo
	{
		[DisplayInputField("TitleText")]
		public string TitleText { get; set; }

		[DisplayInputField("InstructionsText")]
		public string InstructionsText { get; set; }

		[DisplayInputField("RecallTimeLimit")]
		public int RecallTimeLimit { get; set; }

		[DisplayInputField("ShowDoneButtonDelay")]
		public int ShowDoneButtonDelay { get; set; }

		public override string DisplayStageTypeText => "Word List Recall";
	}
}
