/*
 * Offers the two target composers the stimulus can choose from, plus the placement routines behind
 * them. Each composer forwards ComposeTargets to an extension method. That method picks a shared
 * start chord so the longest target fits, staggers shorter targets inside that window, and calls
 * MarkTone to write each target and its protective zone into the renderer's grid. The
 * fixed-frequency path marks cells with TONE_INDEX plus the target's index and returns matching
 * carrier tones. The random path marks chosen columns with TONE_RENDER_TARGET and returns an empty
 * list. Randomness comes from a generator getter assigned through IRandomizer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using RALNOFEN.Audio;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
	
	[PropertyChoiceTitle("Target Frequency", "", ChoiceRenderingModifier.None)]
	[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq023")]
	[DoubleFieldDisplay("Value", "Target Tone Frequency", 1000, 1, 100000, "Hz")]
	[DoubleFieldDisplay("LowerBound", "Target Tone Frequency Lower Bound", 900, 1, 100000, "Hz")]
	[DoubleFieldDisplay("UpperBound", "Target Tone Frequency Upper Bound", 1111, 1, 100000, "Hz")]
	[DoubleFieldDisplay("CentralValue", "Target Tone Frequency Central Value", 1000, 1, 100000, "Hz")]
	[DoubleFieldDisplay("RovingRadius", "Target Tone Frequency Roving Radius", 100, 0, 100000, "Hz")]
	[DoubleFieldDisplay("RovingRadialFactor", "Target Tone Frequency Roving Radial Factor", 2, 1, 100000, "")]
	public class FixedFrequencyTargetComposer : StimulusPropertyGroup, IFixedTargetToneComposition, IRandomizer
	{
		[AppendSelection(
				typeof(FixedSimpleValueBehavior<double>),
				typeof(RovingSimpleDoubleValueBehavior)
			)]
		public ISimpleValueBehavior<double> TargetFrequencyBehavior { get; set; }

		// IFixedTargetToneComposition interface
		double IFixedTargetToneComposition.GetTargetFrequency(int index) {
			// Every index gets the behavior's current value; with a target count of 1, only index
			// 0 is asked.
			return TargetFrequencyBehavior.GetValue();
		}

		// IFixedTargetToneComposition interface
		int IFixedTargetToneComposition.GetTargetToneCount() {
			return 1;
		}

		// IFixedTargetToneComposition interface
		System.Random IFixedTargetToneComposition.Randomizer => Randomizer;

		// ITargetComposition interface
		List<ComplexCarrierTone> ITargetComposition.ComposeTargets(ITargetToneCoherence targetToneCoherence, ITargetProtectiveDecoherence targetProtectiveDecoherence,
	                                                              IToneComposition toneComposer, int[,] toneMask)
		{
			// The tone composition is passed on so the frequency can be mapped to its closest
			// column.
			return this.GenerateTargetTones(targetToneCoherence, targetProtectiveDecoherence, toneComposer, toneMask);
		}

		/// <summary>
		/// Invokes the getter on every read, so AssignRandomizer must run first; reading before
		/// that invokes a null delegate and throws.
		/// </summary>
		protected System.Random Randomizer => randomizerGetter.Invoke(); 
		void IRandomizer.AssignRandomizer(Func<System.Random> randomizerGetter) {
			this.randomizerGetter = randomizerGetter;
		}
		private Func<System.Random> randomizerGetter;
	}

	[PropertyChoiceTitle("Target Chord", "", ChoiceRenderingModifier.None)]
	[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 0, "GenFreq0123")]
	[IntFieldDisplay("Value", "Target Tone Count", 8, 1, 10000, "tones")]
	[IntFieldDisplay("LowerBound", "Tone Count Lower Bound", 6, 1, 10000, "tones")]
	[IntFieldDisplay("UpperBound", "Tone Count Upper Bound", 10, 1, 10000, "tones")]
	[IntFieldDisplay("CentralValue", "Tone Count Central Value", 8, 1, 10000, "tones")]
	[IntFieldDisplay("RovingRadius", "Tone Count Roving Radius", 2, 0, 10000, "tones")]
	public class FlatChordTargetComposer : StimulusPropertyGroup, IRandomTargetTonesComposition, IRandomizer
	{
		// IRandomTargetTonesComposer interface
		System.Random IRandomTargetTonesComposition.Randomizer => Randomizer;
		
		[AppendSelection(
				typeof(FixedSimpleValueBehavior<int>),
				typeof(RovingIntValueBehavior)
			)]
		public ISimpleValueBehavior<int> TargetCountBehavior { get; set; }

		// IRandomTargetTonesComposer interface
		int IRandomTargetTonesComposition.GetTargetToneCount() {
			return TargetCountBehavior.GetValue();
		}

		// ITargetComposition interface
		List<ComplexCarrierTone> ITargetComposition.ComposeTargets(ITargetToneCoherence targetToneCoherence, ITargetProtectiveDecoherence targetProtectiveDecoherence,
	                                                              IToneComposition toneComposer, int[,] toneMask)
		{
			// The tone composition is not passed on, since these targets use existing columns.
			return this.GenerateTargetTones(targetToneCoherence, targetProtectiveDecoherence, toneMask);
		}

		/// <summary>
		/// Same getter arrangement as in FixedFrequencyTargetComposer.
		/// </summary>
		protected System.Random Randomizer => randomizerGetter.Invoke(); 
		void IRandomizer.AssignRandomizer(Func<System.Random> randomizerGetter) {
			this.randomizerGetter = randomizerGetter;
		}
		private Func<System.Random> randomizerGetter;
	}

	public static class FixedTargetToneComposition
	{
		/// <summary>
		/// Returns one unit-magnitude carrier tone per target, in target order. That order must
		/// match the TONE_INDEX+i markers, since the renderer reads list entry value minus 4.
		/// </summary>
		public static List<ComplexCarrierTone> GenerateTargetTones(this IFixedTargetToneComposition targetComposer, ITargetToneCoherence targetToneCoherence, ITargetProtectiveDecoherence targetProtectiveDecoherence,
																															 IToneComposition toneComposer, int[,] toneMask) {
			List<ComplexCarrierTone> carrierList = new List<ComplexCarrierTone>();

			int numTones = targetComposer.GetTargetToneCount();
			int maxCoherence = 0;

			int[] precomputedIndices = new int[numTones];
			int[] coherenceRange = new int[numTones];
			int[] onsetChord = new int[numTones];

			double[] targetFrequency = new double[numTones];

			for(int i=0; i<numTones; i++) {
				// Capped at the chord count, so a target never asks for more chords than the grid
				// has.
				coherenceRange[i] = Math.Min(targetToneCoherence.GetTargetTemporalCoherence(), toneMask.GetLength(0));
				if (coherenceRange[i] > maxCoherence) {
					maxCoherence = coherenceRange[i];
				}
				targetFrequency[i] = targetComposer.GetTargetFrequency(i);
				precomputedIndices[i] = toneComposer.GetClosestToneIndex(targetFrequency[i]);
			}

			// Next excludes its upper bound, so starts run from 0 to chords minus maxCoherence.
			// For example, 8 chords and maxCoherence 3 give starts 0 to 5, which keeps chord 7 the
			// latest rendered.
			int startOnset = targetComposer.Randomizer.Next(0, toneMask.GetLength(0) - maxCoherence + 1); // start anywhere from no offset to when the shortest tone would just fit into the interval
			for(int i=0; i<numTones; i++) {
				onsetChord[i] = startOnset;
				if (coherenceRange[i] < maxCoherence) {
					// With coherence 1 and maxCoherence 3, a target starts 0 to 2 chords after
					// startOnset and still ends within the window.
					onsetChord[i] += targetComposer.Randomizer.Next(0, maxCoherence - coherenceRange[i] + 1);	// randomize individual starting chord
				}
			}

			for(int i=0; i<numTones; i++) {
				// Each protective zone blocks only cells that are still free, so earlier targets
				// keep their marks; the rendered cells are written regardless.
				MultiBurstRenderer.MarkTone(toneMask, onsetChord[i], precomputedIndices[i], coherenceRange[i], targetProtectiveDecoherence.GetDecoherencePattern(), targetProtectiveDecoherence.GetTemporalDecoherence(), targetProtectiveDecoherence.GetSpectralDecoherence(),
																							MultiBurstRenderer.TONE_INDEX+i);
				// Phase is uniform over 0 to 2π and is drawn separately for each target.
				carrierList.Add(new ComplexCarrierTone(targetFrequency[i], Complex64.FromPolarCoordinates(1.0, 2.0 * Math.PI * targetComposer.Randomizer.NextDouble())));
			}

			return carrierList;
		}
	}

	public static class RandomTargetTonesComposition
	{
		/// <summary>
		/// Picks columns at random in order of onset chord, so each pick avoids zones blocked by
		/// earlier targets. The empty result works because the renderer plays value-1 cells
		/// straight from the tone composition.
		/// </summary>
		public static List<ComplexCarrierTone> GenerateTargetTones(this IRandomTargetTonesComposition composer, ITargetToneCoherence targetToneCoherence, ITargetProtectiveDecoherence targetProtectiveDecoherence, int[,] toneMask) {
			int numTargets = composer.GetTargetToneCount();
			int maxCoherence = 0;

			int[] toneSelection = new int[numTargets];
			int[] coherenceRange = new int[numTargets];
			int[] onsetChord = new int[numTargets];

			for(int i=0; i<numTargets; i++) {
				coherenceRange[i] = Math.Min(targetToneCoherence.GetTargetTemporalCoherence(), toneMask.GetLength(0));
				if (coherenceRange[i] > maxCoherence) {
					maxCoherence = coherenceRange[i];
				}
				toneSelection[i] = -1;	// Invalid tone, will be replaced later in the sequence
			}

			// Same start window and staggering as the fixed-frequency routine.
			int startOnset = composer.Randomizer.Next(0, toneMask.GetLength(0) - maxCoherence + 1); // start anywhere from no offset to when the shortest tone would just fit into the interval
			for(int i=0; i<numTargets; i++) {
				onsetChord[i] = startOnset;
				if (coherenceRange[i] < maxCoherence) {
					onsetChord[i] += composer.Randomizer.Next(0, maxCoherence - coherenceRange[i] + 1);	// randomize individual starting chord
				}
			}

			// Generate each tone in order
			for(int i=startOnset; i<startOnset+maxCoherence; i++) {
				// Each target is placed when the scan reaches its onset chord; targets sharing an
				// onset are picked in index order.
				for(int j=0; j<numTargets; j++) {
					if (i == onsetChord[j] && toneSelection[j] == -1) {
						// The pick ranges over every free cell of chord i, across the whole row.
						toneSelection[j] = MultiBurstRenderer.SelectRandomTone(composer.Randomizer, toneMask, i, 0, -1);

            // With no free column the target stays unplaced, so fewer targets than requested can
            // sound.
            if(toneSelection[j] == -1) { continue; }

            MultiBurstRenderer.MarkTone(toneMask, onsetChord[j], toneSelection[j], coherenceRange[j], targetProtectiveDecoherence.GetDecoherencePattern(),
                                  targetProtectiveDecoherence.GetTemporalDecoherence(), targetProtectiveDecoherence.GetSpectralDecoherence(),
                                  MultiBurstRenderer.TONE_RENDER_TARGET);
					}
				}
			}

			return new List<ComplexCarrierTone>();
		}
	}
}
