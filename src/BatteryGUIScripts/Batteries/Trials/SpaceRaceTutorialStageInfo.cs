/*
 * Defines the Space Race tutorial stage. It has a label, an instructions string, a layout toggle
 * defaulting to true, and an editable list of dialogue entries. The list is typed as
 * CommonPropertyGroup, and the editor adds SpaceRaceDialogueStageElement items to it. Each entry
 * shows its DialogueTitle as the item title and holds its text in DialogueText.
 */
using System.Collections.Generic;
using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyChoiceTitle("Space Race Tutorial", "SpaceRaceTutorial", renderer = ChoiceRenderingModifier.None)]
    [PropertyChoiceInfo("Tutorial for the Space Race Task")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Space Race Tutorial")]
    [StringFieldDisplay("DialogueInstructions", "Dialogue Instructions", "")]
    [BoolDisplay("DialogueLayout", "Use Dialogue Layout", true)]
    public class SpaceRaceTutorialStageInfo : GeneralBatteryStageInfo
    {
        public override string DisplayText
        { get { return StageLabel; } }
        public override string DisplayName
        { get { return StageLabel; } }

        [DisplayInputField("DialogueInstructions")]
        public string DialogueInstructions { get; set; }

        [DisplayInputField("DialogueLayout")]
        public bool DialogueLayout { get; set; }

        /// <summary>
        /// The list element type is the base CommonPropertyGroup, so code reading the dialogue
        /// entries must cast each one to SpaceRaceDialogueStageElement.
        /// </summary>
        [PropertyGroupList("Dialogue", true)]
        [AppendAddition(typeof(SpaceRaceDialogueStageElement))]
        public List<CommonPropertyGroup> DialogueTexts { get; set; }

        public override string DisplayStageTypeText
        {
            get
            {
                return "Space Race Tutorial";
            }
        }
    }

    [PropertyGroupTitle("Dialogue Stage Element")]
    [PropertyChoiceTitle("Dialogue Title", renderer = ChoiceRenderingModifier.None)]
    [StringFieldDisplay("DialogueText", "Dialogue Text", "")]
    public class SpaceRaceDialogueStageElement : CommonPropertyGroup
    {
        /// <summary>
        /// Shown as the list item's title in the editor.
        /// </summary>
        [PropertyGroupItemTitle("DialogueTitle")]
        public string DialogueTitle { get; set; }

        [DisplayInputField("DialogueText")]
        public string DialogueText { get; set; }
    }
}
