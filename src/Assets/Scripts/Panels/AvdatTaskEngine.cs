/*
 * Runs a timed span-recall task in a Unity panel. Each trial shows letters on screen, plays spoken
 * digits, or does both at once, one item at a time; the participant then types back the sequence
 * of the trial's target modality on keypad buttons. BeginTask checks the stage settings, builds a
 * shuffled order of auditory/visual, cued/uncued trials with the nested generator, and starts the
 * state machine. Update moves between states by comparing Epoch.Time against the stage's show and
 * blank durations. SubmitPressed scores and logs each answer, then moves to the next trial or a
 * longer length. FinishTask reports the summary tallies and advances or aborts the battery once
 * finished or quitting is set.
 */
using RALNOFEN.Audio;
using RALNOFEN.DataStructures.Generic;
using RALNOFEN.Mathematics;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using RALNOFEN.Utility;
using LightJson;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class AvdatTaskEngine : ModePanel
{
    [Header("Engine References")]
    [SerializeField]
    private RALNOFENClipPlayer clipPlayer;

    [Header("Task Elements")]
    [SerializeField]
    private Text displayText;
    [SerializeField]
    private Text inputText;
    [SerializeField]
    private Button[] numberButtons;
    [SerializeField]
    private Button[] letterButtons;
    [SerializeField]
    private Button deleteButton;
    [SerializeField]
    private Button submitButton;
    [SerializeField]
    private Button quitButton;
    [SerializeField]
    private RawImage typeCueImage;
    [SerializeField]
    private Texture eyeTexture;
    [SerializeField]
    private Texture earTexture;

    /// <summary>
    /// Characters taken from each number button's label, index-aligned with numberButtons and
    /// numberStreams; the sequences store indices into these arrays, not characters.
    /// </summary>
    private char[] numbers;
    private char[] letters;
    /// <summary>
    /// One audio stream per number button, built in Awake from the label digit; ShowSequence resets
    /// a stream before each play so it starts from the beginning.
    /// </summary>
    private IBGCStream[] numberStreams;

    /// <summary>
    /// Stage settings from BeginTask; the show and blank durations are compared directly with
    /// Epoch.Time differences, so they must share its unit.
    /// </summary>
    private Stimuli.AvdatStageInfo baseStageInfo;

    private RALNOFEN.Scripting.GlobalRuntimeContext scriptContext;

    /// <summary>
    /// Setting either flag makes the next Update call FinishTask, which clears them again so the
    /// finish runs once.
    /// </summary>
    private bool finished = false;
    private bool quitting = false;

    #region Task Tracking
    private AvdatModality modality;
    private AvdatState state;

    private List<Trial> trialOrder;
    private int trialOrderIndex;
    /// <summary>
    /// Null before the first trial order exists or once the index passes the end; a freshly built
    /// order has index -1, so read this only after GenerateNewSequence has advanced the index.
    /// </summary>
    private Trial? CurrentTrial
    {
        get
        {
            if (trialOrder == null || trialOrderIndex >= trialOrder.Count)
            {
                return null;
            }
            else
            {
                return trialOrder[trialOrderIndex];
            }
        }
    }

    /// <summary>
    /// Counts trials across all lengths for logging; it is not reset when the length grows.
    /// </summary>
    private int trialNumber;

    /// <summary>
    /// Items per trial; starts at StartingLength and rises by one each time a whole trial order is
    /// used up.
    /// </summary>
    private int sequenceLength;

    /// <summary>
    /// Slot 0 is the cue or "?" display; slots 1..sequenceLength show item showingIndex-1.
    /// </summary>
    private int showingIndex;

    /// <summary>
    /// In single-modality mode only the list for the trial's type is filled and the other stays
    /// empty; ShowSequence uses the empty list to skip that modality.
    /// </summary>
    private readonly List<int> numberSequence = new List<int>();
    private readonly List<int> letterSequence = new List<int>();

    private double lastShowTime;

    private double blankStartTime;

    /// <summary>
    /// Reset by InitTrialOrder, so they count only the trials at the current length for the
    /// stopping rule.
    /// </summary>
    private int numCorrectTrials = 0;
    private int numIncorrectTrials = 0;

    private double startTime;
    #endregion Task Tracking
    private AvdatTaskLog eventLog;

    private double sequenceStartTime;
    /// <summary>
    /// Zero means "not yet recorded"; KeypadButtonPressed uses this for inputStartTime to keep the
    /// first keypress time only.
    /// </summary>
    private double inputPresentTime;
    private double inputStartTime;
    #region Playback/Scoring
    /// <summary>
    /// Slot 0 holds totals; with Auditory = 0 and Visual = 1 the slots are 1 auditory uncued, 2
    /// auditory cued, 3 visual uncued, 4 visual cued, e.g. visual cued gives 1 + 2*1 + 1 = 4.
    /// </summary>
    private int SummaryLogDataIndex(AvdatStimulusType type, bool isCued)
    {
        return 1 + 2 * (int)type + (isCued ? 1 : 0);
    }
    /// <summary>
    /// With MAX = 2 this gives 5 slots, matching the index scheme above.
    /// </summary>
    private readonly SummaryLogData[] summaryLogData = new SummaryLogData[(int)AvdatStimulusType.MAX * 2 + 1];
    /// <summary>
    /// Tallies for one slot; correctLength and presentedLength are overwritten each trial, so they
    /// hold the length of the latest correct and latest presented trial, not sums.
    /// </summary>
    private struct SummaryLogData
    {
        public int hits;
        public int misses;
        public int correctLength;
        public int presentedLength;

        public int trialsPerLength;

        public void Init(int trialsPerLength)
        {
            hits = 0;
            misses = 0;
            correctLength = 0;
            presentedLength = 0;

            this.trialsPerLength = trialsPerLength;
        }

        /// <summary>
        /// Counts every length from StartingLength to MaximumLength inclusive, e.g. start 3, max 7,
        /// 2 trials per length gives 5 * 2 = 10, even when the task stops early.
        /// </summary>
        public int NumPossible(Stimuli.AvdatStageInfo stageInfo)
        {
            return (stageInfo.MaximumLength - stageInfo.StartingLength + 1) * trialsPerLength;
        }

        public double Score(Stimuli.AvdatStageInfo stageInfo)
        {
            return (double)hits / NumPossible(stageInfo);

        }

        public JsonObject Serialize(Stimuli.AvdatStageInfo stageInfo)
        {
            return new JsonObject
            {
                ["Score"] = Score(stageInfo),
                ["Hits"] = hits,
                ["Misses"] = misses,
                ["NumPossible"] = NumPossible(stageInfo),
                ["CorrectLength"] = correctLength,
                ["PresentedLength"] = presentedLength
            };
        }
    }

    /// <summary>
    /// Every key, Delete and Submit since the last submit, with timestamps; SubmitPressed
    /// serializes it into the trial log and then clears it.
    /// </summary>
    private readonly List<KeypressData> keypressData = new List<KeypressData>();
    private readonly struct KeypressData
    {
        public readonly double timestamp;
        public readonly string key;
        public KeypressData(double timestamp, string key)
        {
            this.timestamp = timestamp;
            this.key = key;
        }

        public JsonObject Serialize()
        {
            return new JsonObject
            {
                ["t"] = timestamp,
                ["k"] = key
            };
        }
    }
    #endregion Playback/Scoring

    /// <summary>
    /// Wires every button; each keypad button's value is the first character of its child label
    /// text.
    /// </summary>
    private void Awake()
    {
        submitButton.onClick.AddListener(SubmitPressed);
        deleteButton.onClick.AddListener(DeletePressed);
        quitButton.onClick.AddListener(QuitPressed);

        numbers = new char[numberButtons.Length];
        numberStreams = new IBGCStream[numberButtons.Length];
        for (int i = 0; i < numberButtons.Length; i++)
        {
            var button = numberButtons[i];
            char n = button.GetComponentInChildren<Text>().text[0];
            // n is declared inside the loop, so each lambda captures its own button's character.
            button.onClick.AddListener(() => KeypadButtonPressed(n));


            numbers[i] = n;
            // Subtracting 0x30, the code of '0', turns a digit character into its value, e.g. '7'
            // gives 7.
            numberStreams[i] = AVDAT.AVDATLibrary.GetDigitTrack(n - 0x30).Normalize(65.0);
        }

        letters = new char[letterButtons.Length];
        for (int i = 0; i < letterButtons.Length; i++)
        {
            var button = letterButtons[i];
            char c = button.GetComponentInChildren<Text>().text[0];
            button.onClick.AddListener(() => KeypadButtonPressed(c));

            letters[i] = c;
        }

        quitButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// The finish check runs before the state switch, so no further timing steps happen once the
    /// task is ending.
    /// </summary>
    private void Update()
    {
        if (quitting || finished)
        {
            FinishTask();
            return;
        }

        switch (state)
        {
            case AvdatState.ShowingSequence:
                // Keep track of how long we've been waiting. The times differ slightly based on
                // whether we're in the first stimuli or not
                double timeWaited = Epoch.Time - lastShowTime;
                // Example with show 1000 and blank 500: the cue slot stays 1500 and then blanks
                // 500, while each item stays 1000 and then blanks 500.
                if ((showingIndex == 0 && (timeWaited >= (baseStageInfo.ItemShowTimeMS + baseStageInfo.ItemBlankTimeMS))) ||
                    (showingIndex != 0 && (timeWaited >= baseStageInfo.ItemShowTimeMS)))
                {
                    SetState(AvdatState.BlankBetweenSequence);
                }
                break;
            case AvdatState.BlankBetweenSequence:
                if (Epoch.Time - blankStartTime >= baseStageInfo.ItemBlankTimeMS)
                {
                    // With sequenceLength 3, slots 0 to 3 are shown; after the blank following
                    // slot 3, showingIndex becomes 4 and input begins.
                    showingIndex++;
                    // Ending condition is <=, so we're always displaying one extra to
                    // handle the input
                    if (showingIndex > sequenceLength)
                    {
                        SetState(AvdatState.InputSequence);
                    }
                    else
                    {
                        SetState(AvdatState.ShowingSequence);
                    }
                }
                break;
            // Input has no timeout; only the button handlers leave this state.
            case AvdatState.InputSequence:
                break;
            case AvdatState.BlankAfterInput:
                // For the blank after showing the input, we showed a full
                // "result-stimulus-time" sequence, so we've to wait for all of that
                if (Epoch.Time - blankStartTime >= (baseStageInfo.ItemShowTimeMS + baseStageInfo.ItemBlankTimeMS))
                {
                    // SubmitPressed has already reset showingIndex to 0, so the next trial begins
                    // with its cue.
                    SetState(AvdatState.ShowingSequence);
                }
                break;
        }
    }
    /// <summary>
    /// Both button arrays are indexed by one loop over numberButtons, so letterButtons needs at
    /// least as many entries.
    /// </summary>
    void SetButtonVisibility(bool visible)
    {
        submitButton.gameObject.SetActive(visible);
        deleteButton.gameObject.SetActive(visible);

        for (int i = 0; i < numberButtons.Length; i++)
        {
            numberButtons[i].gameObject.SetActive(visible);
            letterButtons[i].gameObject.SetActive(visible);
        }

        var trial = CurrentTrial;
        if (visible && trial != null)
        {
            var trialValue = trial.Value;
            string buttonOrder = "";
            // Builds the expected answer only for the debug log; scoring builds its own copy in
            // SubmitPressed.
            for (int i = 0; i < sequenceLength; i++)
            {
                if (trialValue.stimulusType == AvdatStimulusType.Auditory)
                {
                    buttonOrder += numbers[numberSequence[i]].ToString();
                }
                else
                {
                    buttonOrder += letters[letterSequence[i]].ToString();
                }
            }

            Debug.Log(string.Format("Trial {0}: {1}", trialNumber, buttonOrder));
        }
    }

    /// <summary>
    /// SetState calls this first, so each state starts from an empty screen and shows only its own
    /// elements.
    /// </summary>
    void HideAllUI()
    {
        SetButtonVisibility(false);
        displayText.gameObject.SetActive(false);
        inputText.gameObject.SetActive(false);
        typeCueImage.gameObject.SetActive(false);
    }

    void SetCueTexture(Texture texture)
    {
        typeCueImage.texture = texture;
        // Keeps the cue image's proportions to the texture; the image needs an AspectRatioFitter
        // component.
        typeCueImage.GetComponent<AspectRatioFitter>().aspectRatio = (float)texture.width / texture.height;
    }

    void KeypadButtonPressed(char value)
    {
        keypressData.Add(new KeypressData(Epoch.Time, value.ToString()));
        inputText.text += value.ToString();
        submitButton.interactable = true;
        deleteButton.interactable = true;

        // Stamps the first keypress time of the trial; later presses leave it unchanged until
        // SubmitPressed zeroes it.
        if (inputStartTime == 0.0)
        {
            inputStartTime = Epoch.Time;
        }
    }

    /// <summary>
    /// Rebuilds the target string from the stored indices for the trial's modality; in dual mode it
    /// also records the other modality's items for the log.
    /// </summary>
    void SubmitPressed()
    {
        keypressData.Add(new KeypressData(Epoch.Time, "Submit"));

        var trialValue = CurrentTrial;
        if (trialValue == null)
        {
            Debug.LogError(string.Format("Submit pressed with no current trial. trialOrder length: {0} trialOrderIndex: {1}", trialOrder?.Count ?? 0, trialOrderIndex));
            return;
        }
        var trial = trialValue.Value;
        string targetSequence = "";
        string otherModalitySequence = "";

        // Example: an auditory trial with numberSequence [2, 0] and number labels "1", "2", "3"
        // gives target "31".
        for (int i = 0; i < sequenceLength; i++)
        {
            if (trial.stimulusType == AvdatStimulusType.Auditory)
            {
                targetSequence += numbers[numberSequence[i]].ToString();
                if (modality == AvdatModality.Dual)
                {
                    otherModalitySequence += letters[letterSequence[i]];
                }
            }
            else
            {
                targetSequence += letters[letterSequence[i]];
                if (modality == AvdatModality.Dual)
                {
                    otherModalitySequence += numbers[numberSequence[i]];
                }
            }
        }

        int logDataIndex = SummaryLogDataIndex(trial.stimulusType, trial.isCued);
        summaryLogData[0].presentedLength = sequenceLength;
        summaryLogData[logDataIndex].presentedLength = sequenceLength;

        // Exact string match, so both order and length must agree.
        bool correct = targetSequence == inputText.text;
        if (correct)
        {
            numCorrectTrials++;
            ++summaryLogData[0].hits;
            ++summaryLogData[logDataIndex].hits;

            summaryLogData[0].correctLength = sequenceLength;
            summaryLogData[logDataIndex].correctLength = sequenceLength;
        }
        else
        {
            numIncorrectTrials++;
            ++summaryLogData[0].misses;
            ++summaryLogData[logDataIndex].misses;
        }

        // Event logging
        if (eventLog != null)
        {
            eventLog.LogTrial(
                trialNumber,
                (trial.stimulusType == AvdatStimulusType.Visual ? "Visual" : "Auditory"),
                trial.isCued,
                sequenceStartTime,
                targetSequence,
                otherModalitySequence,
                inputPresentTime,
                inputStartTime,
                Epoch.Time,
                inputText.text,
                correct,
                keypressData.ToJsonArray(k => k.Serialize()));
        }

        sequenceStartTime = 0.0;
        inputPresentTime = 0.0;
        inputStartTime = 0.0;
        keypressData.Clear();

        // If we're at the end of the list, move to the next level
        if (trialOrderIndex >= trialOrder.Count - 1)
        {
            // If we're at the end, finish up and quit
            // OR if we've reached the max length but not really made any mistakes
            if (sequenceLength == baseStageInfo.MaximumLength || (
                sequenceLength >= baseStageInfo.MinimumLength &&
                numIncorrectTrials > 0 &&
                numCorrectTrials < baseStageInfo.AvdatModalityType.MinimumCorrectTrials))
            {
                finished = true;
                HideAllUI();
                return;
            }
            sequenceLength++;
            // InitTrialOrder sets the index to -1 so the GenerateNewSequence call below lands on
            // the new order's first trial.
            InitTrialOrder();
        }

        // Advances trialNumber and trialOrderIndex and draws the next items before the blank
        // starts.
        GenerateNewSequence();
        showingIndex = 0;
        SetState(AvdatState.BlankAfterInput);
    }

    void DeletePressed()
    {
        // Delete is logged even on empty input; both buttons are disabled once nothing is left to
        // submit or erase.
        keypressData.Add(new KeypressData(Epoch.Time, "Delete"));
        if (inputText.text.Length > 0)
        {
            inputText.text = inputText.text.Substring(0, inputText.text.Length - 1);
        }
        if (inputText.text.Length == 0)
        {
            deleteButton.interactable = false;
            submitButton.interactable = false;
        }
    }

    /// <summary>
    /// Only an OK response quits; ConfirmQuit stops audio and sets the flag, and the next Update
    /// runs FinishTask, which aborts the battery.
    /// </summary>
    void QuitPressed()
    {
        ModalDialog.ShowSimpleModal(
            ModalDialog.Mode.OkCancelMode,
            "Confirm Quit", "Are you sure you want to quit?",
            response =>
            {
                switch (response)
                {
                    case ModalDialog.Response.OK:
                        ConfirmQuit();
                        break;
                    case ModalDialog.Response.Cancel:
                        break;
                    default:
                        Debug.LogError(string.Format("Unexpected ModalDialog.Response: {0}", response));
                        break;
                }
            });
    }

    void ConfirmQuit()
    {
        clipPlayer.Stop();
        quitting = true;
    }

    /// <summary>
    /// Entry point for a run; it must be called before Update can do anything, since the Init state
    /// has no case there.
    /// </summary>
    public void BeginTask(Stimuli.AvdatStageInfo baseStageInfo, RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {
        this.baseStageInfo = baseStageInfo;
        this.scriptContext = scriptContext;

        eventLog = new AvdatTaskLog();
        eventLog.LogStart(baseStageInfo.Serialize());

        // Starting and minimum lengths must not exceed the maximum, otherwise no length could
        // satisfy the stopping rule.
        if (baseStageInfo.StartingLength > baseStageInfo.MaximumLength
            || baseStageInfo.MinimumLength > baseStageInfo.MaximumLength)
        {
            throw new ArgumentException(string.Format("Avdat lengths are invalid! Starting: {0}, Min: {1}, Max: {2}",
                baseStageInfo.StartingLength, baseStageInfo.MinimumLength, baseStageInfo.MaximumLength));
        }

        trialNumber = 0;
        modality = baseStageInfo.AvdatModalityType is Stimuli.AvdatSingleModalityType ? AvdatModality.Single : AvdatModality.Dual;
        sequenceLength = baseStageInfo.StartingLength;

        state = AvdatState.Init;

        numCorrectTrials = numIncorrectTrials = 0;

        // The trial order must exist before GenerateNewSequence reads CurrentTrial.
        InitTrialOrder();

        GenerateNewSequence();

        finished = false;
        quitting = false;

        startTime = Epoch.Time;

        sequenceStartTime = 0.0;
        inputPresentTime = 0.0;
        inputStartTime = 0.0;

        summaryLogData[0].Init(baseStageInfo.AvdatModalityType.TotalTrialsPerLength);
        // In single mode only the slot matching the configured type and cue gets the
        // trials-per-length count; the other three get 0.
        if (baseStageInfo.AvdatModalityType is Stimuli.AvdatSingleModalityType single)
        {
            AvdatStimulusType type = ToStimulusType(single.StimulusType);

            ref var auditoryUncuedLogData = ref summaryLogData[SummaryLogDataIndex(AvdatStimulusType.Auditory, false)];
            auditoryUncuedLogData.Init(!single.IsCued && (type == AvdatStimulusType.Auditory) ? single.TrialsPerLength : 0);

            ref var auditoryCuedLogData = ref summaryLogData[SummaryLogDataIndex(AvdatStimulusType.Auditory, true)];
            auditoryCuedLogData.Init(single.IsCued && (type == AvdatStimulusType.Auditory) ? single.TrialsPerLength : 0);

            ref var visualUncuedLogData = ref summaryLogData[SummaryLogDataIndex(AvdatStimulusType.Visual, false)];
            visualUncuedLogData.Init(!single.IsCued && type == AvdatStimulusType.Visual ? single.TrialsPerLength : 0);

            ref var visualCuedLogData = ref summaryLogData[SummaryLogDataIndex(AvdatStimulusType.Visual, true)];
            visualCuedLogData.Init(single.IsCued && type == AvdatStimulusType.Visual ? single.TrialsPerLength : 0);
        }
        else if (baseStageInfo.AvdatModalityType is Stimuli.AvdatDualModalityType dual)
        {
            summaryLogData[SummaryLogDataIndex(AvdatStimulusType.Auditory, false)].Init(dual.AuditoryUncuedTrialsPerLength);
            summaryLogData[SummaryLogDataIndex(AvdatStimulusType.Auditory, true)].Init(dual.AuditoryCuedTrialsPerLength);
            summaryLogData[SummaryLogDataIndex(AvdatStimulusType.Visual, false)].Init(dual.VisualUncuedTrialsPerLength);
            summaryLogData[SummaryLogDataIndex(AvdatStimulusType.Visual, true)].Init(dual.VisualCuedTrialsPerLength);
        }

        keypressData.Clear();

        showingIndex = 0;
        // showingIndex 0 makes SetState stamp sequenceStartTime and show the cue first.
        SetState(AvdatState.ShowingSequence);
    }

    AvdatStimulusType ToStimulusType(string type)
    {
        // Any string other than "Auditory", including null, maps to Visual.
        return (type == "Auditory" ? AvdatStimulusType.Auditory : AvdatStimulusType.Visual);
    }

    /// <summary>
    /// Builds a new trial order for the current length and resets the per-length counters.
    /// </summary>
    void InitTrialOrder()
    {
        numCorrectTrials = numIncorrectTrials = 0;

        trialOrderIndex = -1;

        int numUncuedAuditoryTrials = 0;
        int numCuedAuditoryTrials = 0;
        int numUncuedVisualTrials = 0;
        int numCuedVisualTrials = 0;
        if (baseStageInfo.AvdatModalityType is Stimuli.AvdatSingleModalityType single)
        {
            AvdatStimulusType type = ToStimulusType(single.StimulusType);
            bool cued = single.IsCued;
            int trialsPerLength = single.TrialsPerLength;

            numUncuedAuditoryTrials = !cued && (type == AvdatStimulusType.Auditory) ? trialsPerLength : 0;
            numCuedAuditoryTrials = cued && (type == AvdatStimulusType.Auditory) ? trialsPerLength : 0;
            numUncuedVisualTrials = !cued && type == AvdatStimulusType.Visual ? trialsPerLength : 0;
            numCuedVisualTrials = cued && type == AvdatStimulusType.Visual ? trialsPerLength : 0;
        }
        else if (baseStageInfo.AvdatModalityType is Stimuli.AvdatDualModalityType dual)
        {
            numUncuedAuditoryTrials = dual.AuditoryUncuedTrialsPerLength;
            numCuedAuditoryTrials = dual.AuditoryCuedTrialsPerLength;
            numUncuedVisualTrials = dual.VisualUncuedTrialsPerLength;
            numCuedVisualTrials = dual.VisualCuedTrialsPerLength;
        }
        else
        {
            // All four counts stay 0 in this case.
            Debug.LogError("Unknown AvdatModalityType: " + baseStageInfo.AvdatModalityType.GetType().Name);
        }

        trialOrder = new AvdatSequenceGenerator(
            numUncuedAuditoryTrials,
            numCuedAuditoryTrials,
            numUncuedVisualTrials,
            numCuedVisualTrials).GenerateTrials();
    }

    /// <summary>
    /// Produces trial orders over the four kinds in trialTypes; element type i stands for
    /// trialTypes[i], matching the order of counts passed to the base class.
    /// </summary>
    class AvdatSequenceGenerator : ElementTypeSequenceGenerator
    {
        private static readonly Trial[] trialTypes = new Trial[]
        {
            new Trial(AvdatStimulusType.Auditory, false),
            new Trial(AvdatStimulusType.Auditory, true),

            new Trial(AvdatStimulusType.Visual, false),
            new Trial(AvdatStimulusType.Visual, true),
        };

        private readonly int totalTrials;

        private readonly bool enforceStimulusTypeCondition;
        private readonly bool enforceExactTypeCondition;

        /// <summary>
        /// Longest allowed run of one stimulus type and of one exact kind; InitializeAttempt
        /// relaxes them.
        /// </summary>
        private int maxSuccessiveStimulusType = 3;
        private int maxSuccessiveExactType = 2;

        public AvdatSequenceGenerator(int numUncuedAuditoryTrials, int numCuedAuditoryTrials, int numUncuedVisualTrials, int numCuedVisualTrials) :
            base(new int[] { numUncuedAuditoryTrials, numCuedAuditoryTrials, numUncuedVisualTrials, numCuedVisualTrials })
        {
            int totalAuditoryTrials = numUncuedAuditoryTrials + numCuedAuditoryTrials;
            int totalVisualTrials = numUncuedVisualTrials + numCuedVisualTrials;
            totalTrials = totalAuditoryTrials + totalVisualTrials;

            // With only one stimulus type present, every candidate would match the last few
            // trials, so the run check could never pass; it is enabled only when both types occur.
            enforceStimulusTypeCondition = totalAuditoryTrials > 0 && totalVisualTrials > 0;

            int numDifferentTrialTypes = (numUncuedAuditoryTrials > 0 ? 1 : 0) + (numCuedAuditoryTrials > 0 ? 1 : 0) + (numUncuedVisualTrials > 0 ? 1 : 0) + (numCuedVisualTrials > 0 ? 1 : 0);
            // The same reasoning applies to exact kinds: the check is enabled only when more than
            // one of the four kinds has trials.
            enforceExactTypeCondition = numDifferentTrialTypes > 1;
        }

        public List<Trial> GenerateTrials()
        {
            return GenerateFullList()?.Select(i => trialTypes[i])?.ToList() ?? new List<Trial>();
        }

        /// <summary>
        /// Attempts below 4 loosen the limits by the attempt number, e.g. attempt 2 allows 5
        /// same-type and 4 identical trials in a row. Attempt 4 sets them to totalTrials, which no
        /// run can exceed. Later attempts return false.
        /// </summary>
        protected override bool InitializeAttempt(int attemptNumber)
        {
            if (attemptNumber < 4)
            {
                maxSuccessiveStimulusType = 3 + attemptNumber;
                maxSuccessiveExactType = 2 + attemptNumber;
            }
            else if (attemptNumber == 4)
            {
                maxSuccessiveStimulusType = totalTrials;
                maxSuccessiveExactType = totalTrials;
            }
            else
            {
                return false;
            }

            base.InitializeAttempt(attemptNumber);
            return true;
        }

        /// <summary>
        /// Rejects a candidate that would extend a run past a limit, e.g. with limit 3 and the last
        /// three trials all Visual, cued or not, another Visual is refused.
        /// </summary>
        protected override bool TestElement(int elementType)
        {
            var trial = trialTypes[elementType];

            int currentSequenceCount = CurrentSequence.Count;

            // The check needs at least maxSuccessiveStimulusType earlier trials, so it cannot
            // index before the start of the list.
            if (enforceStimulusTypeCondition && currentSequenceCount >= maxSuccessiveStimulusType)
            {
                // Test if the stimulus types violate the same stimulus type restriction
                bool typeViolation = true;
                for (int i = 1; i <= maxSuccessiveStimulusType; i++)
                {
                    if (trialTypes[CurrentSequence[currentSequenceCount - i]].stimulusType != trial.stimulusType)
                    {
                        typeViolation = false;
                        break;
                    }
                }
                if (typeViolation)
                {
                    return false;
                }
            }

            if (enforceExactTypeCondition && currentSequenceCount >= maxSuccessiveExactType)
            {
                // Test if the stimulus types violate the exact match restriction
                bool exactViolation = true;
                for (int i = 1; i <= maxSuccessiveExactType; i++)
                {
                    if (trialTypes[CurrentSequence[currentSequenceCount - i]] != trial)
                    {
                        exactViolation = false;
                        break;
                    }
                }
                if (exactViolation)
                {
                    return false;
                }
            }

            return true;
        }
    }
    enum AvdatStimulusType
    {
        Auditory,
        Visual,

        MAX
    }
    /// <summary>
    /// Value pair of stimulus type and cue; TestElement compares trials with == on both fields.
    /// </summary>
    struct Trial
    {
        public readonly AvdatStimulusType stimulusType;
        public readonly bool isCued;

        public Trial(AvdatStimulusType stimulusType, bool isCued)
        {
            this.stimulusType = stimulusType;
            this.isCued = isCued;
        }
        public override bool Equals(object obj)
        {
            if (obj is Trial trial)
            {
                return stimulusType == trial.stimulusType && isCued == trial.isCued;
            }
            else
            {
                return false;
            }
        }
        public override int GetHashCode()
        {
            int hashCode = -1021727475;
            hashCode = hashCode * -1521134295 + stimulusType.GetHashCode();
            hashCode = hashCode * -1521134295 + isCued.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(Trial left, Trial right)
        {
            return left.stimulusType == right.stimulusType && left.isCued == right.isCued;
        }
        public static bool operator !=(Trial left, Trial right)
        {
            return !(left == right);
        }
    }
    /// <summary>
    /// Advances to the next trial and draws sequenceLength indices from a bag over all button
    /// indices for each modality that trial uses.
    /// </summary>
    void GenerateNewSequence()
    {
        trialNumber++;
        trialOrderIndex++;

        // Nullable Value throws when CurrentTrial is null, so callers must make sure a trial
        // remains in the order.
        var trial = CurrentTrial.Value;

        numberSequence.Clear();
        if (modality == AvdatModality.Dual || trial.stimulusType == AvdatStimulusType.Auditory)
        {
            DepletableBag<int> numberBag = new DepletableBag<int>(Enumerable.Range(0, numberButtons.Length), false);
            for (int i = 0; i < sequenceLength; ++i)
            {
                numberSequence.Add(numberBag.PopNext());
            }
        }

        letterSequence.Clear();
        if (modality == AvdatModality.Dual || trial.stimulusType == AvdatStimulusType.Visual)
        {
            DepletableBag<int> letterBag = new DepletableBag<int>(Enumerable.Range(0, letterButtons.Length), false);
            for (int i = 0; i < sequenceLength; ++i)
            {
                letterSequence.Add(letterBag.PopNext());
            }
        }
    }

    /// <summary>
    /// The state field is written last, so Update sees the new state only after its UI and
    /// timestamps are set.
    /// </summary>
    void SetState(AvdatState state)
    {
        HideAllUI();
        switch (state)
        {
            case AvdatState.ShowingSequence:
                if (showingIndex == 0)
                {
                    sequenceStartTime = Epoch.Time; // MUST BE PRIOR to ShowSequence()
                }
                ShowSequence();
                break;
            case AvdatState.BlankBetweenSequence:
                blankStartTime = Epoch.Time;
                break;
            case AvdatState.InputSequence:
                SetButtonVisibility(true);
                inputText.gameObject.SetActive(true);
                inputText.text = "";
                submitButton.interactable = false;
                deleteButton.interactable = false;
                inputPresentTime = Epoch.Time;
                var trial = CurrentTrial.Value;
                SetCueTexture(trial.stimulusType == AvdatStimulusType.Visual ? eyeTexture : earTexture);
                typeCueImage.gameObject.SetActive(true);
                break;
            case AvdatState.BlankAfterInput:
                blankStartTime = Epoch.Time;
                break;
        }

        this.state = state;
    }

    /// <summary>
    /// Slot 0 shows the eye or ear cue for cued trials and "?" otherwise; later slots show the
    /// letter, or "X" when there are no letters, and play the digit when there are digits, so dual
    /// trials present both together.
    /// </summary>
    void ShowSequence()
    {
        Trial trial = CurrentTrial.Value;
        if (showingIndex == 0)
        {
            if (trial.isCued)
            {
                SetCueTexture(trial.stimulusType == AvdatStimulusType.Visual ? eyeTexture : earTexture);
                typeCueImage.gameObject.SetActive(true);
                displayText.gameObject.SetActive(false);
            }
            else
            {
                displayText.text = "?";
                typeCueImage.gameObject.SetActive(false);
                displayText.gameObject.SetActive(true);
            }
        }
        else
        {
            typeCueImage.gameObject.SetActive(false);

            // First item is a "?"-esque blank stimulus
            int index = showingIndex - 1;
            if (index < letterSequence.Count)
            {
                displayText.text = letters[letterSequence[index]].ToString();
            }
            else
            {
                displayText.text = "X";
            }
            displayText.gameObject.SetActive(true);

            if (index < numberSequence.Count)
            {
                var stream = numberStreams[numberSequence[index]];
                stream.Reset();
                clipPlayer.PlayStream(stream);
            }
        }
        // Update times the current slot from this stamp.
        lastShowTime = Epoch.Time;
    }
    /// <summary>
    /// Slot 0 is always offered, per-kind slots only in dual mode, and AddResult skips any slot
    /// with no scored trials.
    /// </summary>
    void FinishTask()
    {
        JsonObject resultsObj = new JsonObject();
        void AddResult(string key, int index)
        {
            if ((summaryLogData[index].hits + summaryLogData[index].misses) > 0)
            {
                resultsObj[key] = summaryLogData[index].Serialize(baseStageInfo);
            }
        }
        AddResult("Total", 0);
        if (modality != AvdatModality.Single)
        {
            AddResult("AuditoryUncued", SummaryLogDataIndex(AvdatStimulusType.Auditory, false));
            AddResult("AuditoryCued", SummaryLogDataIndex(AvdatStimulusType.Auditory, true));
            AddResult("VisualUncued", SummaryLogDataIndex(AvdatStimulusType.Visual, false));
            AddResult("VisualCued", SummaryLogDataIndex(AvdatStimulusType.Visual, true));
        }
        // The event log filename is read before the log is closed and cleared below.
        LogManager.LogAvdatTask(startTime, baseStageInfo.Serialize(), eventLog?.JsonFilename ?? "", resultsObj);

        if (eventLog != null)
        {
            eventLog.LogEnd();
            eventLog.CloseFile();
            eventLog = null;
        }

        // Clearing finished here, together with quitting below, stops Update from calling
        // FinishTask again.
        finished = false;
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

    public override void FocusAcquired()
    {
        // nop
    }
    /// <summary>
    /// Stops any sound still playing from this panel and the shared continuous noise player when
    /// the panel loses focus.
    /// </summary>
    public override void FocusLost()
    {
        clipPlayer.Clear();
        Stimuli.PreBuiltNoise.ContinuousClipPlayer.Clear();
    }

    enum AvdatModality
    {
        Single,
        Dual,

        MAX
    }

    /// <summary>
    /// Init has no case in Update, so nothing advances until BeginTask switches to ShowingSequence.
    /// </summary>
    enum AvdatState
    {
        Init,
        ShowingSequence,
        BlankBetweenSequence,
        InputSequence,
        BlankAfterInput
    }
}
