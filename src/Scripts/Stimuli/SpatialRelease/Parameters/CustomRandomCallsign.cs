/*
 * Picks a callsign at random from the ones ticked in the eight boolean options, can avoid
 * repeating the last pick, and exposes the result through ICallsignSelection. Each boolean
 * property reads and writes one slot of _callsigns, indexed by its Callsign enum value. Drawing
 * happens only in InitiatePhase. GetRandomValue builds the pool with GetCallsigns, and the result
 * is stored in _callsign until the next qualifying phase. GetCallsign therefore returns a stored
 * value and never draws by itself.
 */
using System.Collections.Generic;
using RALNOFEN.Parameters;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("Custom Random Callsign", "")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [BoolDisplay("ExcludePrevious", "Exclude Previous", true)]
    [BoolDisplay("Charlie", "Charlie", true)]
    [BoolDisplay("Ringo", "Ringo", true)]
    [BoolDisplay("Laker", "Laker", true)]
    [BoolDisplay("Hopper", "Hopper", true)]
    [BoolDisplay("Arrow", "Arrow", true)]
    [BoolDisplay("Tiger", "Tiger", true)]
    [BoolDisplay("Eagle", "Eagle", true)]
    [BoolDisplay("Baron", "Baron", true)]
    public class CustomRandomCallsign : RandomizingStimulusPropertyGroup, ICallsignSelection
    {
        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }
        [DisplayInputField("ExcludePrevious")]
        public bool ExcludePrevious { get; set; }
        
        [DisplayInputField("Charlie")]
        public bool Charlie
        {
            get { return _callsigns[(int) Callsign.Charlie]; }
            set { _callsigns[(int) Callsign.Charlie] = value; }
        }
        [DisplayInputField("Ringo")]
        public bool Ringo
        {
            get { return _callsigns[(int) Callsign.Ringo]; }
            set { _callsigns[(int) Callsign.Ringo] = value; }
        }
        [DisplayInputField("Laker")]
        public bool Laker
        {
            get { return _callsigns[(int) Callsign.Laker]; }
            set { _callsigns[(int) Callsign.Laker] = value; }
        }
        [DisplayInputField("Hopper")]
        public bool Hopper
        {
            get { return _callsigns[(int) Callsign.Hopper]; }
            set { _callsigns[(int) Callsign.Hopper] = value; }
        }
        [DisplayInputField("Arrow")]
        public bool Arrow
        {
            get { return _callsigns[(int) Callsign.Arrow]; }
            set { _callsigns[(int) Callsign.Arrow] = value; }
        }
        [DisplayInputField("Tiger")]
        public bool Tiger
        {
            get { return _callsigns[(int) Callsign.Tiger]; }
            set { _callsigns[(int) Callsign.Tiger] = value; }
        }
        [DisplayInputField("Eagle")]
        public bool Eagle
        {
            get { return _callsigns[(int) Callsign.Eagle]; }
            set { _callsigns[(int) Callsign.Eagle] = value; }
        }
        [DisplayInputField("Baron")]
        public bool Baron
        {
            get { return _callsigns[(int) Callsign.Baron]; }
            set { _callsigns[(int) Callsign.Baron] = value; }
        }

        /// <summary>
        /// Holds one flag per Callsign from Charlie up to MAX. The array is sized by MAX, so each
        /// property's (int) cast is a valid index. Every flag starts false until its property is
        /// set.
        /// </summary>
        private bool[] _callsigns = new bool[(int)Callsign.MAX];
        /// <summary>
        /// Holds the last drawn callsign. It stays MAX until the first draw, so GetCallsign returns
        /// MAX before any qualifying phase, and the first exclusion has nothing to remove.
        /// </summary>
        private Callsign _callsign = Callsign.MAX;
        
        /// <summary>
        /// Walks the enum from Charlie to just below MAX and collects the ticked callsigns in enum
        /// order. With no box ticked, the list is empty.
        /// </summary>
        private List<Callsign> GetCallsigns()
        {
            var values = new List<Callsign>();
            for (var value = Callsign.Charlie; value < Callsign.MAX; value++)
            {
                if (_callsigns[(int)value]) values.Add(value);
            }
            return values;
        }

        private Callsign GetRandomValue()
        {
            var pool = GetCallsigns();
            // The previous pick is removed only when the pool has more than one entry, so a single
            // ticked callsign repeats. Example: with Charlie and Ringo ticked and Ringo drawn
            // last, the pool becomes [Charlie]. Remove does nothing when the previous value is MAX
            // or is no longer ticked.
            if (ExcludePrevious && pool.Count > 1) pool.Remove(_callsign);
            return pool.GetRandomElement(Randomizer);
        }
        
        public override void InitiatePhase(GenerationPhase phase)
        {
            // NewStimulus redraws whatever GenerationFrequency is. NewSet redraws only when
            // GenerationFrequency is NewSet. NewTrial and NewTrack leave the stored callsign
            // unchanged.
            switch (phase)
            {
                case GenerationPhase.NewStimulus:
                    _callsign = GetRandomValue();
                    return;
                case GenerationPhase.NewSet:
                    if (phase != GenerationFrequency) return;
                    _callsign = GetRandomValue();
                    return;
                case GenerationPhase.NewTrial:
                case GenerationPhase.NewTrack:
                    break;
                default:
                    Debug.LogError($"Unexpected GenerationPhase value: {phase}");
                    break;
            }
        }

        List<Callsign> ICallsignSelection.GetCallsigns()
        {
            return GetCallsigns();
        }

        Callsign ICallsignSelection.GetCallsign()
        {
            return _callsign;
        }
    }
}
