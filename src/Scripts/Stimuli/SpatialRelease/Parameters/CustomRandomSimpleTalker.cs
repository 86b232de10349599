// A talker drawn at random from the checked CRM talkers, in one language.
using System.Collections.Generic;
using System.Threading;
using RALNOFEN.Parameters;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
    /// <summary>
    /// The language dropdown lists what GetLanguages returns. All eight talker boxes start checked.
    /// </summary>
    [PropertyChoiceTitle("Random Talker", "CustomRandomSimpleTalker")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq123")]
    [EnumDropdownDisplay("TalkerLanguage", "Language", 0, "GetLanguages")]
    [BoolDisplay("Talker0", "Talker 0", true)]
    [BoolDisplay("Talker1", "Talker 1", true)]
    [BoolDisplay("Talker2", "Talker 2", true)]
    [BoolDisplay("Talker3", "Talker 3", true)]
    [BoolDisplay("Talker4", "Talker 4", true)]
    [BoolDisplay("Talker5", "Talker 5", true)]
    [BoolDisplay("Talker6", "Talker 6", true)]
    [BoolDisplay("Talker7", "Talker 7", true)]
    public class CustomRandomSimpleTalker : RandomizingStimulusPropertyGroup, ITalkerSelection
    {
        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        [DisplayInputField("TalkerLanguage")]
        public TalkerLanguage TalkerLanguage { get; set; }

        /// <summary>
        /// Each TalkerN property reads and writes _talkers[N], so the displayed checkboxes and the
        /// array are the same state.
        /// </summary>
        [DisplayInputField("Talker0")]
        public bool Talker0 { get { return _talkers[0]; } set { _talkers[0] = value; } }
        [DisplayInputField("Talker1")]
        public bool Talker1 { get { return _talkers[1]; } set { _talkers[1] = value; } }
        [DisplayInputField("Talker2")]
        public bool Talker2 { get { return _talkers[2]; } set { _talkers[2] = value; } }
        [DisplayInputField("Talker3")]
        public bool Talker3 { get { return _talkers[3]; } set { _talkers[3] = value; } }
        [DisplayInputField("Talker4")]
        public bool Talker4 { get { return _talkers[4]; } set { _talkers[4] = value; } }
        [DisplayInputField("Talker5")]
        public bool Talker5 { get { return _talkers[5]; } set { _talkers[5] = value; } }
        [DisplayInputField("Talker6")]
        public bool Talker6 { get { return _talkers[6]; } set { _talkers[6] = value; } }
        [DisplayInputField("Talker7")]
        public bool Talker7 { get { return _talkers[7]; } set { _talkers[7] = value; } }

        /// <summary>
        /// The array is sized by Talker.MAX, and the eight properties above index it from 0 to 7.
        /// </summary>
        private readonly bool[] _talkers = new bool[(int)Talker.MAX];
        /// <summary>
        /// This holds a separate talker per thread for the NewTrack frequency. Until a NewTrack
        /// draw happens on a thread, that thread reads Talker.MAX.
        /// </summary>
        private readonly ThreadLocal<Talker> _threadLocalTalker = new ThreadLocal<Talker>(() => Talker.MAX);
        /// <summary>
        /// This is one talker shared by all threads. It is set by NewStimulus, and by NewSet when
        /// that is the chosen frequency.
        /// </summary>
        private Talker _talker = Talker.MAX;

        public static List<ValueNamePair> GetLanguages()
        {
            var languages = new List<ValueNamePair>();
            // Walks the enum from English up to, but not including, MAX, so every value in that
            // range gets an entry.
            for (var language = TalkerLanguage.English; language < TalkerLanguage.MAX; language++)
            {
                languages.Add(new ValueNamePair((int)language, language.ToDisplayName()));
            }
            return languages;
        }

        /// <summary>
        /// Collects the checked talkers in enum order. For example, with only Talker1 and Talker4
        /// checked it returns [_1, _4].
        /// </summary>
        private List<Talker> GetTalkers()
        {
            var values = new List<Talker>();
            for (var value = Talker._0; value < Talker.MAX; value++)
            {
                if (_talkers[(int)value]) values.Add(value);
            }
            return values;
        }

        private Talker GetRandomValue()
        {
            return GetTalkers().GetRandomElement(Randomizer);
        }

        /// <summary>
        /// NewStimulus always redraws the shared talker, whatever the frequency. NewTrack and
        /// NewSet draw only when they match GenerationFrequency. NewTrial draws nothing here,
        /// because GetTalker draws on each call for that frequency.
        /// </summary>
        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.NewStimulus:
                    _talker = GetRandomValue();
                    return;
                case GenerationPhase.NewTrack:
                    if (phase != GenerationFrequency) return;
                    _threadLocalTalker.Value = GetRandomValue();
                    return;
                case GenerationPhase.NewSet:
                    if (phase != GenerationFrequency) return;
                    _talker = GetRandomValue();
                    return;
                case GenerationPhase.NewTrial:
                    break;
                default:
                    Debug.LogError($"Unexpected GenerationPhase value: {phase}");
                    break;
            }
        }

        List<Talker> ITalkerSelection.GetTalkers()
        {
            return GetTalkers();
        }

        TalkerLanguage ITalkerSelection.GetTalkerLanguage()
        {
            return TalkerLanguage;
        }

        /// <summary>
        /// With NewTrial, every call draws again, so two calls in the same trial can disagree.
        /// NewTrack returns the calling thread's value. Every other frequency returns the shared
        /// talker.
        /// </summary>
        Talker ITalkerSelection.GetTalker()
        {
            switch (GenerationFrequency)
            {
                case GenerationPhase.NewTrial:
                    return GetRandomValue();
                case GenerationPhase.NewTrack:
                    return _threadLocalTalker.Value;
                default:
                    return _talker;
            }
        }
    }
}
