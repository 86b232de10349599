/*
 * Maps the CRM enums Callsign, SelectionColor, SelectionNumber and Talker, plus TalkerLanguage, to
 * display text, two-digit file-name parts, talker folder names and integers, and draws random
 * values with exclusions. In each of the four CRM enums MAX means none: its display text is "None"
 * and GetRandomElement returns it for an empty list. Unexpected values log an error and yield an
 * empty string. ToFilename and ToAssetName have to match the downloaded folder layout, since
 * SpatialReleaseLibrary builds wav paths from them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

namespace Stimuli.SpatialRelease
{
	public static class SpatialReleaseEnumExtensions
	{
		/// <summary>
		/// Spanish uses its own word for each callsign slot, so the text depends on the language;
		/// MAX gives "None" in both.
		/// </summary>
		public static string ToCleanString(this Callsign callsign, TalkerLanguage language = TalkerLanguage.English)
		{
			switch (callsign)
			{
				case Callsign.Charlie:
				{
					return language == TalkerLanguage.Spanish ? "Carlos" : "Charlie";
				}
				case Callsign.Ringo:
				{
					return language == TalkerLanguage.Spanish ? "Bravo" : "Ringo";
				}
				case Callsign.Laker:
				{
					return language == TalkerLanguage.Spanish ? "Delta" : "Laker";
				}
				case Callsign.Hopper:
				{
					return language == TalkerLanguage.Spanish ? "Lima" : "Hopper";
				}
				case Callsign.Arrow:
				{
					return language == TalkerLanguage.Spanish ? "Flecha" : "Arrow";
				}
				case Callsign.Tiger:
				{
					return language == TalkerLanguage.Spanish ? "Tigre" : "Tiger";
				}
				case Callsign.Eagle:
				{
					return language == TalkerLanguage.Spanish ? "Sierra" : "Eagle";
				}
				case Callsign.Baron:
				{
					return language == TalkerLanguage.Spanish ? "Tango" : "Baron";
				}
				case Callsign.MAX:
				{
					return language == TalkerLanguage.Spanish ? "None" : "None";
				}
				default:
				{
					Debug.LogError($"Unexpected Callsign: {callsign}");
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// Two-digit code in callsign order, Charlie "00" to Baron "07", used as the first two
		/// characters of a clip file name.
		/// </summary>
		public static string ToFilename(this Callsign callsign)
		{
			switch (callsign)
			{
				case Callsign.Charlie:
				{
					return "00";
				}
				case Callsign.Ringo:
				{
					return "01";
				}
				case Callsign.Laker:
				{
					return "02";
				}
				case Callsign.Hopper:
				{
					return "03";
				}
				case Callsign.Arrow:
				{
					return "04";
				}
				case Callsign.Tiger:
				{
					return "05";
				}
				case Callsign.Eagle:
				{
					return "06";
				}
				case Callsign.Baron:
				{
					return "07";
				}
				case Callsign.MAX:
				{
					return "";
				}
				default:
				{
					Debug.LogError($"Unexpected Callsign: {callsign}");
					return "";
				}
			}
		}

		/// <summary>
		/// Draws uniformly from [0, maxValue) while skipping up to two excluded values; passing
		/// maxValue as an exclusion removes nothing. The range shrinks by one for each real
		/// exclusion, then each draw at or past an exclusion is shifted up. Example: maxValue 8
		/// with excludes 5 and 2 swaps them to 2 and 5, draws from [0, 6), and maps 0 1 2 3 4 5 to
		/// 0 1 3 4 6 7.
		/// </summary>
		private static int GenerateNewValue(Random random, int exclude1, int exclude2, int maxValue)
		{
			// Sorting so that exclude1 is the lower value lets the two shifts below skip both
			// values in one pass.
			if (exclude2 < exclude1)
			{
				var temp = exclude1;
				exclude1 = exclude2;
				exclude2 = temp;
			}
			else if (exclude2 != maxValue && exclude1 == exclude2)
			{
				// In this case exclude2 is either greater than maxValue, or it is equal to exclude1. We want to catch the latter, but not the former
				exclude2 = maxValue;
			}
			// If they exclude values do NOT equal the max value, we actually have one few possible output the highest exclude value
			// If they do, no need to worry
			if (exclude2 < maxValue)
			{
				maxValue--;
			}
			// If exclude1 is now pointing to MAX (since we do not want it to actually BE max), we only want to consider exclude2. Otherwise, exclude both
			if (exclude1 < maxValue)
			{
				maxValue--;
			}

			// Example of a duplicate: excludes 3 and 3 become 3 and 8 with maxValue 8, so only one
			// slot is removed and the draw uses [0, 7).
			var output = random.Next(0, maxValue);

			// The lower exclusion is checked first so that a value pushed onto the higher one
			// moves once more, e.g. draw 4 with excludes 2 and 5 becomes 5 and then 6.
			if (exclude1 <= output) { output++; }
			if (exclude2 <= output) { output++; }

			return output;
		}

		/// <summary>
		/// Both exclusions default to MAX, which removes nothing, so a plain call draws from every
		/// value below MAX.
		/// </summary>
		public static Callsign NewRandomValue(this Callsign callsign, Random random, Callsign exclude1 = Callsign.MAX, Callsign exclude2 = Callsign.MAX)
		{
			return (Callsign)GenerateNewValue(random, (int)exclude1, (int)exclude2, (int)Callsign.MAX);
		}

		public static int ToInt(this Callsign callsign)
		{
			return (int)callsign;
		}

		public static string ToCleanString(this SelectionColor color)
		{
			switch (color)
			{
				case SelectionColor.Blue:
				{
					return "Blue";
				}
				case SelectionColor.Red:
				{
					return "Red";
				}
				case SelectionColor.White:
				{
					return "White";
				}
				case SelectionColor.Green:
				{
					return "Green";
				}
				case SelectionColor.MAX:
				{
					return "None";
				}
				default:
				{
					Debug.LogError($"Unexpected SelectionColor: {color}");
					return "";
				}
			}
		}

		/// <summary>
		/// Color code in order Blue "00" to Green "03", used as the middle two characters of a clip
		/// file name.
		/// </summary>
		public static string ToFilename(this SelectionColor color)
		{
			switch (color)
			{
				case SelectionColor.Blue:
				{
					return "00";
				}
				case SelectionColor.Red:
				{
					return "01";
				}
				case SelectionColor.White:
				{
					return "02";
				}
				case SelectionColor.Green:
				{
					return "03";
				}
				case SelectionColor.MAX:
				{
					return "";
				}
				default:
				{
					Debug.LogError($"Unexpected SelectionColor: {color}");
					return "";
				}
			}
		}

		public static int ToInt(this SelectionColor color)
		{
			return (int)color;
		}

		public static SelectionColor NewRandomValue(this SelectionColor color, Random random, SelectionColor exclude1 = SelectionColor.MAX, SelectionColor exclude2 = SelectionColor.MAX)
		{
			return (SelectionColor)GenerateNewValue(random, (int)exclude1, (int)exclude2, (int)SelectionColor.MAX);
		}

		public static string ToCleanString(this SelectionNumber number)
		{
			switch (number)
			{
				case SelectionNumber._1:
				{
					return "One";
				}
				case SelectionNumber._2:
				{
					return "Two";
				}
				case SelectionNumber._3:
				{
					return "Three";
				}
				case SelectionNumber._4:
				{
					return "Four";
				}
				case SelectionNumber._5:
				{
					return "Five";
				}
				case SelectionNumber._6:
				{
					return "Six";
				}
				case SelectionNumber._7:
				{
					return "Seven";
				}
				case SelectionNumber._8:
				{
					return "Eight";
				}
				case SelectionNumber.MAX:
				{
					return "None";
				}
				default:
				{
					Debug.LogError($"Unexpected SelectionNumber: {number}");
					return "";
				}
			}
		}

		/// <summary>
		/// Number code sits just before ".wav" and is one below the spoken number, e.g. _5 gives
		/// "04".
		/// </summary>
		public static string ToFilename(this SelectionNumber number)
		{
			switch (number)
			{
				case SelectionNumber._1:
				{
					return "00";
				}
				case SelectionNumber._2:
				{
					return "01";
				}
				case SelectionNumber._3:
				{
					return "02";
				}
				case SelectionNumber._4:
				{
					return "03";
				}
				case SelectionNumber._5:
				{
					return "04";
				}
				case SelectionNumber._6:
				{
					return "05";
				}
				case SelectionNumber._7:
				{
					return "06";
				}
				case SelectionNumber._8:
				{
					return "07";
				}
				case SelectionNumber.MAX:
				{
					return "";
				}
				default:
				{
					Debug.LogError($"Unexpected SelectionNumber: {number}");
					return "";
				}
			}
		}

		public static int ToInt(this SelectionNumber number)
		{
			// Adds one to the underlying value, unlike the other ToInt overloads, which return it
			// unchanged.
			return 1 + (int)number;
		}

		public static SelectionNumber NewRandomValue(this SelectionNumber number, Random random, SelectionNumber exclude1 = SelectionNumber.MAX, SelectionNumber exclude2 = SelectionNumber.MAX)
		{
			return (SelectionNumber)GenerateNewValue(random, (int)exclude1, (int)exclude2, (int)SelectionNumber.MAX);
		}

		public static string ToCleanString(this Talker talker)
		{
			switch (talker)
			{
				case Talker._0:
				{
					return "Talker 0 (Male)";
				}
				case Talker._1:
				{
					return "Talker 1 (Male)";
				}
				case Talker._2:
				{
					return "Talker 2 (Male)";
				}
				case Talker._3:
				{
					return "Talker 3 (Male)";
				}
				case Talker._4:
				{
					return "Talker 4 (Female)";
				}
				case Talker._5:
				{
					return "Talker 5 (Female)";
				}
				case Talker._6:
				{
					return "Talker 6 (Female)";
				}
				case Talker._7:
				{
					return "Talker 7 (Female)";
				}
				case Talker.MAX:
				{
					return "None";
				}
				default:
				{
					Debug.LogError($"Unexpected Talker: {talker}");
					return "";
				}
			}
		}

		/// <summary>
		/// The folder name is "Talker", then the language code, then the talker digit, e.g. Spanish
		/// _3 gives "TalkerSP3"; MAX gives "None" rather than an empty string.
		/// </summary>
		public static string ToAssetName(this Talker talker, TalkerLanguage language)
		{
			var languageCode = ToLanguageCode(language);
			switch (talker)
			{
				case Talker._0:
				{
					return $"Talker{languageCode}0";
				}
				case Talker._1:
				{
					return $"Talker{languageCode}1";
				}
				case Talker._2:
				{
					return $"Talker{languageCode}2";
				}
				case Talker._3:
				{
					return $"Talker{languageCode}3";
				}
				case Talker._4:
				{
					return $"Talker{languageCode}4";
				}
				case Talker._5:
				{
					return $"Talker{languageCode}5";
				}
				case Talker._6:
				{
					return $"Talker{languageCode}6";
				}
				case Talker._7:
				{
					return $"Talker{languageCode}7";
				}
				case Talker.MAX:
				{
					return "None";
				}
				default:
				{
					Debug.LogError($"Unexpected Talker: {talker}");
					return "";
				}
			}
		}

		/// <summary>
		/// Two-digit talker code in talker order; MAX gives an empty string.
		/// </summary>
		public static string ToLogName(this Talker talker)
		{
			switch (talker)
			{
				case Talker._0:
				{
					return "00";
				}
				case Talker._1:
				{
					return "01";
				}
				case Talker._2:
				{
					return "02";
				}
				case Talker._3:
				{
					return "03";
				}
				case Talker._4:
				{
					return "04";
				}
				case Talker._5:
				{
					return "05";
				}
				case Talker._6:
				{
					return "06";
				}
				case Talker._7:
				{
					return "07";
				}
				case Talker.MAX:
				{
					return "";
				}
				default:
				{
					Debug.LogError($"Unexpected Talker: {talker}");
					return "";
				}
			}
		}

		public static string ToLanguageCode(this TalkerLanguage language)
		{
			// Spanish adds "SP" to asset names while English adds nothing; any other value logs an
			// error and is named like English.
			switch (language)
			{
				case TalkerLanguage.English:
				{
					return string.Empty;
				}
				case TalkerLanguage.Spanish:
				{
					return "SP";
				}
				default:
				{
					Debug.LogError($"Unexpected Language: {language}");
					return string.Empty;
				}
			}
		}

		public static string ToDisplayName(this TalkerLanguage language)
		{
			switch (language)
			{
				case TalkerLanguage.English:
				{
					return "English";
				}
				case TalkerLanguage.Spanish:
				{
					return "Spanish";
				}
				default:
				{
					Debug.LogError($"Unexpected Language: {language}");
					return string.Empty;
				}
			}
		}

		public static int ToInt(this Talker talker)
		{
			return (int)talker;
		}

		public static Talker NewRandomValue(this Talker number, Random random, Talker exclude1 = Talker.MAX, Talker exclude2 = Talker.MAX)
		{
			return (Talker)GenerateNewValue(random, (int)exclude1, (int)exclude2, (int)Talker.MAX);
		}

		/// <summary>
		/// Returns MAX for an empty list instead of throwing, which the masker talker selections
		/// read as no pick; otherwise each index is equally likely.
		/// </summary>
		public static Talker GetRandomElement(this List<Talker> list, Random randomizer)
		{
			if (list.Count == 0)
			{
				return Talker.MAX;
			}
			var randomIndex = randomizer.Next(0, list.Count);
			return list[randomIndex];
		}

		/// <summary>
		/// Same contract for callsigns, returning Callsign.MAX for an empty list.
		/// </summary>
		public static Callsign GetRandomElement(this List<Callsign> list, Random randomizer)
		{
			if (list.Count == 0)
			{
				return Callsign.MAX;
			}
			var randomIndex = randomizer.Next(0, list.Count);
			return list[randomIndex];
		}

		public static SelectionNumber GetRandomElement(this List<SelectionNumber> list, Random randomizer)
		{
			if (list.Count == 0)
			{
				return SelectionNumber.MAX;
			}
			var randomIndex = randomizer.Next(0, list.Count);
			return list[randomIndex];
		}

		public static SelectionColor GetRandomElement(this List<SelectionColor> list, Random randomizer)
		{
			if (list.Count == 0)
			{
				return SelectionColor.MAX;
			}
			var randomIndex = randomizer.Next(0, list.Count);
			return list[randomIndex];
		}
	}
}
