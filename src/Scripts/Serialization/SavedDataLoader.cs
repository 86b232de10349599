// Reads the saved assessments and batteries from the data folder as the program starts.
using System;
using UnityEngine;

namespace Serialization
{
	public static class SavedDataLoader
	{
		// Assessments first: battery stages name them. A file that can't be read is reported and the program goes on.
		[RuntimeInitializeOnLoadMethod (RuntimeInitializeLoadType.BeforeSceneLoad)]
		private static void LoadSavedData ()
		{
			foreach (Action load in new Action[] { AssessmentSerialization.DeserializeAll, BatterySerialization.DeserializeAll }) {
				try {
					load ();
				} catch (Exception e) {
					Debug.LogException (e);
				}
			}
		}
	}
}
