/*
 * Holds the settings of a word-pair training stage: title and playback texts, a pause between
 * words (default 1000 ms), a pause between pairs (default 2000 ms), and a pair order name from
 * ACTLibrary.
 */
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Parameters;

namespace ACT.WordList
{
	[PropertyChoiceTitle("ACT: Word Pair Training", "ACTWordPairTraining"), PropertyChoiceInfo("Train word pairs in a specific order.")]
	[StringFieldDisplay("StageLabel", "Stage Label", "Word Pair Training")]
	[StringFieldDisplay("TitleText", "Title Text", "Word Pairs")]
	[StringFieldDisplay("PlaybackText", "Playback Text", "Listen to Word Pairs")]
	[IntFieldDisplay("TimeBetweenWordsMS", "Time Between Words", 1000, int.MinValue, int.MaxValue, "ms")]
	[IntFieldDisplay("TimeBetweenPairsMS", "Time Between Pairs", 2000, int.MinValue, int.MaxValue, "ms")]
	[StringDropdownDisplay("WordPairOrder", "Word Pair Order", null, false, "GetWordPairOrders", false)]
	public class WordListWordPairStageInfo : WordListBaseStageInfo
	{
		[DisplayInputField("TitleText")]
		public string TitleText { get; set; }

		[DisplayInputField("PlaybackText")]
		public string PlaybackText { get; set; }

		[DisplayInputField("TimeBetweenWordsMS")]
		public int TimeBetweenWordsMS { get; set; }

		[DisplayInputField("TimeBetweenPairsMS")]
		public int TimeBetweenPairsMS { get; set; }

		[DisplayInputField("WordPairOrder")]
		public string WordPairOrder { get; set; }

		public override string DisplayStageTypeText => "ACT Word Pair Training";

		/// <summary>
		/// Tags the stage as part of the ACT module, like the recall stage.
		/// </summary>
		public override void PopulateModuleTypes(ICollection<ModuleType> moduleTypes)
		{
			moduleTypes.Add(ModuleType.ACT);
		}

		/// <summary>
		/// Same list as the recall stage, so training and recall can be given matching orders.
		/// </summary>
		public static List<string> GetWordPairOrders()
		{
			return ACTLibrary.GetWordPairOrderNames().ToList();
		}
	}
}
