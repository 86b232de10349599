// Starts the part of a space race tutorial's dialogue that belongs to one moment of the race.
using System.Linq;
using UnityEngine;

public class DialogueTrigger : MonoBehaviour
{
    [SerializeField]
    private DialogueManager dialogueManager;

    // Title of the dialogue elements this trigger shows; empty shows them all
    [SerializeField]
    private string dialogueTitle = "";

    // A race without a tutorial stage has nothing to say: its dialogue ends at once
    public void TriggerDialogue(Stimuli.SpaceRaceTutorialStageInfo stageInfo)
    {
        dialogueManager.StartDialogue((stageInfo?.DialogueTexts ?? Enumerable.Empty<RALNOFEN.Parameters.CommonPropertyGroup>())
            .OfType<Stimuli.SpaceRaceDialogueStageElement>()
            .Where(element => string.IsNullOrEmpty(dialogueTitle) || element.DialogueTitle == dialogueTitle)
            .Select(element => element.DialogueText));
    }
}
