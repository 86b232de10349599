/*
 * Defines a disabled masker track and the strategies that choose a masker's callsign.
 * DisabledMaskingTrack reports itself off, answers every query with the MAX sentinel and passes
 * audio through. Two strategies hold no stored choice: the fixed one returns its configured
 * callsign, and match-target copies the target's current callsign. The three random ones store
 * their pick in _callsign, where MAX means nothing has been chosen yet. In those, GenerateCallsign
 * fills the stored value, GetCallsign only reads it, and InitiatePhase clears it. GetCallsign
 * called before GenerateCallsign in an item therefore yields MAX.
 */
using System.Collections.Generic;

using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Audio.Synthesis;
using RALNOFEN.DataStructures.Generic;
using RALNOFEN.Parameters;

using UnityEngine;

namespace Stimuli.SpatialRelease
{
	[PropertyChoiceTitle("Disabled", "", ChoiceRenderingModifier.Plain)]
	public class DisabledMaskingTrack : StimulusPropertyGroup, IMaskingTrack, IMaskingPipesTrack
	{
		public bool GetEnabled() {return false;}
		public bool HasLevelRegulation(){return true;}
		
		public Talker GetTalker(){return Talker.MAX;}
		public Talker GenerateTalker(ICommonTargetTrack targetTrack, ICommonMaskingTrack maskingTrack){return Talker.MAX;}
		
		public TalkerLanguage GetTalkerLanguage(){return TalkerLanguage.MAX;}
		
		public Callsign GetCallsign(){return Callsign.MAX;}
		public Callsign GenerateCallsign(ICommonTargetTrack targetTrack, ICommonMaskingTrack maskingTrack) {return Callsign.MAX;}
		
		/// <summary>
		/// Passes the stream through unchanged for both target and non-target sounds.
		/// </summary>
		public IBGCStream ApplyTransforms(IBGCStream inputStream, bool target)
		{
			return inputStream;
		}
		
		/// <summary>
		/// These are explicit interface members, reachable only through an IMaskingTrack reference;
		/// they take ITargetTrack and IMaskingTrack rather than the common track interfaces.
		/// </summary>
		SelectionNumber IMaskingTrack.GetNumber() {return SelectionNumber.MAX;}
		SelectionNumber IMaskingTrack.GenerateNumber(ITargetTrack targetTrack, IMaskingTrack maskingTrack) { return SelectionNumber.MAX; }
		SelectionColor IMaskingTrack.GetColor() { return SelectionColor.MAX; }
		SelectionColor IMaskingTrack.GenerateColor(ITargetTrack targetTrack, IMaskingTrack maskingTrack) { return SelectionColor.MAX; }
	}
	
	[PropertyChoiceTitle("Match Target", "", ChoiceRenderingModifier.Plain)]
	public class MatchTargetCallsign : StimulusPropertyGroup, IMaskerCallsignSelection
	{
		/// <summary>
		/// MAX marks that no callsign has been copied yet.
		/// </summary>
		private Callsign _callsign = Callsign.MAX;
		
		public override void InitiatePhase(GenerationPhase phase)
		{
			// With no GenerationFrequency setting, the stored callsign is cleared at every sound
			// and every item and kept across blocks and trials.
			switch (phase)
			{
				case GenerationPhase.PerBlock:
				case GenerationPhase.PerTrial:
					break;
				case GenerationPhase.PerSound:
				case GenerationPhase.PerItem:
					_callsign = Callsign.MAX;
					break;
				default:
					// An unknown phase is logged and leaves the stored callsign as it is.
					Debug.LogError(string.Format("Unexpected GenerationPhase value: {0}", phase));
					break;
			}
		}
		/// <summary>
		/// Re-reads the target's current callsign on every call and overwrites the stored value, so
		/// the masker always follows the target; GetCallsign returns the last copy.
		/// </summary>
		Callsign IMaskerCallsignSelection.GenerateCallsign(ICommonTargetTrack targetTrack, ICommonMaskingTrack maskingTrack) { _callsign = targetTrack.GetCallsign(); return _callsign;}
		Callsign IMaskerCallsignSelection.GetCallsign() {return _callsign;}
	}
	
	[PropertyChoiceTitle("Draw From Target Set", "", ChoiceRenderingModifier.Plain)]
	[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.PerSound, "GenFreq23")]
	[BoolDisplay("EnforceExclusivity", "Enforce Callsign Exclusivity", true)]
	public class DrawFromTargetCallsign : RandomizingStimulusPropertyGroup, IMaskerCallsignSelection
	{
		/// <summary>
		/// MAX marks that no callsign has been drawn for the current generation period.
		/// </summary>
		private Callsign _callsign = Callsign.MAX;
		
		[DisplayInputField("GenerationFrequency")]
		public GenerationPhase GenerationFrequency { get; set; }
		
		[DisplayInputField("EnforceExclusivity")]
		public bool EnforceExclusivity {get;set;}
		
		public override void InitiatePhase(GenerationPhase phase)
		{
			switch (phase)
			{
				case GenerationPhase.PerBlock:
					break;
				case GenerationPhase.PerTrial:
					break;
				case GenerationPhase.PerSound:// transient
					// A PerSound phase clears the choice only when GenerationFrequency is
					// PerSound, giving a new draw per sound. With PerItem, the choice survives
					// each sound and is cleared only at the next item.
					if (phase == GenerationFrequency) _callsign = Callsign.MAX;
					break;
				case GenerationPhase.PerItem:// transient
					_callsign = Callsign.MAX;
					break;
				default:
					Debug.LogError(string.Format("Unexpected GenerationPhase value: {0}", phase));
					break;
			}
		}


		Callsign IMaskerCallsignSelection.GenerateCallsign(ICommonTargetTrack targetTrack, ICommonMaskingTrack maskingTrack)
		{
			// Returns the stored pick, so repeated calls within the same period agree with each
			// other and with GetCallsign.
			if (_callsign != Callsign.MAX) return _callsign;
			
			// Candidates come from the target track's callsign set rather than the full callsign
			// list.
			List<Callsign> callsigns = targetTrack.GetCallsigns();
			if (EnforceExclusivity)
			{
				// List.Remove drops one matching entry and does nothing if it is absent. Example:
				// with candidates Charlie, Ringo and Laker, target Charlie and the other masker on
				// Ringo, only Laker remains.
				callsigns.Remove(targetTrack.GetCallsign());
				callsigns.Remove(maskingTrack.GetCallsign());
			}
			
			// Randomizer is the generator supplied by RandomizingStimulusPropertyGroup.
			_callsign = callsigns.GetRandomElement(Randomizer);
			
			return _callsign;
		}
		Callsign IMaskerCallsignSelection.GetCallsign() {return _callsign;}
	}
	
	[PropertyChoiceTitle("Fixed Callsign", "", ChoiceRenderingModifier.Plain)]
	[EnumDropdownDisplay("Callsign", "Callsign", 0, "GetCallsignsList")]
	public class FixedMaskerCallsign : StimulusPropertyGroup, IMaskerCallsignSelection
	{
		/// <summary>
		/// Has no stored state or phase handling; both interface methods return this value,
		/// ignoring the tracks passed in.
		/// </summary>
		[DisplayInputField("Callsign")]
		public Callsign Callsign {get; set;}
		Callsign IMaskerCallsignSelection.GetCallsign() {return Callsign;}
		Callsign IMaskerCallsignSelection.GenerateCallsign(ICommonTargetTrack targetTrack, ICommonMaskingTrack maskingTrack) { return Callsign; }


		// Used by the EnumDropdownDisplay attribute to generate a list of options to display in the drop down box.
		public static List<ValueNamePair> GetCallsignsList()
		{
			// The EnumDropdownDisplay attribute names this method as a string, so renaming it
			// breaks the dropdown. Each entry pairs the enum's integer value with its English
			// display name.
			List<ValueNamePair> pairs = new List<ValueNamePair>();
			
			// Steps through every integer value from Charlie up to but not including MAX.
			for (Callsign i = Callsign.Charlie; i < Callsign.MAX; i++)
			{
				pairs.Add(new ValueNamePair((int)i, i.ToCleanString(TalkerLanguage.English)));
			}
			
			return pairs;
		}
	}
	
	[PropertyChoiceTitle("Random Callsign", "", ChoiceRenderingModifier.Plain)]
	[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.PerSound, "GenFreq23")]
	[BoolDisplay("EnforceExclusivity", "Enforce Callsign Exclusivity", true)]
	public class RandomMaskerCallsign : RandomizingStimulusPropertyGroup, IMaskerCallsignSelection
	{
		private Callsign _callsign = Callsign.MAX;
		
		[DisplayInputField("GenerationFrequency")]
		public GenerationPhase GenerationFrequency { get; set; }
		
		[DisplayInputField("EnforceExclusivity")]
		public bool EnforceExclusivity {get;set;}
		
		public override void InitiatePhase(GenerationPhase phase)
		{
			switch (phase)
			{
				case GenerationPhase.PerBlock:
					break;
				case GenerationPhase.PerTrial:
					break;
				case GenerationPhase.PerSound:// transient
					if (phase == GenerationFrequency) _callsign = Callsign.MAX;
					break;
				case GenerationPhase.PerItem:// transient
					_callsign = Callsign.MAX;
					break;
				default:
					Debug.LogError(string.Format("Unexpected GenerationPhase value: {0}", phase));
					break;
			}
		}
		
		/// <summary>
		/// Builds a new list of every callsign on each call, so exclusivity removals never carry
		/// over between draws.
		/// </summary>
		private List<Callsign> GetCallsigns()
		{
			List<Callsign> rv = new List<Callsign>();
			for (Callsign i = Callsign.Charlie; i < Callsign.MAX; i++)
			{
				rv.Add(i);
			}
			return rv;
		}
		
		Callsign IMaskerCallsignSelection.GenerateCallsign(ICommonTargetTrack targetTrack, ICommonMaskingTrack maskingTrack)
		{
			if (_callsign != Callsign.MAX) return _callsign;
			
			List<Callsign> callsigns = GetCallsigns();
			if (EnforceExclusivity)
			{
				// Example: with target Tiger and the other masker Eagle, the draw is made from the
				// remaining callsigns.
				callsigns.Remove(targetTrack.GetCallsign());
				callsigns.Remove(maskingTrack.GetCallsign());
			}
			
			_callsign = callsigns.GetRandomElement(Randomizer);
			
			return _callsign;
		}
		Callsign IMaskerCallsignSelection.GetCallsign() {return _callsign;}
	}

	[PropertyChoiceTitle("Custom Random Callsign", "", ChoiceRenderingModifier.Plain)]
	[EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.PerSound, "GenFreq23")]
	[BoolDisplay("EnforceExclusivity", "Enforce Callsign Exclusivity", true)]
	[BoolDisplay("Charlie", "Charlie", true)]
	[BoolDisplay("Ringo", "Ringo", true)]
	[BoolDisplay("Laker", "Laker", true)]
	[BoolDisplay("Hopper", "Hopper", true)]
	[BoolDisplay("Arrow", "Arrow", true)]
	[BoolDisplay("Tiger", "Tiger", true)]
	[BoolDisplay("Eagle", "Eagle", true)]
	[BoolDisplay("Baron", "Baron", true)]
	public class CustomRandomMaskerCallsign : RandomizingStimulusPropertyGroup, IMaskerCallsignSelection
	{
		private Callsign _callsign = Callsign.MAX;
		
		/// <summary>
		/// One flag per callsign, indexed by the enum's integer value; each bool property below
		/// reads and writes its own slot.
		/// </summary>
		private bool[] _callsigns = new bool[(int)Callsign.MAX];
		
		[DisplayInputField("GenerationFrequency")]
		public GenerationPhase GenerationFrequency { get; set; }
		
		[DisplayInputField("EnforceExclusivity")]
		public bool EnforceExclusivity {get;set;}
		
		// wish this was generalized
		[DisplayInputField("Charlie")]
		public bool Charlie { get { return _callsigns[(int)Callsign.Charlie]; } set { _callsigns[(int)Callsign.Charlie] = value; } }
		[DisplayInputField("Ringo")]
		public bool Ringo { get { return _callsigns[(int)Callsign.Ringo]; } set { _callsigns[(int)Callsign.Ringo] = value; } }
		[DisplayInputField("Laker")]
		public bool Laker { get { return _callsigns[(int)Callsign.Laker]; } set { _callsigns[(int)Callsign.Laker] = value; } }
		[DisplayInputField("Hopper")]
		public bool Hopper { get { return _callsigns[(int)Callsign.Hopper]; } set { _callsigns[(int)Callsign.Hopper] = value; } }
		[DisplayInputField("Arrow")]
		public bool Arrow { get { return _callsigns[(int)Callsign.Arrow]; } set { _callsigns[(int)Callsign.Arrow] = value; } }
		[DisplayInputField("Tiger")]
		public bool Tiger { get { return _callsigns[(int)Callsign.Tiger]; } set { _callsigns[(int)Callsign.Tiger] = value; } }
		[DisplayInputField("Eagle")]
		public bool Eagle { get { return _callsigns[(int)Callsign.Eagle]; } set { _callsigns[(int)Callsign.Eagle] = value; } }
		[DisplayInputField("Baron")]
		public bool Baron { get { return _callsigns[(int)Callsign.Baron]; } set { _callsigns[(int)Callsign.Baron] = value; } }
		
		/// <summary>
		/// Only callsigns whose flag is set are candidates, in enum order; the list is built new on
		/// each call.
		/// </summary>
		private List<Callsign> GetCallsigns()
		{
			List<Callsign> rv = new List<Callsign>();
			for (Callsign i = Callsign.Charlie; i < Callsign.MAX; i++)
			{
				if (_callsigns[(int)i])
				{
					rv.Add(i);
				}
			}
			return rv;
		}
		
		public override void InitiatePhase(GenerationPhase phase)
		{
			switch (phase)
			{
				case GenerationPhase.PerBlock:
					break;
				case GenerationPhase.PerTrial:
					break;
				case GenerationPhase.PerSound:// transient
					// Same clearing rule as the other random strategies: PerSound clears only when
					// chosen as GenerationFrequency, and PerItem always clears.
					if (phase == GenerationFrequency) _callsign = Callsign.MAX;
					break;
				case GenerationPhase.PerItem:// transient
					_callsign = Callsign.MAX;
					break;
				default:
					Debug.LogError(string.Format("Unexpected GenerationPhase value: {0}", phase));
					break;
			}
		}
		
		Callsign IMaskerCallsignSelection.GenerateCallsign(ICommonTargetTrack targetTrack, ICommonMaskingTrack maskingTrack)
		{
			if (_callsign != Callsign.MAX) return _callsign;
			
			// Exclusivity is applied after the checked subset is built, so it can shrink an
			// already small set further.
			List<Callsign> callsigns = GetCallsigns();
			if (EnforceExclusivity)
			{
				callsigns.Remove(targetTrack.GetCallsign());
				callsigns.Remove(maskingTrack.GetCallsign());
			}
			
			_callsign = callsigns.GetRandomElement(Randomizer);
			
			return _callsign;
		}
		Callsign IMaskerCallsignSelection.GetCallsign() {return _callsign;}
	}
}
