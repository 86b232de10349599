/*
 * Runs a Corsi span assessment on a grid of buttons that show highlighted blocks or animals. It
 * collects the order the participant taps, scores it against the cued order and logs each trial.
 * PrepareAssessment reads the stage settings, builds the state machine and starts it. Update then
 * drives that machine every frame, moving from Entry and Init to Explanation, ITI, alternating
 * PreCue and Cue, an optional Distractor, then Selection or two split selections, back to ITI, and
 * finally End. Button listeners only set flags or append to the shared input lists that the state
 * updates read. Between trials, sequence length changes by either a lives rule or a two-trial
 * standard rule.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using RALNOFEN.Parameters;
using RALNOFEN.StateMachine;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using RALNOFEN.Utility;
using RALNOFEN.DataStructures.Generic;
using RALNOFEN.Scripting;

namespace Cognitive.CorsiBlocks
{
    /// <summary>
    /// A ModePanel whose FocusAcquired and FocusLost overrides reset timing and span results. All
    /// per-run state lives in instance fields that InitEnter, ExplanationEnter and ResetStageValues
    /// reinitialize, so one engine object can run several assessments one after another.
    /// </summary>
    public class NeoCorsiBlocksEngine : ModePanel
    {
        // the amount of time the distractor must stay above the center of the screen
        private const float WAIT_ABOVE_TIME = 1.0f;
        // the amount of time the ITI takes, not counting time if will be spent rising / falling
        private const float ITI_DELAY = 1.0f;
        // the amount of time the subject has to make a response, set to a high number for now
        private const float SELECTION_TIME = 10.0f;
        // delay between last animation finishing and animals disappearing
        private const float BETWEEN_CUE_DELAY = 0.5f;

        /// <summary>
        /// Seconds the distractor state waits for a drag before DistractorUpdate counts the trial
        /// as no response. DistractorEnter sets the shared endTime from it.
        /// </summary>
        private const float DISTRACTOR_TIME_LIMIT = 5.0f;

        /// <summary>
        /// Length of one cue cycle: both clip lengths plus ITI_DELAY. With 0.5 s clips this is 0.5
        /// + 0.5 + 1.0 = 2.0 s. CueEnter then adds BETWEEN_CUE_DELAY, so the next step starts 2.5 s
        /// after the cue begins.
        /// </summary>
        public float CueDisplayTime { get => goUpAnimation.length + goDownAnimation.length + ITI_DELAY; }

        [Header("Panels")]

        [SerializeField]
        private GameObject statsPanel;

        [SerializeField]
        private GameObject feedbackRoot;

        /// <summary>
        /// Shared backdrop. ShowITI, ShowFeedBack and ShowDistractor all switch it, and StimInDemo
        /// and ResetDistractorTask turn it off, so the call made last decides whether it is
        /// visible.
        /// </summary>
        [SerializeField]
        private GameObject itiPanel;

        [SerializeField]
        private GameObject distractorPanel;

        /// <summary>
        /// Drop targets and the draggable animal for the Complex Corsi sorting task.
        /// DistractorEnter turns on one bone and one banana on opposite sides and hides the other
        /// pair.
        /// </summary>
        [Header("Distractor Panel")]

        [SerializeField]
        private DragToDropSpot distractorLeftDogBone;

        [SerializeField]
        private DragToDropSpot distractorLeftBanana;

        [SerializeField]
        private DragToDropSpot distractorRightDogBone;

        [SerializeField]
        private DragToDropSpot distractorRightBanana;

        [SerializeField]
        private DraggableStimulus distractorStimulus;

        /// <summary>
        /// Shows this stage's distractor score, rounded down. It is white at or above
        /// distractorCorrectThreshold and red below it.
        /// </summary>
        [SerializeField]
        private Text distractorPercentCorrectDisplay;

        [Header("Stim Panel")]
        [SerializeField]
        private Text practiceIndicatorText;

        /// <summary>
        /// ShowFeedBack shows one of these two images, chosen by whether the most recent buffered
        /// response was correct.
        /// </summary>
        [Header("Feedback Panel")]
        [SerializeField]
        private Image positiveFeedback;

        [SerializeField]
        private Image negativeFeedback;

        [Header("Stats Panel")]

        [SerializeField]
        private Text stimTextTitle;

        [SerializeField]
        private Text statsTitle;

        [SerializeField]
        private Text statsTextField;

        /// <summary>
        /// These title images are visible only during the two split selection states.
        /// SplitSelection2Exit makes them transparent again.
        /// </summary>
        [Header("Split Task")]

        [SerializeField]
        private Image leftTitleImage;

        [SerializeField]
        private Image rightTitleImage;

        /// <summary>
        /// Small sprites that mark which animal each split selection phase asks for.
        /// </summary>
        [Header("Small Stimulus Sprites")]

        [SerializeField]
        private Sprite smallDogSprite;

        [SerializeField]
        private Sprite smallGopherSprite;

        [SerializeField]
        private Sprite smallMonkeySprite;

        /// <summary>
        /// Full-size sprites that DistractorEnter assigns to the draggable stimulus.
        /// </summary>
        [Header("Big Stimulus Sprites")]

        [SerializeField]
        private Sprite dogSprite;

        [SerializeField]
        private Sprite monkeySprite;

        /// <summary>
        /// Replaced in PrepareAssessment. SetStimuli, the cue code and the restore steps in
        /// SubmitSelection and ClearInput all branch on it.
        /// </summary>
        private CorsiStimulusType currentStimulusType = CorsiStimulusType.Blocks;
        /// <summary>
        /// Decides where InitEnter starts and how far PeekNextStage and NextStage may advance.
        /// </summary>
        private CorsiMode currentMode;

        /// <summary>
        /// The current corsi task
        /// </summary>
        private CorsiTask corsiTask;

        /// <summary>
        /// The four control buttons. Their listeners in Awake only raise flags, except the menu
        /// button, which calls MenuClick.
        /// </summary>
        [Header("Buttons")]

        [SerializeField]
        private Button submitButton;

        [SerializeField]
        private Button clearButton;

        [SerializeField]
        private Button playButton;

        [SerializeField]
        private Button menuButton;

        /// <summary>
        /// One object per grid cell. Its array index is the button ID used in sequences, inputs and
        /// the label maps. Awake expects a Button and a CorsiButtonController beneath each one.
        /// </summary>
        [SerializeField]
        private GameObject[] corsiButtonObjects;

        [Header("Animations")]

        [SerializeField]
        private AnimationClip goUpAnimation;

        [SerializeField]
        private AnimationClip goDownAnimation;

        /// <summary>
        /// Fully transparent white, used as the start color of the Play label fade in
        /// ExplanationUpdate.
        /// </summary>
        private static readonly Color buttonFadeInStart = new Color(1f, 1f, 1f, 0f);

        /// <summary>
        /// Label texts cached in Awake, so states can change button captions without repeated
        /// lookups.
        /// </summary>
        private Text playButtonText;
        private Text submitButtonText;
        private Text clearButtonText;
        private Text menuButtonText;

        /// <summary>
        /// Parallel arrays indexed by button ID, filled in Awake from corsiButtonObjects.
        /// </summary>
        private Button[] corsiButtons;
        private CorsiButtonController[] corsiButtonControllers;

        /// <summary>
        /// One bag per sequence length, indexed by that length. Slot 2 holds two-label strings and
        /// slot 10 holds ten-label strings. It is built once per engine and reset in InitEnter.
        /// </summary>
        private readonly DepletableBag<string>[] allSequences = ConstructAllSequences();
        /// <summary>
        /// Button indices of the trial being shown. PreCueEnter builds it from a label string, and
        /// ClearInputForNewSequence empties it.
        /// </summary>
        private readonly List<int> currentSequence = new List<int>();
        /// <summary>
        /// The trials for the current length: two strings from GenerateSequenceList, or the two
        /// practice strings. numTrialsAtSequenceCount selects which entry PreCueEnter uses.
        /// </summary>
        private readonly List<string> sequenceList = new List<string>();

        /// <summary>
        /// Turns a sequence label into a button index. '1' to '9' give 0 to 8 and 'A' to 'C' give 9
        /// to 11, so "A2" becomes [9, 1]. Any other character makes the lookup in PreCueEnter
        /// throw.
        /// </summary>
        private static readonly Dictionary<char, int> labelToIndexMap = new Dictionary<char, int>
        {
            { '1', 0 },
            { '2', 1 },
            { '3', 2 },
            { '4', 3 },
            { '5', 4 },
            { '6', 5 },
            { '7', 6 },
            { '8', 7 },
            { '9', 8 },
            { 'A', 9 },
            { 'B', 10 },
            { 'C', 11 }
        };

        /// <summary>
        /// Inverse of labelToIndexMap. It is used only to turn index lists back into label strings
        /// for LogCorsiBlockTrial; for example, [9, 1] is logged as "A2".
        /// </summary>
        private static readonly Dictionary<int, char> indexToLabelMap = new Dictionary<int, char>
        {
            { 0, '1' },
            { 1, '2' },
            { 2, '3' },
            { 3, '4' },
            { 4, '5' },
            { 5, '6' },
            { 6, '7' },
            { 7, '8' },
            { 8, '9' },
            { 9, 'A' },
            { 10, 'B' },
            { 11, 'C' }
        };

        /// <summary>
        /// Every grid tap, in order. In Sequencing Corsi it holds both split phases back to back,
        /// and lastFirstAnimalIndex marks where phase one ends.
        /// </summary>
        private readonly List<int> input = new List<int>();
        /// <summary>
        /// Phase-two taps, copied from input in SplitSelection2Update just before scoring.
        /// </summary>
        private readonly List<int> secondAnimalInput = new List<int>();
        /// <summary>
        /// Phase-one taps, copied from input in SplitSelection1Exit.
        /// </summary>
        private readonly List<int> firstAnimalInput = new List<int>();

        /// <summary>
        /// This stores the last x responses which may include the last response
        /// </summary>
        private RingBuffer<bool> lastResponsesCorrect = new RingBuffer<bool>(2);

        /// <summary>
        /// Flipped by each Sequencing Corsi cue so animal types alternate. RandomizeLastStimType
        /// sets it at random at the start of each sequence.
        /// </summary>
        private bool lastStimWasDog;

        /// <summary>
        /// Running totals raised by the cue chooser and the fill-in randomizer. The fill-in code
        /// compares them with eachAnimalMax. The randomizer for the whole board uses its own locals
        /// instead.
        /// </summary>
        private int dogCount;
        private int secondAnimalCount;

        /// <summary>
        /// Number written on each tapped cell in Sequencing Corsi. It is reset to 1 on submit, on
        /// clear and on entering either split phase, so numbering restarts per phase.
        /// </summary>
        private int inputCounter = 1;
        /// <summary>
        /// Index in input of the last phase-one tap, set on entering phase two. If phase one had no
        /// taps it is -1, so phase two's taps start at index 0.
        /// </summary>
        private int lastFirstAnimalIndex;

        /// <summary>
        /// Per-animal cap used by both randomizers. When twelve buttons are flipped, a type that
        /// reaches 6 sends the rest of the board to the other type.
        /// </summary>
        private const int eachAnimalMax = 6;

        /// <summary>
        /// Trials given at each sequence length, so GenerateSequenceList always draws two strings.
        /// </summary>
        private const int maxTrialsPerSequenceLength = 2;

        /// <summary>
        /// Lower bound from PrepareAssessment. The lives rule shortens the sequence only while the
        /// current length is above this value.
        /// </summary>
        private int minSequenceLength = 2;

        /// <summary>
        /// or max span
        /// </summary>
        private int maxSequenceLength = 10;

        /// <summary>
        /// the sequence length during which the participant must get both trials correct in a row to advance
        /// </summary>
        private int automaticAdvanceSequenceLengthThreshold = 5;

        /// <summary>
        /// Practice misses in the current stage. PracticeStageAdvance uses it to decide on a
        /// remedial rerun of the practice.
        /// </summary>
        private int trialErrors;

        /// <summary>
        /// Position in currentSequence of the cue being shown. It advances in CueUpdate or
        /// ResetDistractorTask and returns to 0 for each new sequence.
        /// </summary>
        private int displayIndex;

        /// <summary>
        /// Trials completed at the current length. It is also the index into sequenceList for the
        /// next trial, so it must stay below 2 whenever PreCueEnter builds a sequence.
        /// </summary>
        private int numTrialsAtSequenceCount;

        /// <summary>
        /// Starts at 2 and is reset to 2 at every stage explanation. SequenceLengthHandler raises
        /// or lowers it between trials.
        /// </summary>
        private int sequenceLength = 2;

        /// <summary>
        /// SequenceStateLogisticsController compares this with sequenceLength to detect a length
        /// change. A change clears the response buffer so the next rules see only trials at the new
        /// length.
        /// </summary>
        private int prevSequenceLength = 2;

        //start of protocol specific values

        private bool livesAlgorithmEnabled = true;

        /// <summary>
        /// Current phase. NextStage moves it by plain increments, so stage order follows the
        /// declared order of the CorsiStage values.
        /// </summary>
        private CorsiStage stage;

        /// <summary>
        /// Keeps feedback off on the first ITI of a stage, when no answer has been given yet.
        /// </summary>
        private bool startOfStage = true;

        // important to keep track of a number of values both incorrect and correct, and report them on the Log

        /// <summary>
        /// Total number of imperfect sequences
        /// </summary>
        private int totalImperfectSequence;

        /// <summary>
        /// correct cell in correct spot (doesn't count for sequence attempts not part of the current sequence length)
        /// </summary>
        private int numCorrectResponsesInCorrectSpot;

        /// <summary>
        /// correct cell in wrong sequence (doesn't count for sequence attempts not part of the current sequence length)
        /// </summary>
        private int numCorrectResponsesInWrongSpot;

        /// <summary>
        /// Best spans reached. FocusAcquired and FocusLost set them to -1. Only
        /// LongestLengthTracker raises them, and only in the two assessment stages.
        /// </summary>
        private int longestForwardSequenceLength = 2;

        private int longestReverseSequenceLength = 2;

        /// <summary>
        /// hits, misses and noResponse count assessment-stage trials only; SubmitSelection skips
        /// them during practice.
        /// </summary>
        private int hits;

        private int misses;

        private int noResponse;

        /// <summary>
        /// Length of the last correct assessment sequence, shown as the Span Level on the end
        /// screen.
        /// </summary>
        private int lastCorrectSequenceLength = 0;

        /// <summary>
        /// Clears made during the current sequence. It is logged with each trial and reset by
        /// ClearInputForNewSequence.
        /// </summary>
        private int clearCount;

        /// <summary>
        /// Remaining lives under the lives rule. LivesHandler lowers it after two misses, and it is
        /// refilled to lifeMaximum whenever a stage ends.
        /// </summary>
        private int lives = 2;

        private int lifeMaximum = 2;

        /// <summary>
        /// remedial asks ExplanationEnter for the retry wording. remedialDone limits the practice
        /// to a single rerun until InitEnter clears it.
        /// </summary>
        private bool remedial;

        private bool remedialDone;

        /// <summary>
        /// When true, PreCueEnter builds currentSequence from the next sequenceList entry before
        /// cueing.
        /// </summary>
        private bool isFirstDemoOfSequence;

        /// <summary>
        /// Default delay before the Play button unlocks on an explanation screen.
        /// </summary>
        private const float DEFAULT_INSTRUCTIONS_TIME = 5f;

        private const float LONG_INSTRUCTIONS_BONUS_TIME = 5.0f;

        /// <summary>
        /// Seconds before Play unlocks on an explanation screen. InitEnter sets 5 s for Simple
        /// Corsi and SELECTION_TIME (10 s) for the other tasks.
        /// </summary>
        private float instructionsTimeLimit = DEFAULT_INSTRUCTIONS_TIME;

        /// <summary>
        /// The single deadline shared by every timed state. Each state's enter method overwrites
        /// it, so no state may rely on the value left by another.
        /// </summary>
        private float endTime;

        /// <summary>
        /// Set in EndEnter. It makes MenuClick advance the battery instead of asking whether to
        /// quit.
        /// </summary>
        private bool taskFinished = false;

        // timing values

        private double assessmentStartTime;

        /// <summary>
        /// Log timestamps use Epoch.Time, while deadlines use Unity's Time.time; the two clocks are
        /// never mixed.
        /// </summary>
        private double trialStartTime;

        private double responseStartTime;

        /// <summary>
        /// Time of the latest mouse press, recorded in Update. Logged actions report Epoch.Time
        /// minus this value.
        /// </summary>
        private double buttonDownTime;

        /// <summary>
        /// Trials finished in the current stage. ResetStageValues resets it, and during practice
        /// PracticeStageAdvance compares it with the two practice sequences.
        /// </summary>
        private int trialNumber;

        //end of protocol specific values

        // start of distractor task

        private const int distractorCorrectThreshold = 85;

        /// <summary>
        /// Result of the current drag, stored by DistractorCorrectness and scored by
        /// DistractorEnded.
        /// </summary>
        private bool lastDistractorCorrect;

        /// <summary>
        /// Run totals, logged in EndEnter.
        /// </summary>
        private int distractorHits;

        private int distractorMiss;

        private int distractorNoResponse;

        /// <summary>
        /// Per-stage counts, reset in ResetStageValues. They feed the percentage shown during the
        /// distractor.
        /// </summary>
        private int stageDistractorHits;

        private int stageDistractorMiss;

        private int stageDistractorNoResponse;

        /// <summary>
        /// Three dog and three monkey draws, so dog and monkey stimuli come up equally often across
        /// a full pass.
        /// </summary>
        private readonly DepletableBag<bool> isDogDistractorStimBag = new DepletableBag<bool> { true, true, true, false, false, false };

        /// <summary>
        /// Three draws with the bone on the left and three with it on the right.
        /// </summary>
        private readonly DepletableBag<bool> boneOnLeftBag = new DepletableBag<bool> { true, true, true, false, false, false };

        // end of distractor task

        // state machine values

        private bool submitClicked;

        /// <summary>
        /// Click flags set by the Awake listeners. Each is reset by the state method that acts on
        /// it.
        /// </summary>
        private bool clearClicked;

        private bool playClicked;

        /// <summary>
        /// State names. ClearInput compares CurrentState.Name with the two split names, so those
        /// names must stay unique and in step with ConstructStateMachine.
        /// </summary>
        private const string ENTRY_STATE_NAME = "Entry";
        private const string INIT_STATE_NAME = "Init";
        private const string EXPLANATION_STATE_NAME = "Explanation";
        private const string ITI_STATE_NAME = "ITI";
        private const string PRE_CUE_STATE_NAME = "PreCue";
        private const string CUE_STATE_NAME = "Cue";
        private const string DISTRACTOR_STATE_NAME = "Distractor";
        private const string SELECTION_STATE_NAME = "Selection";
        private const string FIRST_SPLIT_SELECTION_STATE_NAME = "Split Selection 1";
        private const string SECOND_SPLIT_SELECTION_STATE_NAME = "Split Selection 2";
        private const string END_STATE_NAME = "End";

        /// <summary>
        /// Null before PrepareAssessment and after FocusLost; Update skips it while it is null.
        /// </summary>
        private StateMachine<CorsiStateBool, CorsiStateTrigger> corsiStateMachine;

        // end of state machine values

        private string stimulusName;
        /// <summary>
        /// Text pieces that SetStimuli, InitEnter and ExplanationEnter set, then splice into the
        /// on-screen instructions.
        /// </summary>
        private string stimulusAction;
        private string forwardOrReverse;
        private string stimulusOrder;
        private string secondAnimalsName;
        private string corsiTaskName;

        /// <summary>
        /// Drives every coin flip in the animal randomizers and the alternation start.
        /// </summary>
        private readonly System.Random rand = new System.Random();

        // scriptContext saved during PrepareAssessment so that output scores can be populated when an assessment completes
        private GlobalRuntimeContext scriptContext;

        /// <summary>
        /// Kept so EndEnter can write output values back into scriptContext.
        /// </summary>
        private Stimuli.CorsiBlocksStageInfo corsiBlocksStageInfo;

        private void Awake()
        {
            // Arrays sized to the inspector list. Every later loop walks these arrays, so the
            // button count comes only from corsiButtonObjects.
            corsiButtons = new Button[corsiButtonObjects.Length];
            corsiButtonControllers = new CorsiButtonController[corsiButtonObjects.Length];

            for (int i = 0; i < corsiButtonObjects.Length; i++)
            {
                corsiButtons[i] = corsiButtonObjects[i].GetComponentInChildren<Button>();
                corsiButtonControllers[i] = corsiButtonObjects[i].GetComponentInChildren<CorsiButtonController>();
            }

            playButtonText = playButton.GetComponentInChildren<Text>();
            submitButtonText = submitButton.GetComponentInChildren<Text>();
            clearButtonText = clearButton.GetComponentInChildren<Text>();
            menuButtonText = menuButton.GetComponentInChildren<Text>();

            // Listeners only raise flags. The state update methods poll and reset them, so every
            // reaction to a click happens inside the state machine's Update.
            playButton.onClick.AddListener(() =>
            {
                playClicked = true;
            });

            submitButton.onClick.AddListener(() =>
            {
                submitClicked = true;
            });

            clearButton.onClick.AddListener(() =>
            {
                clearClicked = true;
            });

            menuButton.onClick.AddListener(MenuClick);

            for (int i = 0; i < corsiButtons.Length; i++)
            {
                // Copies the loop variable because all iterations of a C# for loop share one
                // variable; capturing i would give every listener the final value.
                int buttonID = i;
                corsiButtons[i].onClick.AddListener(() =>
                {
                    CorsiButtonClick(buttonID);
                });
                corsiButtonControllers[i].SetButtonID(buttonID);
            }

            // Both distractor bags get AutoRefill here, and InitEnter resets them again for
            // Complex Corsi.
            isDogDistractorStimBag.AutoRefill = true;
            boneOnLeftBag.AutoRefill = true;
        }

        private void Update()
        {
            // Records the press time before the state machine runs. A click handled this frame
            // then measures its latency from this press.
            if (Input.GetMouseButtonDown(0))
            {
                buttonDownTime = Epoch.Time;
            }

            // Frame-by-frame timing checks and flag polling happen only through this call.
            if (corsiStateMachine != null)
            {
                corsiStateMachine.Update();
            }
        }

        public override void FocusAcquired()
        {
            // The -1 values mark spans not reached yet. LongestLengthTracker overwrites them on
            // the first advance in each assessment stage.
            assessmentStartTime = Epoch.Time;
            longestForwardSequenceLength = -1;
            longestReverseSequenceLength = -1;
            taskFinished = false;
        }

        public override void FocusLost()
        {
            // Dropping the machine stops Update from driving states after the panel loses focus. A
            // new PrepareAssessment call is needed to resume.
            corsiStateMachine = null;
            scriptContext = null;
            longestForwardSequenceLength = -1;
            longestReverseSequenceLength = -1;
        }

        /// <summary>
        /// What we use to construct and start an assessment.
        /// </summary>
        /// <param name="corsiBlocksStageInfo">The Corsi Blocks stage info Stimuli.Corsi Blocks stage info. The settings for the assessment.</param>
        /// <param name="runtimeContext">The running script's GlobalRuntimeContext. The variable store for all Assessment Battery values.</param>
        public void PrepareAssessment(Stimuli.CorsiBlocksStageInfo corsiBlocksStageInfo, GlobalRuntimeContext runtimeContext)
        {
            // Kept until End, when PopulateScriptContextOutputs writes results into this context.
            scriptContext = runtimeContext;
            this.corsiBlocksStageInfo = corsiBlocksStageInfo;

            // Initialize parameters from scriptContext
            (corsiBlocksStageInfo as IPropertyGroup).InitializeParameters(scriptContext);

            currentMode = (CorsiMode)corsiBlocksStageInfo.CorsiMode;

            currentStimulusType = corsiBlocksStageInfo.CorsiStimulusType;

            corsiTask = (CorsiTask)corsiBlocksStageInfo.CorsiTask;

            // Chooses the length rule. The lives rule fills lives to its maximum, and the standard
            // rule sets the length at which two straight misses end a stage.
            switch (corsiBlocksStageInfo.Algorithm)
            {
                case Stimuli.CorsiBlocksLivesAlgorithm algo:
                    livesAlgorithmEnabled = true;
                    lifeMaximum = (int)algo.MaxLives;
                    lives = lifeMaximum;
                    break;

                case Stimuli.CorsiBlocksStandardAlgorithm algo:
                    livesAlgorithmEnabled = false;
                    automaticAdvanceSequenceLengthThreshold = (int)algo.SequenceLengthThreshold;
                    break;

                default:
                    // An unknown algorithm only logs. The rule flags keep the values from field
                    // defaults or an earlier assessment.
                    Debug.LogError("Unknown algorithm type: " + corsiBlocksStageInfo.Algorithm.GetType().Name);
                    break;
            }

            // Orders the two settings, so a minimum of 7 with a maximum of 3 becomes 3 and 7.
            minSequenceLength = Math.Min((int)corsiBlocksStageInfo.MinSequenceLength, (int)corsiBlocksStageInfo.MaxSequenceLength);
            maxSequenceLength = Math.Max((int)corsiBlocksStageInfo.MinSequenceLength, (int)corsiBlocksStageInfo.MaxSequenceLength);

            // Opens the trial log before the machine starts, because trial logging can begin as
            // soon as the first assessment stage runs.
            LogManager.CreateNewCorsiBlocksLog();

            corsiStateMachine = ConstructStateMachine();
            corsiStateMachine.Start();
        }

        private void MenuClick()
        {
            // After End, the menu button reads Continue and moves the battery on. Before that it
            // asks whether to abort the whole battery.
            if (taskFinished)
            {
                BatteryManager.AdvanceBatteryStage();
            } else
            {
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Confirm Quit", "Are you sure you want to quit the current battery?",
                    (response) =>
                    {
                        switch (response)
                        {
                            case ModalDialog.Response.Yes:
                                {
                                    BatteryManager.AbortBattery();
                                    break;
                                }

                            case ModalDialog.Response.No:
                                {
                                    break;
                                }

                            default:
                                {
                                    Debug.LogError(string.Format("Unexpected ModalDialog.Response: {0}", response));
                                    break;
                                }
                        }
                    });
            }

        }

        private void SubmitSelection(bool timeOut)
        {
            // Clears the flag first, so a submit handled through a timeout does not leave a stale
            // click behind.
            submitClicked = false;
            inputCounter = 1;
            string stim = "";
            string response = "";

            bool correct;
            int correctCell;
            int wrongCellCorrectSequence;
            (correct, correctCell, wrongCellCorrectSequence) = CheckInputCorrectness();

            // Practice trials only add to trialErrors. Every count, tally and log below covers
            // assessment stages only.
            if (stage != CorsiStage.ForwardPractice && stage != CorsiStage.ReversePractice)
            {
                numCorrectResponsesInCorrectSpot += correctCell;
                numCorrectResponsesInWrongSpot += wrongCellCorrectSequence;
                // Counts trials in which the correct-spot and wrong-spot cell counts together
                // equal the sequence length.
                if (correctCell + wrongCellCorrectSequence == currentSequence.Count) totalImperfectSequence++;
                // A trial with no taps counts as no response and logs an empty response string. It
                // is still scored as a hit or a miss below.
                if (input.Count == 0)
                {
                    noResponse++;
                } else {
                    for (int i = 0; i < input.Count; i++)
                    {
                        response += indexToLabelMap[input[i]].ToString();
                    }
                }
                // Builds the cued sequence as label text, in cue order, even in reverse stages.
                for (int i = 0; i < currentSequence.Count; i++)
                {
                    stim += indexToLabelMap[currentSequence[i]].ToString();
                }
                if (correct)
                {
                    hits++;
                    lastCorrectSequenceLength = currentSequence.Count;
                }
                else
                {
                    misses++;
                }

                // The Submission action carries -1 because it refers to no cell. timeOut tells
                // whether the deadline rather than a click ended the trial.
                LogManager.LogCorsiBlockTrial(stage, trialNumber, stim, response, correct, clearCount, trialStartTime, responseStartTime);
                LogManager.LogCorsiAction(trialNumber, ActionId.Submission, -1, timeOut, Epoch.Time - buttonDownTime);
            } else
            {
                if (!correct)
                {
                    trialErrors++;
                }
            }

            // trialNumber rises after logging, so logged trial numbers start at 0 within each
            // stage.
            trialNumber++;
            numTrialsAtSequenceCount++;
            // Feeds the buffer that LivesHandler, SequenceLengthHandler, SequenceStateAdvancer and
            // ShowFeedBack read during the next ITI.
            lastResponsesCorrect.Add(correct);

            // Puts the board back to its shown state. Sequencing cells are revealed, animals go
            // down, and blocks are left as they are.
            for (int i = 0; i < corsiButtonControllers.Length; i++)
            {
                if (corsiTask == CorsiTask.SequencingCorsi)
                {
                    corsiButtonControllers[i].RevealAnonymous();
                }
                else if (currentStimulusType != CorsiStimulusType.Blocks)
                {
                    corsiButtonControllers[i].GoDown();
                }
            }
            ITI();
        }

        private void CorsiButtonClick(int buttonID)
        {
            // The first tap turns on submit, which the selection states leave disabled until a
            // cell is chosen.
            submitButtonText.text = "Done";
            submitButton.interactable = true;
            input.Add(buttonID);
            // Writes the tap count on the cell. Sequencing Corsi overwrites it with the per-phase
            // counter, so each phase numbers from 1.
            corsiButtons[buttonID].GetComponentInChildren<Text>().text = input.Count.ToString();
            if (corsiTask == CorsiTask.SequencingCorsi)
            {
                corsiButtonControllers[buttonID].RevealAnonymous();
                corsiButtons[buttonID].GetComponentInChildren<Text>().text = inputCounter.ToString();
                inputCounter++;
            }
            else if (currentStimulusType != CorsiStimulusType.Blocks)
            {
                corsiButtonControllers[buttonID].GoDown();
            }

            // Every tap is logged with its button ID during assessment stages, so a trial's log
            // holds each selection before its submission.
            if (stage != CorsiStage.ForwardPractice && stage != CorsiStage.ReversePractice)
            {
                LogManager.LogCorsiAction(trialNumber, ActionId.Selection, buttonID, false, Epoch.Time - buttonDownTime);
            }

            // Each tap restarts the 10 s window, so a timeout measures idle time since the last
            // action.
            endTime = Time.time + SELECTION_TIME;
        }

        private void ClearInput()
        {
            // A clear also restarts the selection window.
            clearClicked = false;
            endTime = Time.time + SELECTION_TIME;
            // In phase two, only the taps after lastFirstAnimalIndex are removed. With five taps
            // and lastFirstAnimalIndex 2, RemoveRange(3, 2) keeps the first three.
            if (corsiStateMachine.CurrentState.Name == FIRST_SPLIT_SELECTION_STATE_NAME)
            {
                firstAnimalInput.Clear();
                input.Clear();
            } else if (corsiStateMachine.CurrentState.Name == SECOND_SPLIT_SELECTION_STATE_NAME)
            {
                secondAnimalInput.Clear();
                input.RemoveRange(lastFirstAnimalIndex + 1, input.Count - 1 - lastFirstAnimalIndex);
            } else
            {
                input.Clear();
            }
            inputCounter = 1;
            // Removes every number from the board and turns cells back to their hidden or raised
            // look, so the participant starts the current phase over.
            ClearStimuliNumbers();
            for (int i = 0; i < corsiButtonControllers.Length; i++)
            {
                if (corsiTask == CorsiTask.SequencingCorsi)
                {
                    corsiButtonControllers[i].MakeAnonymous();
                }
                else if (currentStimulusType != CorsiStimulusType.Blocks)
                {
                    corsiButtonControllers[i].GoUp();
                }
            }

            // Clears are counted during practice too, but only assessment clears are logged as
            // actions.
            clearCount++;
            if (stage != CorsiStage.ForwardPractice && stage != CorsiStage.ReversePractice)
            {
                LogManager.LogCorsiAction(trialNumber, ActionId.Clear, -1, false, Epoch.Time - buttonDownTime);
            }
        }

        private void ClearInputForNewSequence()
        {
            // Empties the split lists only for Sequencing Corsi, the one task that fills them.
            if (corsiTask == CorsiTask.SequencingCorsi)
            {
                firstAnimalInput.Clear();
                secondAnimalInput.Clear();
            }
            input.Clear();
            ClearStimuliNumbers();
            currentSequence.Clear();
            displayIndex = 0;
            clearCount = 0;
            // Makes the next PreCueEnter build a fresh currentSequence. Together with displayIndex
            // 0, the next trial starts at its first cue.
            isFirstDemoOfSequence = true;
        }

        private void NextStageOrEnd()
        {
            // Moves to the next stage's explanation while the mode allows one, and ends the
            // assessment otherwise.
            if (PeekNextStage()) {
                NextStage();
                Explanation();
            } else {
                End();
            }
        }

        private void SequenceStateAdvancer()
        {
            // Decides after each assessment trial whether the stage is over. It runs after
            // SequenceLengthHandler, so it sees the length that handler set.
            bool advanceSequenceState = false;
            if (livesAlgorithmEnabled)
            {
                // Lives rule: the stage ends when lives run out, or when a correct trial has
                // pushed the length past the maximum. With a maximum of 10, a hit at 10 makes it
                // 11 and ends the stage.
                if (lastResponsesCorrect.Count > 0)
                {
                    if (lives <= 0 || (sequenceLength > maxSequenceLength && lastResponsesCorrect.Head == true))
                    {
                        advanceSequenceState = true;
                    }
                }
            } else
            {
                if (lastResponsesCorrect.Count > 0)
                {
                    // Standard rule: at or above the maximum length, once both trials are done and
                    // either one was correct, the stage ends.
                    if (sequenceLength >= maxSequenceLength && numTrialsAtSequenceCount >= 2)
                    {
                        if (lastResponsesCorrect.Head == true || lastResponsesCorrect[1] == true)
                        {
                            advanceSequenceState = true;
                        }
                    }

                    // Two misses at or above the threshold end the stage. With a threshold of 5,
                    // two misses at 4 still move on to 5, while two misses at 5 stop the stage.
                    if (sequenceLength >= automaticAdvanceSequenceLengthThreshold && numTrialsAtSequenceCount >= 2)
                    {
                        if (lastResponsesCorrect.Head == false && lastResponsesCorrect[1] == false)
                        {
                            advanceSequenceState = true;
                        }
                    }
                }
            }

            // Otherwise the next trial starts with PreCue, which reads
            // sequenceList[numTrialsAtSequenceCount] as SequenceLengthHandler left it.
            if (advanceSequenceState == false)
            {
                PreCue();
            }
            else
            {
                NextStageOrEnd();
                // Refills lives after the stage change, so the next stage starts with lifeMaximum.
                lives = lifeMaximum;
            }
        }

        private void LivesHandler()
        {
            // Takes a life only when the buffer holds two responses and Head and element 1 are
            // both misses. With the default of 2 lives, two such pairs exhaust them.
            if (lastResponsesCorrect.Count > 1 && livesAlgorithmEnabled)
            {
                if (lastResponsesCorrect.Head == false && lastResponsesCorrect[1] == false)
                {
                    lives--;
                }
            }
        }

        private void SequenceLengthHandler()
        {
            // An empty buffer means the first ITI of a stage. The final else then replaces the
            // practice list with a length-2 list.
            if (lastResponsesCorrect.Count > 0)
            {
                if (livesAlgorithmEnabled)
                {
                    // Lives rule: a correct trial moves up one length at once, without waiting for
                    // the second trial.
                    if (lastResponsesCorrect.Head == true)
                    {
                        PrepareNextSequence();
                    }
                    else if (numTrialsAtSequenceCount >= 2 && (lastResponsesCorrect.Head == true || lastResponsesCorrect[1] == true))
                    {
                        // After both trials, a correct response in element 1 also moves up.
                        PrepareNextSequence();
                    }
                    else if (sequenceLength > minSequenceLength && lastResponsesCorrect.Count > 1 &&
                        lastResponsesCorrect.Head == false && lastResponsesCorrect[1] == false)
                    {
                        // Two misses above the minimum drop the length by two, but never below 2.
                        // For example, 6 goes to 4, and a new pair of sequences is drawn.
                        sequenceLength -= 2;
                        if (sequenceLength < 2)
                        {
                            sequenceLength = 2;
                        }

                        GenerateSequenceList(sequenceLength);
                        numTrialsAtSequenceCount = 0;
                    }
                    else if (lastResponsesCorrect.Count >= 2)
                    {
                        // Two responses without a length change redraw the same length and restart
                        // its trial count.
                        GenerateSequenceList(sequenceLength);
                        numTrialsAtSequenceCount = 0;
                    }
                    else
                    {
                        // Here the count is not reset, so the next trial uses entry 1 of the newly
                        // drawn list.
                        GenerateSequenceList(sequenceLength);
                    }
                }
                else
                {
                    // Standard rule: the length changes only after both trials. Any hit moves up,
                    // and a double miss still moves up below the threshold.
                    if (numTrialsAtSequenceCount >= 2)
                    {
                        if (lastResponsesCorrect.Head == true || lastResponsesCorrect[1] == true)
                        {
                            PrepareNextSequence();
                        }
                        else if (sequenceLength < automaticAdvanceSequenceLengthThreshold)
                        {
                            PrepareNextSequence();
                        }
                    }
                }
            }
            else
            {
                GenerateSequenceList(sequenceLength);
            }
        }

        private void PrepareNextSequence()
        {
            // Records the length just completed before raising it, so the span stored is a length
            // the participant passed.
            LongestLengthTracker();
            sequenceLength++;
            // Past the maximum, no list is drawn and the old list stays. SequenceStateAdvancer
            // then ends the stage under the lives rule.
            if (sequenceLength <= maxSequenceLength)
            {
                GenerateSequenceList(sequenceLength);
                numTrialsAtSequenceCount = 0;
            }
        }

        private void LongestLengthTracker()
        {
            // Only assessment stages update the spans; practice lengths never count.
            if (stage == CorsiStage.ForwardSequence)
            {
                if (sequenceLength > longestForwardSequenceLength) longestForwardSequenceLength = sequenceLength;
            }
            else if (stage == CorsiStage.ReverseSequence)
            {
                if (sequenceLength > longestReverseSequenceLength) longestReverseSequenceLength = sequenceLength;
            }
        }

        private void SetStimuli()
        {
            // Sets up the board for the stimulus type and the words used in the instructions.
            // Blocks keep their button look, while animal types make the buttons invisible.
            switch (currentStimulusType)
            {
                case CorsiStimulusType.Blocks:
                    for (int i = 0; i < corsiButtonControllers.Length; i++)
                    {
                        stimulusName = "Blocks";
                        stimulusAction = "change color";
                        corsiButtonControllers[i].HideCorsiAnimalGroup();
                        corsiButtonControllers[i].SetAnimalType(CorsiButtonController.StimulusType.Block);
                    }

                    break;

                case CorsiStimulusType.Gophers:
                    for (int i = 0; i < corsiButtonControllers.Length; i++)
                    {
                        stimulusName = "Gophers";
                        stimulusAction = "appear";
                        HideBlocks(corsiButtons[i]);
                        corsiButtonControllers[i].ActivateGopher();
                        corsiButtonControllers[i].SetAnimalType(CorsiButtonController.StimulusType.Gopher);
                    }

                    break;

                case CorsiStimulusType.DogsAndMonkeys:
                    for (int i = 0; i < corsiButtonControllers.Length; i++)
                    {
                        stimulusName = "Dogs and Monkeys";
                        secondAnimalsName = "monkeys";
                        stimulusAction = "appear";
                        HideBlocks(corsiButtons[i]);
                        corsiButtonControllers[i].ActivateDogAndMonkey();
                    }

                    break;

                case CorsiStimulusType.DogsAndGophers:
                    for (int i = 0; i < corsiButtonControllers.Length; i++)
                    {
                        stimulusName = "Dogs and Gophers";
                        secondAnimalsName = "gophers";
                        stimulusAction = "appear";
                        HideBlocks(corsiButtons[i]);
                        corsiButtonControllers[i].ActivateDogAndGopher();
                    }
                    // Only Dogs and Gophers assigns animals to the whole board here. PreCueEnter
                    // repeats this at the start of each of its sequences.
                    DogAndMonkeyOrGopherRandomizer();
                    break;

                default:
                    Debug.Log(string.Format("Unrecognized CorsiStimulusType {0}", currentStimulusType));
                    break;
            }

            // Clears every tint in the button's color set, and the first Image found on the button
            // or beneath it, so only the animal art remains visible.
            void HideBlocks(Button button)
            {
                var colors = button.colors;
                colors.normalColor = Color.clear;
                colors.highlightedColor = Color.clear;
                colors.pressedColor = Color.clear;
                colors.disabledColor = Color.clear;
                colors.selectedColor = Color.clear;
                button.colors = colors;

                button.GetComponentInChildren<Image>().color = Color.clear;
            }
        }

        private void SingleDogAndMonkeyOrGopherStimulusChooser()
        {
            // Alternates animal types along the cued sequence. If lastStimWasDog starts true, a
            // three-cell sequence shows the second animal, a dog, then the second animal.
            if (lastStimWasDog)
            {
                if (currentStimulusType == CorsiStimulusType.DogsAndGophers)
                {
                    corsiButtonControllers[currentSequence[displayIndex]].SetAnimalType(CorsiButtonController.StimulusType.Gopher);
                }
                else if (currentStimulusType == CorsiStimulusType.DogsAndMonkeys)
                {
                    corsiButtonControllers[currentSequence[displayIndex]].SetAnimalType(CorsiButtonController.StimulusType.Monkey);
                }
                secondAnimalCount++;
                lastStimWasDog = false;
            }
            else
            {
                corsiButtonControllers[currentSequence[displayIndex]].SetAnimalType(CorsiButtonController.StimulusType.Dog);
                dogCount++;
                lastStimWasDog = true;
            }
        }

        private void FillInDogAndMonkeyOrGopherRandomizer()
        {
            // Gives every cell not in the current sequence a random animal. Once the running total
            // for a type reaches eachAnimalMax, the cell gets the other type.
            for (int i = 0; i < corsiButtons.Length; i++)
            {
                if (!currentSequence.Contains(i))
                {
                    if (rand.Next(0, 2) == 0)
                    {
                        if (dogCount < eachAnimalMax)
                        {
                            corsiButtonControllers[i].SetAnimalType(CorsiButtonController.StimulusType.Dog);
                            dogCount++;
                        }
                        else
                        {
                            if (currentStimulusType == CorsiStimulusType.DogsAndGophers)
                            {
                                corsiButtonControllers[i].SetAnimalType(CorsiButtonController.StimulusType.Gopher);
                            }
                            else if (currentStimulusType == CorsiStimulusType.DogsAndMonkeys)
                            {
                                corsiButtonControllers[i].SetAnimalType(CorsiButtonController.StimulusType.Monkey);
                            }
                            secondAnimalCount++;
                        }
                    }
                    else
                    {
                        if (secondAnimalCount < eachAnimalMax)
                        {
                            if (currentStimulusType == CorsiStimulusType.DogsAndGophers)
                            {
                                corsiButtonControllers[i].SetAnimalType(CorsiButtonController.StimulusType.Gopher);
                            }
                            else if (currentStimulusType == CorsiStimulusType.DogsAndMonkeys)
                            {
                                corsiButtonControllers[i].SetAnimalType(CorsiButtonController.StimulusType.Monkey);
                            }
                            secondAnimalCount++;
                        }
                        else
                        {
                            corsiButtonControllers[i].SetAnimalType(CorsiButtonController.StimulusType.Dog);
                            dogCount++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Assigns a random animal to every button. Its local counters shadow the fields of the
        /// same name, so the running totals used by the fill-in code are left untouched.
        /// </summary>
        public void DogAndMonkeyOrGopherRandomizer()
        {
            int dogCount = 0;
            int secondAnimalCount = 0;
            for (int i = 0; i < corsiButtonControllers.Length; i++)
            {
                // A coin flip picks the type unless that type is full. With twelve buttons and a
                // cap of 6, each type ends with exactly six cells.
                if (rand.Next(0, 2) == 0)
                {
                    if (dogCount < eachAnimalMax)
                    {
                        corsiButtonControllers[i].SetAnimalType(CorsiButtonController.StimulusType.Dog);
                        dogCount++;
                    }
                    else
                    {
                        if (currentStimulusType == CorsiStimulusType.DogsAndGophers)
                        {
                            corsiButtonControllers[i].SetAnimalType(CorsiButtonController.StimulusType.Gopher);
                        }
                        else if (currentStimulusType == CorsiStimulusType.DogsAndMonkeys)
                        {
                            corsiButtonControllers[i].SetAnimalType(CorsiButtonController.StimulusType.Monkey);
                        }
                        secondAnimalCount++;
                    }
                }
                else
                {
                    if (secondAnimalCount < eachAnimalMax)
                    {
                        if (currentStimulusType == CorsiStimulusType.DogsAndGophers)
                        {
                            corsiButtonControllers[i].SetAnimalType(CorsiButtonController.StimulusType.Gopher);
                        }
                        else if (currentStimulusType == CorsiStimulusType.DogsAndMonkeys)
                        {
                            corsiButtonControllers[i].SetAnimalType(CorsiButtonController.StimulusType.Monkey);
                        }
                        secondAnimalCount++;
                    }
                    else
                    {
                        corsiButtonControllers[i].SetAnimalType(CorsiButtonController.StimulusType.Dog);
                        dogCount++;
                    }
                }
            }
        }

        private void ResetDistractorTaskWithNoAnswer()
        {
            // A timed-out drag counts as no response, not a miss, so it still lowers the stage
            // percentage but is logged separately.
            ResetDistractorTask();
            stageDistractorNoResponse++;
            distractorNoResponse++;
        }

        private void ResetDistractorTask()
        {
            // Re-enables the draggable stimulus and hides the distractor UI before leaving the
            // state, so the next distractor starts from a clean panel.
            distractorStimulus.gameObject.SetActive(true);
            itiPanel.SetActive(false);
            distractorPanel.SetActive(false);
            distractorLeftDogBone.gameObject.SetActive(false);
            distractorRightDogBone.gameObject.SetActive(false);

            // Chooses the next state from the index before it is incremented. More cues lead to
            // PreCue; the last cue leads to the selection state for the task.
            if (displayIndex + 1 < currentSequence.Count)
            {
                PreCue();
            } else if (corsiTask == CorsiTask.SequencingCorsi)
            {
                SplitSelect1();
            } else
            {
                Selection();
            }
            // Increments after the trigger. CueEnter reads displayIndex only after PreCue's 0.5 s
            // wait, so it sees the new value.
            displayIndex++;
        }

        public void DistractorCorrectness(bool correct)
        {
            // DistractorEnded scores whatever this stored last, so this call must come before
            // DistractorEnded for each drag.
            lastDistractorCorrect = correct;
        }

        public void DistractorEnded()
        {
            // Counts a completed drag as a hit or a miss, then leaves the distractor the same way
            // a timeout does.
            if (lastDistractorCorrect)
            {
                stageDistractorHits++;
                distractorHits++;
            } else
            {
                stageDistractorMiss++;
                distractorMiss++;
            }

            ResetDistractorTask();
        }

        /// <summary>
        /// State transition methods
        /// </summary>

        private void Init()
        {
            // Each of these wrappers fires one trigger. A trigger has an effect only where
            // ConstructStateMachine added a transition for it from the current state.
            corsiStateMachine.ActivateTriggerImmediate(CorsiStateTrigger.Init);
        }

        private void Explanation()
        {
            corsiStateMachine.ActivateTriggerImmediate(CorsiStateTrigger.Explanation);
        }

        private void ITI()
        {
            corsiStateMachine.ActivateTriggerImmediate(CorsiStateTrigger.ITI);
        }

        private void PreCue()
        {
            corsiStateMachine.ActivateTriggerImmediate(CorsiStateTrigger.PreCue);
        }

        private void Cue()
        {
            corsiStateMachine.ActivateTriggerImmediate(CorsiStateTrigger.Cue);
        }

        private void Selection()
        {
            corsiStateMachine.ActivateTriggerImmediate(CorsiStateTrigger.Selection);
        }

        private void SplitSelect1()
        {
            corsiStateMachine.ActivateTriggerImmediate(CorsiStateTrigger.SplitSelect1);
        }

        private void SplitSelect2()
        {
            corsiStateMachine.ActivateTriggerImmediate(CorsiStateTrigger.SplitSelect2);
        }

        private void Distractor()
        {
            corsiStateMachine.ActivateTriggerImmediate(CorsiStateTrigger.Distractor);
        }

        private void End()
        {
            corsiStateMachine.ActivateTriggerImmediate(CorsiStateTrigger.End);
        }

        private (bool correct, int correctCell, int wrongCellCorrectSequence) CheckInputCorrectness()
        {
            // Returns whether the whole answer matched, plus cell counts from CorrectnessChecker.
            // In Sequencing Corsi both counts are summed over the two phases.
            bool correct;
            int correctCell = 0;
            int wrongCellCorrectSequence = 0;
            List<int> temp = new List<int>();

            // Stages at or past ReversePractice expect the cued order reversed. For example, a
            // cued [9, 1] must be answered 1 then 9.
            if (stage >= CorsiStage.ReversePractice)
            {
                for (int i = currentSequence.Count - 1; i >= 0; i--)
                {
                    temp.Add(currentSequence[i]);
                }
            }
            else
            {
                for (int i = 0; i < currentSequence.Count; i++)
                {
                    temp.Add(currentSequence[i]);
                }
            }

            // Splits the expected order by each cell's current animal, keeping relative order. Dog
            // cells are compared with phase-two taps and all other cells with phase-one taps.
            if (corsiTask == CorsiTask.SequencingCorsi)
            {
                List<int> firstAnimalOrderedIndexes = new List<int>();
                List<int> secondAnimalOrderedIndexes = new List<int>();

                for (int i = 0; i < temp.Count; i++)
                {
                    int index = temp[i];
                    if (corsiButtonControllers[index].CurrentAnimalType == CorsiButtonController.StimulusType.Dog)
                    {
                        secondAnimalOrderedIndexes.Add(index);
                    }
                    else
                    {
                        firstAnimalOrderedIndexes.Add(index);
                    }
                }

                bool correct1;
                int correctCell1;
                int wrongCellCorrectSequence1;
                (correct1, correctCell1, wrongCellCorrectSequence1) = CorrectnessChecker.CheckCorrectness(secondAnimalOrderedIndexes, secondAnimalInput);
                correctCell += correctCell1;
                wrongCellCorrectSequence += wrongCellCorrectSequence1;

                bool correct2;
                int correctCell2;
                int wrongCellCorrectSequence2;
                (correct2, correctCell2, wrongCellCorrectSequence2) = CorrectnessChecker.CheckCorrectness(firstAnimalOrderedIndexes, firstAnimalInput);
                correctCell += correctCell2;
                wrongCellCorrectSequence += wrongCellCorrectSequence2;
 
                // Both phases must be correct for the trial to count as correct.
                correct = correct1 && correct2;
            }
            else
            {
                (correct, correctCell, wrongCellCorrectSequence) = CorrectnessChecker.CheckCorrectness(temp, input);
            }

            return (correct, correctCell, wrongCellCorrectSequence);
        }

        private void PracticeStageAdvance()
        {
            // Practice has exactly the two sequences in sequenceList. After the second one, a
            // single remedial rerun follows if either trial was missed; otherwise the next stage
            // begins.
            if (trialNumber == sequenceList.Count)
            {
                if (trialErrors > 0 && !remedialDone)
                {
                    remedial = true;
                    Explanation();
                }
                else
                {
                    remedial = false;
                    NextStage();
                    Explanation();
                }
            }
            else
            {
                PreCue();
            }
        }

        private void SequenceStateLogisticsController()
        {
            // Order matters. Lives are lost first, then the length is adjusted, then the stage-end
            // check reads the new lives and length.
            LivesHandler();
            SequenceLengthHandler();
            SequenceStateAdvancer();
            
            // && binds tighter than ||, so the buffer is cleared after a length change, or after
            // any full pair of answers once a life has been lost.
            if (prevSequenceLength != sequenceLength || lives < lifeMaximum && lastResponsesCorrect.Count >= 2)
            {
                prevSequenceLength = sequenceLength;
                lastResponsesCorrect.Clear();
            }
        }

        private void ClearStimuliNumbers()
        {
            // Text on every cell is cleared, including cells tapped in an earlier phase.
            for (int i = 0; i < corsiButtons.Length; i++)
            {
                corsiButtons[i].GetComponentInChildren<Text>().text = "";
            }
        }

        private void ResetStageValues()
        {
            // Resets the per-stage counters and the length, but not the run totals, lives or
            // spans.
            stageDistractorHits = 0;
            stageDistractorMiss = 0;
            stageDistractorNoResponse = 0;
            isFirstDemoOfSequence = true;
            trialErrors = 0;
            trialNumber = 0;
            numTrialsAtSequenceCount = 0;
            sequenceLength = 2;
            lastResponsesCorrect.Clear();
        }

        private void GeneratePracticeSequenceList()
        {
            // Practice always uses two length-3 sequences, drawn from the same bag the assessment
            // uses for length 3.
            sequenceList.Clear();

            sequenceList.Add(allSequences[3].PopNext());
            sequenceList.Add(allSequences[3].PopNext());
        }

        private void GenerateSequenceList(int newBlockCount)
        {
            sequenceList.Clear();

            // Valid only for lengths 2 to 10, the slots that hold bags; other values index a null
            // slot or fall outside the array.
            for (int i = 0; i < maxTrialsPerSequenceLength; i++)
            {
                sequenceList.Add(allSequences[newBlockCount].PopNext());
            }
        }

        private double CalculateDistractorPercentCorrect()
        {
            // No distractor trials yet shows 100%. Otherwise, 5 hits, 1 miss and 0 no-responses
            // give 83.3, shown as 83% in red because it is below 85.
            if (stageDistractorHits + stageDistractorMiss + stageDistractorNoResponse == 0)
            {
                return 100d;
            } else
            {
                return ((double) stageDistractorHits) / (stageDistractorHits + stageDistractorMiss + stageDistractorNoResponse) * 100d;
            }
        }

        private void ShowStatsPanel(bool show, string title = "Title", string textField = "TextField", string playButtonText = "PlayButton")
        {
            // Also hides the menu button on every call, so only EndEnter can show it again.
            statsTitle.text = title;
            statsTextField.text = textField;
            statsPanel.SetActive(show);
            this.playButtonText.text = playButtonText;
            playButton.gameObject.SetActive(show);
            menuButton.gameObject.SetActive(false);
        }

        private void ShowITI(bool show)
        {
            itiPanel.SetActive(show);
        }

        private void ShowFeedBack(bool show)
        {
            // Submit and Clear hide while feedback shows, and feedback reuses the ITI backdrop.
            submitButton.gameObject.SetActive(!show);
            clearButton.gameObject.SetActive(!show);
            itiPanel.SetActive(show);
            feedbackRoot.SetActive(show);
            // With an empty buffer the images keep their previous state.
            if (lastResponsesCorrect.Count > 0)
            {
                positiveFeedback.gameObject.SetActive(lastResponsesCorrect.Head);
                negativeFeedback.gameObject.SetActive(!lastResponsesCorrect.Head);
            }
        }

        private void ShowDistractor(bool show)
        {
            // The distractor sits on the ITI backdrop, so both panels are switched together.
            itiPanel.SetActive(show);
            distractorPanel.SetActive(show);
        }

        public void StimInDemo()
        {
            // Watch mode: cells are locked and tinted blue, and both controls are shown but
            // disabled until selection.
            submitButton.gameObject.SetActive(true);
            clearButton.gameObject.SetActive(true);
            itiPanel.SetActive(false);
            for (int i = 0; i < corsiButtons.Length; i++)
            {
                corsiButtons[i].interactable = false;
                corsiButtons[i].image.color = Color.blue;
            }
            submitButton.interactable = false;
            clearButton.interactable = false;
            submitButtonText.text = "Watch";
            stimTextTitle.GetComponentInChildren<Text>().text = "Watch " + stimulusName;
        }

        private void StimInSelection()
        {
            // In Sequencing Corsi the unused cells get animals first, then every cell is made
            // anonymous, so the participant must recall the animals.
            if (corsiTask == CorsiTask.SequencingCorsi)
            {
                FillInDogAndMonkeyOrGopherRandomizer();
            }
            for (int i = 0; i < corsiButtonControllers.Length; i++)
            {
                corsiButtons[i].interactable = true;
                if (corsiTask == CorsiTask.SequencingCorsi)
                {
                    corsiButtonControllers[i].MakeAnonymous();
                }
                else if (currentStimulusType != CorsiStimulusType.Blocks)
                {
                    corsiButtonControllers[i].GoUp();
                }
            }
            submitButtonText.text = "Your Turn";
            submitButton.interactable = false;
            stimTextTitle.GetComponentInChildren<Text>().text = "Select " + stimulusName;
            clearButton.interactable = true;
        }

        public bool PeekNextStage()
        {
            // True while stage is below the last stage for the mode: ForwardSequence for Basic,
            // ReverseSequence otherwise.
            switch (currentMode)
            {
                case CorsiMode.Basic:
                    return (int)stage + 1 < (int)CorsiStage.ForwardSequence + 1;
                case CorsiMode.BasicBackwards:
                    return (int)stage + 1 < (int)CorsiStage.ReverseSequence + 1;
                default:
                    return (int)stage + 1 < (int)CorsiStage.ReverseSequence + 1;
            }
        }

        public void NextStage()
        {
            // Uses the same limits as PeekNextStage, so it never moves past the mode's last stage.
            switch (currentMode)
            {
                case CorsiMode.Basic:
                    if ((int)stage + 1 < (int)CorsiStage.ForwardSequence + 1) stage++;
                    break;
                case CorsiMode.BasicBackwards:
                    if ((int)stage + 1 < (int)CorsiStage.ReverseSequence + 1) stage++;
                    break;
                default:
                    if ((int)stage + 1 < (int)CorsiStage.ReverseSequence + 1) stage++;
                    break;
            }
        }

        public void RandomizeLastStimType()
        {
            // Called at the start of each sequence, so which animal comes first varies from trial
            // to trial.
            lastStimWasDog = rand.Next(0, 2) == 0;
        }

        /**************************************************
         *
         *  Begin Declaration of States
         *
         * ************************************************/

        private void EntryEnter()
        {
            // Entry moves on to Init at once. EntryUpdate's Play check is the route for any later
            // return to Entry.
            Init();
        }

        private void EntryUpdate()
        {
            if (playClicked)
            {
                playClicked = false;
                Init();
            }
        }

        private CorsiStateTrigger? InitEnter()
        {
            // Runs one assessment from scratch: it resets the timers, bags, counters and starting
            // stage, then returns the trigger that leads to Explanation.
            assessmentStartTime = Epoch.Time;
            
            // Slots 0 and 1 hold no bag and are skipped.
            foreach (var sequences in allSequences) {
                if (sequences != null) sequences.Reset();
            }

            switch (corsiTask)
            {
                case CorsiTask.SimpleCorsi:
                    corsiTaskName = "Simple Corsi";
                    instructionsTimeLimit = 5f;
                    break;
                case CorsiTask.ComplexCorsi:
                    corsiTaskName = "Complex Corsi";
                    instructionsTimeLimit = SELECTION_TIME;
                    break;
                case CorsiTask.SequencingCorsi:
                    corsiTaskName = "Sequencing Corsi";
                    instructionsTimeLimit = SELECTION_TIME;
                    break;
            }
            menuButton.gameObject.SetActive(false);
            SetStimuli();

            // Distractor bags are reset only for Complex Corsi, the one task that draws from them.
            if (corsiTask == CorsiTask.ComplexCorsi)
            {
                isDogDistractorStimBag.Reset();
                boneOnLeftBag.Reset();
            }

            lastStimWasDog = rand.Next(0, 2) == 0;
            remedialDone = false;

            // throw out the old values during an assessment restart

            noResponse = 0;
            // Run totals and per-stage counters go back to zero, so a restarted assessment does
            // not inherit earlier results.
            hits = 0;
            misses = 0;
            lastCorrectSequenceLength = 0;
            clearCount = 0;
            trialErrors = 0;
            trialNumber = 0;
            numTrialsAtSequenceCount = 0;
            sequenceLength = 2;
            lastResponsesCorrect.Clear();

            remedial = false;
            startOfStage = true;
            isFirstDemoOfSequence = true;
            // BasicBackwards starts directly at reverse practice; every other mode starts at
            // forward practice.
            if (currentMode == CorsiMode.BasicBackwards) {
                stage = CorsiStage.ReversePractice;
            } else {
                stage = CorsiStage.ForwardPractice;
            }

            // The returned trigger fires the Init-to-Explanation transition.
            return CorsiStateTrigger.Explanation;
        }

        private void ExplanationEnter()
        {
            // Play starts disabled and its label fully transparent. ExplanationUpdate fades the
            // label in and enables the button when the delay ends.
            playButton.interactable = false;
            this.playButtonText.color = buttonFadeInStart;
            string title = "";
            string textField = "";
            string playButtonText = "";

            practiceIndicatorText.text = "Assessment";

            // Stages before ReversePractice use forward wording, and later ones use reverse
            // wording.
            if (stage < CorsiStage.ReversePractice)
            {
                forwardOrReverse = "";
                stimulusOrder = "same";
            }
            else
            {
                forwardOrReverse = "Reverse";
                stimulusOrder = "reverse";
            }

            string dogAndMonkeyOrGopherText = "You will also have to perform a sorting task after the " +
                stimulusName + " " + stimulusAction +
                ". Drag the <color=yellow>monkey</color>" +
                " to the <color=yellow>banana</color>" +
                " or the <color=brown>dog</color> to the <color=brown>bone</color>." +
                " Make sure you get this right at least 85% of the time or you may have to retake the assessment.";

            string dogAndMonkeySplitSequenceText = "The selection process will be split.\n" +
                " Step 1: Select only the locations of the <b>" + secondAnimalsName + "</b> in the sequence first, then hit submit.\n" +
                " Step 2: Select the locations of the <b>dogs</b> in the order they appeared in the sequence and hit submit again.";

            // Every explanation loads the practice list, even for assessment stages. The first
            // assessment ITI then replaces it, because the new buffer is empty.
            ResetStageValues();
            GeneratePracticeSequenceList();
            // A new buffer sized to the list count (2) replaces the old one, so the next stage
            // starts with no responses.
            lastResponsesCorrect = new RingBuffer<bool>(sequenceList.Count);
            StimInDemo();
            startOfStage = true;
            // Both practice stages share one branch. remedial switches the wording to the retry
            // message and marks the one allowed rerun as used.
            switch (stage)
            {
                case CorsiStage.ForwardPractice:
                case CorsiStage.ReversePractice:
                    if (remedial)
                    {
                        remedialDone = true;
                        remedial = false;
                        title = forwardOrReverse + " " + corsiTaskName + " Practice";
                        textField = "It looks like there were a couple errors. Go ahead and try it again. "
                        + "You will see a sequence of " + stimulusName + " that " + stimulusAction +
                        ". Watch closely, and after the sequence is finished, you should tap on the "
                        + stimulusName + " in the <b>" + stimulusOrder + "</b> order they " + stimulusAction + ".";
                        playButtonText = "Practice";
                    }
                    else
                    {
                        title = forwardOrReverse + " " + corsiTaskName + " Practice";
                        textField = "You will see a sequence of " + stimulusName + " that " + stimulusAction +
                        ". Watch closely, and after the sequence is finished, you should tap on the "
                        + stimulusName + " in the <b>" + stimulusOrder + "</b> order they " + stimulusAction + ".";
                        playButtonText = "Practice";
                    }
                    practiceIndicatorText.text = "Practice";

                    break;
                case CorsiStage.ForwardSequence:
                case CorsiStage.ReverseSequence:
                    title = forwardOrReverse + " " + corsiTaskName + " Assessment";
                    textField = "You will see a sequence of " + stimulusName + " that " + stimulusAction +
                        ". Watch closely, and after the sequence is finished, you should tap on the "
                        + stimulusName + " in the <b>" + stimulusOrder + "</b> order they " + stimulusAction + ".";
                    playButtonText = "Start";
                    break;
                default:
                    Debug.Log(string.Format("Unexpected CorsiStage: {0}", stage));
                    break;
            }

            // Starts the countdown that ExplanationUpdate uses both for the fade and for unlocking
            // Play.
            endTime = Time.time + instructionsTimeLimit;

            // Adds the extra instructions for the Complex and Sequencing tasks.
            if (corsiTask == CorsiTask.ComplexCorsi)
            {
                textField = textField + "\n\n" + dogAndMonkeyOrGopherText;
            }
            else if (corsiTask == CorsiTask.SequencingCorsi)
            {
                textField = textField + "\n\n" + dogAndMonkeySplitSequenceText;
            }

            ShowStatsPanel(true, title, textField, playButtonText);
            // Overrides the label ShowStatsPanel just set, until ExplanationUpdate replaces it
            // with Ready.
            this.playButtonText.text = "Loading..";
        }

        private void ExplanationExit()
        {
            // Clears remedial in case the practice restarts without a new remedial request.
            remedial = false;
            ShowStatsPanel(false);
        }

        private void ExplanationUpdate()
        {
            // The local name shadows the static color, so the static field is qualified by class
            // name below. With a 5 s limit, 2.5 s in gives lerp 0.5 and half opacity.
            float buttonFadeInStart = endTime - instructionsTimeLimit;
            float lerpTime = Mathf.Clamp((Time.time - buttonFadeInStart) / instructionsTimeLimit, 0f, 1f);

            playButtonText.color = Color.Lerp(NeoCorsiBlocksEngine.buttonFadeInStart, Color.white, lerpTime);

            // Play unlocks once the delay ends. The label stays at Ready on every later frame.
            if (Time.time >= endTime)
            {
                playButton.interactable = true;
                this.playButtonText.text = "Ready";
            }

            // A click moves on to the ITI that precedes the stage's first trial.
            if (playClicked)
            {
                playClicked = false;
                ITI();
            }
        }

        private void ITIEnter()
        {
            // Practice trials after the first show correct or wrong feedback during the ITI; other
            // cases show the plain ITI panel.
            if ((stage == CorsiStage.ForwardPractice || stage == CorsiStage.ReversePractice) && !startOfStage)
            {
                ShowFeedBack(true);
            } else
            {
                ShowITI(true);
            }

            // startOfStage goes false after the first ITI, so feedback appears only after real
            // answers.
            if (startOfStage) startOfStage = false;

            endTime = Time.time + ITI_DELAY;
        }

        private void ITIExit()
        {
            // Leaving the ITI hides feedback and puts the board back into watch mode for the next
            // cue.
            ShowFeedBack(false);
            StimInDemo();
        }

        private void ITIUpdate()
        {
            // After 1 s, practice stages use the practice rules and assessment stages use the
            // adaptive length rules. Both end by firing the next state's trigger.
            if (Time.time > endTime)
            {
                switch (stage)
                {
                    case CorsiStage.ForwardPractice:
                    case CorsiStage.ReversePractice:
                        PracticeStageAdvance();
                        break;

                    case CorsiStage.ForwardSequence:
                    case CorsiStage.ReverseSequence:
                        SequenceStateLogisticsController();
                        break;
                }
            }
        }

        private void PreCueEnter()
        {
            // Trial timing starts here, before the first cue, and is logged with the trial.
            trialStartTime = Epoch.Time;

            // On the first cue of a sequence, the animal alternation is randomized and, for Dogs
            // and Gophers, the board is reshuffled.
            if (isFirstDemoOfSequence)
            {
                RandomizeLastStimType();
                if (currentStimulusType == CorsiStimulusType.DogsAndGophers) DogAndMonkeyOrGopherRandomizer();
                isFirstDemoOfSequence = false;
                // Turns each label into a button index. The trial string "A2" yields
                // currentSequence [9, 1].
                for (int i = 0; i < sequenceList[numTrialsAtSequenceCount].Length; i++)
                {
                    currentSequence.Add(labelToIndexMap[sequenceList[numTrialsAtSequenceCount][i]]);
                }
            }

            StimInDemo();

            // Half a second of watch mode before each cue.
            endTime = Time.time + BETWEEN_CUE_DELAY;
        }

        private void PreCueUpdate()
        {
            // Moves to Cue through the state machine trigger, which is the same as calling Cue().
            if (Time.time > endTime)
            {
                corsiStateMachine.ActivateTriggerImmediate(CorsiStateTrigger.Cue);
            }
        }

        private void CueEnter()
        {
            // In Sequencing Corsi the animal is chosen just before its cue, so the types alternate
            // along the sequence.
            if (corsiTask == CorsiTask.SequencingCorsi)
            {
                SingleDogAndMonkeyOrGopherStimulusChooser();
            }
            // Blocks use the whole-block cue and animal types use the rise-and-fall animation.
            if (currentStimulusType == CorsiStimulusType.Blocks)
            {
                corsiButtonControllers[currentSequence[displayIndex]].WholeBlockCue();
            }
            else
            {
                corsiButtonControllers[currentSequence[displayIndex]].GoUpThenGoDown();
            }

            // Waits one full cue cycle plus the gap before moving on.
            endTime = Time.time + CueDisplayTime + BETWEEN_CUE_DELAY;
        }

        private void CueUpdate()
        {
            if (Time.time > endTime)
            {
                // Complex Corsi runs a distractor after every cue and lets ResetDistractorTask
                // advance displayIndex. Other tasks advance it here.
                if (displayIndex + 1 < currentSequence.Count)
                {
                    if (corsiTask == CorsiTask.ComplexCorsi)
                    {
                        Distractor();
                    }
                    else
                    {
                        displayIndex++;
                        PreCue();
                    }
                }
                else
                {
                    // After the last cue, the answer phase depends on the task: the distractor
                    // first, the split phases, or plain selection.
                    if (corsiTask == CorsiTask.ComplexCorsi)
                    {
                        Distractor();
                    }
                    else if (corsiTask == CorsiTask.SequencingCorsi)
                    {
                        SplitSelect1();
                    }
                    else
                    {
                        Selection();
                    }
                }
            }
        }

        private void DistractorEnter()
        {
            // Each distractor draws a fresh stimulus and bone side from the balanced bags.
            if (isDogDistractorStimBag.PopNext())
            {
                distractorStimulus.IsDog = true;
                distractorStimulus.SetStimulusSprite(dogSprite);
            } else
            {
                distractorStimulus.IsDog = false;
                distractorStimulus.SetStimulusSprite(monkeySprite);
            }

            ShowDistractor(true);

            if (boneOnLeftBag.PopNext())
            {
                distractorLeftDogBone.gameObject.SetActive(true);
                distractorRightBanana.gameObject.SetActive(true);
                distractorRightDogBone.gameObject.SetActive(false);
                distractorLeftBanana.gameObject.SetActive(false);
            }
            else
            {
                distractorRightDogBone.gameObject.SetActive(true);
                distractorLeftBanana.gameObject.SetActive(true);
                distractorLeftDogBone.gameObject.SetActive(false);
                distractorRightBanana.gameObject.SetActive(false);
            }

            // Shows the stage percentage earned before this drag, rounded down. For example, 84.9
            // shows as 84% in red.
            double returnValue = CalculateDistractorPercentCorrect();
            returnValue = Math.Floor(returnValue);
            distractorPercentCorrectDisplay.text = returnValue.ToString() + "%";
            if (returnValue >= distractorCorrectThreshold)
            {
                distractorPercentCorrectDisplay.color = Color.white;
            }
            else
            {
                distractorPercentCorrectDisplay.color = Color.red;
            }

            submitButtonText.text = "Drag";

            endTime = Time.time + DISTRACTOR_TIME_LIMIT;
        }

        private void DistractorExit()
        {
            // Cancels any drag still in progress, so a stimulus held when time runs out is not
            // left attached.
            distractorStimulus.CancelDrag();
            ShowDistractor(false);
            submitButtonText.text = "Watch";
        }

        private void DistractorUpdate()
        {
            // Five seconds without a drop ends the trial as no response.
            if (Time.time > endTime)
            {
                ResetDistractorTaskWithNoAnswer();
            }
        }

        private void SelectionEnter()
        {
            // Response timing starts once the cells become tappable.
            StimInSelection();
            responseStartTime = Epoch.Time;

            endTime = Time.time + SELECTION_TIME;
        }

        private void SelectionExit()
        {
            // Returning to watch mode and clearing the sequence data here means every way out of
            // selection leaves the next trial a clean board.
            StimInDemo();
            ClearInputForNewSequence();
            stimTextTitle.text = "Corsi Blocks";
        }

        private void SelectionUpdate()
        {
            // A clear is handled before the submit check, so a clear and a submit in the same
            // frame submit the emptied input.
            if (clearClicked)
            {
                ClearInput();
            }

            // Compared against a deadline that each tap or clear pushes 10 s ahead.
            bool timeOut = Time.time > endTime;

            if (submitClicked || timeOut)
            {
                SubmitSelection(timeOut);
            }
        }

        private void SplitSelection1Enter()
        {
            // Phase one shows the board anonymous and asks only for the second animal type, named
            // in the titles and on the buttons.
            StimInSelection();
            responseStartTime = Epoch.Time;

            if (currentStimulusType == CorsiStimulusType.DogsAndGophers)
            {
                leftTitleImage.sprite = smallGopherSprite;
                rightTitleImage.sprite = smallGopherSprite;
                stimTextTitle.text = "Select Gophers";
                submitButtonText.text = "Select Gophers";
                submitButton.interactable = false;
                clearButtonText.text = "Clear Gophers";
            }
            else if (currentStimulusType == CorsiStimulusType.DogsAndMonkeys)
            {
                leftTitleImage.sprite = smallMonkeySprite;
                rightTitleImage.sprite = smallMonkeySprite;
                stimTextTitle.text = "Select Monkeys";
                submitButtonText.text = "Select Monkeys";
                submitButton.interactable = false;
                clearButtonText.text = "Clear Monkeys";
            }

            leftTitleImage.color = Color.white;
            rightTitleImage.color = Color.white;
            // Phase-one numbering starts at 1.
            inputCounter = 1;

            endTime = Time.time + SELECTION_TIME;
        }

        private void SplitSelection1Exit()
        {
            // Phase-one taps are copied to firstAnimalInput as the state exits, so input still
            // holds them when phase two begins.
            for (int i = 0; i < input.Count; i++)
            {
                firstAnimalInput.Add(input[i]);
            }
        }

        private void SplitSelection1Update()
        {
            if (clearClicked)
            {
                ClearInput();
            }

            // A submit or a timeout moves to phase two. Only the phase-one input is carried over;
            // nothing is scored yet.
            if (submitClicked || Time.time > endTime)
            {
                SplitSelect2();
                for (int i = 0; i < corsiButtonControllers.Length; i++)
                {
                    corsiButtonControllers[i].MakeAnonymous();
                }
                submitClicked = false;
            }
        }

        private void SplitSelection2Enter()
        {
            // Marks the boundary in input: everything after this index belongs to phase two.
            lastFirstAnimalIndex = input.Count - 1;
            ClearStimuliNumbers();
            leftTitleImage.sprite = smallDogSprite;
            rightTitleImage.sprite = smallDogSprite;
            leftTitleImage.color = Color.white;
            rightTitleImage.color = Color.white;
            stimTextTitle.text = "Select Dogs";
            submitButtonText.text = "Select Dogs";
            submitButton.interactable = false;
            clearButtonText.text = "Clear Dogs";
            inputCounter = 1;

            endTime = Time.time + SELECTION_TIME;
        }

        private void SplitSelection2Exit()
        {
            // Hides the split titles, returns the board to watch mode, clears the sequence data
            // and restores the Clear caption.
            leftTitleImage.color = Color.clear;
            rightTitleImage.color = Color.clear;
            StimInDemo();
            ClearInputForNewSequence();
            stimTextTitle.text = "Corsi Blocks";
            clearButtonText.text = "Clear";
        }

        private void SplitSelection2Update()
        {
            if (clearClicked)
            {
                ClearInput();
            }

            bool timeOut = Time.time > endTime;

            if (submitClicked || timeOut)
            {
                // Copies only the phase-two taps before scoring. SubmitSelection then checks both
                // phase lists in CheckInputCorrectness.
                for (int i = lastFirstAnimalIndex + 1; i < input.Count; i++)
                {
                    secondAnimalInput.Add(input[i]);
                }
                SubmitSelection(timeOut);
                submitClicked = false;
            }
        }

        private void EndEnter()
        {
            // Writes the run summary, including distractor totals and the best spans; a span is -1
            // if that stage never advanced.
            LogManager.LogCorsiBlockSummary(currentStimulusType, longestForwardSequenceLength, longestReverseSequenceLength,
                hits, misses, noResponse, totalImperfectSequence, numCorrectResponsesInCorrectSpot,
                numCorrectResponsesInWrongSpot, distractorHits, distractorMiss, distractorNoResponse,
                (CorsiTask)corsiTask, assessmentStartTime);

            (corsiBlocksStageInfo as IPropertyGroup).PopulateScriptContextOutputs(scriptContext);

            // The score view shows hits over scored trials, for example 7 hits and 3 misses give
            // 70.0%, with lastCorrectSequenceLength as the span.
            if (corsiBlocksStageInfo.ShowScore)
            {
                double accuracy = (double) hits / (hits + misses);
                statsTitle.text = "You're Done!";
                statsTextField.text = string.Format(
                        "You are finished with the {0} task.\n\n" +
                        "Accuracy: {1:F1}%\n\n" +
                        "Span Level: {2}",
                        corsiTaskName,
                        (accuracy * 100f),
                        lastCorrectSequenceLength
                    );
            }
            else
            {
                statsTitle.text = "";
                statsTextField.text = "You are finished with the " + corsiTaskName + " task.";
            }

            // From here on the menu button reads Continue and moves the battery on through
            // MenuClick.
            taskFinished = true;

            menuButtonText.text = "Continue";
            gameObject.SetActive(true);
            playButton.gameObject.SetActive(false);
            menuButton.gameObject.SetActive(true);
            statsPanel.SetActive(true);
        }

        private StateMachine<CorsiStateBool, CorsiStateTrigger> ConstructStateMachine()
        {
            StateMachine<CorsiStateBool, CorsiStateTrigger> stateMachine = new StateMachine<CorsiStateBool, CorsiStateTrigger>(false);

            // Entry, the timed states and the selection states poll each frame. Init only returns
            // a trigger, and End has no update, so the machine stays in End.
            State entryState = new UpdatingLambdaState(ENTRY_STATE_NAME, EntryEnter, null, EntryUpdate);
            State initState = new TriggeringLambdaState<CorsiStateTrigger>(INIT_STATE_NAME, InitEnter);
            State explanationState = new UpdatingLambdaState(EXPLANATION_STATE_NAME, ExplanationEnter, ExplanationExit, ExplanationUpdate);
            State itiState = new UpdatingLambdaState(ITI_STATE_NAME, ITIEnter, ITIExit, ITIUpdate);
            State preCueState = new UpdatingLambdaState(PRE_CUE_STATE_NAME, PreCueEnter, null, PreCueUpdate);
            State cueState = new UpdatingLambdaState(CUE_STATE_NAME, CueEnter, null, CueUpdate);
            State distractorState = new UpdatingLambdaState(DISTRACTOR_STATE_NAME, DistractorEnter, DistractorExit, DistractorUpdate);
            State selectionState = new UpdatingLambdaState(SELECTION_STATE_NAME, SelectionEnter, SelectionExit, SelectionUpdate);
            State selection1State = new UpdatingLambdaState(FIRST_SPLIT_SELECTION_STATE_NAME, SplitSelection1Enter, SplitSelection1Exit, SplitSelection1Update);
            State selection2State = new UpdatingLambdaState(SECOND_SPLIT_SELECTION_STATE_NAME, SplitSelection2Enter, SplitSelection2Exit, SplitSelection2Update);
            State endState = new LambdaState(END_STATE_NAME, EndEnter, null);

            stateMachine.AddEntryState(entryState);
            stateMachine.AddState(initState);
            stateMachine.AddState(explanationState);
            stateMachine.AddState(itiState);
            stateMachine.AddState(preCueState);
            stateMachine.AddState(cueState);
            stateMachine.AddState(distractorState);
            stateMachine.AddState(selectionState);
            stateMachine.AddState(selection1State);
            stateMachine.AddState(selection2State);
            stateMachine.AddState(endState);

            // The machine knows only the edges added here. Any new trigger call must have a
            // matching transition from the state it fires in.
            stateMachine.AddTransition(entryState, initState, stateMachine.CreateTriggerCondition(CorsiStateTrigger.Init));
            stateMachine.AddTransition(initState, explanationState, stateMachine.CreateTriggerCondition(CorsiStateTrigger.Explanation));
            stateMachine.AddTransition(explanationState, itiState, stateMachine.CreateTriggerCondition(CorsiStateTrigger.ITI));
            stateMachine.AddTransition(itiState, preCueState, stateMachine.CreateTriggerCondition(CorsiStateTrigger.PreCue));
            // ITI has three exits: PreCue for the next trial, Explanation for a new stage or a
            // practice rerun, and End.
            stateMachine.AddTransition(itiState, explanationState, stateMachine.CreateTriggerCondition(CorsiStateTrigger.Explanation));
            stateMachine.AddTransition(itiState, endState, stateMachine.CreateTriggerCondition(CorsiStateTrigger.End));
            stateMachine.AddTransition(preCueState, cueState, stateMachine.CreateTriggerCondition(CorsiStateTrigger.Cue));
            // Cue and PreCue alternate once per cued cell until the last cue leads to an answer
            // state or a distractor.
            stateMachine.AddTransition(cueState, preCueState, stateMachine.CreateTriggerCondition(CorsiStateTrigger.PreCue));
            stateMachine.AddTransition(cueState, selectionState, stateMachine.CreateTriggerCondition(CorsiStateTrigger.Selection));
            stateMachine.AddTransition(cueState, distractorState, stateMachine.CreateTriggerCondition(CorsiStateTrigger.Distractor));
            stateMachine.AddTransition(cueState, selection1State, stateMachine.CreateTriggerCondition(CorsiStateTrigger.SplitSelect1));
            stateMachine.AddTransition(selectionState, itiState, stateMachine.CreateTriggerCondition(CorsiStateTrigger.ITI));
            // A distractor returns to PreCue for more cues, or leads into an answer state after
            // the last one.
            stateMachine.AddTransition(distractorState, preCueState, stateMachine.CreateTriggerCondition(CorsiStateTrigger.PreCue));
            stateMachine.AddTransition(distractorState, selectionState, stateMachine.CreateTriggerCondition(CorsiStateTrigger.Selection));
            stateMachine.AddTransition(distractorState, selection1State, stateMachine.CreateTriggerCondition(CorsiStateTrigger.SplitSelect1));
            stateMachine.AddTransition(selection1State, selection2State, stateMachine.CreateTriggerCondition(CorsiStateTrigger.SplitSelect2));
            stateMachine.AddTransition(selection2State, itiState, stateMachine.CreateTriggerCondition(CorsiStateTrigger.ITI));

            return stateMachine;
        }

        /// <summary>
        /// Constructs and returns all sequences used in Corsi blocks
        /// </summary>
        /// <returns>An array of DepletableBags, one for each possible sequence length. Contains the
        /// actual sequences to be used for the duration of the battery.</returns>
        private static DepletableBag<string>[] ConstructAllSequences()
        {
            // Indexed by sequence length. Slots 0 and 1 are null, and slots 2 to 10 each hold
            // twelve label strings of that length, built from the characters labelToIndexMap
            // accepts.
            DepletableBag<string>[] allSequences = new DepletableBag<string>[11]
            {
                    null,
                    null,
                    new DepletableBag<string>
                    {
                        "A2",
                        "43",
                        "5C",
                        "26",
                        "91",
                        "7B",
                        "3A",
                        "B8",
                        "64",
                        "C9",
                        "17",
                        "85"
                    },
                    new DepletableBag<string>
                    {
                        "843",
                        "A24",
                        "B17",
                        "691",
                        "9C6",
                        "4A8",
                        "58B",
                        "1BC",
                        "765",
                        "352",
                        "279",
                        "C3A",
                    },
                    new DepletableBag<string>
                    {
                        "46A3",
                        "924C",
                        "276B",
                        "682A",
                        "5384",
                        "B479",
                        "AC91",
                        "C152",
                        "1B37",
                        "79C8",
                        "8A15",
                        "35B6"
                    },
                    new DepletableBag<string>
                    {
                        "749C1",
                        "6A798",
                        "C2A85",
                        "37819",
                        "A1327",
                        "85C4B",
                        "B6473",
                        "5C64A",
                        "495BC",
                        "18B52",
                        "2B1A6",
                        "95264"
                    },
                    new DepletableBag<string>
                    {
                        "849152",
                        "912A46",
                        "C9752B",
                        "2A6783",
                        "A2397C",
                        "37B8A4",
                        "5C43B7",
                        "485B3A",
                        "15C468",
                        "B3A6C1",
                        "761C95",
                        "6B8519"
                    },
                    new DepletableBag<string>
                    {
                        "53792A1",
                        "2A836C4",
                        "649C85B",
                        "41B6523",
                        "962718C",
                        "8C14A67",
                        "C54B392",
                        "B238715",
                        "7BC5946",
                        "1967B3A",
                        "A852C79",
                        "37A14B8"
                    },
                    new DepletableBag<string>
                    {
                        "C4A853B2",
                        "7164B928",
                        "86452B39",
                        "1976A483",
                        "5C81324A",
                        "9A3B5216",
                        "67C25B81",
                        "429681AB",
                        "2B1348A5",
                        "A85B496C",
                        "35C761B4",
                        "B32A9C56"
                    },
                    new DepletableBag<string>
                    {
                        "36A84C591",
                        "538A2467C",
                        "9B5271A38",
                        "B479C8315",
                        "789B52C46",
                        "4582B3A97",
                        "273C16B84",
                        "82B17A943",
                        "14673B859",
                        "A93C674B2",
                        "CA138492B",
                        "6C45983BA"
                    },
                    new DepletableBag<string>
                    {
                        "B785C43921",
                        "4691783ACB",
                        "7C5682A439",
                        "53281B796A",
                        "CA14968532",
                        "38A259CB16",
                        "9B3C6178A5",
                        "15CB2763A8",
                        "24A3B59187",
                        "815973A6BC",
                        "624A1C8B93",
                        "A9672B5C14"
                    }
            };

            // Starts at 2 to skip the null slots. Every bag that exists gets AutoRefill, and
            // InitEnter also resets the bags at the start of each run.
            for (int i = 2; i < allSequences.Length; i++)
            {
                allSequences[i].AutoRefill = true;
            }
            return allSequences;
        }
    }
}
