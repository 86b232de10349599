/*
 * Runs a two-alternative listening task in which each trial plays a cue, two alternatives and a
 * second cue, with one alternative randomly chosen as the target, then waits for the listener to
 * pick one. BeginTask prepares the assessment, stimulus builder and adaptive algorithm and
 * requests the ITI state. Update then drives a task-level state machine and, while in Trial, steps
 * a nested trial-level machine one state per finished sound or pause. Transitions are requested by
 * writing newTaskState or newTrialState and applied by the two Handle methods, which reset the
 * request to MAX. AltInput logs each answer and feeds the algorithm until it reports done.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.UI.Panels;
using RALNOFEN.Users;
using Stimuli;
using PreBuiltNoise = Stimuli.PreBuiltNoise;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Utility;

using LightJson;
using RALNOFEN.IO;
using System.Linq;


/// <summary>
/// Waits are timed against Time.time, while the timestamps that go into the logs come from
/// Epoch.Time.
/// </summary>
public class QAAQTaskEngine : ModePanel {

    public enum TaskChoice
    {
        /// <summary>
        /// Alt1 and Alt2 share their integer values with the matching TrialState members, which
        /// lets HandleTrialTransition compare a trial state with targetTrial by casting both to
        /// int; None equals TrialState.MAX.
        /// </summary>
        Alt1 = TrialState.Alt1,
        Alt2 = TrialState.Alt2,
        None = TrialState.MAX
    }

    /// <summary>
    /// MAX is never entered as a working state; held in newTaskState it means no transition is
    /// pending.
    /// </summary>
    public enum TaskState
    {
        Menu,
        Trial,
        Response,
        Feedback,
        ITI,
        AwaitingStimulus,
        MAX
    }

    /// <summary>
    /// Update advances a trial by adding one to the current value, so these run in declaration
    /// order: PreTrialFrame, Cue1, Cue1Pause, Alt1, Alt1Pause, Alt2, Alt2Pause, Cue2, then MAX,
    /// which ends the trial and requests Response; reordering the members changes the trial
    /// sequence.
    /// </summary>
    [Serializable]
    public enum TrialState
    {
        PreTrialFrame,
        Cue1,
        Cue1Pause,
        Alt1,
        Alt1Pause,
        Alt2,
        Alt2Pause,
        Cue2,
        MAX
    }

    [HeaderAttribute("Engine References")]
    [SerializeField]
    private RALNOFENClipPlayer clipPlayer;

    /// <summary>
    /// Each style has its own container of four buttons; BeginTask activates only one container,
    /// and the style-based properties below pick the matching buttons.
    /// </summary>
    [HeaderAttribute("Classic Task Buttons")]
    [SerializeField]
    private GameObject classicTaskButtonContainer;
    [SerializeField]
    private PsuedoButton preCueButton;
    [SerializeField]
    private PsuedoButton alt1Button;
    [SerializeField]
    private PsuedoButton alt2Button;
    [SerializeField]
    private PsuedoButton postCueButton;

    [HeaderAttribute("Fun Task Buttons")]
    [SerializeField]
    private GameObject funTaskButtonContainer;
    [SerializeField]
    private PsuedoButton preCueFunButton;
    [SerializeField]
    private PsuedoButton alt1FunButton;
    [SerializeField]
    private PsuedoButton alt2FunButton;
    [SerializeField]
    private PsuedoButton postCueFunButton;

    [HeaderAttribute("Stylish Buttons")]
    [SerializeField]
    private GameObject stylishButtonContainer;
    [SerializeField]
    private PsuedoButton preCueStylishButton;
    [SerializeField]
    private PsuedoButton alt1StylishButton;
    [SerializeField]
    private PsuedoButton alt2StylishButton;
    [SerializeField]
    private PsuedoButton postCueStylishButton;

    [HeaderAttribute("Task Displays")]
    [SerializeField]
    private Text ParameterDisplay;
    [SerializeField]
    private Image funBackground;

    [HeaderAttribute("Control Elements")]
    [SerializeField]
    private Button quitButton;

    /// <summary>
    /// Returns the pre-cue button of the active style; an unexpected style logs an error and falls
    /// back to the sterile set. The other three properties follow the same pattern, so all of them
    /// depend on style being set in BeginTask.
    /// </summary>
    private PsuedoButton PreCueButton
    {
        get
        {
            switch (style)
            {
                case IntervalStyle.Sterile:
                    return preCueButton;
                case IntervalStyle.Cartoon:
                    return preCueFunButton;
                case IntervalStyle.Stylish:
                    return preCueStylishButton;
                default:
                    Debug.LogError(string.Format(
                        "Unexpected IntervalStyle: {0}", style));
                    return preCueButton;
            }
        }
    }
    private PsuedoButton Alt1Button
    {
        get
        {
            switch (style)
            {
                case IntervalStyle.Sterile:
                    return alt1Button;
                case IntervalStyle.Cartoon:
                    return alt1FunButton;
                case IntervalStyle.Stylish:
                    return alt1StylishButton;
                default:
                    Debug.LogError(string.Format(
                        "Unexpected IntervalStyle: {0}", style));
                    return alt1Button;
            }
        }
    }
    private PsuedoButton Alt2Button
    {
        get
        {
            switch (style)
            {
                case IntervalStyle.Sterile:
                    return alt2Button;
                case IntervalStyle.Cartoon:
                    return alt2FunButton;
                case IntervalStyle.Stylish:
                    return alt2StylishButton;
                default:
                    Debug.LogError(string.Format(
                        "Unexpected IntervalStyle: {0}", style));
                    return alt2Button;
            }
        }
    }
    private PsuedoButton PostCueButton
    {
        get
        {
            switch (style)
            {
                case IntervalStyle.Sterile:
                    return postCueButton;
                case IntervalStyle.Cartoon:
                    return postCueFunButton;
                case IntervalStyle.Stylish:
                    return postCueStylishButton;
                default:
                    Debug.LogError(string.Format(
                        "Unexpected IntervalStyle: {0}", style));
                    return postCueButton;
            }
        }
    }

    /// <summary>
    /// When set, the next Update goes straight to HandleTaskTransition, which forces Menu and
    /// aborts the battery instead of advancing it.
    /// </summary>
    private bool quitting;
    private bool showParams;
    private bool showFeedback;

    /// <summary>
    /// Set once per run in BeginTask and read by the four button properties on every access.
    /// </summary>
    private IntervalStyle style;

    private ConfigurationOptions configurationOptions;


    /* Assorted Data To Save */
    private double a1time = -1;
    /// <summary>
    /// Epoch timestamps for the start of Cue1, Alt1, Alt2 and Cue2, written by
    /// HighlightTrialButton; they start at -1, keep the previous trial's values until overwritten,
    /// and AltInput logs them in the order q1, a1, a2, q2.
    /// </summary>
    private double q1time = -1;
    private double q2time = -1;
    private double a2time = -1;
    /// <summary>
    /// Passed to stim.BuildSet at the start of every ITI to request the next trial's sounds.
    /// </summary>
    private readonly bool[] trialSet = new bool[] {
        true, false, false, false };
    /// <summary>
    /// Set in BeginTask and passed to LogAssessment when the run ends.
    /// </summary>
    private double taskStartTime = -1;
    private string assessmentName = "";


    /* Task Data */
    private AssessmentInfo assessment;
    /// <summary>
    /// Null when the assessment's task configuration is not an IIntervalTaskParameters, in which
    /// case BeginTask stops early.
    /// </summary>
    private IIntervalTaskParameters intervalTask;
    private IBinaryOutcomeAlgorithm algorithm;
    private StimulusCollectionRenderer stim;
    private RALNOFEN.Scripting.GlobalRuntimeContext scriptContext;

    /// <summary>
    /// Clips for the current trial, indexed by HandleTrialTransition as 0 for the target
    /// alternative, 1 for the other alternative, 2 for the first cue and 3 for the second cue.
    /// </summary>
    private RALNOFEN.Audio.IBGCStream[] stimuli;
    private int trialNum;

    /// <summary>
    /// Target of the current trial, drawn when Trial begins; None until the first trial.
    /// </summary>
    TaskChoice targetTrial = TaskChoice.None;


    /* Task and Trial State Machines */
    TaskState taskState = TaskState.MAX;
    /// <summary>
    /// taskState stays MAX until the first transition; newTaskState and newTrialState hold MAX
    /// whenever no transition is pending.
    /// </summary>
    TaskState newTaskState = TaskState.MAX;
    TrialState trialState = TrialState.MAX;
    TrialState newTrialState = TrialState.MAX;

    /// <summary>
    /// Shared deadline, in Time.time seconds, for the ITI wait, the pause trial states and the
    /// feedback display; only one of these is active at a time, so one timer serves all three.
    /// </summary>
    float fStateTimer;


    void Awake()
    {
        // The quit button gets its listener and is then hidden at the end of Awake. The
        // alternative buttons of all three styles are wired to AltInput, so whichever set
        // BeginTask shows responds; the cue buttons get no handlers.
        quitButton.onClick.AddListener(new UnityEngine.Events.UnityAction(QuitButtonPressed));

        // Classic Epoch buttons
        alt1Button.onClick += delegate { AltInput(TaskChoice.Alt1); };
        alt2Button.onClick += delegate { AltInput(TaskChoice.Alt2); };

        // Fun Epoch buttons
        alt1FunButton.onClick += delegate { AltInput(TaskChoice.Alt1); };
        alt2FunButton.onClick += delegate { AltInput(TaskChoice.Alt2); };

        // Stylish Epoch buttons
        alt1StylishButton.onClick += delegate { AltInput(TaskChoice.Alt1); };
        alt2StylishButton.onClick += delegate { AltInput(TaskChoice.Alt2); };

        // hides quit button
        quitButton.gameObject.SetActive(false);
    }
    // Update is called once per frame - implements AAQ task state machine
    private void Update()
    {
        // If the new state has been set, go ahead and transition into the new state.
        if(quitting || newTaskState != TaskState.MAX)
        {
            // A pending request or a quit is applied first and the rest of the frame is skipped,
            // so a state's checks begin only on the frame after it was entered.
            HandleTaskTransition();
            return;
        }

        switch(taskState)
        {
            case TaskState.ITI:
                // ITI waits for the inter-trial timer. It then either ends the run when the
                // algorithm reports done, or starts the next trial if the sounds requested at ITI
                // entry are ready.
                if(Time.time > fStateTimer)
                {
                    if (algorithm.IsDone())
                    {
                        // Ending the run logs the outputs filled from the script context, together
                        // with the start time and the serialized context, then saves player data
                        // and requests Menu, which advances the battery.
                        JsonArray postParams = assessment.PopulateOutputs(scriptContext);
                        LogManager.LogAssessment(assessmentName,
                            taskStartTime, postParams, scriptContext.Serialize(), null);
                        PlayerData.Save();

                        newTaskState = TaskState.Menu;
                        PreBuiltNoise.ContinuousClipPlayer.Stop();
                    }
                    else
                    {

                        // Sounds that are not yet ready send the task to AwaitingStimulus, which
                        // repeats these readiness checks every frame without the timer.
                        if (stim.AllSoundsReady)
                        {
                            // A stimulus error quits the battery through ConfirmQuit and shows the
                            // report; clearing errorReport keeps the same report from being shown
                            // again on a later frame.
                            if (!String.IsNullOrEmpty(stim.errorReport))
                            {
                                ConfirmQuit();
                                ModalDialog.ShowSimpleModal(
                                    ModalDialog.Mode.OK,
                                    "Stimulus Error",
                                    stim.errorReport);
                                stim.errorReport = null;
                            }
                            else if (stim.cachedExceptions.Count > 0)
                            {
                            }
                            else
                            {
                                newTaskState = TaskState.Trial;
                            }
                        }
                        else
                        {
                            newTaskState = TaskState.AwaitingStimulus;
                        }
                    }
                }
                break;
            case TaskState.AwaitingStimulus:
                if (stim.AllSoundsReady)
                {
                    if (!String.IsNullOrEmpty(stim.errorReport))
                    {
                        ConfirmQuit();
                        ModalDialog.ShowSimpleModal(
                            ModalDialog.Mode.OK,
                            "Stimulus Error",
                            stim.errorReport);
                        stim.errorReport = null;
                    }
                    else if (stim.cachedExceptions.Count > 0)
                    {
                    }
                    else
                    {
                        newTaskState = TaskState.Trial;
                    }

                }
                break;
            case TaskState.Trial:
                // Each frame tests the current trial state. When it is complete, the next state is
                // one enum value higher; for example, Alt1Pause ends after the inter-stimulus
                // interval and Alt2 starts. Moving past Cue2 yields MAX.
                if(CheckTrialStateStatus(trialState))
                {
                    newTrialState = (TrialState)((int)trialState + 1);
                    HandleTrialTransition();
                }
                break;
            case TaskState.Feedback:
                // Feedback lasts the FeedbackDuration that AltInput put into fStateTimer, after
                // which the next ITI begins.
                if (Time.time > fStateTimer)
                {
                    newTaskState = TaskState.ITI;
                }
                break;
            // Menu and Response wait for outside input: the battery manager after Menu, and
            // AltInput during Response.
            case TaskState.Menu:
                break;
            case TaskState.Response:
                break;
            default:
                Debug.LogError(string.Format(
                    "Unexpected TaskState: {0}", taskState));
                break;
        }

        // Requests made during this frame, such as Response from the trial machine or Trial from
        // ITI, are applied now rather than on the next frame.
        if(newTaskState != TaskState.MAX)
        {
            HandleTaskTransition();
        }
    }

    /* UI BUTTON METHODS */

    private void QuitButtonPressed()
    {
        // Quitting needs confirmation; only OK calls ConfirmQuit, and Cancel leaves the task
        // running.
        ModalDialog.ShowSimpleModal(
            ModalDialog.Mode.Confirm,
            "Confirm Quit",
            "Are you sure you want to quit the current battery?",
            delegate(ModalDialog.Response response)
            {
                switch(response)
                {
                    case ModalDialog.Response.OK:
                        ConfirmQuit();
                        break;
                    case ModalDialog.Response.Cancel:
                        break;
                    default:
                        Debug.LogError(string.Format(
                            "Unexpected ModalDialog.Response: {0}", response));
                        break;
                }
            }
        );
    }

    private void ConfirmQuit()
    {
        // Both players stop at once, but the state change waits for the next Update, which sees
        // quitting and forces Menu.
        clipPlayer.Stop();
        PreBuiltNoise.ContinuousClipPlayer.Stop();
        quitting = true;
    }

    /* BEHAVIOR HELPER METHODS */

    // AAQ TRIAL STATE MACHINE
    public void HandleTrialTransition()
    {
        // Entering a sound state highlights its button and starts its clip. Entering a pause
        // clears the highlights and sets the timer. CheckTrialStateStatus later decides when each
        // state ends.
        switch(newTrialState)
        {
            // PreTrialFrame is only ever set directly by HandleTaskTransition, so a request for it
            // here is reported as an error.
            case TrialState.PreTrialFrame:
                Debug.LogError(string.Format(
                    "Invalid newTrialState: {0}", newTrialState));
                break;
            case TrialState.Cue1:
                HighlightTrialButton(newTrialState);
                clipPlayer.PlayStream(stimuli[2]);
                break;
            case TrialState.Cue2:
                HighlightTrialButton(newTrialState);
                clipPlayer.PlayStream(stimuli[3]);
                break;
            case TrialState.Alt1:
            case TrialState.Alt2:
                HighlightTrialButton(newTrialState);
                // Because of the int cast, a target of Alt2 makes the Alt1 state play stimuli[1]
                // and the Alt2 state play stimuli[0].
                clipPlayer.PlayStream(
                    stimuli[(int)newTrialState == (int)targetTrial ? 0 : 1]);
                break;
            case TrialState.Cue1Pause:
            case TrialState.Alt1Pause:
            case TrialState.Alt2Pause:
                HighlightTrialButton(newTrialState);
                fStateTimer = Time.time
                    + (float)intervalTask.InterStimulusInterval;
                break;
            case TrialState.MAX:
                // MAX clears all four highlights and requests Response, which Update applies in
                // the same frame.
                HighlightTrialButton(newTrialState);
                newTaskState = TaskState.Response;
                break;
            default:
                Debug.LogError(string.Format(
                    "Unexpected TrialState: {0}", newTrialState));
                break;
        }

        // The request is consumed here so that Update does not act on it again.
        trialState = newTrialState;
        newTrialState = TrialState.MAX;
    }

    // AAQ TASK STATE MACHINE
    public void HandleTaskTransition()
    {
        // A quit overrides whatever transition was requested.
        if(quitting)
        {
            newTaskState = TaskState.Menu;
        }

        switch(newTaskState)
        {
            case TaskState.Menu:
                /* Force Clear Buttons */
                PreCueButton.BeginITI();
                Alt1Button.BeginITI();
                Alt2Button.BeginITI();
                PostCueButton.BeginITI();

                taskState = newTaskState;

                newTaskState = TaskState.MAX;
                // The quit flag is reset before the battery is aborted, and the early return skips
                // the shared assignments at the end of the method.
                if(quitting)
                {
                    quitting = false;
                    BatteryManager.AbortBattery();
                }
                else
                {
                    BatteryManager.AdvanceBatteryStage();
                }
                return;
            case TaskState.ITI:
                // The next trial's sounds start building at the start of the wait, so building
                // overlaps the InterTrialInterval; with an interval of 1.5 the timer is set to
                // Time.time + 1.5 seconds.
                stim.BuildSet(trialSet);
                fStateTimer = Time.time + (float)intervalTask.InterTrialInterval;

                // Clear State Buttons
                PreCueButton.BeginITI();
                Alt1Button.BeginITI();
                Alt2Button.BeginITI();
                PostCueButton.BeginITI();

                if(showParams)
                {
                    ParameterDisplay.text = assessment.GetControlledParameterDisplay();
                }
                break;
            case TaskState.Trial:
                // Clips are fetched, passed through EqualizeAndCenter with the minimum stimulus
                // interval, and copied to an array for index access during the trial.
                stimuli = stim.GetClips().EqualizeAndCenter(intervalTask.MinimumStimulusInterval).ToArray();
                // Random.value lies in [0, 1], so values above 0.5 pick Alt1 and the rest pick
                // Alt2, about evenly.
                targetTrial = (UnityEngine.Random.value > 0.5f ? TaskChoice.Alt1 : TaskChoice.Alt2);

                // PreTrialFrame completes immediately in CheckTrialStateStatus, so Cue1 begins on
                // the next Update.
                trialState = TrialState.PreTrialFrame;
                break;
            case TaskState.Response:
                // Only the two alternative buttons receive true; the cue buttons receive false.
                PreCueButton.BeginResponse(false);
                Alt1Button.BeginResponse(true);
                Alt2Button.BeginResponse(true);
                PostCueButton.BeginResponse(false);
                break;
            case TaskState.Feedback:
                break;
            case TaskState.AwaitingStimulus:
                break;
            default:
                Debug.LogError(string.Format(
                    "Unexpected TaskState: {0}", newTaskState));
                break;
        }

        taskState = newTaskState;
        newTaskState = TaskState.MAX;
    }

    // AAQ HELPER METHODS /////////////////////////////////////////////////////


    // Returns true once the current TrialState is complete
    private bool CheckTrialStateStatus(TrialState state)
    {
        // Sound states end when the clip player stops, and pause states end when Time.time passes
        // the fStateTimer set on entry. An unknown state logs an error and counts as complete, so
        // the machine moves on.
        switch(state)
        {
            case TrialState.PreTrialFrame:
                return true;
            case TrialState.Cue1:
            case TrialState.Alt1:
            case TrialState.Alt2:
            case TrialState.Cue2:
                return !clipPlayer.IsPlaying;
            case TrialState.Cue1Pause:
            case TrialState.Alt1Pause:
            case TrialState.Alt2Pause:
                return (Time.time > fStateTimer);
            default:
                Debug.LogError(string.Format(
                    "Unexpected TrialState: {0}", state));
                return true;
        }
    }

    // Manager for highlighted button transitions (from dim to bright)
    // AAQ - Bright denotes time for response
    public void HighlightTrialButton(TrialState state)
    {
        // Each button is cued only when the state is its own sound, so pause states and MAX leave
        // all four buttons uncued.
        switch(state)
        {
            case TrialState.Cue1:
            case TrialState.Cue1Pause:
            case TrialState.Alt1:
            case TrialState.Alt1Pause:
            case TrialState.Alt2:
            case TrialState.Alt2Pause:
            case TrialState.Cue2:
            case TrialState.MAX:
                PreCueButton.Cue(state == TrialState.Cue1);
                Alt1Button.Cue(state == TrialState.Alt1);
                Alt2Button.Cue(state == TrialState.Alt2);
                PostCueButton.Cue(state == TrialState.Cue2);
                break;
            default:
                Debug.LogError(string.Format(
                    "Unexpected TrialState: {0}", state));
                break;
        }

        // Records when each sound state began, in Epoch time, for the trial log.
        switch (state)
        {
            case TrialState.Cue1:
                q1time = Epoch.Time;
                break;
            case TrialState.Alt1:
                a1time = Epoch.Time;
                break;
            case TrialState.Alt2:
                a2time = Epoch.Time;
                break;
            case TrialState.Cue2:
                q2time = Epoch.Time;
                break;
        }
    }

    public void BeginTask(
        AssessmentInfo assessmentInfo,
        RALNOFEN.Scripting.GlobalRuntimeContext scriptContext)
    {

        // Parameters are initialized before TaskConfiguration is read. The configuration text is
        // applied before the type check, so the UI labels are set even if the task stops there.
        this.scriptContext = scriptContext;

        assessment = assessmentInfo.Clone();
        assessment.InitializeParameters(scriptContext);
        intervalTask = assessment.TaskConfiguration as IIntervalTaskParameters;

        ApplyConfiguration();

        // A wrong configuration type shows a modal and advances the battery only once it closes;
        // no state transition is requested.
        if(intervalTask == null) {
            // Didn't receive a valid stimulus format
            ModalDialog.ShowSimpleModal(
                ModalDialog.Mode.OK,
                "Unknown Failure",
                "QAAQTaskEngine received inappropriate Stimulus type.  "
                    + "Report to developer.",
                _ =>
                {
                    BatteryManager.AdvanceBatteryStage();
                }
            );
            return;
        }

        // The stimulus builder, scripts and algorithm are then set up for this run.
        stim = assessment.StimulusCollection.ConstructSound();
        assessment.InitializeScripts(scriptContext);
        algorithm = intervalTask.GetAlgorithm();
        algorithm.Initialize(0.5);

        assessment.InitializeAssessment();

        // trialNum counts from 0 and is incremented after each logged answer.
        trialNum = 0;
        taskStartTime = Epoch.Time;

        // SET TASK NAME
        assessmentName = assessment.Name;
        // Unnamed assessments are named from their stimulus titles: titles "Tone" and "Noise" give
        // "Custom_Tone_Noise". The name is then made filename-safe before the log file is created.
        if(String.IsNullOrEmpty(assessmentName)) {
            assessmentName = "Custom_" + String.Join("_",
                assessment.StimulusCollection.Stimuli.Select(x => x.ItemTitle));
        }

        assessmentName = FilePath.SanitizeForFilename(assessmentName);
        
        LogManager.CreateNewAssessmentLogFile(assessmentName, TaskType._4I2A, assessment, scriptContext.Serialize());
        

        // Set UI Style
        style = intervalTask.IntervalStyle;
        switch (style)
        {
            case IntervalStyle.Cartoon:
                funBackground.gameObject.SetActive(true);
                funTaskButtonContainer.SetActive(true);
                stylishButtonContainer.SetActive(false);
                classicTaskButtonContainer.SetActive(false);
                break;
            case IntervalStyle.Stylish:
                funBackground.gameObject.SetActive(false);
                funTaskButtonContainer.SetActive(false);
                stylishButtonContainer.SetActive(true);
                classicTaskButtonContainer.SetActive(false);
                break;
            case IntervalStyle.Sterile:
                funBackground.gameObject.SetActive(false);
                funTaskButtonContainer.SetActive(false);
                stylishButtonContainer.SetActive(false);
                classicTaskButtonContainer.SetActive(true);
                break;
        }
        // Cartoon style gets a black panel background, and the other styles a fixed gray.
        GetComponent<Image>().color = (style == IntervalStyle.Cartoon)
            ? Color.black : new Color(0.1568f, 0.1568f, 0.1568f);
        

        // The first Update applies this request and starts the first ITI.
        newTaskState = TaskState.ITI;

        // Testing features decide whether controlled parameters are shown (and refreshed at each
        // ITI) and whether AltInput shows feedback.
        showParams = assessment.TestingFeatures.GetDisplayParameters();
        showFeedback = assessment.TestingFeatures.GetDisplayFeedback();

        ParameterDisplay.gameObject.SetActive(showParams);
        if(showParams)
        {
            ParameterDisplay.text = assessment.GetControlledParameterDisplay();
        }

        /* Force Clear Buttons */
        PreCueButton.BeginITI();
        Alt1Button.BeginITI();
        Alt2Button.BeginITI();
        PostCueButton.BeginITI();
    }

    public void AltInput(TaskChoice choice)
    {
        // Any playing clip stops as soon as a choice arrives.
        clipPlayer.Stop();

        var isCorrect = (choice == targetTrial);
        int stimulusResult;
        // stimulusResult encodes the target and responseResult the choice, both as 0 for Alt1 and
        // 1 for Alt2; a choice of None gives -1. For example, target Alt2 and choice Alt1 log 1, 0
        // and incorrect.
        switch (targetTrial)
        {
            case TaskChoice.Alt1:
                stimulusResult = 0;
                break;
            case TaskChoice.Alt2:
                stimulusResult = 1;
                break;
            default:
                Debug.LogError(string.Format(
                    "Unexpected TaskChoice: {0}", targetTrial));
                stimulusResult = 0;
                break;
        }
        var responseResult = choice == TaskChoice.Alt1 ? 0 : (choice == TaskChoice.Alt2 ? 1 : -1);

        // The log receives the latest cue and alternative start times, then the answer time and
        // the assessment's logged parameters; the algorithm receives only correctness.
        LogManager.LogIntervalTrial(trialNum, stimulusResult, responseResult, isCorrect, new JsonArray {q1time, a1time, a2time, q2time}, Epoch.Time, assessment.GetLoggedParameters());
        algorithm.SubmitTrialResult(isCorrect);

        // With feedback on, only the chosen button shows it, for FeedbackDuration seconds, and
        // Update moves to ITI once fStateTimer passes; with feedback off, the ITI is requested at
        // once.
        if(showFeedback)
        {
            float fFeedbackTimer = (float)intervalTask.FeedbackDuration;
            switch(choice)
            {
                case TaskChoice.Alt1:
                    Alt1Button.Feedback(isCorrect, fFeedbackTimer);
                    Alt2Button.NoFeedback();
                    break;
                case TaskChoice.Alt2:
                    Alt1Button.NoFeedback();
                    Alt2Button.Feedback(isCorrect, fFeedbackTimer);
                    break;
                default:
                    Debug.LogError(string.Format(
                        "Unrecognized TaskChoice: {0}", choice));
                    break;
            }

            fStateTimer = Time.time + fFeedbackTimer;
            newTaskState = TaskState.Feedback;
        }
        else
        {
            newTaskState = TaskState.ITI;
        }

        // Incremented after logging, so the first trial is logged as 0.
        ++trialNum;
    }
    public override void FocusAcquired()
    {

    }

    public override void FocusLost()
    {
        // Clears both players, lets the assessment clean up and drops this run's references;
        // BeginTask rebuilds all of them.
        clipPlayer.Clear();
        PreBuiltNoise.ContinuousClipPlayer.Clear();
        assessment.Cleanup();
        stimuli = null;
        stim = null;
        assessment = null;
        algorithm = null;
        intervalTask = null;
    }

    /* CONFIGURATION OPTIONS */
    [PropertyChoiceTitle("QAAQ Options", "QAAQOptions", ChoiceRenderingModifier.Normal)]
    [StringFieldDisplay("ParameterDisplayText", "Parameter Display Text", "Parameters")]
    [StringFieldDisplay("QuitButtonText", "Quit Button Text", "Quit")]
    public class ConfigurationOptions : CommonPropertyGroup, IBatteryStageConfiguration
    {
        public string BatteryStageName
        {
            get
            {
                return "QCCQ";
            }
        }

        [DisplayInputField("ParameterDisplayText")]
        public string ParameterDisplayText { get; set; }

        [DisplayInputField("QuitButtonText")]
        public string QuitButtonText { get; set; }
    }

    private void ApplyConfiguration()
    {
        // Reads this stage's options from the battery manager and writes the two strings into the
        // localized text components; when showParams is set, ParameterDisplay's text is later
        // replaced with the controlled parameter values.
        configurationOptions =
            BatteryManager.GetConfiguration<ConfigurationOptions>();

        quitButton.GetComponent<LocalizedButton>().SetText(
            configurationOptions.QuitButtonText);
        ParameterDisplay.GetComponent<LocalizedText>().SetText(
            configurationOptions.ParameterDisplayText);
    }
}
