/*
 * Chooses a callsign at random from the ticked options, with the moment of drawing set by
 * GenerationFrequency, and hands it out through ICallsignSelection. The eight boolean properties
 * map onto slots of _callsigns, and GetRandomValue draws from the ticked ones with no repeat
 * avoidance. Draws made in a phase land in one of two stores. Stimulus and set draws go to
 * _callsign, which all callers share. Track draws go to _threadLocalCallsign, which keeps one
 * value per thread. GetCallsign reads the store that matches GenerationFrequency, or draws afresh
 * on every call when the frequency is NewTrial.
 */
using System.Collections.Generic;
using System.Threading;
using RALNOFEN.Parameters;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
    [PropertyChoiceTitle("Random Callsign", "CustomRandomSimpleCallsign")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq123")]
    [BoolDisplay("Charlie", "Charlie", true)]
    [BoolDisplay("Ringo", "Ringo", true)]
    [BoolDisplay("Laker", "Laker", true)]
    [BoolDisplay("Hopper", "Hopper", true)]
    [BoolDisplay("Arrow", "Arrow", true)]
    [BoolDisplay("Tiger", "Tiger", true)]
    [BoolDisplay("Eagle", "Eagle", true)]
    [BoolDisplay("Baron", "Baron", true)]
    public class CustomRandomSimpleCallsign : RandomizingStimulusPropertyGroup, ICallsignSelection
    {
        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }
        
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
        
        private bool[] _callsigns = new bool[(int)Callsign.MAX];
        /// <summary>
        /// Holds the per-thread callsign used when the frequency is NewTrack. A thread that has not
        /// yet run a NewTrack phase reads MAX from the factory.
        /// </summary>
        private ThreadLocal<Callsign> _threadLocalCallsign = new ThreadLocal<Callsign>(() => Callsign.MAX);
        /// <summary>
        /// Holds the shared callsign used for NewStimulus and NewSet. It stays MAX until the first
        /// such draw.
        /// </summary>
        private Callsign _callsign = Callsign.MAX;
        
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
            // Every ticked callsign is equally available on each draw, including the one just
            // used.
            return GetCallsigns().GetRandomElement(Randomizer);
        }
        
        public override void InitiatePhase(GenerationPhase phase)
        {
            // NewStimulus always overwrites _callsign, even when GenerationFrequency is NewTrack
            // or NewTrial, where GetCallsign does not read it. NewTrack and NewSet draw only when
            // they match GenerationFrequency.
            switch (phase)
            {
                case GenerationPhase.NewStimulus:
                    _callsign = GetRandomValue();
                    return;
                case GenerationPhase.NewTrack:
                    if (phase != GenerationFrequency) return;
                    // The value is stored per thread, so a later GetCallsign sees it only when
                    // called on the thread that ran this phase.
                    _threadLocalCallsign.Value = GetRandomValue();
                    return;
                case GenerationPhase.NewSet:
                    if (phase != GenerationFrequency) return;
                    _callsign = GetRandomValue();
                    return;
                case GenerationPhase.NewTrial:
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
            // Example: with NewTrial, two calls can return different callsigns. With NewTrack,
            // calls on one thread return the same value until that thread's next NewTrack phase.
            // Unknown frequencies are logged and fall back to _callsign.
            switch (GenerationFrequency)
            {
                case GenerationPhase.NewTrial:
                    return GetRandomValue();
                case GenerationPhase.NewTrack:
                    return _threadLocalCallsign.Value;
                case GenerationPhase.NewSet:
                case GenerationPhase.NewStimulus:
                    return _callsign;
                default:
                    Debug.LogError($"Unexpected GenerationFrequency value: {GenerationFrequency}");
                    return _callsign;
            }
        }
    }
}
