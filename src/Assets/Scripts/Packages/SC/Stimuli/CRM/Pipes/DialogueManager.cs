// Shows the lines of a space race dialogue one at a time and tells the engines when it has ended.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DialogueManager : MonoBehaviour
{
    [SerializeField]
    private GameObject dialoguePanel;

    [SerializeField]
    private Text dialogueText;

    [SerializeField]
    private Button continueButton;

    // Set when the last line has been read (the engines clear it once they have acted on it)
    public bool dialogueEnded;

    // Set by a quit, so that an ended dialogue does not advance the task
    public bool dialogueEndedQuitting;

    private readonly Queue<string> lines = new Queue<string>();

    // The tutorial whose dialogue this is, if any: once its dialogue is read the player practises on its board, and the
    // stage ends when both practice answers are right
    private SpaceRaceEngineTutorial tutorial;

    private void Awake()
    {
        continueButton.onClick.AddListener(DisplayNextLine);
        tutorial = GetComponentInParent<SpaceRaceEngineTutorial>();
    }

    private void Update()
    {
        if (tutorial != null && dialogueEnded && tutorial.correctTutorialAnswers)
        {
            dialogueEnded = false;
            BatteryManager.AdvanceBatteryStage();
        }
    }

    public void StartDialogue(IEnumerable<string> dialogueLines)
    {
        lines.Clear();
        foreach (string line in dialogueLines)
        {
            lines.Enqueue(line);
        }

        dialogueEnded = false;
        dialogueEndedQuitting = false;
        dialoguePanel.SetActive(true);
        DisplayNextLine();
    }

    public void DisplayNextLine()
    {
        if (lines.Count == 0)
        {
            EndDialogue();
            return;
        }

        dialogueText.text = lines.Dequeue();
    }

    public void EndDialogue()
    {
        lines.Clear();
        dialoguePanel.SetActive(false);
        dialogueEnded = !dialogueEndedQuitting;
        if (dialogueEnded && tutorial != null)
        {
            tutorial.HighlightBoard();
        }
    }
}
