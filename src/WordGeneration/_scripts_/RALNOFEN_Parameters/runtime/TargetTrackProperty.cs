/*
 * Decides a masker's colour, number and talker (with its language) from a target track and a
 * masking track, with each selection strategy written as its own property group with display
 * attributes for its settings. Each randomizing strategy stores its pick in a field where the
 * enum's MAX value means nothing has been chosen yet. GenerateX returns that stored pick until
 * InitiatePhase clears it, which happens at Wrapup every time and at Intermission only when
 * GenerationFrequency is Intermission. Match-target strategies copy the target's current value on
 * every GenerateX call, and fixed strategies return their configured value. GetX only reads what
 * was stored, so it reports MAX until GenerateX has run since the last reset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Stimuli.SpatialRelease
{
    /// <summary>
    /// Copies the target track's colour to the masker each time a colour is generated; it never
    /// draws at random and does not check its stored value before overwriting it.
    /// </summary>
    [RALNOFEN.Parameters.PropertyChoiceTitleAttribute("Match Target", "")]
    public class MatchTargetColor : RALNOFEN.Parameters.StimulusPropertyGroup, IMaskerColorSelection
    {
        /// <summary>
        /// Last colour taken from the target; SelectionColor.MAX means none has been taken since
        /// the last reset, and GetColor passes that MAX straight through.
        /// </summary>
        private SelectionColor _color = SelectionColor.MAX;


        /// <summary>
        /// Clears the stored colour at both Intermission and Wrapup, so GetColor reports MAX until
        /// the next GenerateColor; Initiation and Construction leave it alone, and any other phase
        /// value is logged as an error with no state change.
        /// </summary>
        override public void InitiatePhase(RALNOFEN.Parameters.GenerationPhase phase)
        {
            switch(phase)
            {
                case RALNOFEN.Parameters.GenerationPhase.Initiation: break;
                case RALNOFEN.Parameters.GenerationPhase.Construction: break;
                case RALNOFEN.Parameters.GenerationPhase.Intermission:
                case RALNOFEN.Parameters.GenerationPhase.Wrapup:
                    _color = SelectionColor.MAX;
                    break;
                default:
                    Debug.LogError(string.Format("Unexpected GenerationPhase value: {0}", phase));
                    break;
            }
        }

        /// <summary>
        /// Replaces the stored colour with the target's current one on every call, so a second call
        /// after the target changes picks up the new colour.
        /// </summary>
        SelectionColor IMaskerColorSelection.GenerateColor(ITargetTrack targetTrack, IMaskingTrack maskingTrack)
        {
            _color = targetTrack.GetColor();
            return _color;
        }

        /// <summary>
        /// Returns the colour from the last GenerateColor, or MAX if none has run since the last
        /// Intermission or Wrapup.
        /// </summary>
        SelectionColor IMaskerColorSelection.GetColor()
        {
            return _color;
        }
    }

    /// <summary>
    /// Draws the masker colour at random from the target track's colour set and keeps it until
    /// reset, optionally leaving out the colours the target and masking tracks currently hold.
    /// </summary>
    [RALNOFEN.Parameters.PropertyChoiceTitleAttribute("Draw From Target Set", "")]
    [RALNOFEN.Parameters.EnumDropdownDisplayAttribute("GenerationFrequency", "Generation Frequency", (int)RALNOFEN.Parameters.GenerationPhase.Intermission, "GenFreq23")]
    [RALNOFEN.Parameters.BoolDisplayAttribute("EnforceExclusivity", "Enforce Color Exclusivity", true)]
    public class DrawFromTargetColor : RALNOFEN.Parameters.RandomizingStimulusPropertyGroup, IMaskerColorSelection
    {
        /// <summary>
        /// Phase at which the stored draw is discarded; InitiatePhase only compares it at
        /// Intermission, so any other value keeps the colour across intermissions until Wrapup
        /// clears it.
        /// </summary>
        [RALNOFEN.Parameters.DisplayInputField("GenerationFrequency")]
        public RALNOFEN.Parameters.GenerationPhase GenerationFrequency { get; set; }

        /// <summary>
        /// When true, GenerateColor removes the target's and the masking track's current colours
        /// from the candidates before drawing.
        /// </summary>
        [RALNOFEN.Parameters.DisplayInputField("EnforceExclusivity")]
        public bool EnforceExclusivity { get; set; }

        /// <summary>
        /// Stored draw; MAX marks "not drawn yet" and makes the next GenerateColor draw afresh.
        /// </summary>
        private SelectionColor _color = SelectionColor.MAX;

        /// <summary>
        /// Example: with GenerationFrequency set to Wrapup, each Intermission leaves _color
        /// untouched, so every GenerateColor call until Wrapup returns the first colour drawn; with
        /// it set to Intermission, a new colour is drawn after each Intermission.
        /// </summary>
        override public void InitiatePhase(RALNOFEN.Parameters.GenerationPhase phase)
        {
            switch(phase)
            {
                case RALNOFEN.Parameters.GenerationPhase.Initiation: break;
                case RALNOFEN.Parameters.GenerationPhase.Construction: break;
                case RALNOFEN.Parameters.GenerationPhase.Intermission:
                    if(phase == GenerationFrequency)
                    { _color = SelectionColor.MAX; }
                    break;
                case RALNOFEN.Parameters.GenerationPhase.Wrapup:
                    _color = SelectionColor.MAX;
                    break;
                default:
                    Debug.LogError(string.Format("Unexpected GenerationPhase value: {0}", phase));
                    break;
            }
        }

        /// <summary>
        /// Returns the stored colour if one exists; otherwise takes the target's colour list,
        /// optionally strips the two current colours, and stores a random pick. Example: list
        /// {Blue, Red, White}, target Red, masking Blue, exclusivity on leaves {White}, so White is
        /// chosen.
        /// </summary>
        SelectionColor IMaskerColorSelection.GenerateColor(ITargetTrack targetTrack, IMaskingTrack maskingTrack)
        {
            if(_color != SelectionColor.MAX)
            { return _color; }

            List<SelectionColor> colorSet = targetTrack.GetColors();
            if(EnforceExclusivity)
            {
                // List.Remove drops only the first matching entry and does nothing when the colour
                // is absent, so when the target and masking colours are equal the second removal
                // has no effect.
                colorSet.Remove(targetTrack.GetColor());
                colorSet.Remove(maskingTrack.GetColor());
            }

            // If exclusivity removed every candidate, the list handed to GetRandomElement is empty
            // at this point.
            _color = colorSet.GetRandomElement(Randomizer);
            return _color;
        }

        /// <summary>
        /// Reads the stored draw without drawing; MAX until GenerateColor has run since the last
        /// reset.
        /// </summary>
        SelectionColor IMaskerColorSelection.GetColor()
        {
            return _color;
        }
    }

    /// <summary>
    /// Always reports the colour chosen in its setting and ignores both tracks; it keeps no
    /// generated state, so phase changes don't alter what it returns.
    /// </summary>
    [RALNOFEN.Parameters.PropertyChoiceTitleAttribute("Fixed Color", "")]
    [RALNOFEN.Parameters.EnumDropdownDisplayAttribute("Color", "Color", (int)SelectionColor.Blue, "GetColorsList")]
    public class FixedMaskerColor : RALNOFEN.Parameters.StimulusPropertyGroup, IMaskerColorSelection
    {
        /// <summary>
        /// Configured colour; GetColor and GenerateColor both return it, so it can be read before
        /// any generation.
        /// </summary>
        [RALNOFEN.Parameters.DisplayInputField("Color")]
        public SelectionColor Color { get; set; }

        SelectionColor IMaskerColorSelection.GetColor()
        {
            return Color;
        }

        SelectionColor IMaskerColorSelection.GenerateColor(ITargetTrack targetTrack, IMaskingTrack maskingTrack)
        {
            return Color;
        }

        /// <summary>
        /// Builds dropdown entries by stepping the enum from Blue up to but not including MAX,
        /// pairing each integer value with its clean name; because ++s adds one to the underlying
        /// integer, the values in that range must be consecutive to each be listed once.
        /// </summary>
        static public List<RALNOFEN.Parameters.ValueNamePair> GetColorsList()
        {
            List<RALNOFEN.Parameters.ValueNamePair> list = new List<RALNOFEN.Parameters.ValueNamePair>();
            for(SelectionColor s = SelectionColor.Blue; s < SelectionColor.MAX; ++s)
            {
                list.Add(new RALNOFEN.Parameters.ValueNamePair((int)s, s.ToCleanString()));
            }
            return list;
        }
    }

    /// <summary>
    /// Draws the masker colour at random from every colour between Blue and MAX rather than from
    /// the target's set, with the same storing, reset and exclusivity rules as the target-set draw.
    /// </summary>
    [RALNOFEN.Parameters.PropertyChoiceTitleAttribute("Random Color", "")]
    [RALNOFEN.Parameters.EnumDropdownDisplayAttribute("GenerationFrequency", "Generation Frequency", (int)RALNOFEN.Parameters.GenerationPhase.Intermission, "GenFreq23")]
    [RALNOFEN.Parameters.BoolDisplayAttribute("EnforceExclusivity", "Enforce Color Exclusivity", true)]
    public class RandomMaskerColor : RALNOFEN.Parameters.RandomizingStimulusPropertyGroup, IMaskerColorSelection
    {
        /// <summary>
        /// Only compared at Intermission; any other value defers the reset to Wrapup.
        /// </summary>
        [RALNOFEN.Parameters.DisplayInputField("GenerationFrequency")]
        public RALNOFEN.Parameters.GenerationPhase GenerationFrequency { get; set; }

        [RALNOFEN.Parameters.DisplayInputField("EnforceExclusivity")]
        public bool EnforceExclusivity { get; set; }

        /// <summary>
        /// Stored draw; MAX means the next GenerateColor will draw.
        /// </summary>
        private SelectionColor _color = SelectionColor.MAX;

        /// <summary>
        /// Intermission clears the draw only when GenerationFrequency matches it; Wrapup always
        /// clears it.
        /// </summary>
        override public void InitiatePhase(RALNOFEN.Parameters.GenerationPhase phase)
        {
            switch(phase)
            {
                case RALNOFEN.Parameters.GenerationPhase.Initiation: break;
                case RALNOFEN.Parameters.GenerationPhase.Construction: break;
                case RALNOFEN.Parameters.GenerationPhase.Intermission:
                    if(phase == GenerationFrequency)
                    { _color = SelectionColor.MAX; }
                    break;
                case RALNOFEN.Parameters.GenerationPhase.Wrapup:
                    _color = SelectionColor.MAX;
                    break;
                default:
                    Debug.LogError(string.Format("Unexpected GenerationPhase value: {0}", phase));
                    break;
            }
        }

        /// <summary>
        /// Builds a new list of every colour from Blue up to MAX on each call, so the removals made
        /// in GenerateColor never shrink later draws.
        /// </summary>
        List<SelectionColor> GetColors()
        {
            List<SelectionColor> list = new List<SelectionColor>();

            for(SelectionColor s = SelectionColor.Blue; s < SelectionColor.MAX; ++s)
            { list.Add(s); }

            return list;
        }

        /// <summary>
        /// Example: with exclusivity on, target Green and masking White, both are removed and the
        /// pick comes from the colours left; with exclusivity off the masker may land on either
        /// track's colour.
        /// </summary>
        SelectionColor IMaskerColorSelection.GenerateColor(ITargetTrack targetTrack, IMaskingTrack maskingTrack)
        {
            if(_color != SelectionColor.MAX)
            { return _color; }

            List<SelectionColor> colorSet = GetColors();
            if(EnforceExclusivity)
            {
                colorSet.Remove(targetTrack.GetColor());
                colorSet.Remove(maskingTrack.GetColor());
            }

            // An empty list reaches GetRandomElement here only if the whole colour range was
            // removed by the two exclusivity removals.
            _color = colorSet.GetRandomElement(Randomizer);
            return _color;
        }

        SelectionColor IMaskerColorSelection.GetColor()
        {
            return _color;
        }
    }

    /// <summary>
    /// Same random draw, storing and reset as the plain random colour, but only colours whose
    /// checkbox is ticked are candidates.
    /// </summary>
    [RALNOFEN.Parameters.PropertyChoiceTitleAttribute("Custom Random Color", "")]
    [RALNOFEN.Parameters.EnumDropdownDisplayAttribute("GenerationFrequency", "Generation Frequency", (int)RALNOFEN.Parameters.GenerationPhase.Intermission, "GenFreq23")]
    [RALNOFEN.Parameters.BoolDisplayAttribute("EnforceExclusivity", "Enforce Color Exclusivity", true)]
    [RALNOFEN.Parameters.BoolDisplay("Blue"  , "Blue",   true)]
    [RALNOFEN.Parameters.BoolDisplay("Red"   , "Red",    true)]
    [RALNOFEN.Parameters.BoolDisplay("White" , "White",  true)]
    [RALNOFEN.Parameters.BoolDisplay("Green" , "Green",  true)]
    public class CustomRandomMaskerColor : RALNOFEN.Parameters.RandomizingStimulusPropertyGroup, IMaskerColorSelection
    {
        [RALNOFEN.Parameters.DisplayInputField("GenerationFrequency")]
        public RALNOFEN.Parameters.GenerationPhase GenerationFrequency { get; set; }

        [RALNOFEN.Parameters.DisplayInputField("EnforceExclusivity")]
        public bool EnforceExclusivity { get; set; }

        /// <summary>
        /// One flag per colour, indexed by the colour's integer value; with length 4, each colour
        /// from Blue to before MAX must have an integer value below 4, since both the properties
        /// and GetColors index by that value.
        /// </summary>
        private bool[] _colors = new bool[4];

        /// <summary>
        /// Each checkbox property reads and writes the matching slot of _colors, so the settings
        /// and GetColors share one store.
        /// </summary>
        [RALNOFEN.Parameters.DisplayInputField("Blue")]
        public bool Blue   { get => _colors[(int)SelectionColor.Blue ]; set { _colors[(int)SelectionColor.Blue ] = value; } }

        [RALNOFEN.Parameters.DisplayInputField("Red")]
        public bool Red    { get => _colors[(int)SelectionColor.Red  ]; set { _colors[(int)SelectionColor.Red  ] = value; } }

        [RALNOFEN.Parameters.DisplayInputField("White")]
        public bool White  { get => _colors[(int)SelectionColor.White]; set { _colors[(int)SelectionColor.White] = value; } }

        [RALNOFEN.Parameters.DisplayInputField("Green")]
        public bool Green  { get => _colors[(int)SelectionColor.Green]; set { _colors[(int)SelectionColor.Green] = value; } }


        /// <summary>
        /// Example: with only Blue and Green ticked it returns {Blue, Green}; with none ticked it
        /// returns an empty list.
        /// </summary>
        List<SelectionColor> GetColors()
        {
            List<SelectionColor> list = new List<SelectionColor>();

            for(SelectionColor s = SelectionColor.Blue; s < SelectionColor.MAX; ++s)
            {
                if( _colors[(int)s] )
                { list.Add(s); }
            }

            return list;
        }

        /// <summary>
        /// Stored draw; MAX means the next GenerateColor will draw from the ticked colours.
        /// </summary>
        private SelectionColor _color = SelectionColor.MAX;

        /// <summary>
        /// Intermission clears the draw only when GenerationFrequency matches it; Wrapup always
        /// clears it.
        /// </summary>
        override public void InitiatePhase(RALNOFEN.Parameters.GenerationPhase phase)
        {
            switch(phase)
            {
                case RALNOFEN.Parameters.GenerationPhase.Initiation: break;
                case RALNOFEN.Parameters.GenerationPhase.Construction: break;
                case RALNOFEN.Parameters.GenerationPhase.Intermission:
                    if(phase == GenerationFrequency)
                    { _color = SelectionColor.MAX; }
                    break;
                case RALNOFEN.Parameters.GenerationPhase.Wrapup:
                    _color = SelectionColor.MAX;
                    break;
                default:
                    Debug.LogError(string.Format("Unexpected GenerationPhase value: {0}", phase));
                    break;
            }
        }

        /// <summary>
        /// Example: ticked {Red, White}, exclusivity on, target Red and masking White remove both,
        /// so the list given to GetRandomElement is empty; ticking more colours than the two tracks
        /// can hold avoids that.
        /// </summary>
        SelectionColor IMaskerColorSelection.GenerateColor(ITargetTrack targetTrack, IMaskingTrack maskingTrack)
        {
            if(_color != SelectionColor.MAX)
            { return _color; }

            List<SelectionColor> colorSet = GetColors();
            if(EnforceExclusivity)
            {
                colorSet.Remove(targetTrack.GetColor());
                colorSet.Remove(maskingTrack.GetColor());
            }

            _color = colorSet.GetRandomElement(Randomizer);
            return _color;
        }

        SelectionColor IMaskerColorSelection.GetColor()
        {
            return _color;
        }
    }

    /// <summary>
    /// Copies the target track's number to the masker on every GenerateNumber call, with no random
    /// draw.
    /// </summary>
    [RALNOFEN.Parameters.PropertyChoiceTitleAttribute("Match Target", "")]
    public class MatchTargetNumber : RALNOFEN.Parameters.StimulusPropertyGroup, IMaskerNumberSelection
    {
        /// <summary>
        /// Last number copied from the target; MAX means none since the last reset.
        /// </summary>
        private SelectionNumber _number = SelectionNumber.MAX;

        /// <summary>
        /// Clears the stored number at both Intermission and Wrapup; unknown phases are logged and
        /// leave it unchanged.
        /// </summary>
        override public void InitiatePhase(RALNOFEN.Parameters.GenerationPhase phase)
        {
            switch(phase)
            {
                case RALNOFEN.Parameters.GenerationPhase.Initiation: break;
                case RALNOFEN.Parameters.GenerationPhase.Construction: break;
                case RALNOFEN.Parameters.GenerationPhase.Intermission:
                case RALNOFEN.Parameters.GenerationPhase.Wrapup:
                    _number = SelectionNumber.MAX;
                    break;
                default:
                    Debug.LogError(string.Format("Unexpected GenerationPhase value: {0}", phase));
                    break;
            }
        }

        /// <summary>
        /// Overwrites the stored number with the target's current one each call, so it always
        /// follows the target.
        /// </summary>
        SelectionNumber IMaskerNumberSelection.GenerateNumber(ITargetTrack targetTrack, IMaskingTrack maskingTrack)
        {
            _number = targetTrack.GetNumber();
            return _number;
        }

        /// <summary>
        /// MAX until GenerateNumber has run since the last Intermission or Wrapup.
        /// </summary>
        SelectionNumber IMaskerNumberSelection.GetNumber()
        {
            return _number;
        }
    }

    /// <summary>
    /// Draws the masker number at random from the target track's number set and keeps it until
    /// reset, optionally excluding the numbers both tracks currently hold.
    /// </summary>
    [RALNOFEN.Parameters.PropertyChoiceTitleAttribute("Draw From Target Set", "")]
    [RALNOFEN.Parameters.EnumDropdownDisplayAttribute("GenerationFrequency", "Generation Frequency", (int)RALNOFEN.Parameters.GenerationPhase.Intermission, "GenFreq23")]
    [RALNOFEN.Parameters.BoolDisplayAttribute("EnforceExclusivity", "Enforce Number Exclusivity", true)]
    public class DrawFromTargetNumber : RALNOFEN.Parameters.RandomizingStimulusPropertyGroup, IMaskerNumberSelection
    {
        [RALNOFEN.Parameters.DisplayInputField("GenerationFrequency")]
        public RALNOFEN.Parameters.GenerationPhase GenerationFrequency { get; set; }

        [RALNOFEN.Parameters.DisplayInputField("EnforceExclusivity")]
        public bool EnforceExclusivity { get; set; }

        /// <summary>
        /// Stored draw; MAX marks "not drawn yet".
        /// </summary>
        private SelectionNumber _number = SelectionNumber.MAX;

        /// <summary>
        /// Intermission clears the draw only when GenerationFrequency is Intermission; Wrapup
        /// always clears it.
        /// </summary>
        override public void InitiatePhase(RALNOFEN.Parameters.GenerationPhase phase)
        {
            switch(phase)
            {
                case RALNOFEN.Parameters.GenerationPhase.Initiation: break;
                case RALNOFEN.Parameters.GenerationPhase.Construction: break;
                case RALNOFEN.Parameters.GenerationPhase.Intermission:
                    if(phase == GenerationFrequency)
                    { _number = SelectionNumber.MAX; }
                    break;
                case RALNOFEN.Parameters.GenerationPhase.Wrapup:
                    _number = SelectionNumber.MAX;
                    break;
                default:
                    Debug.LogError(string.Format("Unexpected GenerationPhase value: {0}", phase));
                    break;
            }
        }

        /// <summary>
        /// Example: target set {_2, _5, _7}, target _5, masking _2, exclusivity on leaves {_7},
        /// which is stored and returned on every call until reset.
        /// </summary>
        SelectionNumber IMaskerNumberSelection.GenerateNumber(ITargetTrack targetTrack, IMaskingTrack maskingTrack)
        {
            if(_number != SelectionNumber.MAX)
            { return _number; }

            List<SelectionNumber> numberSet = targetTrack.GetNumbers();
            if(EnforceExclusivity)
            {
                // Remove takes out only the first match and ignores absent values, so equal target
                // and masking numbers remove a single entry.
                numberSet.Remove(targetTrack.GetNumber());
                numberSet.Remove(maskingTrack.GetNumber());
            }

            _number = numberSet.GetRandomElement(Randomizer);
            return _number;
        }

        /// <summary>
        /// Reads the stored draw without drawing.
        /// </summary>
        SelectionNumber IMaskerNumberSelection.GetNumber()
        {
            return _number;
        }
    }

    /// <summary>
    /// Always reports the number chosen in its setting and ignores both tracks.
    /// </summary>
    [RALNOFEN.Parameters.PropertyChoiceTitleAttribute("Fixed Number", "")]
    [RALNOFEN.Parameters.EnumDropdownDisplayAttribute("Number", "Number", (int)SelectionNumber._1, "GetNumbersList")]
    public class FixedMaskerNumber : RALNOFEN.Parameters.StimulusPropertyGroup, IMaskerNumberSelection
    {
        [RALNOFEN.Parameters.DisplayInputField("Number")]
        public SelectionNumber Number { get; set; }

        SelectionNumber IMaskerNumberSelection.GetNumber()
        {
            return Number;
        }

        SelectionNumber IMaskerNumberSelection.GenerateNumber(ITargetTrack targetTrack, IMaskingTrack maskingTrack)
        {
            return Number;
        }

        /// <summary>
        /// Lists every number from _1 up to but not including MAX for the dropdown, relying on
        /// consecutive integer values since ++s steps by one.
        /// </summary>
        static public List<RALNOFEN.Parameters.ValueNamePair> GetNumbersList()
        {
            List<RALNOFEN.Parameters.ValueNamePair> list = new List<RALNOFEN.Parameters.ValueNamePair>();
            for(SelectionNumber s = SelectionNumber._1; s < SelectionNumber.MAX; ++s)
            {
                list.Add(new RALNOFEN.Parameters.ValueNamePair((int)s, s.ToCleanString()));
            }
            return list;
        }
    }

    /// <summary>
    /// Draws the masker number at random from the whole range _1 to before MAX, with the same
    /// storing, reset and exclusivity rules as the target-set draw.
    /// </summary>
    [RALNOFEN.Parameters.PropertyChoiceTitleAttribute("Random Number", "")]
    [RALNOFEN.Parameters.EnumDropdownDisplayAttribute("GenerationFrequency", "Generation Frequency", (int)RALNOFEN.Parameters.GenerationPhase.Intermission, "GenFreq23")]
    [RALNOFEN.Parameters.BoolDisplayAttribute("EnforceExclusivity", "Enforce Number Exclusivity", true)]
    public class RandomMaskerNumber : RALNOFEN.Parameters.RandomizingStimulusPropertyGroup, IMaskerNumberSelection
    {
        [RALNOFEN.Parameters.DisplayInputField("GenerationFrequency")]
        public RALNOFEN.Parameters.GenerationPhase GenerationFrequency { get; set; }

        [RALNOFEN.Parameters.DisplayInputField("EnforceExclusivity")]
        public bool EnforceExclusivity { get; set; }

        /// <summary>
        /// Stored draw; MAX means the next GenerateNumber will draw.
        /// </summary>
        private SelectionNumber _number = SelectionNumber.MAX;

        /// <summary>
        /// Intermission clears the draw only when GenerationFrequency matches it; Wrapup always
        /// clears it.
        /// </summary>
        override public void InitiatePhase(RALNOFEN.Parameters.GenerationPhase phase)
        {
            switch(phase)
            {
                case RALNOFEN.Parameters.GenerationPhase.Initiation: break;
                case RALNOFEN.Parameters.GenerationPhase.Construction: break;
                case RALNOFEN.Parameters.GenerationPhase.Intermission:
                    if(phase == GenerationFrequency)
                    { _number = SelectionNumber.MAX; }
                    break;
                case RALNOFEN.Parameters.GenerationPhase.Wrapup:
                    _number = SelectionNumber.MAX;
                    break;
                default:
                    Debug.LogError(string.Format("Unexpected GenerationPhase value: {0}", phase));
                    break;
            }
        }

        /// <summary>
        /// Returns a fresh list on each call, so exclusivity removals don't carry over between
        /// draws.
        /// </summary>
        List<SelectionNumber> GetNumbers()
        {
            List<SelectionNumber> list = new List<SelectionNumber>();

            for(SelectionNumber s = SelectionNumber._1; s < SelectionNumber.MAX; ++s)
            { list.Add(s); }

            return list;
        }

        /// <summary>
        /// Example: with exclusivity on, target _3 and masking _4 are removed before the draw; with
        /// it off any number in the range can be chosen, including those two.
        /// </summary>
        SelectionNumber IMaskerNumberSelection.GenerateNumber(ITargetTrack targetTrack, IMaskingTrack maskingTrack)
        {
            if(_number != SelectionNumber.MAX)
            { return _number; }

            List<SelectionNumber> numberSet = GetNumbers();
            if(EnforceExclusivity)
            {
                numberSet.Remove(targetTrack.GetNumber());
                numberSet.Remove(maskingTrack.GetNumber());
            }

            _number = numberSet.GetRandomElement(Randomizer);
            return _number;
        }

        SelectionNumber IMaskerNumberSelection.GetNumber()
        {
            return _number;
        }
    }

    /// <summary>
    /// Random number draw restricted to the numbers whose checkbox is ticked, with the same
    /// storing, reset and exclusivity rules.
    /// </summary>
    [RALNOFEN.Parameters.PropertyChoiceTitleAttribute("Custom Random Number", "")]
    [RALNOFEN.Parameters.EnumDropdownDisplayAttribute("GenerationFrequency", "Generation Frequency", (int)RALNOFEN.Parameters.GenerationPhase.Intermission, "GenFreq23")]
    [RALNOFEN.Parameters.BoolDisplayAttribute("EnforceExclusivity", "Enforce Number Exclusivity", true)]
    [RALNOFEN.Parameters.BoolDisplay("One"  , "One",   true)]
    [RALNOFEN.Parameters.BoolDisplay("Two"   , "Two",    true)]
    [RALNOFEN.Parameters.BoolDisplay("Three" , "Three",  true)]
    [RALNOFEN.Parameters.BoolDisplay("Four" , "Four",  true)]
    [RALNOFEN.Parameters.BoolDisplay("Five"  , "Five",   true)]
    [RALNOFEN.Parameters.BoolDisplay("Six"   , "Six",    true)]
    [RALNOFEN.Parameters.BoolDisplay("Seven" , "Seven",  true)]
    [RALNOFEN.Parameters.BoolDisplay("Eight" , "Eight",  true)]
    public class CustomRandomMaskerNumber : RALNOFEN.Parameters.RandomizingStimulusPropertyGroup, IMaskerNumberSelection
    {
        [RALNOFEN.Parameters.DisplayInputField("GenerationFrequency")]
        public RALNOFEN.Parameters.GenerationPhase GenerationFrequency { get; set; }

        [RALNOFEN.Parameters.DisplayInputField("EnforceExclusivity")]
        public bool EnforceExclusivity { get; set; }

        /// <summary>
        /// One flag per number, indexed by the number's integer value; with length 8, each value
        /// from _1 to before MAX must be below 8 for the properties and GetNumbers to stay in
        /// range.
        /// </summary>
        private bool[] _numbers = new bool[8];

        /// <summary>
        /// Each checkbox property reads and writes the matching slot of _numbers, shared with
        /// GetNumbers.
        /// </summary>
        [RALNOFEN.Parameters.DisplayInputField("One")]
        public bool One   { get => _numbers[(int)SelectionNumber._1]; set { _numbers[(int)SelectionNumber._1] = value; } }

        [RALNOFEN.Parameters.DisplayInputField("Two")]
        public bool Two    { get => _numbers[(int)SelectionNumber._2]; set { _numbers[(int)SelectionNumber._2] = value; } }

        [RALNOFEN.Parameters.DisplayInputField("Three")]
        public bool Three  { get => _numbers[(int)SelectionNumber._3]; set { _numbers[(int)SelectionNumber._3] = value; } }

        [RALNOFEN.Parameters.DisplayInputField("Four")]
        public bool Four    { get => _numbers[(int)SelectionNumber._4]; set { _numbers[(int)SelectionNumber._4] = value; } }

        [RALNOFEN.Parameters.DisplayInputField("Five")]
        public bool Five   { get => _numbers[(int)SelectionNumber._5]; set { _numbers[(int)SelectionNumber._5] = value; } }

        [RALNOFEN.Parameters.DisplayInputField("Six")]
        public bool Six    { get => _numbers[(int)SelectionNumber._6]; set { _numbers[(int)SelectionNumber._6] = value; } }

        [RALNOFEN.Parameters.DisplayInputField("Seven")]
        public bool Seven  { get => _numbers[(int)SelectionNumber._7]; set { _numbers[(int)SelectionNumber._7] = value; } }

        [RALNOFEN.Parameters.DisplayInputField("Eight")]
        public bool Eight  { get => _numbers[(int)SelectionNumber._8]; set { _numbers[(int)SelectionNumber._8] = value; } }


        /// <summary>
        /// Example: with only One, Four and Eight ticked it returns {_1, _4, _8}; with none ticked
        /// it returns an empty list.
        /// </summary>
        List<SelectionNumber> GetNumbers()
        {
            List<SelectionNumber> list = new List<SelectionNumber>();

            for(SelectionNumber s = SelectionNumber._1; s < SelectionNumber.MAX; ++s)
            {
                if( _numbers[(int)s] )
                { list.Add(s); }
            }

            return list;
        }

        /// <summary>
        /// Stored draw; MAX means the next GenerateNumber will draw from the ticked numbers.
        /// </summary>
        private SelectionNumber _number = SelectionNumber.MAX;

        override public void InitiatePhase(RALNOFEN.Parameters.GenerationPhase phase)
        {
            switch(phase)
            {
                case RALNOFEN.Parameters.GenerationPhase.Initiation: break;
                case RALNOFEN.Parameters.GenerationPhase.Construction: break;
                case RALNOFEN.Parameters.GenerationPhase.Intermission:
                    if(phase == GenerationFrequency)
                    { _number = SelectionNumber.MAX; }
                    break;
                case RALNOFEN.Parameters.GenerationPhase.Wrapup:
                    _number = SelectionNumber.MAX;
                    break;
                default:
                    Debug.LogError(string.Format("Unexpected GenerationPhase value: {0}", phase));
                    break;
            }
        }

        /// <summary>
        /// Example: ticked {_2, _6}, exclusivity on, target _2 and masking _6 leave nothing, so
        /// GetRandomElement receives an empty list.
        /// </summary>
        SelectionNumber IMaskerNumberSelection.GenerateNumber(ITargetTrack targetTrack, IMaskingTrack maskingTrack)
        {
            if(_number != SelectionNumber.MAX)
            { return _number; }

            List<SelectionNumber> numberSet = GetNumbers();
            if(EnforceExclusivity)
            {
                numberSet.Remove(targetTrack.GetNumber());
                numberSet.Remove(maskingTrack.GetNumber());
            }

            _number = numberSet.GetRandomElement(Randomizer);
            return _number;
        }

        SelectionNumber IMaskerNumberSelection.GetNumber()
        {
            return _number;
        }
    }

    /// <summary>
    /// Copies both the target's talker and its language on every GenerateTalker call.
    /// </summary>
    [RALNOFEN.Parameters.PropertyChoiceTitleAttribute("Match Target", "")]
    public class MatchTargetTalker : RALNOFEN.Parameters.StimulusPropertyGroup, IMaskerTalkerSelection
    {
        /// <summary>
        /// Talker and language are stored and cleared together so they always describe the same
        /// pick.
        /// </summary>
        private Talker _talker = Talker.MAX;
        private TalkerLanguage _language = TalkerLanguage.MAX;

        /// <summary>
        /// Clears talker and language at both Intermission and Wrapup; unknown phases are logged
        /// and change nothing.
        /// </summary>
        override public void InitiatePhase(RALNOFEN.Parameters.GenerationPhase phase)
        {
            switch(phase)
            {
                case RALNOFEN.Parameters.GenerationPhase.Initiation: break;
                case RALNOFEN.Parameters.GenerationPhase.Construction: break;
                case RALNOFEN.Parameters.GenerationPhase.Intermission:
                case RALNOFEN.Parameters.GenerationPhase.Wrapup:
                    _talker = Talker.MAX;
                    _language = TalkerLanguage.MAX;
                    break;
                default:
                    Debug.LogError(string.Format("Unexpected GenerationPhase value: {0}", phase));
                    break;
            }
        }

        /// <summary>
        /// Reads the language in the same call as the talker, so a later GetTalkerLanguage matches
        /// the talker that GetTalker reports.
        /// </summary>
        Talker IMaskerTalkerSelection.GenerateTalker(ICommonTargetTrack targetTrack, ICommonMaskingTrack maskingTrack)
        {
            _talker = targetTrack.GetTalker();
            _language = targetTrack.GetTalkerLanguage();
            return _talker;
        }

        Talker IMaskerTalkerSelection.GetTalker()
        {
            return _talker;
        }

        /// <summary>
        /// Reports MAX whenever no talker is stored, so a language is never returned without a
        /// talker.
        /// </summary>
        TalkerLanguage IMaskerTalkerSelection.GetTalkerLanguage()
        {
            if(_talker == Talker.MAX)
            {  return TalkerLanguage.MAX; }

            return _language;
        }
    }

    /// <summary>
    /// Draws the masker talker at random from the target track's talker set and keeps it until
    /// reset, optionally excluding both tracks' current talkers.
    /// </summary>
    [RALNOFEN.Parameters.PropertyChoiceTitleAttribute("Draw From Target Set", "")]
    [RALNOFEN.Parameters.EnumDropdownDisplayAttribute("GenerationFrequency", "Generation Frequency", (int)RALNOFEN.Parameters.GenerationPhase.Intermission, "GenFreq23")]
    [RALNOFEN.Parameters.BoolDisplayAttribute("EnforceExclusivity", "Enforce Talker Exclusivity", true)]
    public class DrawFromTargetTalker : RALNOFEN.Parameters.RandomizingStimulusPropertyGroup, IMaskerTalkerSelection
    {
        [RALNOFEN.Parameters.DisplayInputField("GenerationFrequency")]
        public RALNOFEN.Parameters.GenerationPhase GenerationFrequency { get; set; }

        [RALNOFEN.Parameters.DisplayInputField("EnforceExclusivity")]
        public bool EnforceExclusivity { get; set; }

        /// <summary>
        /// Stored draw; a MAX talker marks "not drawn yet" and also makes GetTalkerLanguage report
        /// MAX.
        /// </summary>
        private Talker _talker = Talker.MAX;
        private TalkerLanguage _talkerLanguage = TalkerLanguage.MAX;

        /// <summary>
        /// Clears talker and language together: at Intermission only when GenerationFrequency
        /// matches it, and always at Wrapup.
        /// </summary>
        override public void InitiatePhase(RALNOFEN.Parameters.GenerationPhase phase)
        {
            switch(phase)
            {
                case RALNOFEN.Parameters.GenerationPhase.Initiation: break;
                case RALNOFEN.Parameters.GenerationPhase.Construction: break;
                case RALNOFEN.Parameters.GenerationPhase.Intermission:
                    if(phase == GenerationFrequency)
                    { 
                        _talker = Talker.MAX;
                        _talkerLanguage = TalkerLanguage.MAX;
                    }
                    break;
                case RALNOFEN.Parameters.GenerationPhase.Wrapup:
                    _talker = Talker.MAX;
                    _talkerLanguage = TalkerLanguage.MAX;
                    break;
                default:
                    Debug.LogError(string.Format("Unexpected GenerationPhase value: {0}", phase));
                    break;
            }
        }

        /// <summary>
        /// Returns the stored talker if one exists; otherwise removes the current talkers when
        /// exclusivity is on and picks at random. Example: talkers {_0, _1, _2}, target _0, masking
        /// _1 leaves {_2}.
        /// </summary>
        Talker IMaskerTalkerSelection.GenerateTalker(ICommonTargetTrack targetTrack, ICommonMaskingTrack maskingTrack)
        {
            if(_talker != Talker.MAX)
            { return _talker; }

            List<Talker> talkerSet = targetTrack.GetTalkers();
            if(EnforceExclusivity)
            {
                talkerSet.Remove(targetTrack.GetTalker());
                talkerSet.Remove(maskingTrack.GetTalker());
            }

            _talker = talkerSet.GetRandomElement(Randomizer);
            // The language is not drawn: it is copied from the target track at the moment of the
            // draw and kept with the talker until reset.
            _talkerLanguage = targetTrack.GetTalkerLanguage();
            return _talker;
        }

        Talker IMaskerTalkerSelection.GetTalker()
        {
            return _talker;
        }

        /// <summary>
        /// MAX when no talker has been drawn since the last reset.
        /// </summary>
        TalkerLanguage IMaskerTalkerSelection.GetTalkerLanguage()
        {
            if(_talker == Talker.MAX)
            {  return TalkerLanguage.MAX; }

            return _talkerLanguage;
        }
    }

    /// <summary>
    /// Always reports the talker and language chosen in its settings, ignoring both tracks.
    /// </summary>
    [RALNOFEN.Parameters.PropertyChoiceTitleAttribute("Fixed Talker", "")]
    [RALNOFEN.Parameters.EnumDropdownDisplayAttribute("Talker", "Talker", (int)Talker._0, "GetTalkersList")]
    [RALNOFEN.Parameters.EnumDropdownDisplayAttribute("TalkerLanguage", "Language", (int)TalkerLanguage.English, "GetLanguages")]
    public class FixedMaskerTalker : RALNOFEN.Parameters.StimulusPropertyGroup, IMaskerTalkerSelection
    {
        [RALNOFEN.Parameters.DisplayInputField("Talker")]
        public Talker Talker { get; set; }

        [RALNOFEN.Parameters.DisplayInputField("TalkerLanguage")]
        public TalkerLanguage TalkerLanguage { get; set; }

        /// <summary>
        /// Only English and Spanish are offered in the language dropdown, each labelled by its
        /// display name.
        /// </summary>
        static public List<RALNOFEN.Parameters.ValueNamePair> GetLanguages()
        {
            return new List<RALNOFEN.Parameters.ValueNamePair> {
                new RALNOFEN.Parameters.ValueNamePair((int)TalkerLanguage.English, TalkerLanguage.English.ToDisplayName()),
                new RALNOFEN.Parameters.ValueNamePair((int)TalkerLanguage.Spanish, TalkerLanguage.Spanish.ToDisplayName()),
            };
        }

        Talker IMaskerTalkerSelection.GetTalker()
        {
            return Talker;
        }

        Talker IMaskerTalkerSelection.GenerateTalker(ICommonTargetTrack targetTrack, ICommonMaskingTrack maskingTrack)
        {
            return Talker;
        }

        /// <summary>
        /// A talker set to MAX makes the language report MAX as well, matching the other talker
        /// strategies.
        /// </summary>
        TalkerLanguage IMaskerTalkerSelection.GetTalkerLanguage()
        {
            if(Talker == Talker.MAX)
            {  return TalkerLanguage.MAX; }

            return TalkerLanguage;
        }

        /// <summary>
        /// Lists every talker from _0 up to but not including MAX for the dropdown, relying on
        /// consecutive integer values since ++s steps by one.
        /// </summary>
        static public List<RALNOFEN.Parameters.ValueNamePair> GetTalkersList()
        {
            List<RALNOFEN.Parameters.ValueNamePair> list = new List<RALNOFEN.Parameters.ValueNamePair>();
            for(Talker s = Talker._0; s < Talker.MAX; ++s)
            {
                list.Add(new RALNOFEN.Parameters.ValueNamePair((int)s, s.ToCleanString()));
            }
            return list;
        }
    }
}
