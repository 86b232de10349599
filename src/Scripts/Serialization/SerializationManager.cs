/*
 * Converts three enums to and from fixed strings for serialization. Each ToSerializationString
 * switch gives the written form. Initialize builds reverse lookup dictionaries by walking each
 * enum from 0 to its last listed member and keying each value by that string, and the Parse
 * methods look strings up there. Initialize must run before any Parse call, or the dictionaries
 * are empty and every parse throws; calls after the first return at once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ACT;
using WordList = ACT.WordList;

namespace Serialization
{
	public static class SerializationManager
	{
		static bool initialized = false;
		static readonly Dictionary<string, Study.SessionElementType> sessionElementTypeDeserializerDict = new Dictionary<string, Study.SessionElementType> ();
		static readonly Dictionary<string, WordList.WordOrderType> wordOrderTypeDeserializerDict = new Dictionary<string, WordList.WordOrderType> ();
		static readonly Dictionary<string, WordList.RecognitionWordOrderType> recognitionWordOrderTypeDeserializerDict = new Dictionary<string, WordList.RecognitionWordOrderType> ();

		public static void Initialize ()
		{
			if (initialized)
				return;
			initialized = true;

			// Parse each of the options, as specified in the enum
			for (Study.SessionElementType i = 0; i <= Study.SessionElementType.ScriptedEnd; i++) {
				sessionElementTypeDeserializerDict [i.ToSerializationString ()] = i;
			}
			for (WordList.WordOrderType i = 0; i <= WordList.WordOrderType.Custom; i++) {
				wordOrderTypeDeserializerDict [i.ToSerializationString ()] = i;
			}
			for (WordList.RecognitionWordOrderType i = 0; i <= WordList.RecognitionWordOrderType.Custom; i++) {
				recognitionWordOrderTypeDeserializerDict [i.ToSerializationString ()] = i;
			}
		}


		public static string ToSerializationString (this Study.SessionElementType type)
		{
			switch (type) {
			case Study.SessionElementType.Battery:
				return "Battery";
			case Study.SessionElementType.Message:
				return "Message";
			case Study.SessionElementType.Script:
				return "Script";
			case Study.SessionElementType.End:
				return "End";
			case Study.SessionElementType.ScriptedEnd:
				return "ScriptedEnd";
			}

			// Unlisted values log an error and return an empty string instead of throwing.
			Debug.LogError (string.Format ("Unknown SessionElementType: {0}", type));
			return "";
		}

		public static string ToSerializationString (this WordList.WordOrderType type)
		{
			switch (type) {
			case WordList.WordOrderType.Trial1:
				// Written forms contain spaces, so Trial1 is stored as "Trial 1", and parse input
				// must match exactly, spaces and case included.
				return "Trial 1";
			case WordList.WordOrderType.Trial2:
				return "Trial 2";
			case WordList.WordOrderType.Trial3:
				return "Trial 3";
			case WordList.WordOrderType.Random:
				return "Random";
			case WordList.WordOrderType.Custom:
				return "Custom";
			}

			Debug.LogError (string.Format ("Unknown WordOrderType: {0}", type));
			return "";
		}

		public static string ToSerializationString (this WordList.RecognitionWordOrderType type)
		{
			switch (type) {
			case WordList.RecognitionWordOrderType.Standard:
				return "Standard";
			case WordList.RecognitionWordOrderType.RandomWithinGroups:
				return "Random Within Groups";
			case WordList.RecognitionWordOrderType.RandomGroupOrder:
				return "Random Group Order";
			case WordList.RecognitionWordOrderType.RandomGroupOrderAndWithinGroups:
				return "Random Group Order and Within Groups";
			case WordList.RecognitionWordOrderType.RandomFull:
				// RandomFull is written as "Fully Random", not as its member name.
				return "Fully Random";
			case WordList.RecognitionWordOrderType.Custom:
				return "Custom";
			}

			Debug.LogError (string.Format ("Unknown RecognitionWordOrderType: {0}", type));
			return "";
		}
	
		static T ReadValue<T> (Dictionary<string, T> dict, string value)
		{
		
			// On a miss it lists every valid string, each on its own tab-indented line, in the
			// ParsingException detail; for example, "Trial1" fails and the detail lists "Trial 1"
			// through "Custom".
			if (dict.ContainsKey (value))
				return dict [value];
			else {
				string allPossibleValues = "";
			
				foreach (var key in dict.Keys)
					allPossibleValues += "\n\t" + key;
			
				throw new ParsingException ("Failed to parse " + typeof(T).Name + " string: \"" +
				value + "\"", string.Format ("Valid Values: {0}", allPossibleValues));
			}
		}

		public static Study.SessionElementType ParseSessionElementType (string value)
		{
			return ReadValue (sessionElementTypeDeserializerDict, value);
		}

		public static WordList.WordOrderType ParseWordOrderType (string value)
		{
			return ReadValue (wordOrderTypeDeserializerDict, value);
		}

		public static WordList.RecognitionWordOrderType ParseRecognitionWordOrderType (string value)
		{
			return ReadValue (recognitionWordOrderTypeDeserializerDict, value);
		}
	}
}
