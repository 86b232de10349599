/*
 * Supplies the fixed words used by word-list stages. There is a ten-word bank with three fixed
 * presentation orders, and four five-word recognition groups that can come out in standard or
 * shuffled arrangements. The order-name methods turn enum values into serialization strings for
 * settings dropdowns. GetWordList and GetRecognitionWordList turn a chosen order into the actual
 * words. The random orders are built with the Shuffled extension each time the method is called.
 */
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Extensions;
using Serialization;

namespace ACT.WordList
{
	public static class WordListPicker
	{
		private static readonly string[] fixedWordBank = new string[]
		{
			"Butter",
			"Arm",
			"Shore",
			"Letter",
			"Queen",
			"Cabin",
			"Pole",
			"Ticket",
			"Grass",
			"Engine"
		};

		/// <summary>
		/// Each row is a permutation of bank indices 0–9, picked by the integer value of
		/// WordOrderType.
		/// </summary>
		private static readonly int[][] fixedWordOrders = new int[][]
		{
			new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 },
			new[] { 7, 5, 0, 2, 9, 1, 4, 3, 6, 8 },
			new[] { 4, 8, 1, 5, 6, 2, 0, 9, 7, 3 },
		};

		/// <summary>
		/// The 20 recognition words include all ten bank words (2, 2, 3 and 3 per group) plus ten
		/// others. IsFixedWord tells the two sets apart.
		/// </summary>
		private static readonly string[][] fixedRecognitionWordGroups = new string[][]
		{
			new[] { "Church", "Coffee", "Butter", "Dollar", "Arm" },
			new[] { "Shore", "Five", "Letter", "Hotel", "Mountain" },
			new[] { "Queen", "Cabin", "Slipper", "Pole", "Village" },
			new[] { "String", "Ticket", "Troops", "Grass", "Engine" }
		};

		public static IEnumerable<string> GetWordOrderList()
		{
			// Yields a name for each WordOrderType starting at Trial1 while its integer value is
			// below 5.
			for (WordOrderType i = WordOrderType.Trial1; (int)i < 5; i++)
			{
				yield return i.ToSerializationString();
			}
		}

		public static IEnumerable<string> GetWordList(WordOrderType wordOrder)
		{
			// Values 0–2 use the fixed rows. Any other value, such as 3 or 4, gets a fresh shuffle
			// of all ten indices.
			int[] wordIndices = ((int)wordOrder < fixedWordOrders.Length)
				? fixedWordOrders[(int)wordOrder]
				: Enumerable.Range(0, fixedWordBank.Length).Shuffled();

			for (int i = 0; i < wordIndices.Length; i++)
			{
				yield return fixedWordBank[wordIndices[i]];
			}
		}

		public static IEnumerable<string> GetRecognitionWordOrderList()
		{
			// Yields a name for each RecognitionWordOrderType from Standard while its integer
			// value is below 6.
			for (RecognitionWordOrderType i = RecognitionWordOrderType.Standard; (int)i < 6; i++)
			{
				yield return i.ToSerializationString();
			}
		}

		public static IEnumerable<string> GetRecognitionWordList(RecognitionWordOrderType wordOrder)
		{
			IEnumerable<string> wordEnumerable = Enumerable.Empty<string>();

			// For RecognitionWordOrderType.RandomWithinGroups, the order within groups is randomized.
			if (wordOrder == RecognitionWordOrderType.RandomWithinGroups)
			{
				foreach (string[] group in fixedRecognitionWordGroups)
				{
					// Group order stays fixed; only the words inside each group are shuffled.
					wordEnumerable = wordEnumerable.Concat(group.Shuffled());
				}
			}
			else
			{
				// For RecognitionWordOrderType.RandomGroupOrder, the order of the groups is randomized.
				// For RecognitionWordOrderType.RandomGroupOrderAndWithinGroups, the order of the groups and order within the groups is randomized.
				// For any other word order, the order of the groups and order within the groups is standard.
				IEnumerable<string[]> groupOrder = (wordOrder == RecognitionWordOrderType.RandomGroupOrder || wordOrder == RecognitionWordOrderType.RandomGroupOrderAndWithinGroups) ? fixedRecognitionWordGroups.Shuffled() : fixedRecognitionWordGroups;

				foreach (string[] group in groupOrder)
				{
					wordEnumerable = wordEnumerable.Concat(wordOrder == RecognitionWordOrderType.RandomGroupOrderAndWithinGroups ? group.Shuffled() : group);
				}

                // Finally, for RecognitionWordOrderType.RandomFull, the entire word order shuffled is required.
                if (wordOrder == RecognitionWordOrderType.RandomFull) { wordEnumerable = wordEnumerable.Shuffled(); }
			}

			// For RandomFull, the groups are first joined in standard order and then the whole
			// sequence of 20 words is shuffled.
			return wordEnumerable;
		}

		public static bool IsFixedWord(string word)
		{
			// Matching ignores case under the invariant culture. Only the ten bank words count,
			// not the other recognition words.
			return fixedWordBank.Contains(word, System.StringComparer.InvariantCultureIgnoreCase);
		}
	}
}
