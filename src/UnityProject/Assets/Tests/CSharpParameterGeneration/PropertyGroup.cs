/*
 * Defines stimulus property groups that each supply a color, a number or a talker. The value is
 * either fixed by a setting or drawn at random from an enum range. Each random group keeps its
 * last draw in a field that starts at the MAX sentinel and refreshes it from InitiatePhase, which
 * is called with Trial, Block, Call or None; the interface getters then return that stored value.
 * Candidate lists are rebuilt on every draw by walking the enum from its first listed member up
 * to, but not including, MAX. The custom variants filter that walk through a bool array indexed by
 * the enum value. The simple variants also keep a per-thread value for the Call phase and, with
 * frequency None, draw afresh on each getter call.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RALNOFEN.Parameters;
using UnityEngine;

namespace Stimuli.SpatialRelease
{

    /// <summary>
    /// Draws a color from every member between Blue and MAX, optionally skipping the one drawn
    /// last, and holds it until the next redraw from InitiatePhase.
    /// </summary>
    [PropertyChoiceTitle("Random Color")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [BoolDisplay("ExcludePrevious", "Exclude Previous", true)]
    public class RandomColorSelection : RandomizingStimulusPropertyGroup, IColorSelection
    {
        /// <summary>
        /// Last drawn color. MAX is never in the candidate list, so before the first draw the
        /// getter returns MAX, and an ExcludePrevious removal finds nothing to remove.
        /// </summary>
        private SelectionColor _color = SelectionColor.MAX;

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        [DisplayInputField("ExcludePrevious")]
        public bool ExcludePrevious { get; set; }

        /// <summary>
        /// Builds a new list on each call, so GetRandomValue can remove from it without touching
        /// any shared state. The loop steps the enum by one, so it relies on the members from Blue
        /// to just below MAX being consecutive.
        /// </summary>
        private List<SelectionColor> GetSelectionColors()
        {
            List<SelectionColor> colors = new List<SelectionColor>();
            for (SelectionColor color = SelectionColor.Blue; color < SelectionColor.MAX; color++)
            {
                colors.Add(color);
            }

            return colors;
        }

        private SelectionColor GetRandomValue()
        {
            var values = GetSelectionColors();
            // With ExcludePrevious on, the same color cannot come twice in a row: after Red is
            // drawn, the next draw is among the remaining colors only.
            if (ExcludePrevious)
            {
                values.Remove(_color);
            }

            // Randomizer is inherited from RandomizingStimulusPropertyGroup and is handed to
            // GetRandomElement to make the pick.
            return values.GetRandomElement(Randomizer);
        }

        /// <summary>
        /// The only place _color changes, so the getter keeps returning the same color between
        /// qualifying phases.
        /// </summary>
        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.Trial:
                    _color = GetRandomValue();
                    break;
                case GenerationPhase.Block:
                    // Block phases redraw only when GenerationFrequency is also Block; otherwise
                    // the color from before is kept.
                    if (phase == GenerationFrequency)
                    {
                        _color = GetRandomValue();
                    }
                    break;
                // None and Call leave the stored color as it is.
                case GenerationPhase.None:
                case GenerationPhase.Call:
                    break;
                // Any other value is logged as an error and the stored color is kept.
                default:
                    Debug.LogError($"Unexpected GenerationPhase value: {phase}");
                    break;
            }
        }

        // IColorSelection
        List<SelectionColor> IColorSelection.GetSelectionColors()
        {
            // Returns a new list of all colors on each call, so changes the caller makes to it do
            // not reach this group.
            return GetSelectionColors();
        }

        SelectionColor IColorSelection.GetSelectionColor()
        {
            return _color;
        }
    }

    /// <summary>
    /// Works like the random color group, but only colors whose bool property is on are candidates.
    /// </summary>
    [PropertyChoiceTitle("Custom Random Color")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [BoolDisplay("ExcludePrevious", "Exclude Previous", true)]
    [BoolDisplay("Blue", "Blue", true)]
    [BoolDisplay("Red", "Red", true)]
    [BoolDisplay("White", "White", true)]
    [BoolDisplay("Green", "Green", true)]
    public class CustomRandomColorSelection : RandomizingStimulusPropertyGroup, IColorSelection
    {
        /// <summary>
        /// One flag per enum value, indexed by the color cast to int and sized by MAX. The four
        /// color properties read and write this array rather than fields of their own.
        /// </summary>
        private bool[] _colors = new bool[(int)SelectionColor.MAX];
        /// <summary>
        /// Last drawn color, MAX until the first draw.
        /// </summary>
        private SelectionColor _color = SelectionColor.MAX;

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        [DisplayInputField("ExcludePrevious")]
        public bool ExcludePrevious { get; set; }

        [DisplayInputField("Blue")]
        public bool Blue
        {
            get { return _colors[(int)SelectionColor.Blue]; }
            set { _colors[(int)SelectionColor.Blue] = value; }
        }

        [DisplayInputField("Red")]
        public bool Red
        {
            get { return _colors[(int)SelectionColor.Red]; }
            set { _colors[(int)SelectionColor.Red] = value; }
        }

        [DisplayInputField("White")]
        public bool White
        {
            get { return _colors[(int)SelectionColor.White]; }
            set { _colors[(int)SelectionColor.White] = value; }
        }

        [DisplayInputField("Green")]
        public bool Green
        {
            get { return _colors[(int)SelectionColor.Green]; }
            set { _colors[(int)SelectionColor.Green] = value; }
        }

        private List<SelectionColor> GetSelectionColors()
        {
            List<SelectionColor> colors = new List<SelectionColor>();
            for (SelectionColor color = SelectionColor.Blue; color < SelectionColor.MAX; color++)
            {
                // Only enabled colors enter the list, so with every flag off the list is empty.
                if (_colors[(int)color])
                {
                    colors.Add(color);
                }
            }

            return colors;
        }

        private SelectionColor GetRandomValue()
        {
            var values = GetSelectionColors();
            // The Count check keeps a single enabled color drawable. With only Green on, Green is
            // not removed and is picked again, rather than the draw running on an empty list.
            if (ExcludePrevious && values.Count > 1)
            {
                // If _color is still MAX, or is no longer enabled, Remove finds nothing and every
                // enabled color stays a candidate. Example: with Blue and Red on and Red drawn
                // last, only Blue remains.
                values.Remove(_color);
            }

            return values.GetRandomElement(Randomizer);
        }

        /// <summary>
        /// Same phase handling as RandomColorSelection: Trial redraws, Block redraws only when it
        /// matches GenerationFrequency, and None and Call keep the color.
        /// </summary>
        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.Trial:
                    _color = GetRandomValue();
                    break;
                case GenerationPhase.Block:
                    if (phase == GenerationFrequency)
                    {
                        _color = GetRandomValue();
                    }
                    break;
                case GenerationPhase.None:
                case GenerationPhase.Call:
                    break;
                default:
                    Debug.LogError($"Unexpected GenerationPhase value: {phase}");
                    break;
            }
        }

        // IColorSelection
        List<SelectionColor> IColorSelection.GetSelectionColors()
        {
            // Returns a new list of only the enabled colors.
            return GetSelectionColors();
        }

        SelectionColor IColorSelection.GetSelectionColor()
        {
            return _color;
        }
    }

    /// <summary>
    /// Enabled-color group without ExcludePrevious. Its GenerationFrequency also decides where the
    /// getter reads: the shared field for Block or Trial, a per-thread slot for Call, or a new draw
    /// for None.
    /// </summary>
    [PropertyChoiceTitle("Random Color", "CustomRandomSimpleColor")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq123")]
    [BoolDisplay("Blue", "Blue", true)]
    [BoolDisplay("Red", "Red", true)]
    [BoolDisplay("White", "White", true)]
    [BoolDisplay("Green", "Green", true)]
    public class CustomRandomSimpleColorSelection : RandomizingStimulusPropertyGroup, IColorSelection
    {
        /// <summary>
        /// Flags per enum value, indexed by the color cast to int and backing the four color
        /// properties.
        /// </summary>
        private bool[] _colors = new bool[(int)SelectionColor.MAX];
        /// <summary>
        /// Holds the Call-frequency color separately for each thread. A thread that has not yet run
        /// a Call phase gets MAX from the factory.
        /// </summary>
        private ThreadLocal<SelectionColor> _threadLocalColor = new ThreadLocal<SelectionColor>(() => SelectionColor.MAX);
        /// <summary>
        /// Color shared by all threads, set by Trial and Block phases.
        /// </summary>
        private SelectionColor _color = SelectionColor.MAX;

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        [DisplayInputField("Blue")]
        public bool Blue
        {
            get { return _colors[(int)SelectionColor.Blue]; }
            set { _colors[(int)SelectionColor.Blue] = value; }
        }

        [DisplayInputField("Red")]
        public bool Red
        {
            get { return _colors[(int)SelectionColor.Red]; }
            set { _colors[(int)SelectionColor.Red] = value; }
        }

        [DisplayInputField("White")]
        public bool White
        {
            get { return _colors[(int)SelectionColor.White]; }
            set { _colors[(int)SelectionColor.White] = value; }
        }

        [DisplayInputField("Green")]
        public bool Green
        {
            get { return _colors[(int)SelectionColor.Green]; }
            set { _colors[(int)SelectionColor.Green] = value; }
        }

        private List<SelectionColor> GetSelectionColors()
        {
            List<SelectionColor> colors = new List<SelectionColor>();
            for (SelectionColor color = SelectionColor.Blue; color < SelectionColor.MAX; color++)
            {
                if (_colors[(int)color])
                {
                    colors.Add(color);
                }
            }

            return colors;
        }

        private SelectionColor GetRandomValue()
        {
            // There is no exclusion of the previous value, so the same color may be drawn twice in
            // a row.
            return GetSelectionColors().GetRandomElement(Randomizer);
        }

        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.Trial:
                    _color = GetRandomValue();
                    break;
                case GenerationPhase.Call:
                    // The new color is stored only for the thread running this Call phase; other
                    // threads keep their own value.
                    if (phase == GenerationFrequency)
                        _threadLocalColor.Value = GetRandomValue();
                    break;
                case GenerationPhase.Block:
                    if (phase == GenerationFrequency)
                    {
                        // Written only when the configured frequency is Block.
                        _color = GetRandomValue();
                    }
                    break;
                case GenerationPhase.None:
                    break;
                default:
                    Debug.LogError($"Unexpected GenerationPhase value: {phase}");
                    break;
            }
        }

        // IColorSelection
        List<SelectionColor> IColorSelection.GetSelectionColors()
        {
            return GetSelectionColors();
        }

        SelectionColor IColorSelection.GetSelectionColor()
        {
            // Branches on the configured frequency rather than on the last phase run, so it reads
            // from the store that this frequency fills.
            switch (GenerationFrequency)
            {
                case GenerationPhase.None:
                    // With frequency None nothing is stored, and every call draws a new color from
                    // the enabled set.
                    return GetRandomValue();
                case GenerationPhase.Call:
                    // Reads the calling thread's own value, which is MAX if that thread has not
                    // run a Call phase.
                    return _threadLocalColor.Value;
                case GenerationPhase.Block:
                case GenerationPhase.Trial:
                    return _color;
                default:
                    // After logging, falls back to the shared color.
                    Debug.LogError($"Unexpected GenerationFrequency value: {GenerationFrequency}");
                    return _color;
            }
        }
    }

    /// <summary>
    /// Supplies one number chosen in the display and never changes it; this group has no
    /// randomizing base and no phase handling.
    /// </summary>
    [PropertyChoiceTitle("Fixed Number")]
    [EnumDropdownDisplay("SelectionNumber", "Number", 0, "GetNumbers")]
    public class FixedNumberSelection : StimulusPropertyGroup, INumberSelection
    {
        [DisplayInputField("SelectionNumber")]
        public SelectionNumber SelectionNumber { get; set; }

        SelectionNumber INumberSelection.GetSelectionNumber()
        {
            // Returns the setting as is, with no sentinel or draw involved.
            return SelectionNumber;
        }

        List<SelectionNumber> INumberSelection.GetSelectionNumbers() {
            // A one-item list, so callers see exactly one candidate, the fixed number.
            return new List<SelectionNumber> {SelectionNumber};
        }

        /// <summary>
        /// Lists every number from _1 up to just below MAX as int value and ToCleanString name
        /// pairs. The string passed to EnumDropdownDisplay on this class matches this method's
        /// name.
        /// </summary>
        public static List<ValueNamePair> GetNumbers()
        {
            List<ValueNamePair> numbers = new List<ValueNamePair>();
            for (SelectionNumber number = SelectionNumber._1; number < SelectionNumber.MAX; number++)
            {
                numbers.Add(new ValueNamePair((int)number, number.ToCleanString()));
            }
            return numbers;
        }
    }

    /// <summary>
    /// Draws a number from the full range _1 to just below MAX, optionally skipping the previous
    /// one, and holds it between redraws.
    /// </summary>
    [PropertyChoiceTitle("Random Number")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [BoolDisplay("ExcludePrevious", "Exclude Previous", true)]
    public class RandomNumberSelection : RandomizingStimulusPropertyGroup, INumberSelection
    {
        /// <summary>
        /// Last drawn number. MAX lies outside the candidate range, so the first ExcludePrevious
        /// removal finds nothing.
        /// </summary>
        private SelectionNumber _number = SelectionNumber.MAX;

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        [DisplayInputField("ExcludePrevious")]
        public bool ExcludePrevious { get; set; }

        /// <summary>
        /// Builds a new list of every number on each call, so it can be changed freely by
        /// GetRandomValue.
        /// </summary>
        private List<SelectionNumber> GetSelectionNumbers()
        {
            List<SelectionNumber> numbers = new List<SelectionNumber>();
            for (SelectionNumber number = SelectionNumber._1; number < SelectionNumber.MAX; number++)
            {
                numbers.Add(number);
            }

            return numbers;
        }

        private SelectionNumber GetRandomValue()
        {
            var values = GetSelectionNumbers();
            // There is no Count guard here. The previous number is always removed from the full
            // range, so it never repeats while ExcludePrevious is on.
            if (ExcludePrevious)
            {
                values.Remove(_number);
            }

            return values.GetRandomElement(Randomizer);
        }

        /// <summary>
        /// Trial redraws, Block redraws only when it matches GenerationFrequency, and None and Call
        /// keep the number.
        /// </summary>
        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.Trial:
                    _number = GetRandomValue();
                    break;
                case GenerationPhase.Block:
                    if (phase == GenerationFrequency)
                    {
                        _number = GetRandomValue();
                    }
                    break;
                case GenerationPhase.None:
                case GenerationPhase.Call:
                    break;
                default:
                    Debug.LogError($"Unexpected GenerationPhase value: {phase}");
                    break;
            }
        }

        // INumberSelection
        List<SelectionNumber> INumberSelection.GetSelectionNumbers()
        {
            // A new list of every number, independent of this group's state.
            return GetSelectionNumbers();
        }

        SelectionNumber INumberSelection.GetSelectionNumber()
        {
            // Returns MAX until the first Trial or qualifying Block phase has run.
            return _number;
        }
    }

    /// <summary>
    /// Random number limited to the numbers whose flag is on, with optional exclusion of the
    /// previous draw.
    /// </summary>
    [PropertyChoiceTitle("Custom Random Number")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [BoolDisplay("ExcludePrevious", "Exclude Previous", true)]
    [BoolDisplay("One", "One", true)]
    [BoolDisplay("Two", "Two", true)]
    [BoolDisplay("Three", "Three", true)]
    [BoolDisplay("Four", "Four", true)]
    [BoolDisplay("Five", "Five", true)]
    [BoolDisplay("Six", "Six", true)]
    [BoolDisplay("Seven", "Seven", true)]
    [BoolDisplay("Eight", "Eight", true)]
    public class CustomRandomNumberSelection : RandomizingStimulusPropertyGroup, INumberSelection
    {
        /// <summary>
        /// One flag per number, indexed by the enum cast to int and sized by MAX. The eight number
        /// properties map onto entries _1 to _8.
        /// </summary>
        private bool[] _numbers = new bool[(int)SelectionNumber.MAX];
        /// <summary>
        /// Last drawn number, MAX until the first draw.
        /// </summary>
        private SelectionNumber _number = SelectionNumber.MAX;

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        [DisplayInputField("ExcludePrevious")]
        public bool ExcludePrevious { get; set; }

        [DisplayInputField("One")]
        public bool One
        {
            get { return _numbers[(int)SelectionNumber._1]; }
            set { _numbers[(int)SelectionNumber._1] = value; }
        }

        [DisplayInputField("Two")]
        public bool Two
        {
            get { return _numbers[(int)SelectionNumber._2]; }
            set { _numbers[(int)SelectionNumber._2] = value; }
        }

        [DisplayInputField("Three")]
        public bool Three
        {
            get { return _numbers[(int)SelectionNumber._3]; }
            set { _numbers[(int)SelectionNumber._3] = value; }
        }

        [DisplayInputField("Four")]
        public bool Four
        {
            get { return _numbers[(int)SelectionNumber._4]; }
            set { _numbers[(int)SelectionNumber._4] = value; }
        }

        [DisplayInputField("Five")]
        public bool Five
        {
            get { return _numbers[(int)SelectionNumber._5]; }
            set { _numbers[(int)SelectionNumber._5] = value; }
        }

        [DisplayInputField("Six")]
        public bool Six
        {
            get { return _numbers[(int)SelectionNumber._6]; }
            set { _numbers[(int)SelectionNumber._6] = value; }
        }

        [DisplayInputField("Seven")]
        public bool Seven
        {
            get { return _numbers[(int)SelectionNumber._7]; }
            set { _numbers[(int)SelectionNumber._7] = value; }
        }

        [DisplayInputField("Eight")]
        public bool Eight
        {
            get { return _numbers[(int)SelectionNumber._8]; }
            set { _numbers[(int)SelectionNumber._8] = value; }
        }

        private List<SelectionNumber> GetSelectionNumbers()
        {
            List<SelectionNumber> numbers = new List<SelectionNumber>();
            for (SelectionNumber number = SelectionNumber._1; number < SelectionNumber.MAX; number++)
            {
                // Only flagged numbers are listed, so an all-off setup yields an empty list.
                if (_numbers[(int)number])
                {
                    numbers.Add(number);
                }
            }

            return numbers;
        }

        private SelectionNumber GetRandomValue()
        {
            var values = GetSelectionNumbers();
            // Exclusion only happens with at least two candidates. With One and Four on and Four
            // drawn last, only One remains; with only Four on, Four is kept and drawn again.
            if (ExcludePrevious && values.Count > 1)
            {
                values.Remove(_number);
            }

            return values.GetRandomElement(Randomizer);
        }

        /// <summary>
        /// Same phase rules as CustomRandomColorSelection, applied to _number.
        /// </summary>
        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.Trial:
                    _number = GetRandomValue();
                    break;
                case GenerationPhase.Block:
                    if (phase == GenerationFrequency)
                    {
                        _number = GetRandomValue();
                    }
                    break;
                case GenerationPhase.None:
                case GenerationPhase.Call:
                    break;
                default:
                    Debug.LogError($"Unexpected GenerationPhase value: {phase}");
                    break;
            }
        }

        // INumberSelection
        List<SelectionNumber> INumberSelection.GetSelectionNumbers()
        {
            // A new list of only the enabled numbers.
            return GetSelectionNumbers();
        }

        SelectionNumber INumberSelection.GetSelectionNumber()
        {
            return _number;
        }
    }

    /// <summary>
    /// Enabled-number group without ExcludePrevious whose GenerationFrequency picks the store the
    /// getter reads: shared, per-thread, or a fresh draw.
    /// </summary>
    [PropertyChoiceTitle("Random Number", "CustomRandomSimpleNumber")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq123")]
    [BoolDisplay("One", "One", true)]
    [BoolDisplay("Two", "Two", true)]
    [BoolDisplay("Three", "Three", true)]
    [BoolDisplay("Four", "Four", true)]
    [BoolDisplay("Five", "Five", true)]
    [BoolDisplay("Six", "Six", true)]
    [BoolDisplay("Seven", "Seven", true)]
    [BoolDisplay("Eight", "Eight", true)]
    public class CustomRandomSimpleNumberSelection : RandomizingStimulusPropertyGroup, INumberSelection
    {
        /// <summary>
        /// Flags backing the eight number properties, indexed by the enum cast to int.
        /// </summary>
        private bool[] _numbers = new bool[(int)SelectionNumber.MAX];
        /// <summary>
        /// Per-thread number for Call frequency. A thread that has never run a Call phase reads
        /// MAX.
        /// </summary>
        private ThreadLocal<SelectionNumber> _threadLocalNumber = new ThreadLocal<SelectionNumber>(() => SelectionNumber.MAX);
        /// <summary>
        /// Shared number, set by Trial and by Block when the frequency is Block.
        /// </summary>
        private SelectionNumber _number = SelectionNumber.MAX;

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        [DisplayInputField("One")]
        public bool One
        {
            get { return _numbers[(int)SelectionNumber._1]; }
            set { _numbers[(int)SelectionNumber._1] = value; }
        }

        [DisplayInputField("Two")]
        public bool Two
        {
            get { return _numbers[(int)SelectionNumber._2]; }
            set { _numbers[(int)SelectionNumber._2] = value; }
        }

        [DisplayInputField("Three")]
        public bool Three
        {
            get { return _numbers[(int)SelectionNumber._3]; }
            set { _numbers[(int)SelectionNumber._3] = value; }
        }

        [DisplayInputField("Four")]
        public bool Four
        {
            get { return _numbers[(int)SelectionNumber._4]; }
            set { _numbers[(int)SelectionNumber._4] = value; }
        }

        [DisplayInputField("Five")]
        public bool Five
        {
            get { return _numbers[(int)SelectionNumber._5]; }
            set { _numbers[(int)SelectionNumber._5] = value; }
        }

        [DisplayInputField("Six")]
        public bool Six
        {
            get { return _numbers[(int)SelectionNumber._6]; }
            set { _numbers[(int)SelectionNumber._6] = value; }
        }

        [DisplayInputField("Seven")]
        public bool Seven
        {
            get { return _numbers[(int)SelectionNumber._7]; }
            set { _numbers[(int)SelectionNumber._7] = value; }
        }

        [DisplayInputField("Eight")]
        public bool Eight
        {
            get { return _numbers[(int)SelectionNumber._8]; }
            set { _numbers[(int)SelectionNumber._8] = value; }
        }

        private List<SelectionNumber> GetSelectionNumbers()
        {
            List<SelectionNumber> numbers = new List<SelectionNumber>();
            for (SelectionNumber number = SelectionNumber._1; number < SelectionNumber.MAX; number++)
            {
                if (_numbers[(int)number])
                {
                    numbers.Add(number);
                }
            }

            return numbers;
        }

        private SelectionNumber GetRandomValue()
        {
            // Repeats are allowed because nothing removes the previous value.
            return GetSelectionNumbers().GetRandomElement(Randomizer);
        }

        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.Trial:
                    _number = GetRandomValue();
                    break;
                case GenerationPhase.Call:
                    // Stores the draw only for the current thread.
                    if (phase == GenerationFrequency)
                        _threadLocalNumber.Value = GetRandomValue();
                    break;
                case GenerationPhase.Block:
                    if (phase == GenerationFrequency)
                    {
                        _number = GetRandomValue();
                    }
                    break;
                case GenerationPhase.None:
                    break;
                default:
                    Debug.LogError($"Unexpected GenerationPhase value: {phase}");
                    break;
            }
        }

        // INumberSelection
        List<SelectionNumber> INumberSelection.GetSelectionNumbers()
        {
            return GetSelectionNumbers();
        }

        SelectionNumber INumberSelection.GetSelectionNumber()
        {
            // With None, every call draws anew. Call reads the thread slot, Block and Trial read
            // the shared field, and an unknown value is logged before the shared field is
            // returned.
            switch (GenerationFrequency)
            {
                case GenerationPhase.None:
                    return GetRandomValue();
                case GenerationPhase.Call:
                    return _threadLocalNumber.Value;
                case GenerationPhase.Block:
                case GenerationPhase.Trial:
                    return _number;
                default:
                    Debug.LogError($"Unexpected GenerationFrequency value: {GenerationFrequency}");
                    return _number;
            }
        }
    }

    /// <summary>
    /// Supplies a talker and language both chosen in the display and never changed.
    /// </summary>
    [PropertyChoiceTitle("Fixed Talker")]
    [EnumDropdownDisplay("Talker", "Talker", 0, "GetTalkersList")]
    [EnumDropdownDisplay("TalkerLanguage", "Language", 0, "GetLanguages")]
    public class FixedTalker : StimulusPropertyGroup, ITalkerSelection
    {
        [DisplayInputField("Talker")]
        public Talker Talker { get; set; }

        [DisplayInputField("TalkerLanguage")]
        public TalkerLanguage TalkerLanguage { get; set; }

        /// <summary>
        /// Offers only English and Spanish, each as its int value and ToDisplayName text.
        /// </summary>
        public static List<ValueNamePair> GetLanguages()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)TalkerLanguage.English, TalkerLanguage.English.ToDisplayName()),
                new ValueNamePair((int)TalkerLanguage.Spanish, TalkerLanguage.Spanish.ToDisplayName())
            };
        }

        Talker ITalkerSelection.GetTalker()
        {
            return Talker;
        }

        List<Talker> ITalkerSelection.GetTalkers()
        {
            // A one-item list holding the fixed talker.
            return new List<Talker> { Talker };
        }

        TalkerLanguage ITalkerSelection.GetTalkerLanguage()
        {
            // Returns the language setting unchanged.
            return TalkerLanguage;
        }

        /// <summary>
        /// Lists every talker from _0 up to just below MAX as int value and ToCleanString name
        /// pairs; the string given to EnumDropdownDisplay matches this method's name.
        /// </summary>
        public static List<ValueNamePair> GetTalkersList()
        {
            List<ValueNamePair> talkers = new List<ValueNamePair>();
            for (Talker talker = Talker._0; talker < Talker.MAX; talker++)
            {
                talkers.Add(new ValueNamePair((int)talker, talker.ToCleanString()));
            }
            return talkers;
        }
    }

    /// <summary>
    /// Draws a talker from the range _0 to just below MAX on each qualifying phase, while the
    /// language stays a fixed setting.
    /// </summary>
    [PropertyChoiceTitle("Random Talker")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [BoolDisplay("ExcludePrevious", "Exclude Previous", true)]
    [EnumDropdownDisplay("TalkerLanguage", "Language", 0, "GetLanguages")]
    public class RandomTalker : RandomizingStimulusPropertyGroup, ITalkerSelection
    {
        /// <summary>
        /// Last drawn talker. MAX is outside the candidate range, so the getter returns MAX before
        /// the first draw.
        /// </summary>
        private Talker _talker = Talker.MAX;

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        [DisplayInputField("ExcludePrevious")]
        public bool ExcludePrevious { get; set; }

        [DisplayInputField("TalkerLanguage")]
        public TalkerLanguage TalkerLanguage { get; set; }

        /// <summary>
        /// Same two languages, English and Spanish, as FixedTalker offers.
        /// </summary>
        public static List<ValueNamePair> GetLanguages()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)TalkerLanguage.English, TalkerLanguage.English.ToDisplayName()),
                new ValueNamePair((int)TalkerLanguage.Spanish, TalkerLanguage.Spanish.ToDisplayName())
            };
        }

        /// <summary>
        /// Builds a new list of all talkers on each call, so removal in GetRandomValue leaves
        /// nothing shared behind.
        /// </summary>
        private List<Talker> GetTalkers()
        {
            List<Talker> talkers = new List<Talker>();
            for (Talker talker = Talker._0; talker < Talker.MAX; talker++)
            {
                talkers.Add(talker);
            }

            return talkers;
        }

        private Talker GetRandomValue()
        {
            var values = GetTalkers();
            // There is no Count guard, so with ExcludePrevious on the previous talker is always
            // taken out of the full range.
            if (ExcludePrevious)
            {
                values.Remove(_talker);
            }

            return values.GetRandomElement(Randomizer);
        }

        /// <summary>
        /// Trial redraws, Block redraws only when it matches GenerationFrequency, and None and Call
        /// keep the talker.
        /// </summary>
        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.Trial:
                    _talker = GetRandomValue();
                    break;
                case GenerationPhase.Block:
                    if (phase == GenerationFrequency)
                    {
                        _talker = GetRandomValue();
                    }
                    break;
                case GenerationPhase.None:
                case GenerationPhase.Call:
                    break;
                default:
                    Debug.LogError($"Unexpected GenerationPhase value: {phase}");
                    break;
            }
        }

        // ITalkerSelection
        List<Talker> ITalkerSelection.GetTalkers()
        {
            // A new list of all talkers on each call.
            return GetTalkers();
        }

        Talker ITalkerSelection.GetTalker()
        {
            return _talker;
        }

        TalkerLanguage ITalkerSelection.GetTalkerLanguage()
        {
            // The language is never randomized; it is whatever the setting holds.
            return TalkerLanguage;
        }
    }
}
