/*
 * Holds the settings of a recognition stage. These are a word order name, chosen from
 * WordListPicker's recognition order names, and an editable list of words. Each word is either a
 * correct or an incorrect element.
 */
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Parameters;

namespace ACT.WordList
{
	[PropertyChoiceTitle("ACT: Word List Recognition", "WordListRecognition"), PropertyChoiceInfo("Show words to the user and ask if they were in the original set of words.")]
	[StringFieldDisplay("StageLabel", "Stage Label", "Word List Recognition")]
	[StringDropdownDisplay("WordOrder", "Word Order", null, false, "GetWordOrderStrings", false)]
	public class WordListRecognitionStageInfo : WordListBaseStageInfo
	{
		/// <summary>
		/// Stored as the serialization string listed by GetWordOrderStrings, not as the enum value.
		/// </summary>
		[DisplayInputField("WordOrder")]
		public string WordOrder { get; set; }

		/// <summary>
		/// The editor lets either element type be added, so the list can mix correct and incorrect
		/// words.
		/// </summary>
		[PropertyGroupList("Words", true)]
		[AppendAddition(typeof(RecognitionCorrectWordElement), typeof(RecognitionIncorrectWordElement))]
		public List<RecognitionWordElement> Words { get; set; }

		public override string DisplayStageTypeText => "Word List Recognition";

		public static List<string> GetWordOrderStrings()
		{
			return WordListPicker.GetRecognitionWordOrderList().ToList();
		}

		/// <summary>
		/// IsCorrect comes from the concrete subclass rather than from a stored flag: true for
		/// correct elements, false for incorrect ones.
		/// </summary>
		public abstract class RecognitionWordElement : CommonPropertyGroup
		{
			public abstract string Word { get; set; }

			public abstract bool IsCorrect { get; }
		}

		[PropertyGroupTitle("Correct Word Element")]
		[PropertyChoiceTitle("Correct Word")]
		public class RecognitionCorrectWordElement : RecognitionWordElement
		{
			[PropertyGroupItemTitle("ItemTitle")]
			public override string Word { get; set; }

			public override bool IsCorrect => true;
		}

		[PropertyGroupTitle("Incorrect Word Element")]
		[PropertyChoiceTitle("Incorrect Word")]
		public class RecognitionIncorrectWordElement : RecognitionWordElement
		{
			[PropertyGroupItemTitle("ItemTitle")]
			public override string Word { get; set; }

			public override bool IsCorrect => false;
		}
	}
}
