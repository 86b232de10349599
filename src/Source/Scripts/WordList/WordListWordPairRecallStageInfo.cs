/*
 * Holds the settings of a word-pair recall stage. These are title, playback and recording texts, a
 * pair order name taken from ACTLibrary, a playback silence time (default 500 ms) and a record
 * time (default 5000 ms). The stage is tagged as part of the ACT module.
 */
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Parameters;

namespace ACT.WordList
{
	[PropertyChoiceTitle("ACT: Word Pair Recall", "ACTWordPairRecall"), PropertyChoiceInfo("Recall word pairs in a specific order.")]
	[StringFieldDisplay("StageLabel", "Stage Label", "Word Pair Recall")]
	[StringFieldDisplay("TitleText", "Title Text", "Word Pairs")]
	[StringFieldDisplay("PlaybackText", "Playback Text", "Listen to the word")]
	[StringFieldDisplay("RecordingText", "Recording Text", "Say the word")]
	[StringDropdownDisplay("WordPairOrder", "Word Pair Order", null, false, "GetWordPairOrders", false)]
	[IntFieldDisplay("PlaybackSilenceTime", "Playback Silence Time", 500, 0, 2147483647, "ms")]
	[IntFieldDisplay("RecordTime", "Record Time", 5000, 0, 2147483647, "ms")]
	public class WordListWordPairRecallStageInfo : WordListBaseStageInfo
	{
		[DisplayInputField("TitleText")]
		public string TitleText { get; set; }

		[DisplayInputField("PlaybackText")]
		public string PlaybackText { get; set; }

		[DisplayInputField("RecordingText")]
		public string RecordingText { get; set; }

		/// <summary>
		/// Holds one of the names returned by GetWordPairOrders.
		/// </summary>
		[DisplayInputField("WordPairOrder")]
		public string WordPairOrder { get; set; }

		[DisplayInputField("PlaybackSilenceTime")]
		public int PlaybackSilenceTime { get; set; }

		[DisplayInputField("RecordTime")]
		public int RecordTime { get; set; }

		public override string DisplayStageTypeText => "ACT Word Pair Recall";

		public override void PopulateModuleTypes(ICollection<ModuleType> moduleTypes)
		{
			moduleTypes.Add(ModuleType.ACT);
		}

		/// <summary>
		/// Uses the same source as the training stage's GetWordPairOrders, so both stages offer
		/// identical order names.
		/// </summary>
		public static List<string> GetWordPairOrders()
		{
			return ACTLibrary.GetWordPairOrderNames().ToList();
		}
	}
}
