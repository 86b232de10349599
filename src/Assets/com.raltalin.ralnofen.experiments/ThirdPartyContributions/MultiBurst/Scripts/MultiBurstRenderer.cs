/*
 * Renders one interval of the burst stimulus by filling a chord-by-tone grid of cell states, then
 * synthesizing each chord from its marked cells. BuildBuffer lets the target composer mark targets
 * and then adds maskers band by band. It relies on MarkTone to mark a tone over its chords while
 * blocking a protective zone, and on SelectRandomTone to pick free cells. With interval mirroring,
 * the index-0 target build saves its grid in shared fields and sets an event; the other builds
 * wait on that event before copying the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using UnityEngine;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;
using RALNOFEN.Utility;

namespace Stimuli.MultiBurst
{
	public class MultiBurstRenderer : SoundBase
	{
		public MultiBurstRenderer(MultiBurstStim stimulus) : base(stimulus) { }

		/// <summary>
		/// Unsignals both events and drops the saved supplemental list, so the next builds wait for
		/// a fresh index-0 grid.
		/// </summary>
		public override void PrepareForBuilding() {
			targetBuilt.Reset();
			maskersBuilt.Reset();
			carrierToneSupplementalTemplate = null;
		}

		/// <summary>
		/// Index 0 must be the target build, and it is the one that publishes the shared grid. In
		/// mirroring modes every other call waits for it and throws if it is not published within 5
		/// seconds.
		/// </summary>
		protected override IBGCStream BuildBuffer(bool target, int index) {
			if (!target && index == 0) {
				throw new System.Exception("This stim expects target=true when index==0");
			}

			bool monaural = target && index == 0;

			int chordCount = Stimulus.ChordCount.GetChordCount(target);
			int[] chordLengthSamples = new int[chordCount];
			int[] chordLengthAdjustSamples = new int[chordCount];

			// Lengths are sampling rate times seconds, rounded; for example 44100 Hz and 0.05 s
			// give 2205 samples. Only the last chord keeps a gap of 0, so nothing pads the end.
			for(int i=0; i<chordCount-1; i++) {
				chordLengthSamples[i] = (int) Math.Round(Stimulus.SamplingRate * Stimulus.ChordDuration.GetChordDuration(target));
				chordLengthAdjustSamples[i] = (int) Math.Round(Stimulus.SamplingRate * Stimulus.InterChordInterval.GetInterChordInterval());
			}
			// Last chord always stays the same length
			chordLengthSamples[chordCount-1] = (int) Math.Round(Stimulus.SamplingRate * Stimulus.ChordDuration.GetChordDuration(target));

			int maxTones = Stimulus.ToneComposition.GetDiscreteToneCount();
			int[,] toneMask = null;
			List<ComplexCarrierTone> carrierToneSupplementalList = null;

			if (monaural) {
				toneMask = new int[chordCount, maxTones];
			
				carrierToneSupplementalList = Stimulus.TargetComposition.ComposeTargets(Stimulus.TargetToneCoherence, Stimulus.TargetProtectiveDecoherence, Stimulus.ToneComposition, toneMask); // also marks tones in toneMask
			} else if (Stimulus.MaskerProperties.GetIntervalMirroring() == IntervalMirroring.None) {
				toneMask = new int[chordCount, maxTones];
				if (target) {
					carrierToneSupplementalList = Stimulus.TargetComposition.ComposeTargets(Stimulus.TargetToneCoherence, Stimulus.TargetProtectiveDecoherence, Stimulus.ToneComposition, toneMask);
				}
			}
			// Target exclusion saves the template before any masker exists, so all intervals share
			// the target cells and blocked zones but draw their own maskers. Non-target intervals
			// keep those cells unrendered, so they stay silent.
			if (Stimulus.MaskerProperties.GetIntervalMirroring() == IntervalMirroring.TargetExclusion)
			{
				if (monaural) //first build target if the masker uses exclusive mirroring
				{
					toneMaskTemplate = (int[,])toneMask.Clone();
					if (carrierToneSupplementalList != null)
					{
						carrierToneSupplementalTemplate = new List<ComplexCarrierTone>(carrierToneSupplementalList);
					}
					targetBuilt.Set();
				}
				else
				{
					// Each waiting call clones the template, so its own masker placement leaves
					// the shared copy intact.
					if (!targetBuilt.Wait(5000))
					{
						throw new System.Exception("Bailed out of wait after 5 seconds");
					}
					toneMask = (int[, ])toneMaskTemplate.Clone();
					if (target && carrierToneSupplementalTemplate != null)
					{
						carrierToneSupplementalList = new List<ComplexCarrierTone>(carrierToneSupplementalTemplate);
					}
				}
			}
			// Skipped only for non-index-0 calls under masker selection, whose copied grid already
			// holds index 0's maskers.
			if (monaural || Stimulus.MaskerProperties.GetIntervalMirroring() < IntervalMirroring.MaskerSelection) {
				int[] maskerParts = Stimulus.MaskerProperties.GetMaskerDistribution().GetPartitions(toneMask.GetLength(1)).ToArray();
				int[] maskersInPart = new int[maskerParts.Length];
				for(int i=0; i<toneMask.GetLength(0); i++) {
					// Maskers for this chord are the chord tone count minus its target cells,
					// split evenly over the bands: 10 tones, 2 targets and 3 bands give quo 2 and
					// rem 2.
					int remainingTones = Stimulus.ChordToneCount.GetChordToneCount(target) - CountTargetTones(toneMask, i);
					int quo = remainingTones / maskerParts.Length;
					int rem = remainingTones % maskerParts.Length;
					int lastBound = 0;
					for(int p=0; p<maskerParts.Length; p++) {
						// Each partition value is treated as its band's exclusive upper column.
						// Maskers already present were carried over from earlier chords by masker
						// coherence, and a band above quo uses up one extra slot.
						maskersInPart[p] = CountMaskers(toneMask, i, lastBound, maskerParts[p]);
						if (maskersInPart[p] > quo) {
							rem -= 1;
						}
						lastBound = maskerParts[p];
					}

					lastBound = 0;
					for(int p=0; p<maskerParts.Length; p++) {
						int boost = 0;
						// Each band without surplus takes one extra masker with chance rem over
						// bands left, so all extra slots are dealt by the last band. For example,
						// rem 1 over 3 bands gives odds of 1/3, then 1/2, then 1.
						if (rem > 0 && maskersInPart[p] <= quo && Randomizer.Next(0,maskerParts.Length-p) < rem) {
							rem--;
							boost = 1;
						}
						// Only the shortfall up to quo plus boost is added. A band with no free
						// cell logs an error, and that masker is dropped.
						for(int r=quo+boost - maskersInPart[p]; r>0; r--) {
							int newTone = MultiBurstRenderer.SelectRandomTone(Randomizer, toneMask, i, lastBound, maskerParts[p]);
							// Maskers get value 2, and their protective zone is clipped to the
							// band, so blocking never reaches a neighbouring band.
							if (newTone != -1) {
								// suppress any maskers that are too close in time
								MultiBurstRenderer.MarkTone(toneMask, i, newTone, Stimulus.MaskerCoherence.GetMaskerTemporalCoherence(), Stimulus.MaskerDecoherence.GetDecoherencePattern(),
                                                            Stimulus.MaskerDecoherence.GetTemporalDecoherence(), Stimulus.MaskerDecoherence.GetSpectralDecoherence(),
															2, lastBound, maskerParts[p]);
							}
						}
						lastBound = maskerParts[p];
					}
				}
			}

			
			// Masker selection saves the template after index 0's maskers are placed, so every
			// interval plays identical maskers and only target intervals add targets.
			if (Stimulus.MaskerProperties.GetIntervalMirroring() == IntervalMirroring.MaskerSelection)
			{
				if (monaural) //first build target if the masker uses exclusive mirroring
				{
					toneMaskTemplate = (int[,])toneMask.Clone();
					if (carrierToneSupplementalList != null)
					{
						carrierToneSupplementalTemplate = new List<ComplexCarrierTone>(carrierToneSupplementalList);
					}
					maskersBuilt.Set();
				}
				else
				{
					if (!maskersBuilt.Wait(5000))
					{
						throw new System.Exception("Bailed out of wait after 5 seconds");
					}
					toneMask = (int[,])toneMaskTemplate.Clone();
					if (target && carrierToneSupplementalTemplate != null)
					{
						carrierToneSupplementalList = new List<ComplexCarrierTone>(carrierToneSupplementalTemplate);
					}
				}

			}

			StreamConcatenator result = new StreamConcatenator();
			var chordToneList = new List<ComplexCarrierTone>();
			var chordMaskList = new List<ComplexCarrierTone>();
			for(int i=0; i<toneMask.GetLength(0); i++) {
				chordToneList.Clear();
				chordMaskList.Clear();
				for(int j=0; j<toneMask.GetLength(1); j++) {
					// Targets
					if (target && (toneMask[i,j] == 1 || (toneMask[i,j] >= 4 && carrierToneSupplementalList != null))) {
						// Supplemental target
						ComplexCarrierTone tone;
						// Value 1 takes the composition's tone at column j; values 4 and up index
						// the supplemental list, so 5 picks entry 1. Non-target intervals render
						// neither kind.
						if (toneMask[i,j] == 1) {
							tone = Stimulus.ToneComposition.GetTone(j);
						} else {
							tone = carrierToneSupplementalList[toneMask[i,j] - 4];
						}
						chordToneList.Add(tone);
						continue;
					}

					// Maskers
					if (toneMask[i,j] == 2) {
						chordMaskList.Add(Stimulus.ToneComposition.GetTone(j));
						continue;
					}
				}

				// Mix transform types
				IBGCStream firstPass;
				// Targets and maskers pass through their own transform chains, are summed and cut
				// to the chord length, then go through the combined chain. Each chord is appended
				// in row order.
				if (target) {
					IBGCStream tones = Stimulus.TargetChordTransforms.ApplyTransforms(Stimulus.Waveform.GetStream(chordToneList), target);
					IBGCStream maskers = Stimulus.MaskerChordTransforms.ApplyTransforms(Stimulus.Waveform.GetStream(chordMaskList), target);
					firstPass = Stimulus.CombinedChordTransforms.ApplyTransforms((new StreamAdder(tones, maskers)).Truncate(chordLengthSamples[i]), target);
				} else {
					IBGCStream maskers = Stimulus.MaskerChordTransforms.ApplyTransforms(Stimulus.Waveform.GetStream(chordMaskList), target);
					firstPass = Stimulus.CombinedChordTransforms.ApplyTransforms(maskers.Truncate(chordLengthSamples[i]), target);
				}

				// apply padding
				if (chordLengthAdjustSamples[i] > 0) {
					firstPass = firstPass.Center(0, chordLengthAdjustSamples[i]);
				} else if (chordLengthAdjustSamples[i] < 0) {
					throw new System.NotSupportedException();
				}

				result.AddStream(firstPass);
			}

			return result;
		}

		int CountTones(int[,] toneMask, int chord, int lowerBound, int upperBound = -1) {
			if (upperBound == -1) {
				upperBound = toneMask.GetLength(1);
			}
			int count = 0;
			for(int i=lowerBound; i<upperBound; i++) {
				if (toneMask[chord,i] != TONE_FREE && toneMask[chord,i] != TONE_BLOCKED) {
					count++;
				}
			}
			return count;
		}

		int CountMaskers(int[,] toneMask, int chord, int lowerBound, int upperBound = -1) {
			if (upperBound == -1) {
				upperBound = toneMask.GetLength(1);
			}
			int count = 0;
			for(int i=lowerBound; i<upperBound; i++) {
				if (toneMask[chord,i] == TONE_RENDER_MASKER) {
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Counts target cells (value 1, or 4 and up) across the whole row, ignoring any band.
		/// </summary>
		int CountTargetTones(int[,] toneMask, int chord) {
			int count = 0;
			for(int i=0; i<toneMask.GetLength(1); i++) {
				if (toneMask[chord,i] != TONE_FREE && toneMask[chord,i] != TONE_BLOCKED && toneMask[chord,i] != TONE_RENDER_MASKER) {
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Mark a tone (and nearby tones in the temporal and spectral domains) to be rendered.
		/// </summary>
		public static void MarkTone(int[,] toneMask, int onsetChord, int tone, int temporalCoherence, DecoherencePattern decoherencePattern, int temporalDecoherence, int spectralDecoherence, int renderMarker,
														int specLowerBound = 0, int specUpperBound = -1) {
			// Temporal coherence is actually a contiguity value; convert it into a decoherence value.
			temporalCoherence = Math.Max(0, temporalCoherence - 1);

			if (specUpperBound == -1) {
				specUpperBound = toneMask.GetLength(1);
			}
			// The touched chords span temporalDecoherence on each side of the rendered run. Onset
			// 2, coherence 3 (now 2), decoherence 1 and 10 chords touch chords 1 to 5 and render
			// chords 2 to 4.
			int lowTemporalBound = Math.Max(0, onsetChord - temporalDecoherence);
			int highTemporalBound = Math.Min(toneMask.GetLength(0), onsetChord + temporalCoherence + temporalDecoherence + 1);

			int lowSpectralBound = Math.Max(specLowerBound, tone - spectralDecoherence);
			int highSpectralBound = Math.Min(specUpperBound, tone + spectralDecoherence + 1);

			// Only free cells become blocked, so earlier marks survive. The rendered cell,
			// however, is written unconditionally at column tone, even outside the spectral
			// bounds.
			for(int i = lowTemporalBound; i < highTemporalBound; ++i) {
				if(i < onsetChord) {
					// Before onset
					switch(decoherencePattern) {
						case DecoherencePattern.Rectangular:
              for(int j = lowSpectralBound; j < highSpectralBound; ++j) {
                if(toneMask[i,j] == TONE_FREE) { toneMask[i,j] = TONE_BLOCKED; }
              }
              break;
						// Diminishing blocks a cell when its spectral distance fraction is at most
						// its temporal closeness, so the zone tapers away from the tone. With
						// spectral 4, temporal 2, tone 10 and onset 5, chord 4 has closeness 0.5
						// and blocks columns 8 to 12, while chord 3 has closeness 0 and blocks
						// only column 10.
						case DecoherencePattern.Diminishing:
							for(int j=lowSpectralBound; j<highSpectralBound; j++) {
								if (toneMask[i,j] == TONE_FREE) {
									// determine if this tone is in a decohered area (spectrally and temporally)
									double spectralCloseness = (double) Math.Abs(j-tone) / (double) spectralDecoherence;
									double timeCloseness = (double)1.0 + (double) (i-onsetChord) / (double) temporalDecoherence;
									if (spectralCloseness <= timeCloseness) {
										toneMask[i,j] = TONE_BLOCKED;
									}
								}
							}
							break;
						// An unknown pattern logs an error and falls back to the rectangular zone.
						default:
							Debug.LogError($"Unexpected DecoherencePattern: {decoherencePattern}");
							goto case DecoherencePattern.Rectangular;
					}
				} else if(i > onsetChord + temporalCoherence) {
					// After offset
					switch(decoherencePattern) {
						case DecoherencePattern.Rectangular:
							for(int j=lowSpectralBound; j<highSpectralBound; j++) {
								if (toneMask[i,j] == TONE_FREE) { toneMask[i,j] = TONE_BLOCKED; }
							}
							break;
						case DecoherencePattern.Diminishing:
							for(int j=lowSpectralBound; j<highSpectralBound; j++) {
								if (toneMask[i,j] == TONE_FREE) {
									// determine if this tone is in a decohered area (spectrally and temporally)
									double spectralCloseness = (double) Math.Abs(j-tone) / (double) spectralDecoherence;
									double timeCloseness = (double)1.0 + (double) (onsetChord+temporalCoherence-i) / (double) temporalDecoherence;
									if (spectralCloseness <= timeCloseness) {
										toneMask[i,j] = TONE_BLOCKED;
									}
								}
							}
							break;
						default:
							Debug.LogError($"Unexpected DecoherencePattern: {decoherencePattern}");
							goto case DecoherencePattern.Rectangular;
					}
				} else {
					// Block out surrounding space
					for(int j=lowSpectralBound; j<highSpectralBound; j++) {
						if (toneMask[i,j] == TONE_FREE) { toneMask[i,j] = TONE_BLOCKED; }
					}
					// Render target
					toneMask[i,tone] = renderMarker;
				}
			}
		}

		/// <summary>
		/// Select a random tone that has not been rendered already.
		/// </summary>
		public static int SelectRandomTone(System.Random randomizer, int[,] toneMask, int chord, int lowerBound = 0, int upperBound = -1) {
			// Draws a rank among the free cells of the range, then walks forward past non-free
			// cells to reach it. With row F,B,B,F and rank 1, columns 1 and 2 push selected to 3,
			// the second free cell.
			int count = 0;
			if (upperBound == -1) {
				upperBound = toneMask.GetLength(1);
			}
			for(int i=lowerBound; i<upperBound; i++) {
				if (toneMask[chord,i] == TONE_FREE) {
					count++;
				}
			}
			// With no free cell it logs an error and returns -1, which callers skip.
			if (count == 0) {
				Debug.LogError("Failed to find free tone");
				return -1;
			}

			int selected = randomizer.Next(lowerBound, lowerBound + count);
			for(int i=lowerBound; i<selected+1; i++) {
				if (toneMask[chord,i] != TONE_FREE) {
					selected++;
				}
			}

			return selected;
		}
	
		MultiBurstStim Stimulus => stimBase as MultiBurstStim;

		public const int TONE_FREE = 0; //not occupied
		public const int TONE_RENDER_TARGET = 1; //target tone taken from the tone composition
		public const int TONE_RENDER_MASKER = 2; //masker tone
		public const int TONE_BLOCKED = 3; //kept free by the decoherence around a marked tone
		public const int TONE_INDEX = 4; //first supplemental target; the value minus TONE_INDEX indexes the supplemental tone list

		/// <summary>
		/// Index 0's grid for mirroring; it is read only after the matching event is set.
		/// </summary>
		int[,] toneMaskTemplate = null;
		List<ComplexCarrierTone> carrierToneSupplementalTemplate = null;

		/// <summary>
		/// One event per mirroring mode: one is set after index 0 composes targets (target
		/// exclusion), the other after it places maskers (masker selection).
		/// </summary>
		readonly ManualResetEventSlim targetBuilt = new ManualResetEventSlim(false);
		readonly ManualResetEventSlim maskersBuilt = new ManualResetEventSlim(false);
	}
}
