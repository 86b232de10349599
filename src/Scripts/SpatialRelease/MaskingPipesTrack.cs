/*
 * Masking track with only a talker choice, a callsign choice and a transform chain; each
 * ICommonMaskingTrack member forwards to the matching object. Generate calls let a selection
 * decide, while Get calls read what it decided. Unlike MaskingTrack it has no number or color, and
 * it always reports itself enabled. All three properties must be assigned before use, as no member
 * checks for null.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using Stimuli.Transforms;

namespace Stimuli.SpatialRelease
{
	[PropertyChoiceTitle("Enabled")]
	public class MaskingPipesTrack : StimulusPropertyGroup, IMaskingPipesTrack
	{
		#region DISPLAYED FIELDS
		/// <summary>
		/// The listed types are the strategies the parameter UI offers for this slot.
		/// </summary>
		[AppendSelection(typeof(DrawFromTargetTalker), typeof(MatchTargetTalker), typeof(FixedMaskerTalker), typeof(RandomMaskerTalker), typeof(CustomRandomMaskerTalker))]
		public IMaskerTalkerSelection TalkerSelection { get; set; }
        
		[AppendSelection(typeof(RandomMaskerCallsign), typeof(DrawFromTargetCallsign), typeof(MatchTargetCallsign), typeof(FixedMaskerCallsign), typeof(CustomRandomMaskerCallsign))]
		public IMaskerCallsignSelection CallsignSelection { get; set; }
		
		[AppendSelection(typeof(TransformCollection))]
		public TransformCollection MaskerTransforms { get; set; }
		#endregion

		Talker ICommonMaskingTrack.GetTalker()
		{
			return TalkerSelection.GetTalker();
		}

		Talker ICommonMaskingTrack.GenerateTalker(ICommonTargetTrack targetTrack, ICommonMaskingTrack maskingTrack)
		{
			return TalkerSelection.GenerateTalker(targetTrack, maskingTrack);
		}

		TalkerLanguage ICommonMaskingTrack.GetTalkerLanguage()
		{
			return TalkerSelection.GetTalkerLanguage();
		}

		Callsign ICommonMaskingTrack.GetCallsign()
		{
			return CallsignSelection.GetCallsign();
		}

		Callsign ICommonMaskingTrack.GenerateCallsign(ICommonTargetTrack targetTrack, ICommonMaskingTrack maskingTrack)
		{
			return CallsignSelection.GenerateCallsign(targetTrack, maskingTrack);
		}

		bool ICommonMaskingTrack.GetEnabled()
		{
			return true;
		}

		bool ICommonMaskingTrack.HasLevelRegulation()
		{
			return MaskerTransforms.HasLevelRegulation();
		}

		/// <summary>
		/// The target flag is handed unchanged to the transform chain.
		/// </summary>
		IBGCStream ICommonMaskingTrack.ApplyTransforms(IBGCStream inputStream, bool target)
		{
			return MaskerTransforms.ApplyTransforms(inputStream, target);
		}
	}
}
