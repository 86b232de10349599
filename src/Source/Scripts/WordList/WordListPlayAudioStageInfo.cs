/*
 * Defines the editable settings of a stage that plays an audio clip and then records the spoken
 * reply, described to the settings editor through attributes. Each property is tied by string key
 * to a display attribute on its class, so a key and its attribute must match exactly. The clip
 * comes from one of two selectable sources, a question track or a story track. Each looks its
 * audio up in ACTLibrary by the stored name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using UnityEngine;

namespace ACT.WordList
{
    /// <summary>
    /// Recording time defaults to a 30 s minimum and a 60 s maximum. The declared bounds span the
    /// full int range, so no ordering between the two is imposed here.
    /// </summary>
    [PropertyChoiceTitle("ACT: Verbal Question", "ACTVerbalQuestion"), PropertyChoiceInfo("Play an audio file and then record the response.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Verbal Question")]
    [StringFieldDisplay("TitleText", "Title Text", "Verbal Question")]
    [StringFieldDisplay("PlaybackText", "Playback Text", "Listen")]
    [StringFieldDisplay("RecordingText", "Recording Text", "Speak")]
    [StringFieldDisplay("CompletedText", "Completed Text", "Press Continue")]
    [IntFieldDisplay("MinimumRecordingTime", "Min Recording Time", 30, -2147483648, 2147483647, "s")]
    [IntFieldDisplay("MaximumRecordingTime", "Max Recording Time", 60, -2147483648, 2147483647, "s")]
    public class WordListPlayAudioStageInfo : WordListBaseStageInfo
    {
        [DisplayInputField("TitleText")]
        public string TitleText { get; set; }

        [DisplayInputField("PlaybackText")]
        public string PlaybackText { get; set; }

        [DisplayInputField("RecordingText")]
        public string RecordingText { get; set; }

        [DisplayInputField("CompletedText")]
        public string CompletedText { get; set; }

        [DisplayInputField("MinimumRecordingTime")]
        public int MinimumRecordingTime { get; set; }

        [DisplayInputField("MaximumRecordingTime")]
        public int MaximumRecordingTime { get; set; }

        /// <summary>
        /// The editor offers exactly these two concrete types for AudioType.
        /// </summary>
        [AppendSelection(typeof(ACTQuestionAudioType), typeof(ACTStoryAudioType))]
        public IACTAudioType AudioType { get; set; }

        public override string DisplayStageTypeText => "ACT Verbal Question";

        /// <summary>
        /// Marks this stage as belonging to the ACT module.
        /// </summary>
        public override void PopulateModuleTypes(ICollection<ModuleType> moduleTypes)
        {
            moduleTypes.Add(ModuleType.ACT);
        }
    }

    /// <summary>
    /// The dropdown attribute names GetQuestionNames as a string, so that method name and the
    /// string must stay in step.
    /// </summary>
    [PropertyChoiceTitle("WAIS-R Question", "WaisRQuestion")]
    [StringDropdownDisplay("QuestionName", "Question Name", null, false, "GetQuestionNames", false)]
    public class ACTQuestionAudioType : CommonPropertyGroup, IACTAudioType
    {
        [DisplayInputField("QuestionName")]
        public string QuestionName { get; set; }

        /// <summary>
        /// The track is looked up by name on every read of this property, not cached.
        /// </summary>
        public IBGCStream AudioStream => ACTLibrary.GetQuestionTrack(QuestionName);

        public static List<string> GetQuestionNames()
        {
            return ACTLibrary.GetQuestionNames().ToList();
        }
    }

    [PropertyChoiceTitle("Logical Memory Story", "LogicalMemoryStory")]
    [StringDropdownDisplay("StoryName", "Story Name", null, false, "GetStoryNames", false)]
    public class ACTStoryAudioType : CommonPropertyGroup, IACTAudioType
    {
        [DisplayInputField("StoryName")]
        public string StoryName { get; set; }

        /// <summary>
        /// As with questions, the story track is fetched on every read, using the current
        /// StoryName.
        /// </summary>
        public IBGCStream AudioStream => ACTLibrary.GetStoryTrack(StoryName);

        public static List<string> GetStoryNames()
        {
            return ACTLibrary.GetStoryNames().ToList();
        }
    }
}
