/*
 * Full masking track for CRM sentences: it holds selection objects for talker, callsign, number
 * and color plus a transform chain, and answers each ICommonMaskingTrack and IMaskingTrack call by
 * forwarding to the matching object. Generate calls let a selection choose a value, possibly in
 * view of the target and the other masking track, while Get calls return the value already chosen.
 * It always reports itself enabled, and each property must be assigned before use since no member
 * checks for null.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using Stimuli.Transforms;

namespace Stimuli.SpatialRelease
{
	[PropertyChoiceTitle("Enabled")]
	public class MaskingTrack : StimulusPropertyGroup, IMaskingTrack
	{
		#region DISPLAYED FIELDS
		/// <summary>
		/// Each AppendSelection list is the set of concrete strategies the parameter UI can place
		/// in the property below.
		/// </summary>
		[AppendSelection(typeof(DrawFromTargetTalker), typeof(MatchTargetTalker), typeof(FixedMaskerTalker), typeof(RandomMaskerTalker), typeof(CustomRandomMaskerTalker))]
		public IMaskerTalkerSelection TalkerSelection { get; set; }

		[AppendSelection(typeof(RandomMaskerCallsign), typeof(DrawFromTargetCallsign), typeof(MatchTargetCallsign), typeof(FixedMaskerCallsign), typeof(CustomRandomMaskerCallsign))]
		public IMaskerCallsignSelection CallsignSelection { get; set; }

		/// <summary>
		/// Number and color are what MaskingPipesTrack lacks; their Generate calls take
		/// ITargetTrack and IMaskingTrack instead of the common interfaces.
		/// </summary>
		[AppendSelection(typeof(DrawFromTargetNumber), typeof(MatchTargetNumber), typeof(FixedMaskerNumber), typeof(RandomMaskerNumber), typeof(CustomRandomMaskerNumber))]
		public IMaskerNumberSelection NumberSelection { get; set; }

		[AppendSelection(typeof(DrawFromTargetColor), typeof(MatchTargetColor), typeof(FixedMaskerColor), typeof(RandomMaskerColor), typeof(CustomRandomMaskerColor))]
		public IMaskerColorSelection ColorSelection { get; set; }
		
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

		SelectionNumber IMaskingTrack.GetNumber()
		{
			return NumberSelection.GetNumber();
		}

		SelectionNumber IMaskingTrack.GenerateNumber(ITargetTrack targetTrack, IMaskingTrack maskingTrack)
		{
			return NumberSelection.GenerateNumber(targetTrack, maskingTrack);
		}

		SelectionColor IMaskingTrack.GetColor()
		{
			return ColorSelection.GetColor();
		}

		SelectionColor IMaskingTrack.GenerateColor(ITargetTrack targetTrack, IMaskingTrack maskingTrack)
		{
			return ColorSelection.GenerateColor(targetTrack, maskingTrack);
		}

		bool ICommonMaskingTrack.GetEnabled()
		{
			return true;
		}

		bool ICommonMaskingTrack.HasLevelRegulation()
		{
			// Whether the masker's level is regulated is decided wholly by the transform chain.
			return MaskerTransforms.HasLevelRegulation();
		}

		IBGCStream ICommonMaskingTrack.ApplyTransforms(IBGCStream inputStream, bool target)
		{
			return MaskerTransforms.ApplyTransforms(inputStream, target);
		}
	}
}
