/*
 * Runs a listening-and-puzzle race on a grid of 32 pipe tiles (8 values by 4 colors). Each trial
 * plays a spatial-release stimulus that names one tile, and the player's press both scores the
 * trial for an adaptive algorithm and rotates that tile toward a correct pipe path. BeginTask
 * builds the assessment, stimulus renderer and algorithm; StartNewRound then builds a board, and
 * SetNextTrial picks the target tile and two masker tiles. Update drives a ListenState machine
 * every frame: it waits for sounds, plays the clip, counts the optional audio timer down, and
 * starts a new round or finishes the task. PipeButtonClicked logs the answer, moves the racers
 * through the static PipesScorer and decides a win or loss, and after enough progress the solve
 * button reveals path tiles in a boost phase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using Stimuli;
using Stimuli.Pipes;
using Stimuli.SpatialRelease;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Stimuli.PreBuiltNoise;
using RALNOFEN.IO;

/// <summary>
/// Holds the per-task and per-round state for one task at a time, from BeginTask until FinishTask
/// hands control back to BatteryManager.
/// </summary>
public class SpaceRaceEngine : ModePanel
{
    /// <summary>
    /// The grid has NUM_VALUES columns (numbers 1 to 8) and NUM_COLORS rows, so NUM_BUTTONS is 32;
    /// pipeGrid.SeparateIndex splits a tile index back into (value, color).
    /// </summary>
    private const int NUM_COLORS = 4;
    private const int NUM_VALUES = 8;
    private const int NUM_BUTTONS = NUM_COLORS * NUM_VALUES;
    /// <summary>
    /// Progress threshold compared in SetState: when PipesScorer.ProggressTotal reaches 0.6 or
    /// more, ReadyToPlay switches to the boost phase.
    /// </summary>
    private const float BOOST_LEVEL = 0.6f;
    private const string NEXT_LEVEL_TEXT = "Next Level";

    /// <summary>
    /// Each unrevealed correct-path cell counts as PATH_REVEAL_FACTOR moves in RevealPipes.
    /// correctCnt is divided by it with integer division to size the boost meter drain and its
    /// particle duration.
    /// </summary>
    private const int PATH_REVEAL_FACTOR = 2;
    /// <summary>
    /// boostLevelImage.fillAmount is correctCnt divided by this value, so 6 correct answers fill
    /// the meter to 0.5 and 12 fill it completely.
    /// </summary>
    private const float BOOST_METER_FILL_AMOUNT_FACTOR = 12.0f;
    /// <summary>
    /// Seconds waited after each tile that RevealPipes uncovers; it is also multiplied by
    /// correctCnt / PATH_REVEAL_FACTOR to set the boost meter particle duration.
    /// </summary>
    private const float PATH_REVEAL_DELAY = 0.85f;


    /// <summary>
    /// Animator parameter and state names for the listen button and audio timer animators. The
    /// string values must match the controllers, and some of them differ from their constant names.
    /// </summary>
    private static readonly string IS_DONE_LISTENING = "IsNotListening";
    private static readonly string IS_PLAY_READY = "HasPressedPlay";
    private static readonly string IS_LISTENING = "HasListeningFinished";
    private static readonly string FLIP_ANIMATION_NAME = "ListenButtonFlipAnimationPlaySide";
    private static readonly string IS_AUDIO_TIMER_ON = "IsAudioPresent";
    private static readonly string IS_AUDIO_TIMER_DONE = "IsAudioDone";
    /// <summary>
    /// Public static copies of the task configuration flags, written in BeginTask.
    /// </summary>
    public static bool enableDistractors = false;
    public static bool enableDistractionSync = false;
    /// <summary>
    /// Length of the answer window after a clip, counted down by CheckAudioTimer.
    /// </summary>
    private static readonly float audioTimerSeconds = 10f;
    /// <summary>
    /// Wait before a trial's clip plays by itself when the listen button is hidden.
    /// </summary>
    private static readonly float audioTaskDelaySeconds = 2.5f;
    /// <summary>
    /// trialNum counts logged trials for the whole task, gridNum counts boards, and gridTrialNum
    /// counts trials on the current board; all three go to LogManager.LogPipesTrial.
    /// </summary>
    private int trialNum;
    private int gridNum;
    private int gridTrialNum;

    [Header("Engine References")]
    [SerializeField]
    private RALNOFENClipPlayer clipPlayer;
    [SerializeField]
    private DialogueTrigger dialogueTrigger;
    [SerializeField]
    private DialogueTrigger dialogueTriggerNextRaces;
    [SerializeField]
    private DialogueManager dialogueManager;
    [SerializeField]
    private DistractionTaskEngine distractionTaskEngine;
    [SerializeField]
    private SpaceRaceTutorialStageInfo tutorialStageInfo;

    [Header("Dialogue Triggers")]
    [SerializeField]
    private DialogueTrigger dialogueTriggerWonRace;
    [SerializeField]
    private DialogueTrigger dialogueTriggerLostRace;
    [SerializeField]
    private DialogueTrigger dialogueTriggerWonAllRaces;

    [Header("Task Elements")]
    [SerializeField]
    private GameObject gridPanel;
    [SerializeField]
    private Text scoreText;
    [SerializeField]
    private Button listenButton;
    [SerializeField]
    private Button solveButton;
    [SerializeField]
    private Button quitButton;

    [Header("Distraction Task Elements")]
    [SerializeField]
    private GameObject toolPanel;
    [SerializeField]
    private GameObject currentPipePosition;

    [Header("Listen Button Animation Components")]
    [SerializeField]
    private Animator listenButtonAnimator;
    [SerializeField]
    private Animator listenButtonFlipAnimator;
    [SerializeField]
    private Image listenButtonUnpressed;
    [SerializeField]
    private Image listenButtonPressed;

    [Header("Audio Timer Animation Components")]
    [SerializeField]
    private Image audioTimerImage;
    [SerializeField]
    private Animator audioTimerAnimator;
    [SerializeField]
    private Text audioTimerText;
    /// <summary>
    /// Seconds left on the audio timer, shown in audioTimerText as whole seconds. It resets to
    /// audioTimerSeconds whenever the timer is off or runs out.
    /// </summary>
    private float audioTimerSecondsRemaining = audioTimerSeconds;

    [Header("Racing Display Objects")]
    [SerializeField]
    private GameObject charlieRacer;
    [SerializeField]
    private GameObject tigerRacer;
    [SerializeField]
    private GameObject baronRacer;
    /// <summary>
    /// Added at runtime in Awake rather than serialized. It moves the three racers between the
    /// start and target vectors passed to AssignVectors.
    /// </summary>
    private RacerMovement racerMovementScript;
    [SerializeField]
    private GameObject streakEffectCharlie;
    [SerializeField]
    private GameObject streakEffectTiger;
    [SerializeField]
    private GameObject streakEffectBaron;
    [SerializeField]
    private GameObject finishLine;
    [SerializeField]
    private Image boostLevelImage;
    [SerializeField]
    private RawImage boostWireImage;

    [Header("Particle Effects")]
    [SerializeField]
    private GameObject correctCharlieAnswerParticleEffect;
    [SerializeField]
    private GameObject incorrectCharlieAnswerParticleEffect;
    [SerializeField]
    private GameObject boostWireCorrectPromptStage1ParticleEffect;
    [SerializeField]
    private GameObject boostWireCorrectPromptStage2ParticleEffect;
    [SerializeField]
    private GameObject boostMeterParticleEffect;
    [SerializeField]
    private GameObject boostMeterForceFieldParticleEffect;

    [Header("Boost button images")]
    [SerializeField]
    private RawImage boostButtonCovered;
    [SerializeField]
    private RawImage boostButtonUnpressed;
    [SerializeField]
    private RawImage boostButtonPressed;
    [SerializeField]
    private GameObject nextLevelText;

    [Header("Prefabs")]
    [SerializeField]
    private GameObject ukPipe;
    [SerializeField]
    private GameObject lrPipe;
    [SerializeField]
    private GameObject tbPipe;
    [SerializeField]
    private GameObject ltPipe;
    [SerializeField]
    private GameObject lbPipe;
    [SerializeField]
    private GameObject rtPipe;
    [SerializeField]
    private GameObject rbPipe;
    [SerializeField]
    private GameObject colorLabel;

    [Header("Textures")]
    [SerializeField]
    private Sprite filledHPipe;
    [SerializeField]
    private Sprite filledLPipe;
    [SerializeField]
    private Material pipeGlowEffect;

    /// <summary>
    /// Parallel arrays of board text assets passed to SpaceRacePipeGrid. StartNewRound uses indices
    /// 0 to 2 for colocated boards and 3 to 5 for separated boards, so each array needs six entries
    /// when those modes are on.
    /// </summary>
    [Header("Board Level Containers")]
    [SerializeField]
    private TextAsset[] boardLevelsCellCorrect;
    [SerializeField]
    private TextAsset[] boardLevelsCorrect;
    [SerializeField]
    private TextAsset[] boardLevelsCurrent;

    /// <summary>
    /// These fields are static, so every instance shares the cached start positions, the finish
    /// line position and the latest racer positions. Awake fills the originals and
    /// GetCurrentRacerPositions refreshes the Curr values.
    /// </summary>
    private static Vector3 origCharliePos = new Vector3();
    private static Vector3 origTigerPos = new Vector3();
    private static Vector3 origBaronPos = new Vector3();
    private static Vector3 finishLinePos = new Vector3();
    private static Vector3 charlieCurrPos = new Vector3();
    private static Vector3 tigerCurrPos = new Vector3();
    private static Vector3 baronCurrPos = new Vector3();

    /// <summary>
    /// Row colors in row order: row i is cast to SelectionColor i elsewhere, and its tile numbers
    /// are tinted with colorInfo[i].Color, so this order must stay aligned with SelectionColor.
    /// </summary>
    private readonly ColorInfo[] colorInfo = new[]
    {
        new ColorInfo("Blue", new Color(0.1f, 0.4f, 1.0f, 1.0f)),
        new ColorInfo("Red", new Color(0.8f, 0.0f, 0.0f, 1.0f)),
        new ColorInfo("White", new Color(0.7f,0.7f,0.7f,1.0f)),
        new ColorInfo("Green", new Color(0.0f,0.8f,0.0f,1.0f))
    };
    /// <summary>
    /// Indexed by (int)SpaceRacePipeType and filled in Awake with the six pipe prefabs, so a pipe
    /// type maps directly to the prefab that CreateButton instantiates.
    /// </summary>
    private readonly GameObject[] pipeTypePrefabs = new GameObject[6];


    private AssessmentInfo assessment;
    private RALNOFEN.Scripting.GlobalRuntimeContext scriptContext;

    /// <summary>
    /// Single-entry set handed to stim.BuildSet for each trial.
    /// </summary>
    private bool[] trialSet = { true };
    private bool quitting = false;
    /// <summary>
    /// numClues counts clips played and numErrors counts wrong answers on the current board. Both
    /// lower currentScore in UpdateScore and are reset each round.
    /// </summary>
    private int numClues = 0;
    private int numErrors = 0;
    private int currentScore = 0;
    private int previousRoundsScore = 0;
    private ListenState listenState = ListenState.Initializing;

    private string assessmentName = "";
    private bool isColocated = true;

    /// <summary>
    /// Tile indices that SetNextTrial picks for the target and the two maskers. -1 means nothing
    /// was picked, which also tells PipeButtonClicked not to log a trial.
    /// </summary>
    private int correctButton = -1;
    private int incorrectButton0 = -1;
    private int incorrectButton1 = -1;

    private readonly List<Text> labelTexts = new List<Text>();
    /// <summary>
    /// pipeButtons holds the live button for each tile index; a slot is null only between
    /// destroying a tile and calling CreateButton for it. pipeButtonEnabledColor keeps each tile's
    /// image color so SetGridInteractable can restore it after an override color.
    /// </summary>
    private readonly Button[] pipeButtons = new Button[NUM_BUTTONS];
    private readonly Color[] pipeButtonEnabledColor = new Color[NUM_BUTTONS];

    /// <summary>
    /// Latched true the first time algorithm.IsDone() reports done, so outputs are logged only
    /// once; it also lets the Complete state end a task that has several races.
    /// </summary>
    private bool algorithmDone = false;

    /// <summary>
    /// requiredHintsRemaining starts each round at PipesScorer.ExpectedMovesNeeded and drops with
    /// each answered trial; at zero, ReadyToPlay enters the boost phase. solvePressesRemaining is
    /// the number of presses allowed after the solve button and is set by RevealPipes.
    /// </summary>
    private int requiredHintsRemaining = -1;
    private int solvePressesRemaining = -1;
    private int calcScore = 0;
    /// <summary>
    /// streakCnt stays within 0 to 3 and drives racer speed and streak colors. correctCnt counts
    /// correct answers this round and feeds both the boost meter and the number of tiles
    /// RevealPipes uncovers. roundCnt counts rounds started.
    /// </summary>
    private int streakCnt = 0;
    private int roundCnt = 0;
    private int correctCnt = 0;
    /// <summary>
    /// True while the boost phase is on. It blocks automatic clip playback and new trials, and it
    /// makes Update's dialogue handling uncover the boost button.
    /// </summary>
    private bool enableBoostPhase = false;
    private bool enableListenButton = false;
    private float gridPanelWidth;
    private float gridPanelHeight;
    private float buttonSize;

    /// <summary>
    /// Epoch.Time stamps for the task start and the clip presentation; presentationTime is logged
    /// with each answer.
    /// </summary>
    private double taskStartTime = -1;
    private double presentationTime = -1;

    private SpaceRacePipeGrid pipeGrid;
    private ISpaceRacePipesTask crmPipesTask;
    private IBinaryOutcomeAlgorithm algorithm;
    private StimulusCollectionRenderer stim;
    private SpatialReleasePipesRenderer spatialReleaseStim;
    private IBGCStream stimulus;

    /// <summary>
    /// Wires prefabs, buttons and racer state once. It must run before BeginTask, which relies on
    /// the prefab table and the cached positions.
    /// </summary>
    private void Awake()
    {
        //setup pipe prefabs for creation
        pipeTypePrefabs[(int)SpaceRacePipeType.LT] = ltPipe;
        // ukPipe has no slot here; StartNewRound passes it to CreateButton directly for the
        // covered starting tiles.
        pipeTypePrefabs[(int)SpaceRacePipeType.LR] = lrPipe;
        pipeTypePrefabs[(int)SpaceRacePipeType.LB] = lbPipe;
        pipeTypePrefabs[(int)SpaceRacePipeType.RT] = rtPipe;
        pipeTypePrefabs[(int)SpaceRacePipeType.RB] = rbPipe;
        pipeTypePrefabs[(int)SpaceRacePipeType.TB] = tbPipe;

        //setup task buttons
        listenButton.onClick.AddListener(ListenPressed);
        solveButton.onClick.AddListener(SolvePressed);
        quitButton.onClick.AddListener(QuitPressed);

        //initialize race assets
        origCharliePos = charlieRacer.GetComponent<RectTransform>().localPosition;
        origTigerPos = tigerRacer.GetComponent<RectTransform>().localPosition;
        origBaronPos = baronRacer.GetComponent<RectTransform>().localPosition;
        finishLinePos = finishLine.GetComponent<RectTransform>().localPosition;
        // RacerMovement is added to this same GameObject, so each run of Awake adds another
        // component.
        racerMovementScript = base.gameObject.AddComponent(typeof(RacerMovement)) as RacerMovement;
        LogManager.ClearAllLogs();

        // The quit button stays hidden even though QuitPressed is wired above.
        quitButton.gameObject.SetActive(false);
    }

    private void Update()
    {
        // Nothing runs until BeginTask has built stim. stim and crmPipesTask are set together
        // there and cleared together in FocusLost, so this check also guards the crmPipesTask
        // calls below.
        if (stim == null)
            return;

        // A quit requested through ConfirmQuit is finished on the next frame rather than inside
        // the modal callback, and the rest of that frame is skipped.
        if (quitting)
        {
            FinishTask();
            return;
        }
        // RacerMovement raises this flag when the other racers reach the finish. It is treated as
        // a lost race, and the flag is cleared so the loss dialogue fires only once.
        if (racerMovementScript.otherRacersFinished)
        {
            SetState(ListenState.ShowingFailedState);
            boostButtonCovered.gameObject.SetActive(false);
            boostButtonPressed.gameObject.SetActive(false);
            boostButtonUnpressed.gameObject.SetActive(true);
            dialogueTriggerLostRace.TriggerDialogue(tutorialStageInfo);
            racerMovementScript.otherRacersFinished = false;
        }
        // When a dialogue closes during the boost phase, the boost button is uncovered and the
        // solve button enabled. Outside the boost phase, a closed dialogue ends the race by moving
        // to Complete. dialogueEnded is cleared in both cases so each dialogue is handled once.
        if (dialogueManager.dialogueEnded && enableBoostPhase)
        {
            boostButtonCovered.gameObject.SetActive(false);
            boostButtonUnpressed.gameObject.SetActive(true);

            solveButton.interactable = true;
            dialogueManager.dialogueEnded = false;
        }
        else if (dialogueManager.dialogueEnded && !enableBoostPhase)
        {
            dialogueManager.dialogueEnded = false;
            SetState(ListenState.Complete);
        }
        // While the boost meter particles play, the meter drains at 1 / (correctCnt /
        // PATH_REVEAL_FACTOR) per second. With correctCnt 5, the integer quotient is 2, so the
        // meter drains 0.5 per second.
        if(boostMeterParticleEffect.GetComponentInChildren<ParticleSystem>().isPlaying)
        {
            boostLevelImage.fillAmount -= (1f / (correctCnt / PATH_REVEAL_FACTOR) ) * Time.deltaTime;
        }


        // The audio timer exists only when distractors are enabled.
        if (crmPipesTask.enableDistractors())
        {
            CheckAudioTimer();
        }

        // state machine logic processing
        switch (listenState)
        {
            // Both initial states wait for stim.AllSoundsReady. PlayAfterInitializing means listen
            // was pressed too early, so the clip starts as soon as the sounds are ready unless the
            // boost phase has begun.
            case ListenState.Initializing:
            case ListenState.PlayAfterInitializing:
                if (enableListenButton)
                {
                    ListenButtonPlayAfterInitializing();
                }

                if (crmPipesTask.enableDistractors())
                {
                    audioTimerAnimator.SetBool(IS_AUDIO_TIMER_DONE, true);
                    audioTimerAnimator.SetBool(IS_AUDIO_TIMER_ON, false);
                }

                if (stim != null && stim.AllSoundsReady)
                {
                    // A stimulus error shows a modal and quits. While cachedExceptions is not
                    // empty, neither branch runs and the state stays where it is.
                    if(!string.IsNullOrEmpty(stim.errorReport))
                    {
                        ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Stimulus Error", stim.errorReport);
                        stim.errorReport = null;
                        ConfirmQuit();
                    }
                    else if(stim.cachedExceptions.Count <= 0)
                    {
                        // Read before SetState, because SetState overwrites listenState.
                        var playImmediately = listenState == ListenState.PlayAfterInitializing;
                        SetState(ListenState.ReadyToPlay);
                        if (playImmediately && !enableBoostPhase)
                        {
                            ListenPressed();
                        }
                    }
                }

                break;
            // While the clip plays, the listen button shows its pressed, flipping look; the state
            // ends once clipPlayer stops and no errors or cached exceptions remain.
            case ListenState.Playing:
                if (enableListenButton)
                {
                    ListenButtonPlaying();
                }

                //check for failrues during stim creation
                if (!string.IsNullOrEmpty(stim.errorReport))
                {
                    ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Stimulus Error", stim.errorReport);
                    stim.errorReport = null;
                    ConfirmQuit();
                }
                else if (stim.cachedExceptions.Count <= 0 && !clipPlayer.IsPlaying)
                {
                    ///End of Audio
                    if (enableListenButton)
                    {
                        ListenButtonAudioDone();
                    }
                    // When the clip ends, the audio timer is switched on, which gives the player
                    // audioTimerSeconds to answer before CheckAudioTimer moves on.
                    if (crmPipesTask.enableDistractors())
                    {
                        audioTimerAnimator.SetBool(IS_AUDIO_TIMER_ON, true);
                        audioTimerAnimator.SetBool(IS_AUDIO_TIMER_DONE, false);
                    }
                    SetState(ListenState.FinishedPlaying);
                    // A distraction the player did not answer correctly costs the whole streak.
                    // The flag is set back to true right away so the penalty is taken only once
                    // per miss.
                    if (crmPipesTask.enableDistractors() && !distractionTaskEngine.isDistractionCorrect && !enableBoostPhase)
                    {
                        distractionTaskEngine.isDistractionCorrect = true;

                        streakCnt = 0;

                        UpdateStreakAndRacers();
                    }
                }

                break;
            // With synchronization on, the next trial waits until the distraction task finishes;
            // the finished flag is cleared so it is acted on only once.
            case ListenState.DistractionPlaying:
                if (distractionTaskEngine.isDistractionFinished && crmPipesTask.enableDistractionSynchronization())
                {
                    distractionTaskEngine.isDistractionFinished = false;
                    if (!enableBoostPhase)
                    {
                        SetNextTrial();
                    }
                }
                break;
            // Once sounds are ready and no clip is playing, the race either ends the task or
            // starts another round.
            case ListenState.Complete:
                if (stim != null && !string.IsNullOrEmpty(stim.errorReport))
                {
                    ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Stimulus Error", stim.errorReport);
                    stim.errorReport = null;
                    ConfirmQuit();
                }
                else if (stim.cachedExceptions.Count <= 0 && stim.AllSoundsReady && !clipPlayer.IsPlaying)
                {
                    // A single-race task ends after its first round even if the algorithm has not
                    // finished. With more races, the task ends only when the algorithm is done and
                    // at least GetNumberOfRaces rounds have run. Example: with 3 races and the
                    // algorithm still running after round 3, a fourth round starts on a random
                    // board.
                    if (crmPipesTask.GetNumberOfRaces() == 1 && roundCnt == 1)
                    {
                        FinishTask();
                    }
                    else if (algorithmDone && roundCnt >= crmPipesTask.GetNumberOfRaces())
                    {
                        FinishTask();
                    }
                    else
                    {
                        StartNewRound();
                    }
                }
                break;
            // These states wait for input from the buttons, the tiles or the audio timer.
            case ListenState.ReadyToPlay:
            case ListenState.FinishedPlaying:
            case ListenState.Solving:
                break;

        }
    }

    //---------------------------------------------------------------------
    //Audio Button Function
    //---------------------------------------------------------------------
    private void ListenButtonPlayAfterInitializing()
    {
        // Shows the listen button in its ready look; this is called every frame while the state
        // machine is initializing.
        listenButtonAnimator.SetBool(IS_DONE_LISTENING, true);
        listenButton.gameObject.SetActive(true);
        listenButtonPressed.gameObject.SetActive(false);
    }

    private void ListenButtonPlaying()
    {
        // Called every frame during Playing. The flip animator is turned off once its current
        // state's normalizedTime reaches 1, which is one full pass of the flip.
        listenButtonAnimator.SetBool(IS_PLAY_READY, true);
        listenButtonAnimator.SetBool(IS_LISTENING, false);

        listenButtonPressed.gameObject.SetActive(true);
        // The unpressed image is made fully transparent so only the pressed image shows;
        // PipeButtonClicked restores its alpha.
        listenButtonUnpressed.color = new Color(1,1,1,0);
        listenButtonFlipAnimator.enabled = true;
        listenButtonFlipAnimator.Play(FLIP_ANIMATION_NAME);

        if (listenButtonFlipAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
            listenButtonFlipAnimator.enabled = false;
    }

    private void ListenButtonAudioDone()
    {
        // Sets the three flags to the listening-done combination; SolvePressed sets the same
        // combination.
        listenButtonAnimator.SetBool(IS_LISTENING, true);
        listenButtonAnimator.SetBool(IS_DONE_LISTENING, false);
        listenButtonAnimator.SetBool(IS_PLAY_READY, false);
    }
    //---------------------------------------------------------------------
    //Audio Timer Function (Used for distraction phase)
    //---------------------------------------------------------------------
    //while the audio timer is on, count the meter down; when it runs out,
    //reset it and start the distraction or the next trial
    //---------------------------------------------------------------------
    private void CheckAudioTimer()
    {
        if (audioTimerAnimator.GetBool(IS_AUDIO_TIMER_ON))
        {
            audioTimerImage.CrossFadeAlpha(2.0f, 0.25f, false);
            audioTimerImage.CrossFadeColor(Color.green, 0.25f, false, true);
            // The fill drains by 1/10 per second, and the remaining time is shown in whole
            // seconds: with 7.4 seconds left the text reads "7".
            audioTimerImage.fillAmount -= (1.0f / audioTimerSeconds) * Time.deltaTime;
            audioTimerSecondsRemaining -= Time.deltaTime;
            audioTimerText.text = Mathf.FloorToInt(audioTimerSecondsRemaining % 60).ToString();

            // Unity clamps Image.fillAmount to the range 0 to 1, so the fill stops at exactly 0
            // and this check fires once the ten seconds have passed.
            if (audioTimerImage.fillAmount == 0)
            {
                audioTimerImage.fillAmount = 1.0f;
                audioTimerSecondsRemaining = audioTimerSeconds;
                audioTimerAnimator.SetBool(IS_AUDIO_TIMER_DONE, true);
                audioTimerAnimator.SetBool(IS_AUDIO_TIMER_ON, false);
                audioTimerImage.CrossFadeAlpha(0.45f, 0.25f, false);
                audioTimerImage.CrossFadeColor(Color.blue, 0.25f, false, true);
                // With synchronization on, the distraction task runs before the next trial (see
                // the DistractionPlaying case). Without it, the next trial starts here unless the
                // boost phase is on.
                if (crmPipesTask.enableDistractionSynchronization())
                {
                    distractionTaskEngine.StartDistraction();
                    SetState(ListenState.DistractionPlaying);
                }
                else if (!enableBoostPhase)
                {
                    this.SetNextTrial();
                }
            }
        }
        else
        {
            // While the timer is off it stays dimmed, full and reset, so each answer window starts
            // from the full ten seconds.
            audioTimerImage.CrossFadeAlpha(0.45f, 0.25f, false);
            audioTimerImage.CrossFadeColor(Color.blue, 0.25f, false, true);
            audioTimerImage.fillAmount = 1.0f;
            audioTimerSecondsRemaining = audioTimerSeconds;
        }
    }

    //Distraction Phase Do Not Start Here
    private void SetNextTrial()
    {
        // Clears the previous trial's picks. The MAX values remain for any pick whose pool turns
        // out empty and are passed on unchanged.
        correctButton = -1;
        incorrectButton0 = -1;
        incorrectButton1 = -1;
        SelectionNumber correctNum = SelectionNumber.MAX;
        SelectionColor correctColor = SelectionColor.MAX;
        SelectionNumber incorrectNum0 = SelectionNumber.MAX;
        SelectionColor incorrectColor0 = SelectionColor.MAX;
        SelectionNumber incorrectNum1 = SelectionNumber.MAX;
        SelectionColor incorrectColor1 = SelectionColor.MAX;
        
        // The target comes from correct-path cells not yet in the Correct state. The maskers come
        // from every other cell, including path cells already solved, so the two pools together
        // cover all 32 tiles.
        var possibleCorrectButtons = Enumerable.Range(0, pipeGrid.CellCorrect.Length).Where(i => pipeGrid.CellCorrect[i] && pipeGrid.CellState[i] != SpaceRacePipeState.Correct).ToList();
        var possibleIncorrectButtons = Enumerable.Range(0, pipeGrid.CellCorrect.Length).Where(i => !pipeGrid.CellCorrect[i] || pipeGrid.CellState[i] == SpaceRacePipeState.Correct).ToList();

        if (possibleCorrectButtons.Count > 0)
        {
            var target = Random.Range(0, possibleCorrectButtons.Count);
            correctButton = possibleCorrectButtons[target];
            var (valueIndex, colorIndex) = pipeGrid.SeparateIndex(correctButton);
            correctNum = (SelectionNumber)valueIndex;
            correctColor = (SelectionColor)colorIndex;
        }
        
        if (possibleIncorrectButtons.Count > 0)
        {
            var target0 = Random.Range(0, possibleIncorrectButtons.Count);
            incorrectButton0 = possibleIncorrectButtons[target0];
            // The first masker is removed from the pool before the second is drawn, so the two
            // maskers are different tiles. With only one candidate, the second masker stays at -1
            // and MAX.
            _ = possibleIncorrectButtons.Remove(incorrectButton0);
            var (valueIndex, colorIndex) = pipeGrid.SeparateIndex(incorrectButton0);
            incorrectNum0 = (SelectionNumber)valueIndex;
            incorrectColor0 = (SelectionColor)colorIndex;
        }

        if (possibleIncorrectButtons.Count > 0)
        {
            var target1 = Random.Range(0, possibleIncorrectButtons.Count);
            incorrectButton1 = possibleIncorrectButtons[target1];
            _ = possibleIncorrectButtons.Remove(incorrectButton1);
            var (valueIndex, colorIndex) = pipeGrid.SeparateIndex(incorrectButton1);
            incorrectNum1 = (SelectionNumber)valueIndex;
            incorrectColor1 = (SelectionColor)colorIndex;
        }

        Debug.Log($"Correct: {correctNum}, {correctColor}");
        Debug.Log($"Incorrect 0: {incorrectNum0}, {incorrectColor0}");
        Debug.Log($"Incorrect 1: {incorrectNum1}, {incorrectColor1}");
        // The renderer receives the trial and the set is rebuilt. The state returns to
        // Initializing so Update waits for the new sounds before play is allowed.
        this.spatialReleaseStim.SetTrialInfo(correctNum, correctColor, incorrectNum0, incorrectColor0, incorrectNum1, incorrectColor1);
        this.stim.BuildSet(this.trialSet);
        SetState(ListenState.Initializing);

        // PipesScorer receives the same picks, so its later Score and CalcMove calls refer to this
        // trial.
        PipesScorer.TakeInputs(pipeGrid, correctNum, correctColor, incorrectNum0, incorrectColor0, incorrectNum1, incorrectColor1);

        // If we don't show the Listen button, we play the sample automatically
        if (!enableListenButton && !enableBoostPhase)
        {
            StartCoroutine(DelayListenPressed());
        }
    }

    private void ListenPressed()
    {
        // A press before the sounds are ready is remembered as PlayAfterInitializing and replayed
        // by Update; presses in any state other than ReadyToPlay are ignored.
        if (listenState == ListenState.Initializing)
        {
            SetState(ListenState.PlayAfterInitializing);
            return;
        }
        else if (listenState != ListenState.ReadyToPlay)
            return;

        presentationTime = Epoch.Time;

        // Only the first clip of the built set is played.
        stimulus = stim.GetClips().First();

        clipPlayer.PlayStream(stimulus, false);

        // Each play counts as a clue, which lowers the board score by one through UpdateScore.
        ++numClues;
        UpdateScore();

        SetState(ListenState.Playing);
    }
    private IEnumerator DelayListenPressed()
    {
        // The boost phase is checked again after the wait because it can begin during those 2.5
        // seconds, and ListenPressed still ignores the call unless the state allows it.
        yield return new WaitForSeconds(audioTaskDelaySeconds);
        if (!enableBoostPhase)
        {
            ListenPressed();
        }
    }

    private void SolvePressed()
    {
        //race completes when solve button is pressed
        if(listenState == ListenState.ShowingFailedState || listenState == ListenState.ShowingSolvedState)
        {
            SetState(ListenState.Complete);
            return;
        }

        //all other 'solved' code goes here
        if (listenState != ListenState.ReadyToPlay)
            return;

        // The reveal starts only from ReadyToPlay. In that state SetState enables the solve button
        // only when the boost phase is on.
        boostButtonPressed.gameObject.SetActive(true);
        boostButtonUnpressed.gameObject.SetActive(false);

        if (enableListenButton)
        {
            listenButtonAnimator.SetBool(IS_LISTENING, true);
            listenButtonAnimator.SetBool(IS_DONE_LISTENING, false);
            listenButtonAnimator.SetBool(IS_PLAY_READY, false);
        }

        // charlieRacer's target is its current position, while the other two racers get the finish
        // line's y as their target; EnableSolve then lets RacerMovement move them.
        GetCurrentRacerPositions();
        racerMovementScript.AssignVectors(
            charlieCurrPos,
            tigerCurrPos,
            baronCurrPos,
            charlieCurrPos,
            new Vector3(tigerCurrPos.x, finishLinePos.y, tigerCurrPos.z),
            new Vector3(baronCurrPos.x, finishLinePos.y, baronCurrPos.z)
        );
        racerMovementScript.EnableSolve();

        // Particle duration is PATH_REVEAL_DELAY * (correctCnt / PATH_REVEAL_FACTOR) with integer
        // division: 5 correct answers give 0.85 * 2 = 1.7 seconds. The meter drain in Update uses
        // the same quotient.
        var newScaleModuleBoostMeter = boostMeterParticleEffect.GetComponent<ParticleSystem>().main;
        newScaleModuleBoostMeter.duration = PATH_REVEAL_DELAY*((correctCnt/PATH_REVEAL_FACTOR));

        boostMeterParticleEffect.GetComponent<ParticleSystem>().Play();

        StartCoroutine(RevealPipes());
        
    }

    //---------------------------------------------------------------------
    //Coroutine to delay the board move on press of solve button
    //---------------------------------------------------------------------
    private IEnumerator RevealPipes()
    {
        // Walks the correct-path cells in index order. It uncovers unrevealed cells while the
        // correctCnt allowance lasts and totals the presses still counted as needed to fix the
        // path.
        int numMovesRequred = 0;
        int correctCntIndex = correctCnt;

        for (int correctPipeIndex = 0; correctPipeIndex < pipeGrid.CellCorrect.Length; ++correctPipeIndex)
        {
            if (!pipeGrid.CellCorrect[correctPipeIndex])
                continue;

            switch (pipeGrid.CellState[correctPipeIndex])
            {
                case SpaceRacePipeState.Unrevealed:
                    numMovesRequred += PATH_REVEAL_FACTOR;
                    // correctCntIndex starts at correctCnt and drops by 2 per unrevealed cell, and
                    // a cell is uncovered while the index is still 0 or more. That uncovers
                    // floor(correctCnt / 2) + 1 cells: with 3 correct answers the index goes 3, 1,
                    // -1, so two cells are revealed. Every unrevealed cell adds 2 moves, whether
                    // or not it is uncovered.
                    if (correctCntIndex >= 0)
                    {
                        pipeGrid.CellState[correctPipeIndex] = SpaceRacePipeState.Correct;
                        // Waiting on the nested coroutine uncovers one tile every
                        // PATH_REVEAL_DELAY seconds.
                        yield return StartCoroutine(RevealPipesDelay(correctPipeIndex));
                    }
                    correctCntIndex -= PATH_REVEAL_FACTOR;
                    break;
                // A rotated cell adds one move per quarter turn its state names; Correct cells add
                // nothing.
                case SpaceRacePipeState.Rotated90:
                    ++numMovesRequred;
                    break;
                case SpaceRacePipeState.Rotated180:
                    numMovesRequred += 2;
                    break;
                case SpaceRacePipeState.Rotated270:
                    numMovesRequred += 3;
                    break;
            }
        }

        // The press allowance is the counted moves plus 4. Example: three unrevealed path cells
        // and one Rotated90 cell give 2+2+2+1 = 7 moves and 11 presses. The state switches to
        // Solving only after all reveals, so the tiles stay locked while they animate.
        solvePressesRemaining = numMovesRequred + 4;
        SetState(ListenState.Solving);
    }

    private IEnumerator RevealPipesDelay(int pipeIndex)
    {
        // The covered tile is destroyed and rebuilt as a pipe. Its type comes from RotatePipe
        // applied to the cell's correct type and its new Correct state, and CurrentGrid is kept in
        // step with the button shown.
        Destroy(pipeButtons[pipeIndex].gameObject);
        pipeButtons[pipeIndex] = null;

        var pipeType = SpaceRacePipeGrid.RotatePipe(pipeGrid.CorrectGrid[pipeIndex], pipeGrid.CellState[pipeIndex]);
        pipeGrid.CurrentGrid[pipeIndex] = pipeType;
        
        CreateButton(pipeIndex, pipeTypePrefabs[(int)pipeType]);

        // The meter's force field is moved to the tile being revealed.
        boostMeterForceFieldParticleEffect.GetComponentInChildren<ParticleSystemForceField>().transform.position = pipeButtons[pipeIndex].gameObject.transform.position;

        yield return new WaitForSeconds(PATH_REVEAL_DELAY);
    }

    private void QuitPressed()
    {
        // Only Yes quits. No, and any other response, leave the task running; any other response
        // also logs an error.
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Confirm Quit", "Are you sure you want to quit?", response =>
        {
            switch (response)
            {
                case ModalDialog.Response.No:
                    break;
                case ModalDialog.Response.Yes:
                    ConfirmQuit();
                    break;
                default:
                    Debug.LogError("Unexpected ModalDialog.Response: " + response);
                    break;
            }
        });
    }

    private void ConfirmQuit()
    {
        // Stops audio and sets quitting. Update then calls FinishTask on its next frame, and
        // FinishTask aborts the battery because quitting is set.
        clipPlayer.Stop();
        ContinuousClipPlayer.Stop();
        quitting = true;
    }


    public void BeginTask(AssessmentInfo assessmentInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        // Unclear if Saving the scriptContext is necessary. We may be able to discard it afterwards.
        this.scriptContext = scriptContext;

        // Resets the per-task counters before the assessment is built; StartNewRound resets the
        // per-round values again.
        quitting = false;
        numClues = 0;
        numErrors = 0;

        currentScore = 0;
        previousRoundsScore = 0;

        listenState = ListenState.Initializing;

        incorrectButton0 = -1;
        incorrectButton1 = -1;

        requiredHintsRemaining = -1;
        solvePressesRemaining = -1;

        algorithmDone = false;

        trialNum = 0;
        gridNum = 0;
        gridTrialNum = 0;

        correctCnt = 0;
        roundCnt = 0;

        SetButtonInteractable(listenButton, false);
        SetButtonInteractable(solveButton, false);

        // Works on assessmentInfo.Clone(). Parameters are initialized before TaskConfiguration is
        // read and cast.
        assessment = assessmentInfo.Clone();

        assessment.InitializeParameters(scriptContext);
        crmPipesTask = assessment.TaskConfiguration as ISpaceRacePipesTask;

        // A configuration that is not an ISpaceRacePipesTask goes to the else branch, which
        // reports the error and finishes the task when the dialog closes.
        if (crmPipesTask != null)
        {
            stim = assessment.StimulusCollection.ConstructSound(1);
            spatialReleaseStim = stim.GetSRPipesRenderer();

            assessment.InitializeScripts(scriptContext);
            algorithm = crmPipesTask.GetAlgorithm();
            // The algorithm is initialized with 2^-5, which is 0.03125.
            algorithm.Initialize(Mathf.Pow(2f, -5));

            assessment.InitializeAssessment();
            // Forcing a canvas update first makes the grid panel's rect match the current layout
            // before it is measured.
            Canvas.ForceUpdateCanvases();

            var gridRect = gridPanel.GetComponent<RectTransform>();
            gridPanelWidth = gridRect.rect.width;
            gridPanelHeight = gridRect.rect.height;
            // Tiles are square and sized so 8 columns fit across and 5 tile heights fit down,
            // because the four color rows sit one tile height above the panel's origin (see
            // SetRectTransform). An 800 by 500 panel gives min(100, 100) = 100.
            buttonSize = Mathf.Min(gridPanelWidth / NUM_VALUES, gridPanelHeight / (NUM_COLORS + 1));

            taskStartTime = Epoch.Time;
            assessmentName = assessment.Name;
            // With no assessment name, the log name is built from the stimulus titles; it is then
            // sanitized for use as a file name, with a fallback name.
            if (string.IsNullOrEmpty(assessmentName))
            {
                assessmentName = "CustomPipes_" + string.Join("_", assessment.StimulusCollection.Stimuli.Select(x => x.ItemTitle));
            }
            assessmentName = FilePath.SanitizeForFilename(assessmentName, ' ', "CustomPipesAssessment");
            LogManager.CreateNewAssessmentLogFile(assessmentName, TaskType.CRMPipes, assessment, scriptContext.Serialize());

            enableListenButton = crmPipesTask.enableListenButton();
            enableDistractors = crmPipesTask.enableDistractors();
            enableDistractionSync = crmPipesTask.enableDistractionSynchronization();

            // Any leftover distraction is ended and its objects destroyed before the first round.
            if (crmPipesTask.enableDistractors())
            {

                distractionTaskEngine.FinishDistraction();
                CleanDistractions();//destroy all holde gameobject and distractions
            }

            // Without distractors, the timer text, the tool panel and the pipe position marker are
            // hidden.
            if (!crmPipesTask.enableDistractors())
            {
                audioTimerText.text = "";
                toolPanel.SetActive(false);
                currentPipePosition.SetActive(false);
            }

            // StartNewRound builds the first board and draws a trial itself; SetNextTrial then
            // draws again, and this second draw is the one in use.
            StartNewRound();
            SetNextTrial();
        }
        else
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Unknown Failure", "PipesTaskEngine received inappropriate Stimulus type.  Report to developer.", _ => FinishTask());
        }
    }

    //---------------------------------------------------------------------
    //Start New Board Level
    //---------------------------------------------------------------------
    private void StartNewRound()
    {
        // The finished board's score is added to the running total before the board counters are
        // reset.
        previousRoundsScore += currentScore;

        currentScore = 0;
        numClues = 0;
        numErrors = 0;

        streakCnt = 0;
        correctCnt = 0;
        // roundCnt is incremented before the board is chosen below, so the first round loads case
        // 1.
        ++roundCnt;

        CleanupButtons();

        // reinitialize boostMask
        boostButtonCovered.gameObject.SetActive(true);
        boostButtonPressed.gameObject.SetActive(false);
        boostButtonUnpressed.gameObject.SetActive(false);
        nextLevelText.SetActive(false);

        // Solve stays locked until the boost phase dialogue ends (see Update).
        solveButton.interactable = false;

        enableBoostPhase = false;
        boostLevelImage.fillAmount = 0;

        // One label is made per row, then every label gets the smallest resizeTextMaxSize found,
        // capped at 256, so all row labels auto-size to the same maximum.
        int sharedMaxTextSize = 256;
        for (int colorIndex = 0; colorIndex < NUM_COLORS; ++colorIndex)
        {
            CreateLabel(-1, colorIndex, colorLabel);
            sharedMaxTextSize = Math.Min(sharedMaxTextSize, labelTexts[colorIndex].resizeTextMaxSize);
        }
        for (int colorIndex = 0; colorIndex < NUM_COLORS; ++colorIndex)
        {
            labelTexts[colorIndex].resizeTextMaxSize = sharedMaxTextSize;
        }

        //Associates the correct file with the board on each trial
        //Order is Random -> Easy -> Med -> Hard -> Easy Sepe -> Med Seper -> Hard Seper

        if (crmPipesTask.loadColocatedBoards())
        {
            // In colocated mode, rounds 1 to 3 load boards 0 to 2, and round 4 onward gets a
            // random grid.
            switch (roundCnt)
            {
                case 0:
                    pipeGrid = new SpaceRacePipeGrid(NUM_VALUES, NUM_COLORS);
                    Debug.Log("Loaded Random Path");
                    break;
                case 1:
                    pipeGrid = new SpaceRacePipeGrid(NUM_VALUES, NUM_COLORS, boardLevelsCellCorrect[0].text, boardLevelsCorrect[0].text, boardLevelsCurrent[0].text);
                    Debug.Log("Loaded Short Path");
                    break;
                case 2:
                    pipeGrid = new SpaceRacePipeGrid(NUM_VALUES, NUM_COLORS, boardLevelsCellCorrect[1].text, boardLevelsCorrect[1].text, boardLevelsCurrent[1].text);
                    Debug.Log("Loaded Medium Path");
                    break;
                case 3:
                    pipeGrid = new SpaceRacePipeGrid(NUM_VALUES, NUM_COLORS, boardLevelsCellCorrect[2].text, boardLevelsCorrect[2].text, boardLevelsCurrent[2].text);
                    Debug.Log("Loaded Long Path");
                    break;
                default:
                    pipeGrid = new SpaceRacePipeGrid(NUM_VALUES, NUM_COLORS);
                    Debug.Log("Loaded Random Path");
                    break;

            }
        }
        else if (crmPipesTask.loadSeparatedBoards())
        {
            // Separated mode uses boards 3 to 5 for rounds 1 to 3 and a random grid after that.
            switch (roundCnt)
            {
                case 0:
                    pipeGrid = new SpaceRacePipeGrid(NUM_VALUES, NUM_COLORS);
                    Debug.Log("Loaded Random Path");
                    break;
                case 1:
                    pipeGrid = new SpaceRacePipeGrid(NUM_VALUES, NUM_COLORS, boardLevelsCellCorrect[3].text, boardLevelsCorrect[3].text, boardLevelsCurrent[3].text);
                    Debug.Log("Loaded Seperated Easy Path");
                    break;
                case 2:
                    pipeGrid = new SpaceRacePipeGrid(NUM_VALUES, NUM_COLORS, boardLevelsCellCorrect[4].text, boardLevelsCorrect[4].text, boardLevelsCurrent[4].text);
                    Debug.Log("Loaded Seperated Medium Path");
                    break;
                case 3:
                    pipeGrid = new SpaceRacePipeGrid(NUM_VALUES, NUM_COLORS, boardLevelsCellCorrect[5].text, boardLevelsCorrect[5].text, boardLevelsCurrent[5].text);
                    Debug.Log("Loaded Seperated Long Path");
                    break;
                default:
                    pipeGrid = new SpaceRacePipeGrid(NUM_VALUES, NUM_COLORS);
                    Debug.Log("Loaded Random Path");
                    break;

            }
        }
        else if (crmPipesTask.doTutorialRace())
        {     
            // The tutorial race uses board 0 in every round.
            pipeGrid = new SpaceRacePipeGrid(NUM_VALUES, NUM_COLORS, boardLevelsCellCorrect[0].text, boardLevelsCorrect[0].text, boardLevelsCurrent[0].text);
            Debug.Log("Loaded Short Path");
        }
        else
        {
            // Without a board mode, each round gets a random grid.
            pipeGrid = new SpaceRacePipeGrid(NUM_VALUES, NUM_COLORS);
            Debug.Log("Loaded Random Path");
        }

        // Gives PipesScorer the track length between charlieRacer's start and the finish line
        // before the racers and the scorer are reset for this board.
        PipesScorer.CalcMove(finishLinePos.y, origCharliePos.y);

        //reset racers
        charlieRacer.GetComponent<RectTransform>().localPosition = origCharliePos;
        tigerRacer.GetComponent<RectTransform>().localPosition = origTigerPos;
        baronRacer.GetComponent<RectTransform>().localPosition = origBaronPos;
        // PipesScorer is shared static state: it is pointed at the new grid with a score of 0, and
        // UpdateStreakAndRacers then applies the reset streak.
        PipesScorer.pipeGrid = pipeGrid;
        PipesScorer.score = 0;
        UpdateStreakAndRacers();

        // Every tile starts covered with the ukPipe prefab; CellState decides what a press
        // reveals.
        for (int buttonIndex = 0; buttonIndex < NUM_BUTTONS; ++buttonIndex)
        {
            CreateButton(buttonIndex, ukPipe);
        }

        // Same formula as UpdateScore but without the floor at 0. numClues and numErrors were just
        // zeroed, so this is CorrectPathLength * 2, for example 18 for a 9-tile path.
        calcScore = pipeGrid.CorrectPathLength * 2 - numClues - numErrors;

        UpdateScore();
        // The hint count shown in scoreText is the scorer's expected move count for this board.
        requiredHintsRemaining = PipesScorer.ExpectedMovesNeeded();

        ++gridNum;
        gridTrialNum = 0;

        // The board layout is logged before its first trial.
        LogManager.LogPipesNewGrid(pipeGrid.CorrectGridJson, pipeGrid.CellCorrectJson);

        // SetNextTrial must run before SaveStimulus, which reads pipeButtons[correctButton].
        SetNextTrial();

        if (crmPipesTask.enableDistractors())
        {
            distractionTaskEngine.FinishDistraction();
            distractionTaskEngine.SaveStimulus(spatialReleaseStim.GetTargetColor(), spatialReleaseStim.GetTargetNumber(), pipeButtons[correctButton].gameObject, correctButton);
            distractionTaskEngine.isBoostPhaseEnabled = false;
        }
    }
    private void CleanDistractions()
    {
        // Destroys every object in DistractionTaskEngine's static list; the list itself is not
        // cleared here.
        foreach (var item in DistractionTaskEngine.distractionObjects)
        {
            Destroy(item);
        }
    }

    private void FinishTask()
    {
        // fills in response values based on the algorithm's decisions
        assessment.PopulateOutputs(scriptContext);

        // The last board is logged again when the task ends.
        LogManager.LogPipesNewGrid(pipeGrid.CorrectGridJson, pipeGrid.CellCorrectJson);

        PlayerData.Save();
        // isColocated flips each time a task finishes.
        if(isColocated)
        {
            isColocated = false;
        }
        else
        {
            isColocated = true;
        }

        // A quit aborts the battery and clears the flag so Update does not finish again; a normal
        // end advances to the next battery stage.
        if (quitting)
        {
            quitting = false;
            BatteryManager.AbortBattery();
        }
        else
        {

            BatteryManager.AdvanceBatteryStage();
        }
    }

    private void CreateLabel(int valueIndex, int colorIndex, GameObject prefab)
    {
        // Row labels are kept in labelTexts so CleanupButtons can destroy them; value -1 places a
        // label in the column to the left of the grid.
        var label = Instantiate(prefab, gridPanel.transform, false);
        var text = label.GetComponent<Text>();

        labelTexts.Add(text);
        text.text = "";

        SetRectTransform(label, colorIndex, valueIndex);
    }

    private void CreateButton(int buttonIndex, GameObject prefab)
    {
        // Each tile gets its position from its (value, color), a number tinted with its row color,
        // a gray disabled tint and a click listener.
        var (valueIndex, colorIndex) = pipeGrid.SeparateIndex(buttonIndex);

        var buttonGameObj = Instantiate(prefab, gridPanel.transform, false);
        var button = buttonGameObj.GetComponent<Button>();
        pipeButtons[buttonIndex] = button;
        SetRectTransform(buttonGameObj, colorIndex, valueIndex);

        var image = buttonGameObj.GetComponentInChildren<Image>();
        image.color = prefab == ukPipe ? new Color(1, 1, 1, 1) : Color.white;
        // Saved so SetGridInteractable can restore the color after the red failed-state overlay.
        pipeButtonEnabledColor[buttonIndex] = image.color;

        var btncolor = button.colors;
        btncolor.disabledColor = new Color(0.6f, 0.6f, 0.6f, 1);
        button.colors = btncolor;

        var text = buttonGameObj.GetComponentInChildren<Text>();
        text.color = colorInfo[colorIndex].Color;
        // Value indices 0 to 7 are shown as 1 to 8.
        text.text = (valueIndex + 1).ToString();
        text.enabled = true;
        // The prefab's animator is turned off so tiles stay still until code animates them.
        if (buttonGameObj.GetComponentInChildren<Animator>() != null)
        {
            buttonGameObj.GetComponentInChildren<Animator>().enabled = false;
        }

        // buttonIndex is a parameter, so each listener keeps its own index.
        button.onClick.AddListener(() => PipeButtonClicked(buttonIndex));
    }

    private void SetRectTransform(GameObject obj, int color, int value)
    {
        var textRect = obj.GetComponent<RectTransform>();
        // Layout is in buttonSize units from the panel's anchor: tile (value, color) sits at x =
        // buttonSize*(value+0.5) and y = buttonSize*(4-color+0.5). With buttonSize 100, value 3
        // and color 1 land at (350, 350), and color 0 is the highest row at y 450.
        if (value == -1)
        {
            // A row label is two tiles wide and centered one tile left of the first column, so
            // with buttonSize 100 it spans x from -200 to 0.
            textRect.sizeDelta = new Vector2(2 * buttonSize, buttonSize);
            textRect.anchoredPosition = new Vector2(-buttonSize, buttonSize * (NUM_COLORS - color + 0.5f));
        }
        else
        {
            textRect.sizeDelta = new Vector2(buttonSize, buttonSize);
            textRect.anchoredPosition = new Vector2(buttonSize * (value + 0.5f), buttonSize * (NUM_COLORS - color + 0.5f));
        }
    }

    private void CleanupButtons()
    {
        // Destroys all labels and tiles and nulls each slot. Null slots are skipped, so a later
        // call (for example FocusLost after StartNewRound) does nothing more to the tiles.
        foreach (var text in labelTexts)
        {
            Destroy(text.gameObject);
        }

        labelTexts.Clear();
        for (int buttonIndex = 0; buttonIndex < NUM_BUTTONS; buttonIndex++)
        {
            if (pipeButtons[buttonIndex] != null)
            {
                Destroy(pipeButtons[buttonIndex].gameObject);
                pipeButtons[buttonIndex] = null;
            }
        }
    }

    private void PipeButtonClicked(int buttonIndex)
    {
        // Tiles respond only after a clip has finished (an answer) or during Solving (free
        // rotations).
        if (listenState != ListenState.FinishedPlaying && listenState != ListenState.Solving)
            return;

        //Set Image back if need when user is done solving and presses a tile for an answer
        //Set Image to be brighter now
        listenButtonPressed.gameObject.SetActive(false);
        listenButtonUnpressed.color = new Color(1, 1, 1, 1f);

        GetCurrentRacerPositions();

        // During Solving, each press uses up one solve press. Otherwise an answer uses up one hint
        // while hints remain and stops the audio timer.
        bool isSelectSolve = listenState == ListenState.Solving;

        if (isSelectSolve)
        {
            --solvePressesRemaining;
        }
        else if (requiredHintsRemaining > 0)
        {
            --requiredHintsRemaining;
            audioTimerAnimator.SetBool(IS_AUDIO_TIMER_ON, false);
            audioTimerAnimator.SetBool(IS_AUDIO_TIMER_DONE, true);
        }

        Vector3 pipePosition = pipeButtons[buttonIndex].gameObject.transform.position;
        var oldPipeType = pipeGrid.CurrentGrid[buttonIndex];
        // Straight pipes (LR or TB) need only two orientations, so the state changes below move
        // them between Correct and Rotated90.
        var isUprightHPipe = pipeGrid.CorrectGrid[buttonIndex] == SpaceRacePipeType.LR || pipeGrid.CorrectGrid[buttonIndex] == SpaceRacePipeType.TB;

        // With distractors on, the current target is handed to the distraction engine again when
        // the last distraction has finished or synchronization is on.
        if (crmPipesTask.enableDistractors())
        {
            if (distractionTaskEngine.isDistractionFinished)
            {
                distractionTaskEngine.SaveStimulus(spatialReleaseStim.GetTargetColor(), spatialReleaseStim.GetTargetNumber(), pipeButtons[correctButton].gameObject, correctButton);
            }
            else if (crmPipesTask.enableDistractionSynchronization())
            {
                distractionTaskEngine.SaveStimulus(spatialReleaseStim.GetTargetColor(), spatialReleaseStim.GetTargetNumber(), pipeButtons[correctButton].gameObject, correctButton);
            }
        }

        // The pressed tile is destroyed now and rebuilt below with its new pipe type.
        Destroy(pipeButtons[buttonIndex].gameObject);
        pipeButtons[buttonIndex] = null;

        (var valueIndex, var colorIndex) = pipeGrid.SeparateIndex(buttonIndex);
        var correctNum = (SelectionNumber)valueIndex;
        var correctColor = (SelectionColor)colorIndex;

        bool playMoveSound = false;
        bool wasCorrect = false;

        if (listenState == ListenState.FinishedPlaying)
        {
            // Only a press with a target picked counts as a trial; correctButton is set back to -1
            // after logging.
            if (correctButton != -1)
            {
                // Log the trial.
                bool correct = buttonIndex == correctButton;

                LogManager.LogPipesTrial(
                    trialNum,
                    gridNum,
                    gridTrialNum,
                    spatialReleaseStim.GetTargetTrackInfo(),
                    spatialReleaseStim.GetTargetMaskerAInfo(),
                    spatialReleaseStim.GetTargetMaskerBInfo(),
                    correctColor,
                    correctNum,
                    correct,
                    presentationTime,
                    Epoch.Time,
                    assessment.GetLoggedParameters(),
                    algorithm.GetTrialMetaData()
                );

                wasCorrect = correct;
                // The answer goes to the adaptive algorithm right after logging, so the logged
                // metadata is from before this result was submitted.
                algorithm.SubmitTrialResult(correct);

                ++trialNum;
                ++gridTrialNum;
                // Outputs are populated and logged only the first time the algorithm reports done.
                if(!algorithmDone && algorithm.IsDone())
                {
                    Debug.Log("Algorithm done!");
                    LogManager.LogPipesAlgorithmComplete(assessment.PopulateOutputs(scriptContext));
                    algorithmDone = true;
                }

                // A wrong answer adds an error and lowers the streak by one if it is above zero;
                // both branches update the score.
                if (!correct)
                {
                    if (streakCnt <= 0)
                    {
                        ++numErrors;
                        UpdateScore();
                    }
                    else
                    {
                        ++numErrors;
                        --streakCnt;
                        UpdateScore();
                        //Back to earlier color
                    }

                    incorrectCharlieAnswerParticleEffect.transform.position = pipePosition;
                    incorrectCharlieAnswerParticleEffect.GetComponentInChildren<ParticleSystem>().Play();
                }
                else
                {
                    // The streak rises only from 2 or less and falls only from above 0, so it
                    // stays within 0 to 3. Each correct answer also adds 1/12 to the boost meter.
                    if (streakCnt <= 2)
                    {
                        ++streakCnt;
                    }
                    ++correctCnt;
                    boostLevelImage.fillAmount = correctCnt / BOOST_METER_FILL_AMOUNT_FACTOR;

                    correctCharlieAnswerParticleEffect.transform.position = pipePosition;
                    correctCharlieAnswerParticleEffect.GetComponentInChildren<ParticleSystem>().Play();

                    // AnimateBoostWire uses the row color to set the lifetime of the second
                    // particle stage.
                    StartCoroutine(AnimateBoostWire(pipePosition, correctColor));
                }

                // The scorer records the pressed tile before the racers move, so CalcMove sees
                // this answer.
                PipesScorer.Score(buttonIndex);
                UpdateStreakAndRacers();

                correctButton = -1;
            }
            incorrectButton0 = -1;
            incorrectButton1 = -1;
        }

        // Each press turns the tile one step: Rotated270 to Rotated180 to Rotated90 to Correct,
        // and Correct back to Rotated270; straight pipes alternate between Correct and Rotated90.
        // A correct answer moves a Rotated180 or Rotated270 tile straight to Correct.
        switch (pipeGrid.CellState[buttonIndex])
        {
            case SpaceRacePipeState.Unrevealed:
                Debug.Log(wasCorrect);
                // When a path tile is uncovered and it already shows the correct type, a right
                // answer locks it as Correct and a wrong one leaves it a quarter turn off.
                // Straight pipes become Rotated90, and other pipes take the difference between
                // their correct and current types.
                if (pipeGrid.CellCorrect[buttonIndex])
                {
                    Debug.Log(String.Format("{0}:{1}", pipeGrid.CorrectGrid[buttonIndex], pipeGrid.CurrentGrid[buttonIndex]));
                    if (pipeGrid.CurrentGrid[buttonIndex] == pipeGrid.CorrectGrid[buttonIndex])
                    {
                        pipeGrid.CellState[buttonIndex] = wasCorrect ? SpaceRacePipeState.Correct : SpaceRacePipeState.Rotated90;
                    }
                    else if (isUprightHPipe)
                    {
                        pipeGrid.CellState[buttonIndex] = SpaceRacePipeState.Rotated90;
                    }
                    else
                    {
                        // A negative difference is wrapped by adding 4: correct 1 and current 3
                        // give -2, which becomes 2, and the result is cast to SpaceRacePipeState.
                        // A zero difference cannot reach here because equal types are handled
                        // above.
                        int pipeState = (int)pipeGrid.CorrectGrid[buttonIndex] - (int)pipeGrid.CurrentGrid[buttonIndex];
                        pipeState = pipeState > 0 ? pipeState : 4 + pipeState;
                        pipeGrid.CellState[buttonIndex] = (SpaceRacePipeState)pipeState;
                    }
                }
                else
                {
                    // A tile off the path is uncovered a quarter turn off.
                    pipeGrid.CellState[buttonIndex] = SpaceRacePipeState.Rotated90;
                }
                playMoveSound = true;
                break;
            case SpaceRacePipeState.Rotated180:
                pipeGrid.CellState[buttonIndex] = wasCorrect ? SpaceRacePipeState.Correct : SpaceRacePipeState.Rotated90;
                break;
            case SpaceRacePipeState.Rotated90:
                pipeGrid.CellState[buttonIndex] = SpaceRacePipeState.Correct;
                break;
            case SpaceRacePipeState.Rotated270:
                pipeGrid.CellState[buttonIndex] = wasCorrect || isUprightHPipe ? SpaceRacePipeState.Correct : SpaceRacePipeState.Rotated180;
                break;
            case SpaceRacePipeState.Correct:
                if (wasCorrect)
                {
                    Debug.LogError("Hint was to press an already correct button!");
                }
                pipeGrid.CellState[buttonIndex] = isUprightHPipe ? SpaceRacePipeState.Rotated90 : SpaceRacePipeState.Rotated270;
                break;
        }

        // The new type comes from rotating the correct type by the new state, so CurrentGrid stays
        // derived from CellState.
        var pipeType = SpaceRacePipeGrid.RotatePipe(pipeGrid.CorrectGrid[buttonIndex], pipeGrid.CellState[buttonIndex]);
        pipeGrid.CurrentGrid[buttonIndex] = pipeType;
        CreateButton(buttonIndex, pipeTypePrefabs[(int)pipeType]);

        GameObject animGameObjTile = null;
        // An uncovered tile gets a covered copy animated over it. A rotated tile is hidden
        // instead, and a copy of its old pipe type is animated until AnimateRevealedTile shows the
        // new one.
        if (playMoveSound)
        {
            animGameObjTile = Instantiate(ukPipe, gridPanel.transform, false);

            (int valueInd, int colorInd) = pipeGrid.SeparateIndex(buttonIndex);

            SetRectTransform(animGameObjTile, colorInd, valueInd);

            if (animGameObjTile.GetComponentInChildren<Animator>() != null)
            {
                animGameObjTile.GetComponentInChildren<Animator>().enabled = false;
            }

            StartCoroutine(AnimateUnrevealedTile(animGameObjTile));
        }
        else
        {
            pipeButtons[buttonIndex].gameObject.SetActive(false);

            switch (oldPipeType)
            {
                case SpaceRacePipeType.LT:
                    animGameObjTile = Instantiate(ltPipe, gridPanel.transform, false);
                    break;
                case SpaceRacePipeType.RT:
                    animGameObjTile = Instantiate(rtPipe, gridPanel.transform, false);
                    break;
                case SpaceRacePipeType.RB:
                    animGameObjTile = Instantiate(rbPipe, gridPanel.transform, false);
                    break;
                case SpaceRacePipeType.LB:
                    animGameObjTile = Instantiate(lbPipe, gridPanel.transform, false);
                    break;
                case SpaceRacePipeType.LR:
                    animGameObjTile = Instantiate(lrPipe, gridPanel.transform, false);
                    break;
                case SpaceRacePipeType.TB:
                    animGameObjTile = Instantiate(tbPipe, gridPanel.transform, false);
                    break;

            }

            (int valueInd, int colorInd) = pipeGrid.SeparateIndex(buttonIndex);

            SetRectTransform(animGameObjTile, colorInd, valueInd);

            StartCoroutine(AnimateRevealedTile(animGameObjTile, buttonIndex));
        }

        // Outcomes are checked in this order: complete path, another racer within 50 units of the
        // finish, charlieRacer 50 past the finish, no solve presses left, and otherwise continue
        // to the next trial.
        bool gridIsComplete = pipeGrid.IsGridComplete(out var gridCompletePathIndex);
        bool gameOver = false;
        bool lossOutcome = false;

        // Path tiles get the filled sprite that matches their shape, and charlieRacer is sent 30
        // units past the finish line.
        if (gridIsComplete && gridCompletePathIndex != null)
        {
            foreach (var pipeIndex in gridCompletePathIndex)
            {
                SpaceRacePipeType type = pipeGrid.CurrentGrid[pipeIndex];
                if (type == SpaceRacePipeType.LR || type == SpaceRacePipeType.TB)
                {
                    pipeButtons[pipeIndex].GetComponentInChildren<Image>().sprite = filledHPipe;
                }
                else if (type == SpaceRacePipeType.LT || type == SpaceRacePipeType.RT || type == SpaceRacePipeType.RB || type == SpaceRacePipeType.LB)
                {
                    pipeButtons[pipeIndex].GetComponentInChildren<Image>().sprite = filledLPipe;
                }
            }

            racerMovementScript.AssignVectors(
                charlieCurrPos,
                tigerCurrPos,
                baronCurrPos,
                new Vector3(charlieCurrPos.x, finishLinePos.y + 30f, charlieCurrPos.z),
                tigerCurrPos,
                baronCurrPos
            );

            racerMovementScript.UpdateRaceProgress();
            gameOver = true;
        }
        // check for racer's end of track position and declare winner if any of the racers
        // have reached the end of the track
        // also check for end of race due to lack of hints remaining
        else if (tigerCurrPos.y + 50 >= finishLinePos.y || baronCurrPos.y + 50 >= finishLinePos.y) // racer overshoot by 50
        {
            // A loss sets currentScore to zero.
            currentScore = 0;
            lossOutcome = true;
            gameOver = true;
        }
        else if (charlieCurrPos.y >= finishLinePos.y + 50)
        {
            gameOver = true;
        }
        else if (isSelectSolve && solvePressesRemaining <= 0)
        {
            // No solve presses left counts as a loss, and the other racers are sent to the finish
            // line.
            currentScore = 0;
            lossOutcome = true;
            gameOver = true;

            racerMovementScript.AssignVectors(
                charlieCurrPos,
                tigerCurrPos,
                baronCurrPos,
                charlieCurrPos,
                new Vector3(tigerCurrPos.x, finishLinePos.y, tigerCurrPos.z),
                new Vector3(baronCurrPos.x, finishLinePos.y, baronCurrPos.z)
            );

            racerMovementScript.UpdateRaceProgress();
        }
        else if (!isSelectSolve)
        {
            // During Solving no new trial is drawn. Otherwise the next step is a distraction when
            // synchronized, or else a new trial.
            if (crmPipesTask.enableDistractionSynchronization())
            {
                distractionTaskEngine.StartDistraction();
                SetState(ListenState.DistractionPlaying);
            }
            else if (!enableBoostPhase && !crmPipesTask.enableDistractionSynchronization())
            {
                this.SetNextTrial();
            }
        }

        if (gameOver)
        {
            // The grid result is logged before the dialogue. enableBoostPhase ends up false in
            // every branch below, so when the dialogue ends Update moves to Complete.
            LogManager.LogPipesGridComplete(!lossOutcome);

            SetState(lossOutcome ? ListenState.ShowingFailedState : ListenState.ShowingSolvedState);
            boostButtonCovered.gameObject.SetActive(false);
            boostButtonPressed.gameObject.SetActive(false);
            boostButtonUnpressed.gameObject.SetActive(true);

            if (lossOutcome)
            {
                enableBoostPhase = false;//dontshowboost button
                dialogueTriggerLostRace.TriggerDialogue(tutorialStageInfo);
            }
            else if (roundCnt >= crmPipesTask.GetNumberOfRaces() || algorithmDone)
            {
                // When all races have been run or the algorithm is done, the won-all dialogue
                // plays; otherwise the won-race dialogue plays.
                enableBoostPhase = false;
                dialogueTriggerWonAllRaces.TriggerDialogue(tutorialStageInfo);
            }
            else
            {
                enableBoostPhase = false; // set to true to enable solving boost phase after each race
                dialogueTriggerWonRace.TriggerDialogue(tutorialStageInfo);
            }
        }
    }

    private IEnumerator AnimateBoostWire(Vector3 pipePosition, SelectionColor rowPos)
    {

        // Stage 1 lifetime is the horizontal distance from the pipe to the boost wire divided by
        // speed 45, so a pipe 90 units left of the wire gives 2 seconds.
        var dist3 = boostWireImage.transform.position.x - pipePosition.x;
        var vel = 45f;

        var newScaleModule = boostWireCorrectPromptStage1ParticleEffect.GetComponent<ParticleSystem>().main;
        var newScaleModule2 = boostWireCorrectPromptStage2ParticleEffect.GetComponent<ParticleSystem>().main;

        newScaleModule.startLifetime = dist3 / vel;

        boostWireCorrectPromptStage1ParticleEffect.transform.position = pipePosition;
        boostWireCorrectPromptStage1ParticleEffect.GetComponent<ParticleSystem>().Play();

        // Stage 2 starts 1.25 seconds later at the pressed row's height.
        yield return new WaitForSeconds(1.25f);

        Vector3 newLoc2 = boostWireCorrectPromptStage2ParticleEffect.transform.position;
        newLoc2.y = pipePosition.y;
        boostWireCorrectPromptStage2ParticleEffect.transform.position = newLoc2;

        // Lifetime per row: 1.5 for Blue, 1 for Red, 0.75 for White and 0.25 for Green, so rows
        // higher on the grid get longer lifetimes.
        switch (rowPos)
        {
            case SelectionColor.Blue:
                newScaleModule2.startLifetime = 1.5f;
                break;
            case SelectionColor.Red:
                newScaleModule2.startLifetime = 1f;

                break;
            case SelectionColor.White:
                newScaleModule2.startLifetime = 0.75f;
                break;
            case SelectionColor.Green:
                newScaleModule2.startLifetime = 0.25f;
                break;
        }
        boostWireCorrectPromptStage2ParticleEffect.GetComponent<ParticleSystem>().Play();

    }
    private IEnumerator AnimateUnrevealedTile(GameObject animatedTile)
    {
        // Runs for 0.75 seconds of frame time; the number text is destroyed first.
        float animationStep = 0;
        Vector2 sizeTile = animatedTile.GetComponent<RectTransform>().sizeDelta;
        Vector2 positionTile = animatedTile.GetComponent<RectTransform>().anchoredPosition;
        Quaternion rotationTile = animatedTile.GetComponent<RectTransform>().rotation;

        Destroy(animatedTile.GetComponentInChildren<Text>());

        while (animationStep < 0.75)
        {
            animationStep += Time.deltaTime;

            // For the first 0.25 seconds the tile grows by about 1.05 per second and turns toward
            // 180 degrees with t = step / 0.475, reaching about half the turn by 0.25 seconds.
            if (animationStep < 0.25f)
            {
                RectTransform rectTransform = animatedTile.GetComponent<RectTransform>();
                rectTransform.localScale = rectTransform.localScale + Vector3.one * Time.deltaTime * 1.05f;
                animatedTile.GetComponent<RectTransform>().rotation = Quaternion.Lerp(rotationTile, Quaternion.Euler(new Vector3(0, 0, 180f)), animationStep / .475f);
            }
            // It then shrinks at the same rate until 0.5 seconds, undoing the growth.
            if (animationStep >= 0.25f && animationStep < 0.5f)
            {
                RectTransform rectTransform = animatedTile.GetComponent<RectTransform>();
                rectTransform.localScale = rectTransform.localScale - Vector3.one * Time.deltaTime * 1.05f;
            }
            // From 0.25 seconds its height lerps toward 0 with t = step, so at 0.75 seconds it is
            // a quarter of its height.
            if (animationStep >= 0.25f && animationStep < 0.75)
            {
                animatedTile.GetComponent<RectTransform>().sizeDelta = Vector2.Lerp(sizeTile, new Vector2(sizeTile.x, 0), animationStep);
                animatedTile.GetComponent<RectTransform>().anchoredPosition = Vector2.Lerp(positionTile, new Vector2(positionTile.x, positionTile.y), animationStep);
            }

            yield return new WaitForEndOfFrame();
        }


        // The copy is destroyed; the real tile beneath it was already rebuilt.
        Destroy(animatedTile);
    }
    private IEnumerator AnimateRevealedTile(GameObject animatedTile, int animatedTileIndex)
    {
        float animationStep = 0;
        // A 0.5 second animation on a copy of the old pipe, with its number text removed.
        Quaternion tileRotation = animatedTile.GetComponent<RectTransform>().rotation;

        Destroy(animatedTile.GetComponentInChildren<Text>());
        while (animationStep < 0.5)
        {
            if (animationStep < 0.25f)
            {
                RectTransform rectTransform = animatedTile.GetComponent<RectTransform>();
                rectTransform.localScale = rectTransform.localScale + Vector3.one * Time.deltaTime * 1.1f;
                // The copy turns toward 180 degrees with t = step / 0.5, about half the turn at
                // 0.25 seconds, while growing at 1.1 per second; it then shrinks back.
                animatedTile.GetComponent<RectTransform>().rotation = Quaternion.Lerp(tileRotation, Quaternion.Euler(new Vector3(0, 0, 180f)), animationStep / .5f);
            }
            if (animationStep >= 0.25f && animationStep < 0.5f)
            {
                RectTransform rectTransform = animatedTile.GetComponent<RectTransform>();
                rectTransform.localScale = rectTransform.localScale - Vector3.one * Time.deltaTime * 1.1f;
            }
            // The step advances after the checks, unlike in AnimateUnrevealedTile.
            animationStep += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        Destroy(animatedTile);
        // The rebuilt tile that PipeButtonClicked hid is shown again once the copy is gone.
        pipeButtons[animatedTileIndex].gameObject.SetActive(true);
    }

    private void UpdateScore()
    {
        // Score is 2 per path tile minus clues and errors, floored at 0: a 10-tile path with 3
        // clues and 2 errors scores 15. The text shows the hint count as two digits, for example
        // "07".
        currentScore = Math.Max(0, pipeGrid.CorrectPathLength * 2 - numClues - numErrors);

        if (scoreText != null)
        {
            scoreText.text = string.Format("{0:00}", requiredHintsRemaining);
        }
    }

    private void UpdateStreakAndRacers()
    {
        //Create color stuff here
        Color streakColorZero = new Color(1, 0, 0, 1);
        // Four streak colors, used by streak level for the racers' particle effects and the pipe
        // glow material.
        Color streakColorOne = new Color(1, .5f, 0, 1);
        Color streakColorTwo = new Color(1, .5f, .5f, 1);
        Color streakColorThree = new Color(0, 0.35f, 1, 1);

        Vector3 charlieRacerPos = charlieRacer.GetComponent<RectTransform>().localPosition;
        Vector3 tigerRacerPos = tigerRacer.GetComponent<RectTransform>().localPosition;
        Vector3 baronRacerPos = baronRacer.GetComponent<RectTransform>().localPosition;

        // These copies are the movement start points passed to AssignVectors.
        Vector3 scaleOrignCharliePos = charlieRacer.GetComponent<RectTransform>().localPosition;
        Vector3 scaleOrignTigerPos = tigerRacer.GetComponent<RectTransform>().localPosition;
        Vector3 scaleOrignBaronPos = baronRacer.GetComponent<RectTransform>().localPosition;

        var streakEffectCharlieMain = streakEffectCharlie.GetComponent<ParticleSystem>().main;
        var streakEffectTigerMain = streakEffectTiger.GetComponent<ParticleSystem>().main;
        var streakEffectBaronMain = streakEffectBaron.GetComponent<ParticleSystem>().main;

        float newStreak = 0.4f;
        float oldStreak = 0.5f;
        float newStreakT = 1.2f;
        float oldStreakT = 1.5f;

        float scoreMovementCharlie = 0f;
        float scoreMovementTiger = 0f;
        float scoreMovementBaron = 0f;

        // charlieRacer's step comes from the scorer, and a value below -1 is replaced by its
        // magnitude divided by DistractorChange. The other two racers use CalcMove with
        // DistractorChange.
        scoreMovementCharlie = PipesScorer.CalcMove();
        if(scoreMovementCharlie < -1f)
        {
            scoreMovementCharlie = System.Math.Abs(PipesScorer.CalcMove()) / PipesScorer.DistractorChange();
        }
        scoreMovementTiger = PipesScorer.CalcMove(PipesScorer.DistractorChange());
        scoreMovementBaron = PipesScorer.CalcMove(PipesScorer.DistractorChange());

        // A streak of s adds 3*s to charlieRacer's step and takes s from each of the others: at
        // streak 2, charlieRacer gains 6 while they each lose 2. Setting the glow material's
        // emission color affects every renderer that shares that material.
        switch (streakCnt)
        {
            case 0:
                streakEffectCharlieMain.startColor = streakColorZero;
                streakEffectCharlieMain.startLifetime = newStreak;

                streakEffectTigerMain.startColor = streakColorThree;
                streakEffectTigerMain.startLifetime = oldStreakT;

                streakEffectBaronMain.startColor = streakColorThree;
                streakEffectBaronMain.startLifetime = oldStreakT;

                scoreMovementCharlie += 3 * streakCnt;
                scoreMovementTiger -= streakCnt;
                scoreMovementBaron -= streakCnt;

                pipeGlowEffect.SetColor("_EmissionColor", streakColorZero);

                break;
            case 1:
                streakEffectCharlieMain.startColor = streakColorOne;
                streakEffectCharlieMain.startLifetime = oldStreak;

                streakEffectTigerMain.startColor = streakColorTwo;
                streakEffectTigerMain.startLifetime = newStreakT;

                streakEffectBaronMain.startColor = streakColorTwo;
                streakEffectBaronMain.startLifetime = newStreakT;

                scoreMovementCharlie += 3 * streakCnt;
                scoreMovementTiger -= streakCnt;
                scoreMovementBaron -= streakCnt;

                pipeGlowEffect.SetColor("_EmissionColor", streakColorOne);
                break;
            case 2:
                streakEffectCharlieMain.startColor = streakColorTwo;
                streakEffectCharlieMain.startLifetime = newStreakT;

                streakEffectTigerMain.startColor = streakColorOne;
                streakEffectTigerMain.startLifetime = oldStreak;

                streakEffectBaronMain.startColor = streakColorOne;
                streakEffectBaronMain.startLifetime = oldStreak;

                scoreMovementCharlie += 3 * streakCnt;
                scoreMovementTiger -= streakCnt;
                scoreMovementBaron -= streakCnt;

                pipeGlowEffect.SetColor("_EmissionColor", streakColorTwo);
                break;
            case 3:
                streakEffectCharlieMain.startColor = streakColorThree;
                streakEffectCharlieMain.startLifetime = oldStreakT;

                streakEffectTigerMain.startColor = streakColorZero;
                streakEffectTigerMain.startLifetime = newStreak;

                streakEffectBaronMain.startColor = streakColorZero;
                streakEffectBaronMain.startLifetime = newStreak;

                scoreMovementCharlie += 3 * streakCnt;
                scoreMovementTiger -= streakCnt;
                scoreMovementBaron -= streakCnt;

                pipeGlowEffect.SetColor("_EmissionColor", streakColorThree);
                break;
            default:
                // For a streak outside 0 to 3, the Initializing and Complete states set all streak
                // effects to the first color and skip movement.
                if (listenState == ListenState.Initializing || listenState == ListenState.Complete)
                {
                    streakEffectCharlieMain.startColor = streakColorZero;
                    streakEffectCharlieMain.startLifetime = newStreak;

                    streakEffectTigerMain.startColor = streakColorZero;
                    streakEffectTigerMain.startLifetime = newStreak;

                    streakEffectBaronMain.startColor = streakColorZero;
                    streakEffectBaronMain.startLifetime = newStreak;

                    return;
                }
                break;
            //streak can't top three
        }

        //Calculations
        charlieRacerPos = new Vector3(charlieRacerPos.x, charlieRacerPos.y + scoreMovementCharlie, charlieRacerPos.z);
        // Targets keep their x and z and change only in y.
        tigerRacerPos = new Vector3(tigerRacerPos.x, tigerRacerPos.y + scoreMovementBaron, tigerRacerPos.z);
        baronRacerPos = new Vector3(baronRacerPos.x, baronRacerPos.y + scoreMovementTiger, baronRacerPos.z);

        if (listenState == ListenState.Initializing && listenState == ListenState.Complete)
            return;

        // Racers move from where they stand now to the new targets.
        racerMovementScript.AssignVectors(scaleOrignCharliePos, scaleOrignTigerPos, scaleOrignBaronPos, charlieRacerPos, tigerRacerPos, baronRacerPos);
        racerMovementScript.UpdateRaceProgress();
    }

    void GetCurrentRacerPositions()
    {
        // Refreshes the static Curr positions that PipeButtonClicked and SolvePressed compare with
        // the finish line.
        charlieCurrPos = charlieRacer.GetComponent<RectTransform>().localPosition;
        tigerCurrPos = tigerRacer.GetComponent<RectTransform>().localPosition;
        baronCurrPos = baronRacer.GetComponent<RectTransform>().localPosition;
    }

    private void SetState(ListenState newState)
    {
        // Re-entering the current state does nothing, so the dialogue triggers below fire only on
        // a real change of state.
        if (listenState == newState)
            return;

        // Each transition recomputes all three interactability flags starting from false, so
        // states not listed disable the listen button, the solve button and the grid.
        bool enableSolve = false;
        bool enableSolveOnly = false;
        bool gridInteractable = false;

        Color? overrideColor = null;

        GetCurrentRacerPositions();
        switch (newState)
        {
            // The listen button and the boost phase are complements. With hints left and progress
            // below 0.6, the listen button is active; otherwise the boost phase starts and only
            // solve is enabled. Example: 0 hints left turns on the boost phase even at progress
            // 0.2.
            case ListenState.ReadyToPlay:
                enableSolveOnly = requiredHintsRemaining <= 0 || PipesScorer.ProggressTotal() >= BOOST_LEVEL;
                enableSolve = requiredHintsRemaining > 0 && PipesScorer.ProggressTotal() < BOOST_LEVEL;

                enableBoostPhase = requiredHintsRemaining <= 0 || PipesScorer.ProggressTotal() >= BOOST_LEVEL;
                if (crmPipesTask.enableDistractors())
                {
                    distractionTaskEngine.isBoostPhaseEnabled = enableBoostPhase;
                }
                if (enableBoostPhase)
                {
                    if (crmPipesTask.enableDistractors())
                    {
                        distractionTaskEngine.FinishDistraction();
                    }
                    if (enableListenButton)
                    {
                        listenButtonAnimator.SetBool(IS_PLAY_READY, true);
                        listenButtonAnimator.SetBool(IS_DONE_LISTENING, false);
                    }
                    // The first round plays dialogueTrigger and later rounds play
                    // dialogueTriggerNextRaces; when it ends, Update uncovers the boost button.
                    if (roundCnt == 1)
                    {
                        dialogueTrigger.TriggerDialogue(tutorialStageInfo);
                    }
                    else
                    {
                        dialogueTriggerNextRaces.TriggerDialogue(tutorialStageInfo);
                    }
                }
                break;

            // Tiles can be pressed only while answering or solving.
            case ListenState.FinishedPlaying:
            case ListenState.Solving:
                gridInteractable = true;
                break;

            // A failed race tints every tile red, while a solved race keeps each tile's own color.
            case ListenState.ShowingFailedState:
                enableSolveOnly = true;
                overrideColor = Color.red;
                break;
            case ListenState.ShowingSolvedState:
                enableSolveOnly = true;  // Same behavior as for showing the Failed state.
                break;
        }


        SetButtonInteractable(listenButton, enableSolve);
        SetButtonInteractable(solveButton, enableSolveOnly);
        SetGridInteractable(gridInteractable, overrideColor);

        listenState = newState;
    }

    private void SetButtonInteractable(Button button, bool interactable)
    {
        // Writes only when the value differs.
        if (button.interactable != interactable)
            button.interactable = interactable;
    }
    private void SetGridInteractable(bool interactable, Color? overrideColor)
    {
        // Walks every slot and expects a button in each; overrideColor replaces the saved color
        // when it is given.
        for (int i = 0; i < pipeButtons.Length; ++i)
        {
            var button = pipeButtons[i];
            button.interactable = interactable;
            var image = button.GetComponent<Image>();
            image.color = overrideColor ?? pipeButtonEnabledColor[i];
        }
    }

    /// <summary>
    /// Empty; setup happens in BeginTask.
    /// </summary>
    public override void FocusAcquired()
    {
    }

    public override void FocusLost()
    {
        // Tiles and labels are destroyed and both clip players cleared before the assessment is
        // released.
        CleanupButtons();
        clipPlayer.Clear();
        ContinuousClipPlayer.Clear();
        // We empty Stream-dependent fields because Streams will not be available until this Panel is reactivated and regains focus.
        // We discard Assessment because it may contain stale data.
        assessment.Cleanup();
        stimulus = null;
        stim = null;
        assessment = null;
        algorithm = null;
        crmPipesTask = null;
    }

    /// <summary>
    /// Normal flow is Initializing (or PlayAfterInitializing) to ReadyToPlay to Playing to
    /// FinishedPlaying and then the next trial. DistractionPlaying comes between trials when
    /// synchronized, Solving follows the solve button, and the two Showing states then Complete end
    /// a race.
    /// </summary>
    private enum ListenState
    {
        Initializing,
        PlayAfterInitializing,
        ReadyToPlay, //Allows Use of Audio Button
        Playing, //Played Sample of correct stim
        FinishedPlaying, //User select answer
        Solving,
        DistractionPlaying,
        ShowingFailedState,
        ShowingSolvedState,
        Complete,
    }

    /// <summary>
    /// Name and text color for one grid row; Color tints the tile numbers of that row.
    /// </summary>
    private class ColorInfo
    {
        public string Name { get; private set; }
        public Color Color { get; private set; }

        public ColorInfo(string name, Color color)
        {
            this.Name = name;
            this.Color = color;
        }
    }
}
