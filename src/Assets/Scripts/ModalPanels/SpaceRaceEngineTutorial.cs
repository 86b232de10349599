/*
 * Runs an interactive tutorial panel in which the player listens to recorded speech and presses
 * matching answer buttons. Awake starts with every answer locked and the listen button hidden.
 * HighlightBoard and ListenPressed reveal the board, unlock one correct answer and play its clip.
 * An answer press then either moves the tutorial forward or calls DisableBoardForListening, so the
 * clip must be heard again. The flag correctTutorialAnswer and the field racerSpeed link each
 * correct press to the racer boost that Update animates frame by frame. Quit asks for
 * confirmation, then ends the dialogue and aborts the battery.
 */
using System;
using System.IO;
using RALNOFEN.Audio;
using Windowing = RALNOFEN.Audio.Windowing;
using RALNOFEN.IO;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using RALNOFEN.Users;
using UnityEngine;
using UnityEngine.UI;

public class SpaceRaceEngineTutorial : ModePanel
{
    #region Component References
    [Header("Engine references")]

    [SerializeField]
    private RALNOFENClipPlayer clipPlayerTutorial;

    [SerializeField]
    private DialogueManager dialogueManager;

    [SerializeField]
    private DialogueTrigger dialogueTrigger;

    [Header("Tutorial Background Objects")]

    [SerializeField]
    private RawImage gridBackgroundImage;

    [SerializeField]
    private RawImage chiefTutorialImage;

    [SerializeField]
    private Image boostButtonImage;

    [SerializeField]
    private Button correctAnswerButton1;

    [SerializeField]
    private Button correctAnswerButton2;

    [SerializeField]
    private Button incorrectAnswerButton;

    [SerializeField]
    private Button listenButton;

    [SerializeField]
    private Button quitButton;

    [SerializeField]
    private Text chiefInstructionsText;

    [Header("Tutorial Racer Objects")]

    [SerializeField]
    private GameObject charlieRacerTutorial;

    [SerializeField]
    private GameObject tigerRacerTutorial;

    [SerializeField]
    private GameObject baronRacerTutorial;

    [SerializeField]
    private GameObject streakEffectCharlieTutorial;
    #endregion

    #region Private Fields
    /// <summary>
    /// Seconds elapsed in the current boost animation; Update also uses it as the Lerp fraction and
    /// resets it to 0 once it passes 1.
    /// </summary>
    private float racerSpeed;
    #endregion

    #region Public Fields

    private static string crmModuleDirectory;

    #endregion

    #region Code for Sounds
    /// <summary>
    /// Built on first access and kept in the static field, so every instance shares one directory
    /// lookup.
    /// </summary>
    private static string CRMModuleDirectory
    {
        get
        {
            return (crmModuleDirectory ??
                (crmModuleDirectory = DataManagement.PathForDataSubDirectory("Modules", "CRMCorpus")));
        }
    }
    private IBGCStream stimulusTutorial;
    #endregion

    #region Buttons & Highlight
    /// <summary>
    /// Set only once the second correct answer is pressed, marking the whole tutorial as answered.
    /// </summary>
    public bool correctTutorialAnswers;
    /// <summary>
    /// Cleared again by either correct-answer press.
    /// </summary>
    public bool incorrectTutorialAnswer;
    /// <summary>
    /// One-shot trigger for the boost animation; Update clears it when the animation ends.
    /// </summary>
    private bool correctTutorialAnswer;
    /// <summary>
    /// Chooses which clip ListenPressed plays next: false gives the first word, true gives the
    /// second.
    /// </summary>
    private bool correctAnswer1;

    #endregion

    #region Tutorial Button Animations
    private void Awake()
    {
        // Sets all buttons to non-interactable
        listenButton.gameObject.SetActive(false); // Sets listen button to not interactable yet
        correctAnswerButton1.interactable = false;
        correctAnswerButton2.interactable = false;
        incorrectAnswerButton.interactable = false;

        chiefInstructionsText.text = "";

        // Add listener to Quit Button
        quitButton.onClick.AddListener(QuitPressed);
    }

    // Update is called once per frame
    private void Update()
    {
        if (correctTutorialAnswer)
        {
            // Because the Lerp target is always the current position plus an offset, each frame
            // moves by offset times racerSpeed. At racerSpeed 0.5 Charlie climbs 0.15 units that
            // frame, so the boost speeds up over roughly one second.
            racerSpeed += Time.deltaTime;
            var main = streakEffectCharlieTutorial.GetComponent<ParticleSystem>().main;
            // The streak particles are recolored and lengthened for the boost.
            main.startColor = new Color(0, 0.35f, 1, 1);
            main.startLifetime = 1.5f;

            charlieRacerTutorial.GetComponent<RectTransform>().localPosition =
                Vector3.Lerp(charlieRacerTutorial.GetComponent<RectTransform>().localPosition,
                    charlieRacerTutorial.GetComponent<RectTransform>().localPosition + new Vector3(0, 0.3f, 0), racerSpeed);

            tigerRacerTutorial.GetComponent<RectTransform>().localPosition =
                Vector3.Lerp(tigerRacerTutorial.GetComponent<RectTransform>().localPosition,
                    tigerRacerTutorial.GetComponent<RectTransform>().localPosition + new Vector3(0, 0.1f, 0), racerSpeed);

            baronRacerTutorial.GetComponent<RectTransform>().localPosition =
                Vector3.Lerp(baronRacerTutorial.GetComponent<RectTransform>().localPosition,
                    baronRacerTutorial.GetComponent<RectTransform>().localPosition + new Vector3(0, 0.05f, 0), racerSpeed);

            // This ends the boost after about one second of accumulated frame time.
            if (racerSpeed > 1)
            {
                racerSpeed = 0;
                correctTutorialAnswer = false;
            }
        }
    }
    #endregion

    #region Start Dialogue
    public void StartSpaceRaceInstructions(Stimuli.SpaceRaceTutorialStageInfo tutorialStageInfo, GlobalRuntimeContext runtimeContext)
    {
        // Only the stage info is passed on; the trigger drives the instruction dialogue from it.
        dialogueTrigger.TriggerDialogue(tutorialStageInfo);
    }

    #endregion

    #region Tutorial Event Listeners
    public void CorrectTutorialAnswer1Pressed()
    {
        correctTutorialAnswer = true;
        correctAnswer1 = true;
        incorrectTutorialAnswer = false;
        incorrectAnswerButton.interactable = false;
        correctAnswerButton1.GetComponentInChildren<Image>().color = new Color(1, 1, 1, 1);
        // This locks both answers and shows the listen button again, so the second word must be
        // played before answer 2 can be chosen.
        DisableBoardForListening();
    }

    public void CorrectTutorialAnswer2Pressed()
    {
        correctTutorialAnswer = true;
        correctTutorialAnswers = true;
        // Clearing correctAnswer1 hides the second-word state. Further listening is blocked only
        // because the listen button is hidden just below.
        correctAnswer1 = false;
        correctAnswerButton1.interactable = false;
        correctAnswerButton2.interactable = false;
        incorrectTutorialAnswer = false;
        incorrectAnswerButton.interactable = false;
        correctAnswerButton2.GetComponentInChildren<Image>().color = new Color(1, 1, 1, 1);
        listenButton.gameObject.SetActive(false);
        listenButton.interactable = false;
    }

    public void IncorrectTutorialAnswerPressed()
    {
        incorrectTutorialAnswer = true;
        // A wrong answer keeps correctAnswer1 unchanged, so the next listen replays the same word
        // as before.
        DisableBoardForListening();
    }

    private void QuitPressed()
    {
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Confirm Quit", "Are you sure you want to quit?", (response) =>
        {
            switch (response)
            {
                case ModalDialog.Response.Yes:
                    // Code to trigger Dialogue End
                    dialogueManager.dialogueEndedQuitting = true;
                    dialogueManager.EndDialogue();
                    BatteryManager.AbortBattery();
                    break;

                case ModalDialog.Response.No:
                    // Do nothing and quits the window.
                    break;

                default:
                    Debug.LogError(String.Format("Unexpected ModalDialog.Response: {0}", response));
                    break;
            }
        });
    }
    #endregion

    #region Listen Technique

    public void ListenPressed()
    {
        HighlightBoard();

        // The first word plays on the opening listen, or after a wrong answer made before answer 1
        // was found. Once correctAnswer1 is true, only the branch below runs, so the two clips
        // never play together.
        if (!correctAnswerButton1.interactable && !correctAnswerButton2.interactable && !correctAnswer1)
        {
            // Enables First Answer button to input
            correctAnswerButton1.interactable = true;

            // Loads the first stimulus sound in an interactable mode
            WaveEncoding.LoadRALNOFENStream(Path.Combine(CRMModuleDirectory, "Talker0", "000306.wav"), out stimulusTutorial);
            stimulusTutorial.Initialize();

            // The sine window ramps the edges over 0.02 s worth of samples; at 44100 Hz that is
            // 882 samples.
            var modifiedSound = stimulusTutorial
                .StandardizeRMS(0.0078125)
                .Window(Windowing.Function.Sine, (int)(0.02f * stimulusTutorial.SamplingRate))
                .Center(1024, 1024)
                .Normalize(80, true);

            clipPlayerTutorial.PlayStream(modifiedSound);
        }
        // After the first answer is right, plays the second word.
        if (correctAnswer1)
        {
            // Disables First Answer Button
            correctAnswerButton1.interactable = false;

            // Enables Second Answer Button
            correctAnswerButton2.interactable = true;

            // Loads the second stimulus sound in an interactable mode
            WaveEncoding.LoadRALNOFENStream(Path.Combine(CRMModuleDirectory, "Talker0", "000105.wav"), out stimulusTutorial);
            var modifiedSound = stimulusTutorial
                .StandardizeRMS(0.0078125)
                .Window(Windowing.Function.Sine, (int)(0.02f * stimulusTutorial.SamplingRate))
                .Center(1024, 1024)
                .Normalize(80, true);
            clipPlayerTutorial.PlayStream(modifiedSound);
        }

        // After either clip the listen button is hidden until an answer press shows it again. The
        // wrong answer is unlocked alongside the correct one.
        listenButton.interactable = false;
        listenButton.gameObject.SetActive(false);
        incorrectAnswerButton.interactable = true;
    }

    #endregion

    #region Board Highlight Options
    public void HighlightBoard()
    {
        // The chief image is hidden and the grid is brought to full brightness, showing the board
        // for answering.
        chiefTutorialImage.gameObject.SetActive(false);
        listenButton.gameObject.SetActive(true);
        gridBackgroundImage.color = Color.white;
    }

    public void DisableBoardForListening()
    {
        correctAnswerButton1.interactable = false;
        correctAnswerButton2.interactable = false;
        // The half-gray tint dims the grid while the player is expected to listen rather than
        // answer.
        gridBackgroundImage.color = new Color(0.5f, 0.5f, 0.5f, 1);
        listenButton.gameObject.SetActive(true);
        listenButton.interactable = true;
    }

    public void UnhighlightBoard()
    {
        gridBackgroundImage.color = new Color(0.5f, 0.5f, 0.5f, 1);
        // Alpha 0 makes the answer highlight images invisible without disabling them.
        correctAnswerButton1.GetComponentInChildren<Image>().color = new Color(1, 1, 1, 0);
        correctAnswerButton2.GetComponentInChildren<Image>().color = new Color(1, 1, 1, 0);
        listenButton.gameObject.SetActive(false);
        listenButton.interactable = false;
    }
    #endregion

    #region Highlight Boost Button
    public void HighlightBoost()
    {
        boostButtonImage.color = new Color(1, 1, 1, 1);
    }

    public void UnhighlightBoost()
    {
        // Quarter alpha leaves the boost button faintly visible but unemphasized.
        boostButtonImage.color = new Color(1, 1, 1, 0.25f);
    }
    #endregion

    #region ModePanel Overrides
    public override void FocusAcquired()
    {
        // Player data is saved whenever this panel gains focus.
        PlayerData.Save();
    }

    public override void FocusLost()
    {

    }
    #endregion

}
