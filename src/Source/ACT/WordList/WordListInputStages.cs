/*
 * Declares the configurable stage descriptions for the word-list part of the ACT battery: a Boston
 * image-naming stage, an instructions stage and a multiple-choice word stage, all built on one
 * base class. The attributes on each class name the editable properties, with their labels,
 * defaults and limits, that the parameter UI shows. The image set dropdown is filled from
 * ACTLibrary's set names. The multiple-choice stage reports its JSON address for direct download.
 */
namespace ACT.WordList
{
    using RALNOFEN.Extensions.Linq;
    using RALNOFEN.Parameters;
    using Stimuli;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Every derived stage inherits the continue-arrow toggle declared here.
    /// </summary>
    [BoolDisplay(nameof(ShowContinueArrow), "Show Continue Arrow")]
    public abstract class WordListBaseStageInfo : GeneralBatteryStageInfo
    {
        /// <summary>
        /// Passes 1000 as this field's ordering override, so it is placed apart from the default
        /// order of the subclass fields.
        /// </summary>
        [DisplayInputField(nameof(ShowContinueArrow))]
        [OverrideDefaultOrdering(1000)]
        public bool ShowContinueArrow { get; set; }

        /// <summary>
        /// Both display strings come from StageLabel, whose default each subclass sets through its
        /// StringFieldDisplay attribute.
        /// </summary>
        public override string DisplayText => StageLabel;
        public override string DisplayName => StageLabel;
    }

    /// <summary>
    /// The dropdown gets its choices from GetImageSetNames rather than the default load method.
    /// RecordTime is limited to at least 0 seconds, with a default of 10.
    /// </summary>
    [PropertyChoiceTitle("ACT: Boston Naming", "ACTBostonNaming")]
    [PropertyChoiceInfo("Show images from the Boston Naming test and record responses.")]
    [StringFieldDisplay(nameof(StageLabel), "Stage Label", "Boston Images")]
    [StringFieldDisplay(nameof(TitleText), "Title Text", "Image Naming")]
    [StringFieldDisplay(nameof(ImageCaption), "Image Caption", "Can you name this?")]
    [StringFieldDisplay(nameof(NextButtonText), "Next Button Text", "Next Image")]
    [StringDropdownDisplay(nameof(ImageSet), "Image Set", null, useDefaultLoadMethod: false, staticDropdownEnumeratorMethodName: nameof(GetImageSetNames))]
    [BoolDisplay(nameof(UseNewImages), "Use New Images")]
    [IntFieldDisplay(nameof(RecordTime), "Maximum Record Time", suffixText: "s", minValue: 0, defaultValue: 10)]
    public class WordListBostonImagesStageInfo : WordListBaseStageInfo
    {
        [DisplayInputField(nameof(TitleText))]
        public string TitleText { get; set; }
        [DisplayInputField(nameof(ImageCaption))]
        public string ImageCaption { get; set; }
        [DisplayInputField(nameof(NextButtonText))]
        public string NextButtonText { get; set; }
        /// <summary>
        /// Holds one of the names from GetImageSetNames, which ACTLibrary.GetBostonSetIndex maps to
        /// an image order.
        /// </summary>
        [DisplayInputField(nameof(ImageSet))]
        public string ImageSet { get; set; }
        [DisplayInputField(nameof(UseNewImages))]
        public bool UseNewImages { get; set; }
        [DisplayInputField(nameof(RecordTime))]
        public int RecordTime { get; set; }

        public override string DisplayStageTypeText => "ACT Boston Naming";

        /// <summary>
        /// Adds ACT to the collection of modules this stage needs, which ties the stage to the ACT
        /// stimuli.
        /// </summary>
        public override void PopulateModuleTypes(ICollection<ModuleType> moduleTypes)
        {
            moduleTypes.Add(ModuleType.ACT);
        }

        /// <summary>
        /// Copies the keys of ACTLibrary's set map ("ADPR", "CERAD", "R21", "All") into a list for
        /// the dropdown.
        /// </summary>
        public static List<string> GetImageSetNames() => ACTLibrary.GetBostonSetNames().ToList();
    }

    /// <summary>
    /// Timeout is given in milliseconds with a minimum of 0; Instructions is edited as multi-line
    /// text.
    /// </summary>
    [PropertyChoiceTitle("ACT: Word List Instructions", "WordListInstructions")]
    [PropertyChoiceInfo("Display Instructions to the user.")]
    [StringFieldDisplay(nameof(StageLabel), "Stage Label", "Word List Instructions")]
    [IntFieldDisplay(nameof(Timeout), minValue: 0, suffixText: "ms")]
    [MultiLineStringFieldDisplay(nameof(Instructions))]
    public class WordListInstructionsStageInfo : WordListBaseStageInfo
    {
        [DisplayInputField(nameof(Instructions))]
        public string Instructions { get; set; }
        [DisplayInputField(nameof(Timeout))]
        public int Timeout { get; set; }

        public override string DisplayStageTypeText => "Word List Instructions";

    }

    /// <summary>
    /// Practice mode defaults to false, and the JSON address field carries a default address.
    /// </summary>
    [PropertyChoiceTitle("ACT: Multiple Choice Words", "MultipleChoiceWords")]
    [PropertyChoiceInfo("Show words with four answer choices. (Shipley)")]
    [StringFieldDisplay(nameof(StageLabel), "Stage Label", "Multiple Choice Words")]
    [StringFieldDisplay(nameof(TitleText), "Title Text", "Choose One")]
    [StringFieldDisplay(nameof(InstructionsText), "Instructions")]
    [StringFieldDisplay(nameof(WordsJsonURL), "Json URL", "https://stimuli.example/PART/Images/ShipleyWords.json")]
    [BoolDisplay(nameof(Practice), "Practice Mode", false)]
    public class WordListMultipleChoiceStageInfo : WordListBaseStageInfo
    {
        [DisplayInputField(nameof(TitleText))]
        public string TitleText { get; set; }
        [DisplayInputField(nameof(InstructionsText))]
        public string InstructionsText { get; set; }
        [DisplayInputField(nameof(WordsJsonURL))]
        public string WordsJsonURL { get; set; }
        [DisplayInputField(nameof(Practice))]
        public bool Practice { get; set; }

        public override string DisplayStageTypeText => "Multiple Choice Words";

        /// <summary>
        /// Lists the configured JSON address as this stage's only direct download.
        /// </summary>
        public override IEnumerable<string> DirectDownloadURLs() => WordsJsonURL.ToSingleItemEnumberable();
    }
}
