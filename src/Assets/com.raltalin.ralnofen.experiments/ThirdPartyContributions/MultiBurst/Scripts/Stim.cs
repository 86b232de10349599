/*
 * Declares the burst stimulus's parameters, whose attributes describe how each is chosen and
 * shown, and creates MultiBurstRenderer to turn them into sound. The renderer reads them all.
 * Counts, durations and gaps shape the chord sequence, and the tone composition supplies the tone
 * columns. The target and masker groups decide which cells sound, and the transform collections
 * and waveform synthesize each chord.
 */
using UnityEngine;
using RALNOFEN.Parameters;

namespace Stimuli.MultiBurst
{
	[PropertyChoiceTitle("MultiBurst", "")]
  [PropertyChoiceInfo("Auditory Scene Analysis stimulus, based on identifying the target interval by the presence of a target series of bursts in the context of a larger field of masking bursts.  Target bursts can be identified by several different characteristics, such as ITD, temporal coherence, etc.")]
  public class MultiBurstStim : StimulusBase
  {
		public override SoundBase ConstructSound() { return new MultiBurstRenderer(this); }

    /// <summary>
    /// Counts as regulated if the base class or the combined chain regulates level, or if both
    /// separate chains do; one separate chain alone does not count.
    /// </summary>
    public override bool HasLevelRegulation() {
      return base.HasLevelRegulation()
        || CombinedChordTransforms.HasLevelRegulation()
				|| (TargetChordTransforms.HasLevelRegulation() && MaskerChordTransforms.HasLevelRegulation());
    }

		/// <summary>
		/// Read with the interval's target flag; it gives one grid row per chord.
		/// </summary>
		[AppendSelection(
				typeof(FixedChordCount),
				typeof(RovingChordCount)
			)]
		public IChordCount ChordCount { get; set; }

		/// <summary>
		/// Read for every chord but the last, as the gap that follows it.
		/// </summary>
		[AppendSelection(
				typeof(FixedInterChordInterval),
				typeof(RovingInterChordInterval)
			)]
		public IInterChordInterval InterChordInterval { get; set; }

		[AppendSelection(
				typeof(FixedChordDuration),
				typeof(RovingChordDuration)
			)]
		public IChordDuration ChordDuration { get; set; }

    /// <summary>
    /// Applied to each chord's summed target tones, in target intervals only.
    /// </summary>
    [AppendSelection(
                typeof(Stimuli.Transforms.TransformCollection)
            )]
    [PropertyGroupTitle("Chord Transforms (Targets)", "")]
    [PropertyGroupInfo("Transforms applied to the collection of target tones prior to windowing.")]
    public Stimuli.Transforms.TransformCollection TargetChordTransforms { get; set; }

    /// <summary>
    /// Applied to each chord's masker tones in every interval.
    /// </summary>
    [AppendSelection(
                typeof(Stimuli.Transforms.TransformCollection)
            )]
    [PropertyGroupTitle("Chord Transforms (Maskers)", "")]
    [PropertyGroupInfo("Transforms applied to the collection of masking tones prior to windowing.")]
    public Stimuli.Transforms.TransformCollection MaskerChordTransforms { get; set; }

    /// <summary>
    /// Applied after the target and masker streams are summed and cut to the chord length.
    /// </summary>
    [AppendSelection(
                typeof(Stimuli.Transforms.TransformCollection)
            )]
    [PropertyGroupTitle("Chord Transforms (Combined)", "")]
    [PropertyGroupInfo("Transforms applied to each chord after windowing.")]
    public Stimuli.Transforms.TransformCollection CombinedChordTransforms { get; set; }

		/// <summary>
		/// Total tones per chord; maskers fill whatever the target cells leave.
		/// </summary>
		[AppendSelection(
				typeof(FixedChordToneCount),
				typeof(RovingChordToneCount)
			)]
		public IChordToneCount ChordToneCount { get; set; }

		[AppendSelection(
				typeof(ToneComposition)
			)]
		public IToneComposition ToneComposition { get; set; }

		/// <summary>
		/// One composer returns phased carrier tones for the cells it marks; the other marks
		/// existing tone columns.
		/// </summary>
		[AppendSelection(
				typeof(FixedFrequencyTargetComposer),
				typeof(FlatChordTargetComposer)
			)]
		public ITargetComposition TargetComposition { get; set; }

		[AppendSelection(
				typeof(FixedTargetToneCoherence),
				typeof(RovingTargetToneCoherence)
			)]
		public ITargetToneCoherence TargetToneCoherence { get; set; }

		[AppendSelection(
				typeof(FixedTargetProtectiveDecoherence)
			)]
		public ITargetProtectiveDecoherence TargetProtectiveDecoherence { get; set; }

		[AppendSelection(
				typeof(MaskerProperties)
			)]
		public IMaskerProperties MaskerProperties { get; set; }

		/// <summary>
		/// Read as the masker's temporal coherence when MarkTone places each masker.
		/// </summary>
		[AppendSelection(
				typeof(FixedMaskerCoherence),
				typeof(RovingMaskerCoherence)
			)]
		public IMaskerCoherence MaskerCoherence { get; set; }

		[AppendSelection(
				typeof(FixedMaskerProtectiveDecoherence)
			)]
		public IMaskerDecoherence MaskerDecoherence { get; set; }

    [AppendSelection(
        typeof(Stimuli.Synthesized.SineWaveform),
        typeof(Stimuli.Synthesized.SquareWaveform),
        typeof(Stimuli.Synthesized.TriangleWaveform)
      )]
    [PropertyGroupTitle("Tone Waveform", "")]
    public Stimuli.Synthesized.IWaveform Waveform { get; set; }
	}
}
