/*
 * Maps three enums of the burst stimulus to the labels shown in the parameter UI. Each method
 * switches on the value; an unlisted value logs an error to the Unity console and returns an empty
 * string instead of throwing.
 */
using UnityEngine;
using RALNOFEN.Parameters;
using RALNOFEN.Utility;

namespace Stimuli.MultiBurst
{
	public static class MultiBurstExtensions
	{
		/// <summary>
		/// Labels the decoherence pattern that MarkTone uses when shaping a protective zone.
		/// </summary>
		public static string ToDisplayName(this DecoherencePattern pattern)
		{
			switch (pattern)
			{
				case DecoherencePattern.Rectangular:
					return "Rectangular";
				case DecoherencePattern.Diminishing:
					return "Diminishing";
				default:
					Debug.LogError($"Unexpected DecoherencePattern: {pattern}");
					return "";
			}
		}
		public static string ToDisplayName(this ToneDistribution distribution)
		{
			switch (distribution)
			{
				case ToneDistribution.Linear:
					return "Linear";
				case ToneDistribution.Exponential:
					return "Exponential";
				default:
					Debug.LogError($"Unexpected ToneDistribution: {distribution}");
					return "";
			}
		}
		/// <summary>
		/// These labels fill the mirroring dropdown built in MaskerProperties.
		/// </summary>
		public static string ToDisplayName(this IntervalMirroring intervalMirroring) {
			switch(intervalMirroring) {
        case IntervalMirroring.None:
          return "None";
        case IntervalMirroring.TargetExclusion:
          return "Target Exclusion";
				case IntervalMirroring.MaskerSelection:
					return "Masker Selection";
				default:
					Debug.LogError($"Unexpected IntervalMirroring: {intervalMirroring}");
					return "";
			}
		}
	}
}
