/*
 * Holds the settings of a stage that shows words one at a time. These are an order name from
 * WordListPicker.GetWordOrderList, 2000 ms of display and 1000 ms of blank per word by default, an
 * optional auto-progress flag, and an editable word list.
 */
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using UnityEngine;

namespace ACT.WordList
{
	[PropertyChoiceTitle("ACT: Word List Show Words", "WordListShowWords"), PropertyChoiceInfo("Show the word list to the user, one word at a time.")]
	[StringFieldDisplay("StageLabel", "Stage Label", "Word List Show Words")]
	[StringDropdownDisplay("WordOrder", "Word Order", null, false, "GetWordOrderStrings", false)]
	[IntFieldDisplay("WordShowTime", "Word Show Time", 2000, 0, 2147483647, "ms")]
	[IntFieldDisplay("WordBlankTime", "Word Blank Time", 1000, 0, 2147483647, "ms")]
	[BoolDisplay("AutoProgress", "Auto Progress", false)]
	public class WordListShowWordsStageInfo : WordListBaseStageInfo
	{
		/// <summary>
		/// Holds one of the strings produced by GetWordOrderStrings.
		/// </summary>
		[DisplayInputField("WordOrder")]
		public string WordOrder { get; set; }

		[DisplayInputField("WordShowTime")]
		public int WordShowTime { get; set; }

		[DisplayInputField("WordBlankTime")]
		public int WordBlankTime { get; set; }

		[DisplayInputField("AutoProgress")]
		public bool AutoProgress { get; set; }

		/// <summary>
		/// Only ShowWordsWordElement can be added, each holding a single word.
		/// </summary>
		[PropertyGroupList("Words", true)]
		[AppendAddition(typeof(ShowWordsWordElement))]
		public List<ShowWordsWordElement> Words { get; set; }

		public override string DisplayStageTypeText => "Word List Show Words";

		public static List<string> GetWordOrderStrings()
		{
			return WordListPicker.GetWordOrderList().ToList();
		}
	}

	[PropertyGroupTitle("Word Element")]
	[PropertyChoiceTitle("Word")]
	public class ShowWordsWordElement : CommonPropertyGroup
	{
		/// <summary>
		/// The word doubles as the item's title in the list editor.
		/// </summary>
		[PropertyGroupItemTitle("ItemTitle")]
		public string Word { get; set; }
	}
}
