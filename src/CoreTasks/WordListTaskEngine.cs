/*
 * Runs one stage of a word-list battery at a time inside a portrait-capable panel, covering word
 * display, spoken recall, yes/no recognition, audio prompts, word-pair training and recall,
 * picture naming and multiple choice. BeginTask stores the stage descriptor and configuration, and
 * PortraitAcquired then calls the matching Start method. Each frame, Update calls the matching
 * Update method until some path sets finishTask. Microphone audio is read on the main thread and
 * handed to a chain of background tasks that write an Ogg file, and finishing waits until that
 * chain has completed. FinishTask then logs the stage's results, uploads any recordings, saves
 * player data and tells BatteryManager to advance or abort. Most fields belong to one stage kind
 * and are reset by that stage's Start method, so only the current stage's group holds meaningful
 * values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ACT;
using ACT.Utility;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Audio.Synthesis;
using RALNOFEN.IO;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;
using RALNOFEN.UI;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using RALNOFEN.Web;
using LightJson;
using LightJson.Serialization;
using Study;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using ACT.WordList;

/// <summary>
/// The runtime type of baseStageInfo selects the Start method, the Update method and the logging
/// branch. Each stage kind has its own group of fields further down, and the stage's Start method
/// reinitialises that group.
/// </summary>
public class WordListTaskEngine : PortraitModePanel
{
    [Header("Engine References")]
    [SerializeField] private RALNOFENClipPlayer clipPlayer;

    /// <summary>
    /// These two values go into the Bouncer constructor in Awake. Floats are passed by value, so
    /// changing them in the inspector after Awake does not affect the arrow that already exists.
    /// </summary>
    [Header("Instructions")]
    [SerializeField] private float arrowBounceLength = 75f;
    [SerializeField] private float arrowBounceSpeed = 2f;

    [Header("Task Elements")]
    [SerializeField] private RectTransform paperBackground;
    [SerializeField] private Text titleText;
    [SerializeField] private Text instructionsText;
    [SerializeField] private Text wordText;
    [SerializeField] private Text wordCenterText;
    [SerializeField] private Text recordStatusText;
    [SerializeField] private Text timesUpText;
    [SerializeField] private Button continueButton;
    [SerializeField] private Button yesButton;
    [SerializeField] private Button noButton;
    [SerializeField] private Button quitButton;
    [SerializeField] private Button skipButton;
    [SerializeField] private RawImage stimulusImage;
    [SerializeField] private Image recordingDotImage;
    /// <summary>
    /// Choice i of a multiple-choice item is written to answerButtons[i]. The array therefore needs
    /// at least as many entries as the longest "choices" array in the downloaded list.
    /// </summary>
    [SerializeField] private Button[] answerButtons;

    /// <summary>
    /// Instantiated once in Awake. AttachArrowGameObject then re-parents that single instance onto
    /// whichever button the participant should tap.
    /// </summary>
    [Header("Prefabs")]
    [SerializeField] private GameObject arrowPrefab;

    /// <summary>
    /// The same rate is passed to Microphone.Start and to the OggCompressor, so the encoder is
    /// configured for the rate at which samples are captured.
    /// </summary>
    const int microphoneFreq = 44100;
    GameObject arrowGameObject;
    /// <summary>
    /// Animated every frame from Update, whether or not the arrow is currently active.
    /// </summary>
    Bouncer arrowBouncer;

    /// <summary>
    /// Set by BeginTask and cleared only after PortraitAcquired has run the stage's Start method.
    /// While it is set, Update skips the per-stage update, so no Update method runs against state
    /// its Start method has not yet initialised.
    /// </summary>
    bool starting = true;
    /// <summary>
    /// Supplied by BeginTask. Among the stages, only multiple choice uses it, to fetch the JSON
    /// that holds its questions.
    /// </summary>
    DownloadCache downloadCache;

    /// <summary>
    /// Each display attribute pairs a configuration key with an editor label and a default value.
    /// The resulting options object is read through BatteryManager.GetConfiguration in
    /// ApplyConfiguration and in WantPortrait.
    /// </summary>
    [PropertyChoiceTitle("Word List Options", "WordListOptions")]
    [StringFieldDisplay         (nameof(WordListTaskEngine.ConfigurationOptions.ContinueButtonText),    "Continue Button Text",         "Continue")]
    [StringFieldDisplay         (nameof(WordListTaskEngine.ConfigurationOptions.TapArrowText),          "Tap Arrow Text",               "TAP")]
    [StringFieldDisplay         (nameof(WordListTaskEngine.ConfigurationOptions.NextWordButtonText),    "Next Word Button Text",        "Next Word")]
    [StringFieldDisplay         (nameof(WordListTaskEngine.ConfigurationOptions.YesButtonText),         "Yes Button Text",              "YES")]
    [StringFieldDisplay         (nameof(WordListTaskEngine.ConfigurationOptions.NoButtonText),          "No Button Text",               "NO")]
    [StringFieldDisplay         ("SayTheWordsText",                                                    "Say the Words Text",           "Say the Words")]
    [StringFieldDisplay         (nameof(WordListTaskEngine.ConfigurationOptions.TimesUpText),           "Time's Up Text",               "Time's up")]
    [StringFieldDisplay         (nameof(WordListTaskEngine.ConfigurationOptions.InstructionsTitleText), "Instructions Title Text",      "Instructions")]
    [StringFieldDisplay         (nameof(WordListTaskEngine.ConfigurationOptions.ShowWordsTitleText),    "Show Words Title Text",        "Word List")]
    [StringFieldDisplay         (nameof(WordListTaskEngine.ConfigurationOptions.RecognitionTitleText),  "Recognition Title Text",       "Word List Recognition")]
    [BoolDisplay                (nameof(WordListTaskEngine.ConfigurationOptions.Landscape),             "Landscape Orientation",        false)]
    public class ConfigurationOptions : CommonPropertyGroup, Stimuli.IBatteryStageConfiguration
    {
        // Fixed name returned for the stage through the Stimuli.IBatteryStageConfiguration
        // interface.
        public string BatteryStageName => "ACT: Word List";

        [DisplayInputField(nameof(ContinueButtonText))]     public string ContinueButtonText { get; set; }
        [DisplayInputField(nameof(TapArrowText))]           public string TapArrowText { get; set; }
        [DisplayInputField(nameof(NextWordButtonText))]     public string NextWordButtonText { get; set; }
        [DisplayInputField(nameof(YesButtonText))]          public string YesButtonText { get; set; }
        [DisplayInputField(nameof(NoButtonText))]           public string NoButtonText { get; set; }
        [DisplayInputField(nameof(TimesUpText))]            public string TimesUpText { get; set; }
        [DisplayInputField(nameof(InstructionsTitleText))]  public string InstructionsTitleText { get; set; }
        [DisplayInputField(nameof(ShowWordsTitleText))]     public string ShowWordsTitleText { get; set; }
        [DisplayInputField(nameof(RecognitionTitleText))]   public string RecognitionTitleText { get; set; }
        [DisplayInputField(nameof(Landscape))]              public bool Landscape { get; set; }
    }

    /// <summary>
    /// Re-read by ApplyConfiguration on every BeginTask, so button labels and titles follow
    /// whatever the current battery configuration holds.
    /// </summary>
    ConfigurationOptions configurationOptions;
    #pragma warning disable CS0618
    /// <summary>
    /// Descriptor of the running stage. ResetTask sets it to null after FinishTask, so Update's
    /// type switch matches no case until the next BeginTask.
    /// </summary>
    WordListBaseStageInfo baseStageInfo;
    #pragma warning restore CS0618
    /// <summary>
    /// Epoch time at BeginTask. The instructions timeout is measured from it, and every log call
    /// receives it as the stage start.
    /// </summary>
    double taskStartTime = 0;
    /// <summary>
    /// Set by ConfirmQuit. Update turns it into finishTask on the next frame, and FinishTask then
    /// aborts the whole battery instead of advancing.
    /// </summary>
    bool quitting = false;
    /// <summary>
    /// The single completion signal shared by all stages. Stage code sets it, Update reacts to it,
    /// and FinishTask clears it as its very last step.
    /// </summary>
    bool finishTask = false;
    /// <summary>
    /// Set from the skip dialog. It is handled like quitting, but FinishTask calls AbortSubBattery
    /// rather than AbortBattery.
    /// </summary>
    bool abortSubBattery = false;

    /// <summary>
    /// Set each time StartRecording begins. Recall, playback and image naming measure their maximum
    /// recording length from this time rather than from their state timestamps.
    /// </summary>
    double startRecordingTimestamp = 0;
    /// <summary>
    /// Sample index inside the looping microphone clip up to which audio has already been copied.
    /// UpdateRecording moves it to the microphone's write position after every read.
    /// </summary>
    int recordingOffset = 0;
    /// <summary>
    /// Tail of the background chain that opens, feeds and closes the Ogg file. Null means no
    /// encoding work is outstanding. Update, the word-pair Saving state and image naming all wait
    /// for it to reach null before moving on.
    /// </summary>
    Task<RecordingState> lastCompressTask = null;
    /// <summary>
    /// Set in StartRecording and cleared in StopRecording, and nowhere else. Its being non-null is
    /// therefore the test that code throughout the class uses for "recording is in progress".
    /// </summary>
    AudioClip recordingClip = null;

    /// <summary>
    /// Describes one recording. Multi-recording stages store a copy in a list and then replace
    /// recordedClip with an empty value. Because of that, FinishTask's
    /// UploadRecording(recordedClip) finds no path and returns, and those clips are uploaded only
    /// from their lists.
    /// </summary>
    struct RecordedClipInfo
    {
        public double startTime;
        /// <summary>
        /// Updated each time UpdateRecording pulls new samples. It therefore holds the time of the
        /// last pull, not the moment the microphone was stopped.
        /// </summary>
        public double endTime;
        public string clipName;
        /// <summary>
        /// Absolute path of the Ogg file. Serialized leaves it out, but UploadRecording needs it to
        /// locate the file.
        /// </summary>
        public string filePath;

        /// <summary>
        /// RecordingLength is endTime minus startTime in Epoch units. For example, a start of 5000
        /// and an end of 65000 gives 60000.
        /// </summary>
        public JsonObject Serialized => new JsonObject
        {
            ["RecordingStart"] = startTime,
            ["RecordingEnd"] = endTime,
            ["RecordingLength"] = endTime - startTime,
            ["RecordingFilename"] = clipName,
        };
    }

    /// <summary>
    /// One yes/no response in the recognition stage. displayTime is when the word became visible
    /// and answerTime is when the button was pressed; both are absolute Epoch times.
    /// </summary>
    struct RecognitionWordResult
    {
        public readonly string word;
        public readonly double displayTime;
        public readonly double answerTime;
        public readonly bool isCorrect;
        public readonly bool isYes;

        public RecognitionWordResult(string word, double displayTime, double answerTime, bool isCorrect, bool isYes)
        {
            this.word = word;
            this.displayTime = displayTime;
            this.answerTime = answerTime;
            this.isCorrect = isCorrect;
            this.isYes = isYes;
        }
    }

    RecordedClipInfo recordedClip;

    /// <summary>
    /// Owns the file stream and encoder for one recording. It is created by the first task in the
    /// compression chain and passed from each continuation to the next, so only background steps
    /// ever touch it.
    /// </summary>
    class RecordingState : IDisposable
    {
        public RecordingState(FileStream fileStream, OggCompressor oggCompressor)
        {
            FileStream = fileStream;
            OggCompressor = oggCompressor;
        }

        /// <summary>
        /// Disposes the encoder before the stream it writes into. Both properties are then set to
        /// null, so a repeated call does nothing.
        /// </summary>
        public void Dispose()
        {
            OggCompressor?.Dispose();
            OggCompressor = null;

            FileStream?.Dispose();
            FileStream = null;
        }

        public FileStream FileStream { get; private set; }
        public OggCompressor OggCompressor { get; private set; }
    }

    /// <summary>
    /// Declared as a class rather than a struct so that LogHideWord and SerializeShowWordLog can
    /// set endTime on the entry already stored in the list. An endTime of 0 marks a word that is
    /// still on screen.
    /// </summary>
    private class ShowWordsLogEntry
    {
        public string word;
        public double startTime;
        public double endTime;
    }

    /// <summary>
    /// Init exists only before the first word is shown. Done means the enumerator is exhausted, so
    /// the next press of continue ends the stage.
    /// </summary>
    enum ShowWordsState { Init, ShowingWord, Blank, ShowingNextButton, Done };
    ShowWordsState showWordsState = ShowWordsState.Init;
    /// <summary>
    /// Time the current show-words state began. UpdateShowingWords compares the elapsed time with
    /// wordShowTime or wordBlankTime without any scaling.
    /// </summary>
    double showWordsStateTimstamp = 0f;
    double wordShowTime = 0;
    double wordBlankTime = 0;
    List<ShowWordsLogEntry> showWordsLogList;
    /// <summary>
    /// Shared by the show-words and recognition stages. Each stage's Start method replaces it with
    /// a new enumerator.
    /// </summary>
    IEnumerator<string> taskWordsEnumerator;

    enum RecallState { Init, Recording, RecordingWithContinueButton, Done };
    RecallState recallState = RecallState.Init;
    /// <summary>
    /// Time of the last recall state change. UpdateRecall measures the delay before showing the
    /// done button from this value.
    /// </summary>
    double recallStateTimstamp = 0f;

    /// <summary>
    /// Label colours captured in Awake. UpdateRecognition restores them after ContinueRecognition
    /// has greyed the buttons out.
    /// </summary>
    Color yesButtonTextColor;
    Color noButtonTextColor;

    /// <summary>
    /// Nonzero while the recognition buttons are locked after an answer. UpdateRecognition clears
    /// it when the lockout ends, and that reset is what stops the unlock from repeating every
    /// frame.
    /// </summary>
    double lastButtonPressTime = 0f;
    /// <summary>
    /// Moment the current recognition word became visible. Reaction times are measured from this
    /// value.
    /// </summary>
    double lastWordDisplayTime = 0f;
    string lastWord = "";
    /// <summary>
    /// Accumulates recognition answers. Each answer adds its reaction time to four accumulators:
    /// all answers, correct or incorrect, yes or no, and the matching correct/incorrect yes/no
    /// pair.
    /// </summary>
    class RecognitionStats
    {
        /// <summary>
        /// Stays 0 until the first answer arrives. RecordAnswer uses that 0 as the sign that no
        /// answer has been recorded yet.
        /// </summary>
        public double FirstAnswerTime { get; private set; } = 0;
        public double LastAnswerTime { get; private set; } = 0;

        public List<RecognitionWordResult> WordResults { get; } = new List<RecognitionWordResult>();
        public StatsAccumulator TimeBeforeAnswerStats { get; private set; } = new StatsAccumulator();
        public StatsAccumulator TimeCorrectAnswerStats { get; private set; } = new StatsAccumulator();
        public StatsAccumulator TimeIncorrectAnswerStats { get; private set; } = new StatsAccumulator();
        public StatsAccumulator TimeBeforeYesAnswerStats { get; private set; } = new StatsAccumulator();
        public StatsAccumulator TimeBeforeNoAnswerStats { get; private set; } = new StatsAccumulator();
        public StatsAccumulator TimeBeforeCorrectYesAnswerStats { get; private set; } = new StatsAccumulator();
        public StatsAccumulator TimeBeforeCorrectNoAnswerStats { get; private set; } = new StatsAccumulator();
        public StatsAccumulator TimeBeforeIncorrectYesAnswerStats { get; private set; } = new StatsAccumulator();
        public StatsAccumulator TimeBeforeIncorrectNoAnswerStats { get; private set; } = new StatsAccumulator();

        /// <summary>
        /// Each count comes from an accumulator's Count. NumAnswers therefore equals the number of
        /// RecordAnswer calls, and NumCorrectAnswers plus NumIncorrectAnswers adds up to the same
        /// number.
        /// </summary>
        public JsonObject Serialized => new JsonObject
        {
            ["NumAnswers"]                      = TimeBeforeAnswerStats.Count,
            ["NumCorrectAnswers"]               = TimeCorrectAnswerStats.Count,
            ["NumIncorrectAnswers"]             = TimeIncorrectAnswerStats.Count,
            ["NumYesAnswers"]                   = TimeBeforeYesAnswerStats.Count,
            ["NumNoAnswers"]                    = TimeBeforeNoAnswerStats.Count,
            ["NumCorrectYesAnswers"]            = TimeBeforeCorrectYesAnswerStats.Count,
            ["NumCorrectNoAnswers"]             = TimeBeforeCorrectNoAnswerStats.Count,
            ["NumIncorrectYesAnswers"]          = TimeBeforeIncorrectYesAnswerStats.Count,
            ["NumIncorrectNoAnswers"]           = TimeBeforeIncorrectNoAnswerStats.Count,
            
            ["TimeBeforeAnswerAvg"]             = TimeBeforeAnswerStats.Mean,
            ["TimeBeforeAnswerStdDev"]          = TimeBeforeAnswerStats.StdDev,
            ["TimeBeforeCorrectAnswerAvg"]      = TimeCorrectAnswerStats.Mean,
            ["TimeBeforeCorrectAnswerStdDev"]   = TimeCorrectAnswerStats.StdDev,
            ["TimeBeforeIncorrectAnswerAvg"]    = TimeIncorrectAnswerStats.Mean,
            ["TimeBeforeIncorrectAnswerStdDev"] = TimeIncorrectAnswerStats.StdDev,
            ["TimeBeforeYesAnswerAvg"]          = TimeBeforeYesAnswerStats.Mean,
            ["TimeBeforeYesAnswerStdDev"]       = TimeBeforeYesAnswerStats.StdDev,
            ["TimeBeforeNoAnswerAvg"]           = TimeBeforeNoAnswerStats.Mean,
            ["TimeBeforeNoAnswerStdDev"]        = TimeBeforeNoAnswerStats.StdDev,
            ["TimeBeforeCorrectYesAnswerAvg"]   = TimeBeforeCorrectYesAnswerStats.Mean,
            ["TimeBeforeCorrectYesAnswerStdDev"]= TimeBeforeCorrectYesAnswerStats.StdDev,
            ["TimeBeforeCorrectNoAnswerAvg"]    = TimeBeforeCorrectNoAnswerStats.Mean,
            ["TimeBeforeCorrectNoAnswerStdDev"] = TimeBeforeCorrectNoAnswerStats.StdDev,
            ["TimeBeforeIncorrectYesAnswerAvg"] = TimeBeforeIncorrectYesAnswerStats.Mean,
            ["TimeBeforeIncorrectYesAnswerStdDev"] = TimeBeforeIncorrectYesAnswerStats.StdDev,
            ["TimeBeforeIncorrectNoAnswerAvg"]  = TimeBeforeIncorrectNoAnswerStats.Mean,
            ["TimeBeforeIncorrectNoAnswerStdDev"] = TimeBeforeIncorrectNoAnswerStats.StdDev,
            
            ["WordResults"]                     = WordResultsSerialized,
        };

        /// <summary>
        /// Builds one object per answer, in the order the answers were given, with the word's
        /// absolute display and answer times.
        /// </summary>
        public JsonArray WordResultsSerialized
        {
            get
            {
                var results = new JsonArray();
                foreach (var wordResult in WordResults)
                {
                    results.Add(new JsonObject
                    {
                        ["Word"]        = wordResult.word,
                        ["DisplayTime"] = wordResult.displayTime,
                        ["AnswerTime"]  = wordResult.answerTime,
                        ["IsCorrect"]   = wordResult.isCorrect,
                        ["IsYes"]       = wordResult.isYes,
                    });
                }
                return results;
            }
        }

        /// <summary>
        /// Stamps the answer with the current time and updates the per-word list and the
        /// accumulators. Example: a word shown at 10000 and answered with a correct yes at 11200
        /// gives 1200. That value goes into TimeBeforeAnswerStats, TimeCorrectAnswerStats,
        /// TimeBeforeCorrectYesAnswerStats and TimeBeforeYesAnswerStats.
        /// </summary>
        public void RecordAnswer(string word, double lastWordDisplayTime, bool isCorrect, bool isYes)
        {
            // The answer time is taken here rather than passed in, so it reflects the moment this
            // method is called.
            double answerTime = Epoch.Time;
            WordResults.Add(new RecognitionWordResult(word, lastWordDisplayTime, answerTime, isCorrect, isYes));

            if (FirstAnswerTime == 0)
                FirstAnswerTime = answerTime;
            LastAnswerTime = answerTime;

            double timeBeforeAnswer = answerTime - lastWordDisplayTime;
            TimeBeforeAnswerStats.Append(timeBeforeAnswer);

            if (isCorrect)
            {
                TimeCorrectAnswerStats.Append(timeBeforeAnswer);
                if (isYes)
                    TimeBeforeCorrectYesAnswerStats.Append(timeBeforeAnswer);
                else
                    TimeBeforeCorrectNoAnswerStats.Append(timeBeforeAnswer);
            }
            else
            {
                TimeIncorrectAnswerStats.Append(timeBeforeAnswer);
                if (isYes)
                    TimeBeforeIncorrectYesAnswerStats.Append(timeBeforeAnswer);
                else
                    TimeBeforeIncorrectNoAnswerStats.Append(timeBeforeAnswer);
            }

            if (isYes)
                TimeBeforeYesAnswerStats.Append(timeBeforeAnswer);
            else
                TimeBeforeNoAnswerStats.Append(timeBeforeAnswer);
        }
    }

    RecognitionStats recognitionStats;
    /// <summary>
    /// Set by StartRecognition. It decides whether IsCorrectRecognitionWord scores against the
    /// stage's own word entries or asks WordListPicker.
    /// </summary>
    bool recognitionUsesCustomWordList = false;

    /// <summary>
    /// PlayingClip waits for the prompt audio to finish. The two Recording states mirror the recall
    /// stage, and Done stops the microphone.
    /// </summary>
    enum PlaybackState { Init, PlayingClip, Recording, RecordingWithContinueButton, Done };
    PlaybackState playbackState = PlaybackState.Init;
    double playbackStateTimestamp = 0f;

    /// <summary>
    /// Init and WaitingBetweenWords are handled the same way: both wait TimeBetweenPairsMS after
    /// wordPairTrainingLastWordTime before the next pair is played.
    /// </summary>
    enum WordPairTrainingState { Init, PlayingWords, WaitingBetweenWords, Done };
    WordPairTrainingState wordPairTrainingState = WordPairTrainingState.Init;
    /// <summary>
    /// Yields pairs of (first word, second word) stream infos. PlayNextWordPair sets it to null
    /// once it is exhausted.
    /// </summary>
    IEnumerator<(ACTLibrary.RALNOFENStreamInfo, ACTLibrary.RALNOFENStreamInfo)> wordPairTrainingEnum = null;
    double wordPairTrainingLastWordTime = 0;
    JsonArray wordPairTrainingLogArray = null;

    /// <summary>
    /// Cycles PlayingWord, Recording, Saving and back to PlayingWord until the cue words run out,
    /// then moves to Done.
    /// </summary>
    enum WordPairRecallState { Init, PlayingWord, Recording, Saving, Done };
    WordPairRecallState wordPairRecallState = WordPairRecallState.Init;
    double wordPairRecallStateTimestamp = 0f;
    IEnumerator<(ACTLibrary.RALNOFENStreamInfo, string)> wordPairRecallEnum = null;
    /// <summary>
    /// One stored clip per cue word. FinishTask uploads every clip in this list.
    /// </summary>
    List<RecordedClipInfo> wordPairRecallRecordings = null;
    JsonArray wordPairRecallLogArray = null;

    List<RecordedClipInfo> bostonNamingRecordings = null;
    IEnumerator<Texture2D> bostonNamingEnumerator = null;
    /// <summary>
    /// One-ahead flag. It says whether bostonNamingEnumerator.Current still holds an image that has
    /// not been shown yet.
    /// </summary>
    bool bostonNamingHasNext = true;
    JsonArray bostonNamingLogArray = null;

    /// <summary>
    /// Text colour captured from the answer buttons in Awake. MultipleChoiceApplyAnswers reapplies
    /// it to each label it fills.
    /// </summary>
    Color answerButtonColor;
    /// <summary>
    /// Stays null until the download callback succeeds. UpdateMultipleChoice does nothing while it
    /// is null.
    /// </summary>
    JsonArray multipleChoiceData = null;
    bool multipleChoiceStarted = false;
    int multipleChoiceIndex = 0;
    string multipleChoiceQuestion = string.Empty;
    string multipleChoiceCorrectAnswer = string.Empty;
    string multipleChoiceSelectedAnswer = string.Empty;
    readonly List<MultipleChoiceAnswer> multipleChoiceAnswers = new();
    /// <summary>
    /// Time the current prompt appeared. Every logged multiple-choice answer stores the time
    /// elapsed since this moment.
    /// </summary>
    double multipleChoicePresentAnswerTime;
    /// <summary>
    /// Wires all button listeners once for the panel's lifetime. After that, stages only show, hide
    /// or relabel the buttons.
    /// </summary>
    private void Awake()
    {
        continueButton.onClick.AddListener(ContinueButtonPressed);
        quitButton.onClick.AddListener(QuitButtonPressed);
        yesButton.onClick.AddListener(YesButtonPressed);
        noButton.onClick.AddListener(NoButtonPressed);
        skipButton.onClick.AddListener(SkipButtonPressed);

        foreach (var button in answerButtons)
        {
            if (button != null)
            {
                // Copies the loop variable so that each lambda passes its own button to
                // AnswerButtonPressed.
                var answerButtonLocal = button;
                button.onClick.AddListener(() => AnswerButtonPressed(answerButtonLocal));
                // Every non-null answer button overwrites this value, so the colour of the last
                // button in the array is the one that gets reused.
                answerButtonColor = button.GetComponentInChildren<Text>().color;
            }
        }

        // The arrow starts hidden. BeginTask and state changes decide where, and whether, it
        // appears.
        arrowGameObject = Instantiate(arrowPrefab);
        arrowGameObject.transform.localScale = Vector3.one;
        arrowGameObject.SetActive(false);
        arrowBouncer = new Bouncer(arrowGameObject, arrowBounceLength, arrowBounceSpeed);

        // Captured before anything greys the labels out, so these are the original colours.
        yesButtonTextColor = yesButton.GetComponentInChildren<Text>().color;
        noButtonTextColor = noButton.GetComponentInChildren<Text>().color;

        quitButton.gameObject.SetActive(false);
        skipButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs as a coroutine. It waits for the microphone permission request to resolve, then goes
    /// through the error dialog (which quits the battery) if permission is missing or no device is
    /// listed.
    /// </summary>
    private IEnumerator Start()
    {
        yield return Application.RequestUserAuthorization(UserAuthorization.Microphone);
        if (!Application.HasUserAuthorization(UserAuthorization.Microphone)
            || Microphone.devices.Length == 0)
        {
            NoMicrophoneAbort();
        }
    }

    /// <summary>
    /// Each frame: turns the quit and skip flags into finishTask, animates the arrow, runs the
    /// current stage's update once starting is clear, and finally tears down the stage when
    /// finishTask is set.
    /// </summary>
    private void Update()
    {
        if (quitting || abortSubBattery)
            finishTask = true;

        arrowBouncer.Update();

        if (!starting)
        {
            // Dispatches on the descriptor's runtime type. A null descriptor, as after ResetTask,
            // matches no case.
            switch (baseStageInfo)
            {
                #pragma warning disable CS0618
                case WordListInstructionsStageInfo instructionsStageInfo:
                    UpdateInstructions(instructionsStageInfo);
                    break;
                case WordListShowWordsStageInfo _:
                    UpdateShowingWords();
                    break;
                case WordListRecallStageInfo recallStageInfo:
                    UpdateRecall(recallStageInfo);
                    break;
                case WordListRecognitionStageInfo recognitionStageInfo:
                    UpdateRecognition(recognitionStageInfo);
                    break;
                case WordListPlayAudioStageInfo playbackStageInfo:
                    UpdatePlayback(playbackStageInfo);
                    break;
                case WordListWordPairStageInfo trainWordPairStageInfo:
                    UpdateTrainWordPair(trainWordPairStageInfo);
                    break;
                case WordListWordPairRecallStageInfo recallWordPairStageInfo:
                    UpdateRecallWordPair(recallWordPairStageInfo);
                    break;
                case WordListBostonImagesStageInfo bostonImagesStageInfo:
                    UpdateBostonNaming(bostonImagesStageInfo);
                    break;
                case WordListMultipleChoiceStageInfo multipleChoiceStageInfo:
                    UpdateMultipleChoice(multipleChoiceStageInfo);
                    break;
                    #pragma warning restore CS0618
            }
        }

        // This block repeats on every frame that finishTask stays set. HideAllUI is idempotent,
        // and StopRecording does nothing once recordingClip is null, so repeating them causes no
        // harm.
        if (finishTask)
        {
            HideAllUI();

            StopRecording();
            // Wait is called only on a chain that has already completed, so it returns at once or
            // throws the chain's fault, which is logged. An unfinished chain just leaves
            // lastCompressTask set and postpones FinishTask to a later frame.
            if (lastCompressTask != null && lastCompressTask.IsCompleted)
            {
                try
                {
                    lastCompressTask.Wait();
                }
                catch (Exception e)
                {
                    Debug.LogError($"Exception during lastCompressTask:\n{e}");
                }
                lastCompressTask = null;
            }

            // Fall through to this update loop if we were stilling waiting on the
            // oggCompressor to complete
            if (lastCompressTask == null)
            {
                FinishTask();
            }
        }
    }

    /// <summary>
    /// Entry point for each stage. It does not start the stage itself: it records the inputs,
    /// clears the UI and sets AllowPortraitAcquired. The stage's Start method runs later, from the
    /// PortraitAcquired override.
    /// </summary>
    public void BeginTask(WordListBaseStageInfo baseStageInfo, DownloadCache downloadCache)
    {
        starting = true;
        this.downloadCache = downloadCache;
        this.baseStageInfo = baseStageInfo;
        ApplyConfiguration();
        taskStartTime = Epoch.Time;
        // Clears the previous stage's clip, so FinishTask's single-recording upload and log never
        // pick up a stale file.
        recordedClip = new RecordedClipInfo();

        HideAllUI();
        // With no argument, the arrow goes on the continue button only when the stage's
        // ShowContinueArrow is true. Otherwise it is hidden.
        AttachArrowGameObject();

        AllowPortraitAcquired = true;
    }

    /// <summary>
    /// Recomputed on every read. Landscape false in the configuration means the panel wants
    /// portrait orientation.
    /// </summary>
    protected override bool WantPortrait =>
        !BatteryManager.GetConfiguration<ConfigurationOptions>().Landscape;

    /// <summary>
    /// Starts the stage that BeginTask stored, then clears starting so Update begins driving it. A
    /// Start method may already end the stage here: an empty recognition list sets finishTask, and
    /// a missing playback stream calls FinishTask directly.
    /// </summary>
    protected override void PortraitAcquired()
    {
        switch (baseStageInfo)
        {
            case WordListInstructionsStageInfo instructionsInfo:
                StartInstructions(instructionsInfo);
                break;
            case WordListShowWordsStageInfo showWordsInfo:
                StartShowingWords(showWordsInfo);
                break;
            case WordListRecallStageInfo recallInfo:
                StartRecall(recallInfo);
                break;
            case WordListRecognitionStageInfo recognitionInfo:
                StartRecognition(recognitionInfo);
                break;
            case WordListPlayAudioStageInfo playbackStageInfo:
                StartPlayback(playbackStageInfo);
                break;
            case WordListWordPairStageInfo trainWordPairStageInfo:
                StartTrainWordPair(trainWordPairStageInfo);
                break;
            case WordListWordPairRecallStageInfo recallWordPairStageInfo:
                StartRecallWordPair(recallWordPairStageInfo);
                break;
            case WordListBostonImagesStageInfo trainBostonNamingStageInfo:
                StartBostonNaming(trainBostonNamingStageInfo);
                break;
            case WordListMultipleChoiceStageInfo multipleChoiceStageInfo:
                StartMultipleChoice(multipleChoiceStageInfo);
                break;
        }
        starting = false;
    }

    /// <summary>
    /// An explicit button takes priority. Otherwise the arrow goes on the continue button when
    /// ShowContinueArrow is set, and in any other case it is hidden and its label reset.
    /// </summary>
    void AttachArrowGameObject(Button button = null)
    {
        var parentRectTransform = button != null
            ? button.GetComponent<RectTransform>()
            : (baseStageInfo != null && baseStageInfo.ShowContinueArrow
                ? continueButton.GetComponent<RectTransform>()
                : null);

        if (parentRectTransform != null)
        {
            // worldPositionStays false keeps the arrow's local position and scale relative to its
            // new parent, rather than its old world placement.
            arrowGameObject.transform.SetParent(parentRectTransform, worldPositionStays:false);
            arrowGameObject.GetComponentInChildren<LocalizedText>(true).SetText(configurationOptions.TapArrowText);
            arrowGameObject.SetActive(true);
        }
        else
        {
            arrowGameObject.GetComponentInChildren<LocalizedText>(true).ResetText();
            arrowGameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Logs the stage result, uploads recordings, saves player data and clears the stage, then
    /// tells BatteryManager where to go next. Update clears finishTask only after this returns.
    /// </summary>
    private void FinishTask()
    {
        // Handles stages with a single recording, such as recall and playback. Multi-recording
        // stages have already replaced recordedClip with an empty value, so this call returns
        // early for them.
        UploadRecording(recordedClip);

        switch (baseStageInfo)
        {
            case WordListInstructionsStageInfo _:
                LogManager.LogWordListInstructions(taskStartTime, baseStageInfo.Serialize());
                break;
            case WordListShowWordsStageInfo _:
                LogManager.LogWordListShowWords(taskStartTime, baseStageInfo.Serialize(), SerializeShowWordLog());
                break;
            case WordListRecallStageInfo _:
                LogManager.LogWordListRecall(taskStartTime, baseStageInfo.Serialize(), recordedClip.Serialized);
                break;
            case WordListRecognitionStageInfo _:
                LogManager.LogWordListRecognition(taskStartTime,
                    recognitionStats.FirstAnswerTime,
                    recognitionStats.LastAnswerTime,
                    baseStageInfo.Serialize(),
                    recognitionStats.Serialized);
                break;
            case WordListPlayAudioStageInfo _:
                // clipName is null when no recording was started, for example when the playback
                // stream failed to load, which is why "(none)" is logged instead.
                LogManager.LogWordListPlayback(taskStartTime, recordedClip.startTime, recordedClip.endTime, recordedClip.clipName ?? "(none)", baseStageInfo.Serialize());
                break;
            case WordListWordPairStageInfo _:
                LogManager.LogWordPairTraining(taskStartTime,
                    baseStageInfo.Serialize(),
                    wordPairTrainingLogArray);
                // The log arrays are set to null after logging, so nothing later can log the same
                // entries again.
                wordPairTrainingLogArray = null;
                break;
            case WordListWordPairRecallStageInfo _:
                LogManager.LogWordPairRecall(taskStartTime, baseStageInfo.Serialize(), wordPairRecallLogArray);
                wordPairRecallLogArray = null;
                foreach (var clip in wordPairRecallRecordings)
                    UploadRecording(clip);
                break;
            case WordListBostonImagesStageInfo _:
                LogManager.LogImagesRecall(taskStartTime,
                    baseStageInfo.Serialize(),
                    bostonNamingLogArray);
                bostonNamingLogArray = null;
                foreach (var clip in bostonNamingRecordings)
                    UploadRecording(clip);
                break;
            case WordListMultipleChoiceStageInfo _:
                // AnswerTime in each entry is the time elapsed since the prompt appeared, not an
                // absolute time. Practice-mode wrong attempts appear here as separate entries.
                var dataDump = new JsonArray();
                foreach (var answer in multipleChoiceAnswers)
                {
                    dataDump.Add(new JsonObject
                    {
                        ["Prompt"] = answer.question,
                        ["Answer"] = answer.answer,
                        ["AnswerTime"] = answer.answerTime,
                        ["IsCorrect"] = answer.isCorrect,
                    });
                }
                LogManager.LogWordListMultipleChoiceRecall(taskStartTime,
                    multipleChoiceAnswers.Count(answer => answer.isCorrect),
                    multipleChoiceAnswers.Count,
                    baseStageInfo.Serialize(), dataDump);
                break;
        }
        PlayerData.Save();

        ResetTask();
        // Disabled until FocusAcquired enables it again, so a tap arriving during the stage switch
        // cannot act on the next stage.
        continueButton.interactable = false;

        // Quitting takes priority over skipping. Both flags are cleared before BatteryManager is
        // called.
        if (quitting)
        {
            quitting = false;
            abortSubBattery = false;
            BatteryManager.AbortBattery();
        }
        else if (abortSubBattery)
        {
            abortSubBattery = false;
            BatteryManager.AbortSubBattery();
        }
        else
        {
            BatteryManager.AdvanceBatteryStage();
        }

        finishTask = false;
    }

    /// <summary>
    /// Returns without doing anything when log pushing is off or the file does not exist. When
    /// pushing is on, StartRecording has written the file into the staging directory, and this
    /// method posts it.
    /// </summary>
    private void UploadRecording(RecordedClipInfo recording)
    {
        if (!RALNOFENScience.PushLogs || string.IsNullOrWhiteSpace(recording.filePath) || !File.Exists(recording.filePath))
            return;

        string srcPath = recording.filePath;
        string filename = Path.GetFileName(recording.filePath);
        string playerDir = LogDirectories.UserPermanentDirectory(PlayerData.LoggingName);
        string dstPath = Path.Combine(playerDir, filename);

        // The callback treats only HTTP 200 without a connection error as success and moves the
        // file into the player's permanent directory under the same name. On any other result, the
        // error is logged and the file stays in staging.
        AWSServer.PostFileToAWS(srcPath, RALNOFENScience.Organization, RALNOFENScience.Study, ApplicationData.Name,
            (request, success) =>
            {
                if (request.responseCode == 200 && request.result != UnityWebRequest.Result.ConnectionError)
                {
                    Utility.SafeMove(srcPath, dstPath, true);
                }
                else
                {
                    Debug.LogError($"Failed to upload \"{srcPath}\". Response Code: {request.responseCode}, Error: {request.error}");
                }
            });
    }

    /// <summary>
    /// After this runs, Update matches no stage and any repeated logging path has nothing to work
    /// on.
    /// </summary>
    void ResetTask()
    {
        baseStageInfo = null;
        taskStartTime = 0;
    }

    /// <summary>
    /// Hides stage content but leaves titleText, quitButton and skipButton untouched. Every state
    /// change calls it first and then shows only the elements it needs.
    /// </summary>
    void HideAllUI()
    {
        instructionsText.gameObject.SetActive(false);
        wordText.gameObject.SetActive(false);
        wordCenterText.gameObject.SetActive(false);
        recordStatusText.gameObject.SetActive(false);
        timesUpText.gameObject.SetActive(false);
        continueButton.gameObject.SetActive(false);
        yesButton.gameObject.SetActive(false);
        noButton.gameObject.SetActive(false);
        stimulusImage.gameObject.SetActive(false);
        recordingDotImage.gameObject.SetActive(false);

        foreach (var button in answerButtons)
            button.gameObject.SetActive(false);
    }

    #region Quitting
    /// <summary>
    /// The same button means different things per stage: next word in show-words, end of the
    /// current image in image naming, next question in multiple choice. In every other case it ends
    /// the stage.
    /// </summary>
    void ContinueButtonPressed()
    {
        // Disabled immediately so that a double tap cannot trigger two actions. Each state that
        // needs the button enables it again.
        continueButton.interactable = false;
        if (baseStageInfo is WordListShowWordsStageInfo)
        {
            // Applies only while the Next button is showing. In the Done state the press falls
            // through and ends the stage.
            if (showWordsState == ShowWordsState.ShowingNextButton)
            {
                SetShowingWordsState(ShowWordsState.ShowingWord);
                return;
            }
        }
        else if (baseStageInfo is WordListBostonImagesStageInfo)
        {
            StopCurrentBostonNamingImage();
            return;
        }
        else if (baseStageInfo is WordListMultipleChoiceStageInfo)
        {
            MultipleChoiceNextAnswer();
            return;
        }

        // When recallState is not Init, moving to Done stops the microphone before finishTask is
        // set.
        if (recallState != RecallState.Init)
        {
            SetRecallState(RecallState.Done);
        }

        finishTask = true;
    }

    /// <summary>
    /// Asks for confirmation first. Only Yes quits; No leaves everything as it is.
    /// </summary>
    void QuitButtonPressed()
    {
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo,
            "Confirm Quit", "Are you sure you want to quit the current battery?",
            response =>
            {
                switch (response)
                {
                    case ModalDialog.Response.Yes:
                        ConfirmQuit();
                        break;
                    case ModalDialog.Response.No:
                        break;
                    default:
                        Debug.LogError($"Unexpected ModalDialog.Response: {response}");
                        break;
                }
            });
    }

    /// <summary>
    /// On Yes, sets abortSubBattery. Update then finishes this stage and FinishTask aborts the
    /// sub-battery.
    /// </summary>
    void SkipButtonPressed()
    {
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo,
            "Confirm Skip", "Skip remaining word list recall steps?",
            response =>
            {
                switch (response)
                {
                    case ModalDialog.Response.Yes:
                        abortSubBattery = true;
                        break;
                    case ModalDialog.Response.No:
                        break;
                    default:
                        Debug.LogError($"Unexpected ModalDialog.Response: {response}");
                        break;
                }
            });
    }

    /// <summary>
    /// The callback ignores the response and always quits.
    /// </summary>
    void NoMicrophoneAbort()
    {
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok,
            "Microphone Error", "This battery cannot be performed because no microphone has been dectected!",
            response => { ConfirmQuit(); });
    }

    /// <summary>
    /// Stops audio playback immediately. The rest of the shutdown happens through Update and
    /// FinishTask on later frames.
    /// </summary>
    void ConfirmQuit()
    {
        clipPlayer.Stop(false);
        quitting = true;
    }
    #endregion

    #region Instructions
    /// <summary>
    /// A Timeout of 0 means the participant ends the stage with continue. A positive Timeout ends
    /// it automatically through UpdateInstructions, and no button is shown.
    /// </summary>
    void StartInstructions(WordListInstructionsStageInfo instructionsStageInfo)
    {
        titleText.text = configurationOptions.InstructionsTitleText;
        instructionsText.gameObject.SetActive(true);
        instructionsText.text = instructionsStageInfo.Instructions;

        if (instructionsStageInfo.Timeout == 0)
        {
            continueButton.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Timeout is compared directly with the elapsed Epoch difference, without any scaling.
    /// </summary>
    void UpdateInstructions(WordListInstructionsStageInfo instructionsStageInfo)
    {
        if (instructionsStageInfo.Timeout > 0 &&
            Epoch.Time - taskStartTime >= instructionsStageInfo.Timeout)
        {
            finishTask = true;
        }
    }
    #endregion

    #region Show Words
    /// <summary>
    /// Sets Init before the first SetShowingWordsState call so that this call performs the first
    /// MoveNext. A Custom order reads its words from the stage descriptor; every other order comes
    /// from WordListPicker.
    /// </summary>
    void StartShowingWords(WordListShowWordsStageInfo showWordsStageInfo)
    {
        showWordsState = ShowWordsState.Init;
        titleText.text = configurationOptions.ShowWordsTitleText;
        continueButton.GetComponent<LocalizedButton>().SetText(configurationOptions.NextWordButtonText);
        wordShowTime = showWordsStageInfo.WordShowTime;
        wordBlankTime = showWordsStageInfo.WordBlankTime;
        showWordsLogList = new List<ShowWordsLogEntry>(10);

        WordOrderType wordOrderType = Serialization.SerializationManager.ParseWordOrderType(showWordsStageInfo.WordOrder);
        if (wordOrderType == WordOrderType.Custom)
        {
            taskWordsEnumerator = GetCustomWordList().GetEnumerator();
        }
        else
        {
            taskWordsEnumerator = WordListPicker.GetWordList(wordOrderType).GetEnumerator();
        }
        SetShowingWordsState(ShowWordsState.ShowingWord);
    }

    /// <summary>
    /// This is an iterator, so nothing in it, including the type check, runs until the first
    /// MoveNext. ToList copies Words at that moment. A descriptor of any other type yields an empty
    /// sequence.
    /// </summary>
    private IEnumerable<string> GetCustomWordList()
    {
        if (baseStageInfo is WordListShowWordsStageInfo stageInfo)
        {
            foreach (var element in stageInfo.Words.ToList())
                yield return element.Word;
        }
    }

    /// <summary>
    /// Central transition for the show-words stage; the requested state may be rewritten before it
    /// is applied. The enumerator is advanced when leaving Init and whenever the Next button
    /// appears. Trace for words A and B without AutoProgress: A shown, blank, button appears with B
    /// loaded, press, B shown, blank, button relabelled Continue with state Done, press ends the
    /// stage.
    /// </summary>
    void SetShowingWordsState(ShowWordsState state)
    {
        // Primes the enumerator. An empty list goes straight to the button state, which then
        // relabels the button Continue.
        if (showWordsState == ShowWordsState.Init)
        {
            if (!taskWordsEnumerator.MoveNext())
            {
                state = ShowWordsState.ShowingNextButton;
            }
        }

        if (baseStageInfo is WordListShowWordsStageInfo stageInfo)
        {
            // A non-positive blank time skips the blank screen entirely.
            if (state == ShowWordsState.Blank && stageInfo.WordBlankTime <= 0)
            {
                state = ShowWordsState.ShowingNextButton;
            }

            // With AutoProgress the button is never shown: the code advances immediately and
            // either shows the next word or finishes the stage.
            if (state == ShowWordsState.ShowingNextButton && stageInfo.AutoProgress)
            {
                if (!taskWordsEnumerator.MoveNext())
                {
                    state = ShowWordsState.Done;
                    finishTask = true;
                }
                else
                {
                    state = ShowWordsState.ShowingWord;
                }
            }
        }

        // The timestamp is reset on every transition. The show and blank timers in
        // UpdateShowingWords are measured from it.
        showWordsState = state;
        showWordsStateTimstamp = Epoch.Time;

        HideAllUI();
        switch (showWordsState)
        {
            case ShowWordsState.ShowingWord:
                wordCenterText.gameObject.SetActive(true);
                wordCenterText.text = taskWordsEnumerator.Current;
                LogShowWord(wordCenterText.text);
                break;

            case ShowWordsState.Blank:
                LogHideWord();
                break;

            case ShowWordsState.ShowingNextButton:
                continueButton.gameObject.SetActive(true);
                continueButton.interactable = true;
                // Loads the following word now, so that a later press can show Current directly.
                // When no word remains, the label becomes Continue and the state becomes Done.
                if (!taskWordsEnumerator.MoveNext())
                {
                    continueButton.GetComponent<LocalizedButton>().SetText(configurationOptions.ContinueButtonText);
                    showWordsState = ShowWordsState.Done;
                }
                break;
        }
    }

    /// <summary>
    /// Only the two timed states advance here. ShowingNextButton waits for a press, and Done waits
    /// for continue.
    /// </summary>
    void UpdateShowingWords()
    {
        double nowTime = Epoch.Time;

        switch (showWordsState)
        {
            case ShowWordsState.ShowingWord:
                if (nowTime - showWordsStateTimstamp >= wordShowTime)
                {
                    SetShowingWordsState(ShowWordsState.Blank);
                }
                break;

            case ShowWordsState.Blank:
                if (nowTime - showWordsStateTimstamp >= wordBlankTime)
                {
                    SetShowingWordsState(ShowWordsState.ShowingNextButton);
                }
                break;
        }
    }

    /// <summary>
    /// Opens a log entry with endTime 0, marking the word as still visible.
    /// </summary>
    void LogShowWord(string word)
    {
        showWordsLogList.Add(new ShowWordsLogEntry
        {
            word = word,
            startTime = Epoch.Time,
        });
    }

    /// <summary>
    /// Closes the newest entry only if it is still open, so a second call does not move the hide
    /// time.
    /// </summary>
    void LogHideWord()
    {
        if (showWordsLogList.Count > 0 && showWordsLogList.Last().endTime == 0f)
        {
            showWordsLogList.Last().endTime = Epoch.Time;
        }
    }

    /// <summary>
    /// If the stage ends while a word is still visible, that word's entry is closed at
    /// serialisation time.
    /// </summary>
    JsonArray SerializeShowWordLog()
    {
        if (showWordsLogList.Count > 0)
        {
            var lastEntry = showWordsLogList.Last();
            if (lastEntry.endTime == 0)
            {
                lastEntry.endTime = Epoch.Time;
            }
        }

        var log = new JsonArray();
        foreach (var entry in showWordsLogList)
        {
            log.Add(new JsonObject
            {
                ["Word"] = entry.word,
                ["StartTime"] = entry.startTime,
                ["EndTime"] = entry.endTime,
            });
        }
        return log;
    }

    #endregion

    #region Recall
    /// <summary>
    /// Ignores a request for the current state, so Done cannot stop the recording twice. Each real
    /// transition hides all UI and re-attaches the arrow, then shows that state's elements.
    /// </summary>
    void SetRecallState(RecallState newRecallState)
    {
        // Done can be reached both from the time limit and from ContinueButtonPressed; this check
        // makes the second request do nothing.
        if (recallState == newRecallState)
            return;

        var nowTime = Epoch.Time;

        recallStateTimstamp = nowTime;
        HideAllUI();
        AttachArrowGameObject();

        var recallStageInfo = baseStageInfo as WordListRecallStageInfo;
        switch (newRecallState)
        {
            // Recording starts the microphone. RecordingWithContinueButton keeps that same
            // recording running and only adds the button.
            case RecallState.Recording:
                StartRecording();
                recordingDotImage.gameObject.SetActive(true);
                recordStatusText.GetComponent<LocalizedText>().SetText(recallStageInfo?.InstructionsText);
                break;

            case RecallState.RecordingWithContinueButton:
                continueButton.gameObject.SetActive(true);
                continueButton.interactable = true;
                recordingDotImage.gameObject.SetActive(true);
                recordStatusText.GetComponent<LocalizedText>().SetText(recallStageInfo?.InstructionsText);
                break;

            case RecallState.Done:
                timesUpText.text = configurationOptions.TimesUpText;
                timesUpText.gameObject.SetActive(true);
                continueButton.gameObject.SetActive(true);
                continueButton.interactable = true;
                StopRecording();
                break;
        }

        recallState = newRecallState;
    }

    /// <summary>
    /// recallState is reset here so that the same-state check in SetRecallState cannot skip the
    /// transition.
    /// </summary>
    void StartRecall(WordListRecallStageInfo recallStageInfo)
    {
        titleText.text = recallStageInfo.TitleText;

        recallState = RecallState.Init;
        recallStateTimstamp = 0f;
        SetRecallState(RecallState.Recording);
    }

    /// <summary>
    /// Starts a new recording without overlapping the previous one. It first blocks the main thread
    /// until the old compression chain, including its closing Dispose, has completed, and only then
    /// opens a new file.
    /// </summary>
    void StartRecording()
    {
        // If we have existing recorded data still, finish writing to disk
        if (lastCompressTask != null)
        {
            try
            {
                lastCompressTask?.Wait();
            }
            catch (Exception e)
            {
                Debug.LogError($"Exception during lastCompressTask:\n{e}");
            }
            lastCompressTask = null;
        }

        startRecordingTimestamp = Epoch.Time;

        // Start recording into a looping 3 second clip
        recordingClip = Microphone.Start(null, true, 3, microphoneFreq);
        // The clip is 3 seconds long at 44100 Hz, so it holds 132300 samples and is overwritten in
        // a loop. UpdateRecording has to read it more often than once per 3 seconds.
        recordingOffset = 0;

        // Gather the parameters we need for sending the recording off to Ogg compressor
        string playerName = PlayerData.LoggingName;
        DateTime now = DateTime.Now;
        // Second-resolution timestamp. The name has the form
        // {player}_{battery:000}_{run:000}_Recording_yy_MM_dd_HH_mm_ss.ogg, so battery 7, run 2
        // gives _007_002_.
        string recordingTimestamp = now.ToString("yy_MM_dd_HH_mm_ss");
        string filename = $"{playerName}_{SettingsMenu.BatteryNumber:000}_{SettingsMenu.RunNumber:000}_Recording_{recordingTimestamp}.ogg";

        // Files go to staging when log pushing is on, and UploadRecording later moves them to the
        // permanent directory. Otherwise they are written straight into the permanent directory.
        string recordingDir = RALNOFENScience.PushLogs
            ? LogDirectories.UserStagingDirectory(playerName)
            : LogDirectories.UserPermanentDirectory(playerName);

        string filePath = Path.Combine(recordingDir, filename);

        // Setup recording clip information to start logging
        recordedClip = new RecordedClipInfo { startTime = Epoch.Time, endTime = 0f, clipName = filename, filePath = filePath };

        // Start a background Task for compressing the recording according to the given filePath
        lastCompressTask = Task.Run(() =>
        {
            // First link of the chain. It creates the file and encoder off the main thread, and
            // every later link receives the RecordingState it returns.
            var fileStream = new FileStream(filePath, FileMode.Create);
            // One channel at microphoneFreq, matching what Microphone.Start captures.
            OggCompressor oggCompressor = new OggCompressor(fileStream, 1, microphoneFreq, 0.5f);
            return new RecordingState(fileStream, oggCompressor);
        });
    }

    /// <summary>
    /// Copies the samples written since the last call and queues them for encoding. Wrap example:
    /// with the 132300-sample clip, recordingOffset 130000 and a microphone position of 2000 give
    /// 132300 - 130000 + 2000 = 4300 samples. GetData then reads past the clip end back to its
    /// start.
    /// </summary>
    void UpdateRecording()
    {
        if (recordingClip == null)
            return;

        // If there are new samples sync'd into recordingClip, then send them to the compress task to be
        // written out asynchronously
        int micPosition = Microphone.GetPosition(null);
        // Equal positions leave this at 0, so a frame with no new audio queues nothing.
        int numNewSamples = 0;
        if (recordingOffset < micPosition)
        {
            numNewSamples = micPosition - recordingOffset;
        }
        else if (recordingOffset > micPosition)
        {
            numNewSamples = recordingClip.samples - recordingOffset + micPosition;
        }

        if (numNewSamples > 0)
        {
            // A new array on every call, because the encoding step runs later on another thread
            // and still needs these samples.
            float[] samples = new float[numNewSamples];
            recordingClip.GetData(samples, recordingOffset);
            recordingOffset = micPosition;
            // Moves the clip's end time to this pull, so the logged length reflects the last audio
            // that was read.
            recordedClip.endTime = Epoch.Time;

            // Queued behind earlier steps, so samples are encoded in the order they were captured.
            QueueCompressTask(recordingState => recordingState.OggCompressor.CompressSamples(samples));
        }
    }

    /// <summary>
    /// Ends capture and queues Dispose as the last link, so the file is closed only after every
    /// queued sample has been written. Does nothing when no recording is running.
    /// </summary>
    void StopRecording()
    {
        if (recordingClip != null)
        {
            Microphone.End(null);
            Destroy(recordingClip);
            recordingClip = null;

            // Disposal runs in the chain, so the main thread does not wait for the file to close.
            QueueCompressTask(recordingState => recordingState.Dispose());
        }
    }

    /// <summary>
    /// Reads microphone data every frame, then checks the timers. The limits are in seconds and
    /// multiplied by 1000 to compare with Epoch differences. Example: a delay of 5 and a limit of
    /// 60 show the button after 5000 and reach Done 60000 after recording began.
    /// </summary>
    void UpdateRecall(WordListRecallStageInfo recallStageInfo)
    {
        UpdateRecording();

        double nowTime = Epoch.Time;

        switch (recallState)
        {
            case RecallState.Recording:
                if (nowTime - recallStateTimstamp > recallStageInfo.ShowDoneButtonDelay * 1000)
                {
                    SetRecallState(RecallState.RecordingWithContinueButton);
                }
                break;

            case RecallState.RecordingWithContinueButton:
                // Measured from the start of the recording, not from when the button appeared, so
                // the button delay does not extend the total time.
                if (nowTime - startRecordingTimestamp > recallStageInfo.RecallTimeLimit * 1000)
                {
                    SetRecallState(RecallState.Done);
                }
                break;
        }
    }

    /// <summary>
    /// Appends a step that takes the RecordingState from the previous step, runs the action and
    /// passes the state on, so steps run one at a time in queue order. It needs lastCompressTask to
    /// be non-null, which StartRecording guarantees.
    /// </summary>
    void QueueCompressTask(Action<RecordingState> action)
    {
        // OnlyOnRanToCompletion cancels a step whose predecessor faulted or was cancelled. The
        // cancellation carries down the chain and shows up as an exception from Wait, which every
        // caller catches and logs.
        lastCompressTask = lastCompressTask.ContinueWith(prevTask =>
        {
            var recordingState = prevTask.Result;
            action(recordingState);
            return recordingState;
        }, TaskContinuationOptions.RunContinuationsAsynchronously | TaskContinuationOptions.OnlyOnRanToCompletion);
    }
    #endregion

    #region Recognition
    /// <summary>
    /// Resets the statistics and shows the first word with both buttons. A missing or empty word
    /// list finishes the stage immediately.
    /// </summary>
    void StartRecognition(WordListRecognitionStageInfo recognitionStageInfo)
    {
        titleText.text = configurationOptions.RecognitionTitleText;
        recognitionStats = new RecognitionStats();
        lastWord = "";
        lastWordDisplayTime = 0;
        lastButtonPressTime = 0;

        RecognitionWordOrderType recognitionWordOrderType = Serialization.SerializationManager.ParseRecognitionWordOrderType(recognitionStageInfo.WordOrder);
        recognitionUsesCustomWordList = recognitionWordOrderType == RecognitionWordOrderType.Custom;
        if (recognitionUsesCustomWordList)
        {
            taskWordsEnumerator = GetCustomRecognitionWordList().GetEnumerator();
        }
        else
        {
            taskWordsEnumerator = WordListPicker.GetRecognitionWordList(recognitionWordOrderType).GetEnumerator();
        }

        // lastWord holds the shown word for RecordAnswer, and lastWordDisplayTime starts its
        // reaction timer.
        if (taskWordsEnumerator != null && taskWordsEnumerator.MoveNext())
        {
            wordText.gameObject.SetActive(true);
            yesButton.gameObject.SetActive(true);
            noButton.gameObject.SetActive(true);
            wordText.text = lastWord = taskWordsEnumerator.Current;
            lastWordDisplayTime = Epoch.Time;
        }
        else
        {
            finishTask = true;
        }
    }

    /// <summary>
    /// Deferred iterator: Words is copied only when the first MoveNext runs in StartRecognition.
    /// </summary>
    private IEnumerable<string> GetCustomRecognitionWordList()
    {
        if (baseStageInfo is WordListRecognitionStageInfo stageInfo)
        {
            var entries = stageInfo.Words.ToList();
            foreach (var entry in entries)
                yield return entry.Word;
        }
    }

    /// <summary>
    /// Returns whether the word should be answered yes. Without a custom list, WordListPicker
    /// decides.
    /// </summary>
    bool IsCorrectRecognitionWord(string word)
    {
        if (!recognitionUsesCustomWordList)
        {
            return WordListPicker.IsFixedWord(word);
        }
        else if (baseStageInfo is WordListRecognitionStageInfo stageInfo)
        {
            // Uses the first entry with a matching word. A word that is not in the list counts as
            // false.
            return stageInfo.Words.FirstOrDefault(element => (element.Word == word))?.IsCorrect ?? false;
        }
        return false;
    }

    /// <summary>
    /// Ends the lockout that ContinueRecognition starts. After more than 500 of Epoch time it
    /// re-enables and recolours the buttons, reveals the word and restarts lastWordDisplayTime, so
    /// the hidden gap is not counted in the reaction time.
    /// </summary>
    void UpdateRecognition(WordListRecognitionStageInfo recognitionStageInfo)
    {
        if (lastButtonPressTime > 0f && Epoch.Time - lastButtonPressTime > 500)
        {
            // Don't immediately allow button presses. This way people are forced to
            // do a bit more looking at the word before they can respond.
            yesButton.interactable = true;
            noButton.interactable = true;
            yesButton.GetComponentInChildren<Text>().color = yesButtonTextColor;
            noButton.GetComponentInChildren<Text>().color = noButtonTextColor;
            wordText.gameObject.SetActive(true);
            lastWordDisplayTime = Epoch.Time;
            lastButtonPressTime = 0;
        }
    }

    void YesButtonPressed()
    {
        ContinueRecognition(true);
    }

    void NoButtonPressed()
    {
        ContinueRecognition(false);
    }

    /// <summary>
    /// Records the answer, then either loads the next word hidden behind a lockout or ends the
    /// stage when no words remain.
    /// </summary>
    void ContinueRecognition(bool isYes)
    {
        // Correct means the answer matches the word's membership: yes for a correct word, or no
        // for a distractor. wordText.text equals lastWord at this point.
        bool isCorrect = isYes == IsCorrectRecognitionWord(wordText.text);
        recognitionStats.RecordAnswer(lastWord, lastWordDisplayTime, isCorrect, isYes);

        // Hide the word until the next word gets displayed. This way, someone can't "jump ahead"
        // and start reading the next word (that they may or may not know) before responding.
        if (taskWordsEnumerator.MoveNext())
        {
            yesButton.interactable = false;
            noButton.interactable = false;
            yesButton.GetComponentInChildren<Text>().color = Color.gray;
            noButton.GetComponentInChildren<Text>().color = Color.gray;
            wordText.text = lastWord = taskWordsEnumerator.Current;
            wordText.gameObject.SetActive(false);
            lastButtonPressTime = Epoch.Time;
        }
        else
        {
            wordText.gameObject.SetActive(false);
            yesButton.gameObject.SetActive(false);
            noButton.gameObject.SetActive(false);
            finishTask = true;
        }
    }
    #endregion

    #region Playback
    /// <summary>
    /// Plays the prompt audio, then hands over to UpdatePlayback. A missing stream ends the stage
    /// at once through FinishTask, and the clip name is logged as "(none)".
    /// </summary>
    void StartPlayback(WordListPlayAudioStageInfo playAudioStageInfo)
    {
        playbackState = PlaybackState.Init;
        titleText.text = playAudioStageInfo.TitleText;

        IBGCStream stream = playAudioStageInfo.AudioType.AudioStream;
        // FinishTask runs here during PortraitAcquired, which then clears starting with
        // baseStageInfo already null.
        if (stream == null)
        {
            Debug.LogError("Failed to load audio stream for playback!");
            SetPlaybackState(PlaybackState.Done);
            FinishTask();
            return;
        }

        clipPlayer.PlayStream(stream, true);
        SetPlaybackState(PlaybackState.PlayingClip);
    }

    /// <summary>
    /// Unlike SetRecallState, there is no same-state check; every call restarts the timestamp and
    /// redraws the UI.
    /// </summary>
    void SetPlaybackState(PlaybackState state)
    {
        playbackState = state;
        playbackStateTimestamp = Epoch.Time;

        HideAllUI();
        var playAudioStageInfo = baseStageInfo as WordListPlayAudioStageInfo;
        switch (playbackState)
        {
            case PlaybackState.PlayingClip:
                recordStatusText.GetComponent<LocalizedText>().SetText(playAudioStageInfo.PlaybackText);
                break;

            case PlaybackState.Recording:
                StartRecording();
                recordingDotImage.gameObject.SetActive(true);
                recordStatusText.GetComponent<LocalizedText>().SetText(playAudioStageInfo.RecordingText);
                break;

            case PlaybackState.RecordingWithContinueButton:
                continueButton.gameObject.SetActive(true);
                continueButton.interactable = true;
                recordingDotImage.gameObject.SetActive(true);
                recordStatusText.GetComponent<LocalizedText>().SetText(playAudioStageInfo.RecordingText);
                break;

            case PlaybackState.Done:
                timesUpText.text = playAudioStageInfo.CompletedText;
                timesUpText.gameObject.SetActive(true);
                continueButton.gameObject.SetActive(true);
                continueButton.interactable = true;
                StopRecording();
                break;
        }
    }

    /// <summary>
    /// Recording starts only once the prompt clip has stopped playing. The minimum time counts from
    /// entering Recording and the maximum from recording start. Example: minimum 3 and maximum 30
    /// show the button after 3000 and reach Done 30000 after recording began.
    /// </summary>
    void UpdatePlayback(WordListPlayAudioStageInfo playAudioStageInfo)
    {
        UpdateRecording();
        double nowTime = Epoch.Time;

        switch (playbackState)
        {
            case PlaybackState.PlayingClip:
                if (!clipPlayer.IsPlaying)
                    SetPlaybackState(PlaybackState.Recording);
                break;

            case PlaybackState.Recording:
                if (nowTime - playbackStateTimestamp > playAudioStageInfo.MinimumRecordingTime * 1000)
                    SetPlaybackState(PlaybackState.RecordingWithContinueButton);
                break;

            case PlaybackState.RecordingWithContinueButton:
                if (nowTime - startRecordingTimestamp > playAudioStageInfo.MaximumRecordingTime * 1000)
                    SetPlaybackState(PlaybackState.Done);
                break;
        }
    }
    #endregion

    #region Train Word-Pairs
    /// <summary>
    /// Prepares the pair enumerator and an empty log, and waits in Init. The first pair plays
    /// TimeBetweenPairsMS after this moment because wordPairTrainingLastWordTime starts now.
    /// </summary>
    void StartTrainWordPair(WordListWordPairStageInfo trainWordPairStageInfo)
    {
        wordPairTrainingState = WordPairTrainingState.Init;
        titleText.text = trainWordPairStageInfo.TitleText;

        recordStatusText.GetComponent<LocalizedText>().SetText(trainWordPairStageInfo.PlaybackText);

        wordPairTrainingLastWordTime = Epoch.Time;

        int trainingSetIndex = ACTLibrary.GetWordPairOrderIndex(trainWordPairStageInfo.WordPairOrder);
        wordPairTrainingEnum = ACTLibrary.GetTrainingWordPairs(trainingSetIndex).GetEnumerator();

        wordPairTrainingLogArray = new JsonArray();
    }

    /// <summary>
    /// Once Done or finishing, it returns early so no further pair starts while the stage is
    /// closing.
    /// </summary>
    void UpdateTrainWordPair(WordListWordPairStageInfo trainWordPairStageInfo)
    {
        if (wordPairTrainingState == WordPairTrainingState.Done || finishTask)
            return;

        double nowTime = Epoch.Time;

        switch (wordPairTrainingState)
        {
            case WordPairTrainingState.Init:
            case WordPairTrainingState.WaitingBetweenWords:
                if (nowTime - wordPairTrainingLastWordTime >= trainWordPairStageInfo.TimeBetweenPairsMS)
                {
                    if (!PlayNextWordPair(trainWordPairStageInfo))
                    {
                        wordPairTrainingState = WordPairTrainingState.Done;
                        finishTask = true;
                    }
                }
                break;

            case WordPairTrainingState.PlayingWords:
                if (!clipPlayer.IsPlaying)
                {
                    wordPairTrainingState = WordPairTrainingState.WaitingBetweenWords;
                    wordPairTrainingLastWordTime = Epoch.Time;
                }
                break;
        }
    }

    /// <summary>
    /// Plays the pair as a single stream: first word, silence, second word. Returns false and
    /// clears the enumerator when no pairs remain, which lets UpdateTrainWordPair finish the stage.
    /// </summary>
    bool PlayNextWordPair(WordListWordPairStageInfo trainWordPairStageInfo)
    {
        if (wordPairTrainingEnum == null || !wordPairTrainingEnum.MoveNext())
        {
            wordPairTrainingEnum = null;
            return false;
        }

        var (firstWord, lastWord) = wordPairTrainingEnum.Current;
        IBGCStream firstWordStream = firstWord.stream;
        IBGCStream lastWordStream = lastWord.stream;

        var firstDuration = firstWordStream.Duration();
        // The silence fills out TimeBetweenWordsMS measured from the start of the first word, with
        // a minimum of 0.1 s. Example: 2000 with a 0.8 s first word gives 1.2 s, or 52920 samples
        // at a 44100 Hz stream rate.
        double silenceTime = Math.Max(trainWordPairStageInfo.TimeBetweenWordsMS / 1000.0 - firstDuration, 0.1);
        int silenceSamples = (int)(firstWordStream.SamplingRate * silenceTime);

        var silenceStream = new SilenceStream(firstWordStream.Channels, silenceSamples);
        var concatenatedStream = new StreamConcatenator(firstWordStream, silenceStream, lastWordStream);

        clipPlayer.PlayStream(concatenatedStream, false);

        wordPairTrainingState = WordPairTrainingState.PlayingWords;

        // Word2Timestamp is predicted, not measured: now plus the first word and the silence, here
        // now + 800 + 1200.
        wordPairTrainingLogArray.Add(new JsonObject
        {
            ["Word1"] = ExtractWordPairName(firstWord.filename),
            ["Word1Timestamp"] = Epoch.Time,
            ["Word2"] = ExtractWordPairName(lastWord.filename),
            ["Word2Timestamp"] = (Epoch.Time + firstDuration * 1000 + silenceTime * 1000),
        });

        return true;
    }

    /// <summary>
    /// Returns the text after the first '-', so "12-table" becomes "table". A name without '-' is
    /// returned unchanged.
    /// </summary>
    static string ExtractWordPairName(string filename)
    {
        int separatorIndex = filename.IndexOf('-');
        return (separatorIndex < 0) ? filename : filename.Substring(separatorIndex + 1);
    }
    #endregion

    #region Recall Word-Pairs
    /// <summary>
    /// Sets up the cue enumerator, recording list and log, then enters PlayingWord, which plays the
    /// first cue.
    /// </summary>
    void StartRecallWordPair(WordListWordPairRecallStageInfo recallWordPairStageInfo)
    {
        wordPairRecallState = WordPairRecallState.Init;
        titleText.text = recallWordPairStageInfo.TitleText;

        recordStatusText.GetComponent<LocalizedText>().SetText(recallWordPairStageInfo.PlaybackText);

        int trainingSetIndex = ACTLibrary.GetWordPairOrderIndex(recallWordPairStageInfo.WordPairOrder);
        wordPairRecallEnum = ACTLibrary.GetRecallWords(trainingSetIndex).GetEnumerator();
        wordPairRecallRecordings = new List<RecordedClipInfo>(8);
        wordPairRecallLogArray = new JsonArray();

        SetRecallWordPairState(WordPairRecallState.PlayingWord);
    }

    /// <summary>
    /// Handles every transition of the word-pair recall stage and records the clip whenever the
    /// stage leaves Recording.
    /// </summary>
    void SetRecallWordPairState(WordPairRecallState state)
    {
        // Leaving Recording, whatever the next state, logs the finished clip against the pair
        // still held in Current, stores the clip and stops the microphone. This has to happen
        // before PlayingWord calls MoveNext, or ExpectedWord would come from the next pair.
        if (wordPairRecallState == WordPairRecallState.Recording)
        {
            wordPairRecallLogArray.Add(new JsonObject
            {
                ["Type"]         = "Record",
                ["StartTime"]    = recordedClip.startTime,
                ["EndTime"]      = recordedClip.endTime,
                ["Name"]         = recordedClip.clipName,
                ["ExpectedWord"] = ExtractWordPairName(wordPairRecallEnum.Current.Item2)
            });
            wordPairRecallRecordings.Add(recordedClip);
            recordedClip = new RecordedClipInfo();

            StopRecording();
        }

        wordPairRecallState = state;
        wordPairRecallStateTimestamp = Epoch.Time;

        HideAllUI();
        var recallStageInfo = baseStageInfo as WordListWordPairRecallStageInfo;
        switch (wordPairRecallState)
        {
            case WordPairRecallState.PlayingWord:
                if (wordPairRecallEnum != null && wordPairRecallEnum.MoveNext())
                {
                    recordStatusText.GetComponent<LocalizedText>().SetText(recallStageInfo.PlaybackText);

                    var firstWord = wordPairRecallEnum.Current.Item1;
                    var firstWordStream = firstWord.stream;

                    // PlaybackSilenceTime is in milliseconds and adds a pause before the cue word.
                    // For example, 500 at 44100 Hz gives 22050 samples.
                    double silenceTime = recallStageInfo.PlaybackSilenceTime / 1000.0;
                    int silenceSamples = (int)(firstWordStream.SamplingRate * silenceTime);

                    var stream = new StreamConcatenator(new SilenceStream(firstWordStream.Channels, silenceSamples), firstWordStream);

                    clipPlayer.PlayStream(stream, false);

                    var wordPlaybackObj = new JsonObject
                    {
                        ["Type"]      = "Play",
                        ["StartTime"] = Epoch.Time,
                        ["EndTime"]   = Epoch.Time + (firstWordStream.Duration() * 1000),
                        ["Word"]      = ExtractWordPairName(firstWord.filename),
                    };

                    wordPairRecallLogArray.Add(wordPlaybackObj);
                }
                else
                {
                    // No cues remain. The nested call runs the Done branch, which sets finishTask.
                    wordPairRecallEnum = null;
                    SetRecallWordPairState(WordPairRecallState.Done);
                }
                break;

            case WordPairRecallState.Recording:
                StartRecording();
                recordingDotImage.gameObject.SetActive(true);
                recordStatusText.GetComponent<LocalizedText>().SetText(recallStageInfo.RecordingText);
                break;

            // Nothing to show here; UpdateRecallWordPair waits in this state for the encoding
            // chain to finish.
            case WordPairRecallState.Saving:
                break;

            case WordPairRecallState.Done:
                finishTask = true;
                break;
        }
    }

    /// <summary>
    /// Drives the word-pair recall stage. RecordTime is compared directly with the elapsed Epoch
    /// difference, without any scaling.
    /// </summary>
    void UpdateRecallWordPair(WordListWordPairRecallStageInfo recallWordPairStageInfo)
    {
        if (finishTask)
            return;

        UpdateRecording();
        double nowTime = Epoch.Time;

        switch (wordPairRecallState)
        {
            case WordPairRecallState.Init:
            case WordPairRecallState.Done:
                break;

            case WordPairRecallState.PlayingWord:
                if (!clipPlayer.IsPlaying)
                    SetRecallWordPairState(WordPairRecallState.Recording);
                break;

            case WordPairRecallState.Recording:
                if (nowTime - wordPairRecallStateTimestamp >= recallWordPairStageInfo.RecordTime)
                    SetRecallWordPairState(WordPairRecallState.Saving);
                break;

            case WordPairRecallState.Saving:
                // Wait is called only on a completed chain, so it never blocks. Once the chain is
                // gone, the next cue is played.
                if (lastCompressTask != null && lastCompressTask.IsCompleted)
                {
                    try
                    {
                        lastCompressTask?.Wait();
                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"Exception during lastCompressTask:\n{e}");
                    }
                    lastCompressTask = null;
                }

                if (lastCompressTask == null)
                    SetRecallWordPairState(WordPairRecallState.PlayingWord);
                break;
        }
    }
    #endregion

    #region Boston Image Naming
    /// <summary>
    /// Primes the enumerator one step ahead so bostonNamingHasNext tells whether an image is
    /// waiting. With no images the stage finishes at once.
    /// </summary>
    void StartBostonNaming(WordListBostonImagesStageInfo bostonImagesStageInfo)
    {
        titleText.text = bostonImagesStageInfo.TitleText;

        int imageSetIndex = ACTLibrary.GetBostonSetIndex(bostonImagesStageInfo.ImageSet);
        bostonNamingEnumerator = ACTLibrary.GetBostonImages(imageSetIndex, bostonImagesStageInfo.UseNewImages).GetEnumerator();
        bostonNamingHasNext = bostonNamingEnumerator != null && bostonNamingEnumerator.MoveNext();
        bostonNamingRecordings = new List<RecordedClipInfo>(23);
        bostonNamingLogArray = new JsonArray();

        if (!SetNextBostonNamingImage(bostonImagesStageInfo))
            finishTask = true;
    }

    /// <summary>
    /// While recording, stops after RecordTime seconds and, from 2000 onward, shows the button
    /// exactly once. The activeSelf check stops it being relabelled every frame. Once recording has
    /// stopped, it waits for the encoding chain and then shows the next image or finishes.
    /// </summary>
    void UpdateBostonNaming(WordListBostonImagesStageInfo bostonImagesStageInfo)
    {
        if (finishTask)
            return;

        UpdateRecording();
        if (recordingClip != null)
        {
            double durationMS = Epoch.Time - startRecordingTimestamp;
            if (durationMS >= bostonImagesStageInfo.RecordTime * 1000)
            {
                StopCurrentBostonNamingImage();
            }
            else if (durationMS >= 2000 && !continueButton.gameObject.activeSelf)
            {
                // The label says Next when another image follows and Continue on the last one.
                if (bostonNamingHasNext)
                    continueButton.GetComponent<LocalizedButton>().SetText(bostonImagesStageInfo.NextButtonText);
                else
                    continueButton.GetComponent<LocalizedButton>().SetText(configurationOptions.ContinueButtonText);
                continueButton.gameObject.SetActive(true);
                continueButton.interactable = true;
            }
        }

        // Also true right after StopCurrentBostonNamingImage in this same frame, so the wait for
        // the chain can begin immediately.
        if (recordingClip == null)
        {
            // The recording has stopped, so wait for the encoding task to resolve before going to the next image
            if (lastCompressTask != null && lastCompressTask.IsCompleted)
            {
                try
                {
                    lastCompressTask?.Wait();
                }
                catch (Exception e)
                {
                    Debug.LogError($"Exception during lastCompressTask:\n{e}");
                }
                lastCompressTask = null;
            }

            if (lastCompressTask == null && !SetNextBostonNamingImage(bostonImagesStageInfo))
                finishTask = true;
        }
    }

    /// <summary>
    /// Shows the image held in Current, starts its recording, then advances, so the flag afterwards
    /// refers to the image after this one.
    /// </summary>
    bool SetNextBostonNamingImage(WordListBostonImagesStageInfo bostonImagesStageInfo)
    {
        if (!bostonNamingHasNext)
            return false;

        stimulusImage.texture = bostonNamingEnumerator.Current;
        stimulusImage.gameObject.SetActive(true);

        RectTransform stimulusRectTransform = stimulusImage.GetComponent<RectTransform>();
        // Restores full size before any caption adjustment, so one image's shrinkage does not
        // carry over to the next.
        stimulusRectTransform.offsetMax = Vector2.zero;

        // If the paper's height minus the image height is smaller than the caption height, the
        // image's top edge is pulled down by the difference. Example: paper 1000, image 900,
        // caption 150 leaves 100, so offsetMax becomes (0, -50).
        if (!string.IsNullOrWhiteSpace(bostonImagesStageInfo.ImageCaption))
        {
            timesUpText.text = bostonImagesStageInfo.ImageCaption;
            timesUpText.gameObject.SetActive(true);

            Bounds imageRectBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(paperBackground, stimulusRectTransform);
            float imageBounds = imageRectBounds.size.y;

            var captionRectTransform = timesUpText.GetComponent<RectTransform>();
            Bounds captionRectBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(paperBackground, captionRectTransform);
            float captionBounds = captionRectBounds.size.y;

            float imageWithCaptionBounds = paperBackground.rect.height - imageBounds;
            if (imageWithCaptionBounds < captionBounds)
                stimulusRectTransform.offsetMax = new Vector2(0, imageWithCaptionBounds - captionBounds);
        }
        else
        {
            timesUpText.gameObject.SetActive(false);
        }

        recordingDotImage.gameObject.SetActive(true);
        StartRecording();

        // Advancing after StartRecording leaves Current free to change. The shown texture is
        // already assigned to stimulusImage.
        bostonNamingHasNext = bostonNamingEnumerator.MoveNext();
        return true;
    }

    /// <summary>
    /// Guarded by recordingClip, so the timer and a button press in the same frame log only one
    /// entry. HideAllUI removes the image and button until the next image appears.
    /// </summary>
    void StopCurrentBostonNamingImage()
    {
        if (recordingClip != null)
        {
            bostonNamingLogArray.Add(new JsonObject
            {
                ["StartTime"] = recordedClip.startTime,
                ["EndTime"] = recordedClip.endTime,
                ["Image"] = ExtractWordPairName(stimulusImage.texture.name),
                ["RecordingName"] = recordedClip.clipName,
            });
            bostonNamingRecordings.Add(recordedClip);
            recordedClip = new RecordedClipInfo();

            StopRecording();

            HideAllUI();
        }
    }
    #endregion

    #region MultipleChoice
    /// <summary>
    /// answerTime is the time elapsed since the prompt appeared, not an absolute Epoch time.
    /// </summary>
    struct MultipleChoiceAnswer
    {
        public readonly double answerTime;
        public readonly string question;
        public readonly string answer;
        public readonly bool isCorrect;
        public MultipleChoiceAnswer(double answerTime, string question, string answer, bool isCorrect)
        {
            this.answerTime = answerTime;
            this.question = question;
            this.answer = answer;
            this.isCorrect = isCorrect;
        }
    }
    /// <summary>
    /// Clears the previous run's state and starts the download. The expected JSON is an object
    /// whose "words" array holds objects with "prompt", "correct" and "choices". A download failure
    /// ends the stage.
    /// </summary>
    void StartMultipleChoice(WordListMultipleChoiceStageInfo multipleChoiceStageInfo)
    {
        titleText.text = multipleChoiceStageInfo.TitleText;

        if (!string.IsNullOrWhiteSpace(multipleChoiceStageInfo.InstructionsText))
        {
            timesUpText.text = multipleChoiceStageInfo.InstructionsText;
            timesUpText.gameObject.SetActive(true);
        }

        multipleChoiceData = null;
        multipleChoiceStarted = false;
        multipleChoiceIndex = 0;
        multipleChoiceAnswers.Clear();
        downloadCache.GetURL(multipleChoiceStageInfo.WordsJsonURL, data =>
        {
            var root = (JsonObject)JsonReader.Parse(Encoding.UTF8.GetString(data));
            multipleChoiceData = (JsonArray)root["words"];
        }, e =>
        {
            Debug.LogError($"Failed to download multiple choice word list:\n{e}");
            finishTask = true;
        });
    }

    /// <summary>
    /// Waits for the download, then shows the first item once. multipleChoiceStarted stops it from
    /// resetting the item on later frames.
    /// </summary>
    void UpdateMultipleChoice(WordListMultipleChoiceStageInfo multipleChoiceStageInfo)
    {
        if (finishTask || multipleChoiceData == null)
        {
            return;
        }

        if (!multipleChoiceStarted)
        {
            MultipleChoiceApplyAnswers((JsonObject) multipleChoiceData[0]);
            multipleChoiceIndex = 0;
            multipleChoiceStarted = true;
        }
    }

    /// <summary>
    /// Re-enables every answer button and hides any child objects named "Incorrect" and "Correct".
    /// Continue stays hidden until an answer is picked.
    /// </summary>
    void ResetAnswerButtons()
    {
        foreach (var button in answerButtons)
        {
            button.interactable = true;
            var incorrectTransform = button.transform.Find("Incorrect");
            if (incorrectTransform != null)
            {
                incorrectTransform.gameObject.SetActive(false);
            }
        
            var correctTransform = button.transform.Find("Correct");
            if (correctTransform != null)
            {
                correctTransform.gameObject.SetActive(false);
            }
        }
        continueButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Practice mode with a wrong pick marks it wrong, reveals the correct button, logs the
    /// attempt, disables only the picked button and keeps continue hidden, so another pick is
    /// needed. Otherwise the pick is logged only when continue is pressed, and until then a
    /// different button can be chosen.
    /// </summary>
    void AnswerButtonPressed(Button selectedButton)
    {
        var stageInfo = baseStageInfo as WordListMultipleChoiceStageInfo;
        bool practicing = stageInfo != null && stageInfo.Practice;

        // The choice is identified by its label text and compared exactly with the "correct"
        // string.
        multipleChoiceSelectedAnswer = selectedButton.GetComponentInChildren<Text>().text;
        var wasCorrect = multipleChoiceSelectedAnswer == multipleChoiceCorrectAnswer;
        if (practicing && !wasCorrect)
        {
            continueButton.interactable = false;
            continueButton.gameObject.SetActive(false);
            foreach (var button in answerButtons)
            {
                var answerText = button.GetComponentInChildren<Text>();

                var incorrectTransform = button.transform.Find("Incorrect");
                if (incorrectTransform != null)
                {
                    incorrectTransform.gameObject.SetActive(button == selectedButton);
                }
            
                var correctTransform = button.transform.Find("Correct");
                if (correctTransform != null)
                {
                    correctTransform.gameObject.SetActive(answerText.text == multipleChoiceCorrectAnswer);
                }

                button.interactable = button != selectedButton;
            }

            multipleChoiceAnswers.Add(new MultipleChoiceAnswer(
                Epoch.Time - multipleChoicePresentAnswerTime,
                multipleChoiceQuestion,
                multipleChoiceSelectedAnswer,
                multipleChoiceCorrectAnswer == multipleChoiceSelectedAnswer));
        }
        else
        {
            foreach (var button in answerButtons)
            {
                button.interactable = button != selectedButton;
                var incorrectTransform = button.transform.Find("Incorrect");
                if (incorrectTransform != null)
                {
                    incorrectTransform.gameObject.SetActive(false);
                }
            
                var correctTransform = button.transform.Find("Correct");
                if (correctTransform != null)
                {
                    correctTransform.gameObject.SetActive(false);
                }
            }

            continueButton.interactable = true;
            continueButton.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Fills the prompt (lowercased and shown in bold) and the choice labels, then resets markers
    /// and button states.
    /// </summary>
    void MultipleChoiceApplyAnswers(JsonObject trial)
    {
        multipleChoiceQuestion = trial["prompt"].AsString.ToLowerInvariant();
        wordText.text = "<b>" + multipleChoiceQuestion + "</b>";
        wordText.gameObject.SetActive(true);

        multipleChoiceCorrectAnswer = (string)trial["correct"];
        multipleChoiceSelectedAnswer = string.Empty;
        // Starts the answer timer that every entry for this item uses.
        multipleChoicePresentAnswerTime = Epoch.Time;

        var choices = (JsonArray)trial["choices"];
        for (var i = 0; i < choices.Count; ++i)
        {
            var component = answerButtons[i];
            var text = component.GetComponentInChildren<Text>();
            text.color = answerButtonColor;
            text.text = (string)choices[i];
            component.gameObject.SetActive(true);
        }

        ResetAnswerButtons();
    }

    /// <summary>
    /// Logs the current selection and moves to the next item. After the last item, it finishes the
    /// stage.
    /// </summary>
    void MultipleChoiceNextAnswer()
    {
        multipleChoiceAnswers.Add(new MultipleChoiceAnswer(
            Epoch.Time - multipleChoicePresentAnswerTime,
            multipleChoiceQuestion,
            multipleChoiceSelectedAnswer,
            multipleChoiceCorrectAnswer == multipleChoiceSelectedAnswer));

        ++multipleChoiceIndex;
        if (multipleChoiceIndex < multipleChoiceData.Count)
        {
            MultipleChoiceApplyAnswers((JsonObject) multipleChoiceData[multipleChoiceIndex]);
        }
        else
        {
            finishTask = true;
        }
    }

    #endregion

    /// <summary>
    /// Loads the configured labels into the continue, yes and no buttons; stage code later relabels
    /// continue where needed.
    /// </summary>
    void ApplyConfiguration()
    {
        configurationOptions = BatteryManager.GetConfiguration<ConfigurationOptions>();
        continueButton.GetComponent<LocalizedButton>().SetText(configurationOptions.ContinueButtonText);
        yesButton.GetComponentInChildren<Text>().text = configurationOptions.YesButtonText;
        noButton.GetComponentInChildren<Text>().text = configurationOptions.NoButtonText;
    }

    /// <summary>
    /// Enables continue again after FinishTask disabled it.
    /// </summary>
    public override void FocusAcquired()
    {
        base.FocusAcquired();
        continueButton.interactable = true;
    }

    public override void FocusLost()
    {
        base.FocusLost();
    }
}
