/*
 * Runs a connect-the-circles drawing task on a drawing surface. It sizes the circles from screen
 * DPI, lays them out, and judges each stroke as it enters the next correct circle or a wrong one.
 * It also recolours and fades strokes and circles, and records stats and an event log. Control
 * starts in BeginTask, which stores the stage and turns on PortraitAcquired; that override
 * computes pixel sizes and calls InitTask, which branches on the stage type and builds the layout
 * through SetCircleGrid. During drawing, the drag callbacks from the drawing client feed
 * EnteredCircle and ExitedCircle, which advance lastCorrectCircle through SetLastCorrectCircle and
 * count errors. Update polls stop and soft-continue conditions, and FinishTask logs, takes a
 * screenshot and advances the battery. A reconstruction mode replays a logged JSON event stream as
 * fake pointer events and swaps the geometric circle test for the logged circle label.
 */
using System.Collections.Generic;
using System.Linq;
using ACT.Utility;
using RALNOFEN.Audio;
using RALNOFEN.Scripting;
using RALNOFEN.DataStructures.Generic;
using RALNOFEN.Mathematics;
using RALNOFEN.Utility;
using RALNOFEN.Drawing;
using RALNOFEN.UI.Dialogs;
using UnityEngine;
using UnityEngine.UI;
using RALNOFEN.Parameters;
using LightJson;
using RALNOFEN.Users;
using System.Collections;
using ACT.TrailMaking;

/// <summary>
/// The real layout work does not happen in BeginTask; BeginTask only sets AllowPortraitAcquired,
/// and the PortraitAcquired override does the sizing and calls InitTask.
/// </summary>
public class TrailMakingTaskEngine : PortraitModePanel
{
    #region Serialized Fields

    [Header("Engine References")]
    [SerializeField]
    private RALNOFENClipPlayer clipPlayer = null;
    
    /// <summary>
    /// Each size is a unit and value pair that PortraitAcquired converts to pixels at the current
    /// DPI through DrawingMath.ConvertToPixels; the pixel results live in penPixelRadius,
    /// circlePixelRadius and maximumContinuePathPixelDistance.
    /// </summary>
    [Header("Sizes")]
    [SerializeField]
    private SizeUnit penRadiusUnit = SizeUnit.Centimeters;
    [SerializeField]
    private float penRadius = 0.1f;
    [SerializeField]
    private SizeUnit circleRadiusUnit = SizeUnit.Centimeters;
    /// <summary>
    /// Before conversion this radius is scaled by how much of an 8.5 by 11 inch area the image
    /// covers, and afterwards it is clamped to between 2.5% and 5% of the smaller image dimension.
    /// </summary>
    [SerializeField]
    private float circleRadius = 0.67f;
    [SerializeField]
    private SizeUnit maximumContinuePathDistanceUnit = SizeUnit.Centimeters;
    /// <summary>
    /// Sets how far a new stroke may start from the existing unfinished path and still be joined to
    /// it in OnDragBegin.
    /// </summary>
    [SerializeField]
    private float maximumContinuePathDistance = 0.67f;

    [Header("Task Elements")]
    [SerializeField]
    private Text title = null;
    [SerializeField]
    private Text instructions = null;
    [SerializeField]
    private Text shortInstructions = null;
    [SerializeField]
    private Text completeText = null;
    [SerializeField]
    private DrawingImageClient drawingImageClient = null;
    [SerializeField]
    private Button continueButton = null;
    [SerializeField]
    private Button replayButton = null;
    [SerializeField]
    private Button quitButton = null;

    /// <summary>
    /// Strokes start in drawingColor (correct) or incorrectColor (wrong) and fade to correctColor
    /// or incorrectFadedColor through FadingPath; circles flash correctCircleColor or
    /// incorrectCircleColor and fade back to black.
    /// </summary>
    [Header("Colors")]
    [SerializeField]
    private Color drawingColor = new Color(0, 0, 0);
    [SerializeField]
    private Color correctColor = new Color(0.36f, 0.36f, 0.36f);
    [SerializeField]
    private Color incorrectColor = new Color(1, 0, 0);
    [SerializeField]
    private Color incorrectFadedColor = new Color(1, 0.5f, 0.5f);
    [SerializeField]
    private Color correctCircleColor = new Color(0, 1, 0);
    [SerializeField]
    private Color incorrectCircleColor = new Color(1, 0, 0);
    /// <summary>
    /// Awake raises this to fastFadeTimeMS if it is lower, so a slow fade never finishes before a
    /// fast one.
    /// </summary>
    [SerializeField]
    private long slowFadeTimeMS = 5000;
    [SerializeField]
    private long fastFadeTimeMS = 500;

    [Header("Prefabs")]
    [SerializeField]
    private GameObject circlePrefab = null;
    [SerializeField]
    private GameObject arrowPrefab = null;
    [SerializeField]
    private GameObject startEndPrefab = null;

    /// <summary>
    /// Both values are handed to the Bouncer built in Awake, which animates the hint arrow each
    /// frame from Update.
    /// </summary>
    [Header("Instructions")]
    [SerializeField]
    private float arrowBounceLength = 75f;
    [SerializeField]
    private float arrowBounceSpeed = 2f;

    #endregion

    #region Private Fields

    /// <summary>
    /// Set by BeginTask, passed to the stage's PopulateScriptContextOutputs in FinishTask, and
    /// cleared by ResetTask.
    /// </summary>
    private GlobalRuntimeContext taskScriptContext;
    /// <summary>
    /// The runtime type of this object selects behaviour: instructions, demonstration and task
    /// stages each take a different branch. Stats and event logging run only when it is a
    /// TrailMakingTaskStageInfo.
    /// </summary>
    private TrailMakingBaseStageInfo baseStageInfo;

    private GameObject arrowGameObject;
    private LocalizedText arrowGameObjectLocalizedText;

    private double taskStartTime;

    /// <summary>
    /// Saved in FocusAcquired and written back in FocusLost; -1 until focus is first acquired.
    /// </summary>
    private int originalTargetFramerate = -1;

    /// <summary>
    /// Set true only for task stages in InitTask. Demonstration strokes come from SampleDrawer's
    /// callback rather than the drag handlers, so this gate does not apply to them.
    /// </summary>
    private bool stateAllowsDrawing;

    /// <summary>
    /// Recreated in PortraitAcquired and set to null in FinishTask; the drag handlers refuse input
    /// or skip stats while it is null.
    /// </summary>
    private TrailMakingTaskSummaryData summaryData;

    // The difference between the border of an image and our invisible border within which we will not mark as
    // being in error. This border is supposed to account for our less than pixel-perfect code, since our coords
    // come from mouse movements converted to 0-1.
    private const float safeAreaHalfLength = 0.061f;

    /// <summary>
    /// Set by ConfirmQuit. Every drag handler rejects input while it is set, and Update performs
    /// the teardown on its next frame.
    /// </summary>
    private bool quitting;

    /// <summary>
    /// The three pixel sizes below start at 1 and hold real values only after PortraitAcquired has
    /// run.
    /// </summary>
    private float penPixelRadius = 1;
    private float circlePixelRadius = 1;
    private float maximumContinuePathPixelDistance = 1;

    // Circle info.
    private const float circlePixelTolerance = 5;
    /// <summary>
    /// Loaded by ApplyConfiguration in BeginTask. It is read by SetCircleGrid,
    /// AttachArrowGameObject and the completion texts, so it must be set before InitTask runs.
    /// </summary>
    private ConfigurationOptions configurationOptions;
    /// <summary>
    /// Null when no grid is loaded, for example on an instructions stage. Most handlers return
    /// early on null, and its circle order defines the required visiting order.
    /// </summary>
    private CircleGrid circleGrid;
    /// <summary>
    /// Index-aligned with circleGrid.Circles, because EnteredCircle and IncrementErrorCount look up
    /// objects by circle index; both are rebuilt together in SetCircleGrid.
    /// </summary>
    private readonly List<GameObject> circleGameObjects = new List<GameObject>();
    /// <summary>
    /// New objects come from BuildCircleObject. Check-in hides an object and check-out shows it
    /// again, and SetCircleGrid returns every object before laying out a new grid.
    /// </summary>
    private ConstructingPool<GameObject> circlePool;

    private GameObject beginText;
    private GameObject endText;

    /// <summary>
    /// Index of the last circle reached in the correct order; -1 means none yet. It is only changed
    /// through SetLastCorrectCircle, which also updates timing, summary and the Continue button.
    /// </summary>
    private int lastCorrectCircle = -1;
    /// <summary>
    /// Stops the same wrong circle from counting as an error again until progress is made. It is
    /// reset to -1 by SetLastCorrectCircle and EndErrorHelp.
    /// </summary>
    private int lastIncorrectCircle = -1;
    /// <summary>
    /// Circle the pointer is currently inside, or -1 when outside, so that entering a circle is
    /// judged once per visit rather than once per point.
    /// </summary>
    private int lastIntersectedCircle = -1;

    /// <summary>
    /// Points drawn since the last MarkLastLine. MarkLastLine hands the list itself to a FadingPath
    /// and then starts a new list, so a handed-off list is never appended to again.
    /// </summary>
    private List<Vector2Int> currentPath = new List<Vector2Int>();
    /// <summary>
    /// Holds the stroke shown in the incorrect colours while error help is active. EndErrorHelp
    /// fades it to correctColor and clears it.
    /// </summary>
    private List<Vector2Int> currentRedPath = new List<Vector2Int>();

    /// <summary>
    /// Advanced once per frame in Update; owns every running stroke and circle fade.
    /// </summary>
    private readonly FadingManager fadingManager = new FadingManager();

    // begin sample stuff
    private SampleDrawer demonstrationDrawer;
    /// <summary>
    /// Epoch time at which the demonstration animation finished. While it is nonzero,
    /// SetLastCorrectCircle keeps the Continue button visible.
    /// </summary>
    private double demonstrationDrawerEndTime;
    /// <summary>
    /// Nonzero only while a looping demonstration is pausing before it replays.
    /// </summary>
    private double lastDemonstrationDrawerEnd;
    // end sample stuff

    // Bouncer
    private Bouncer arrowBouncer;

    // Logging
    private TrailMakingTaskLog eventLog;
    /// <summary>
    /// When this is false, the pen already draws in correctColor (see FocusAcquired), so correct
    /// strokes need no recolouring in MarkLastLine.
    /// </summary>
    private bool UseDrawingColor { get {
        // if in reconstruct log mode, we don't know what the user's config file is experiencing,
        // so assume they are using the drawing color. If the user is not, the color will
        // reflect the correct color.
        return configurationOptions == null || configurationOptions.UseDrawingColor;
    } }

    // Errors
    private bool safeAreaEnabled = false;
    /// <summary>
    /// When on, error help also waits until the time since the last correct circle reaches 1.5
    /// times the average gap between correct circles.
    /// </summary>
    private bool safeTimeEnabled = false;
    /// <summary>
    /// Epoch.Time of the latest correct circle, 0 before the first one. Update divides the elapsed
    /// difference by 1000 to compare it with SoftContinueTime in seconds.
    /// </summary>
    private double lastCorrectCircleTime = 0;
    /// <summary>
    /// Set once the Continue button has been shown for taking too long since the last correct
    /// circle; cleared each time a new correct circle is reached.
    /// </summary>
    private bool softContinueReached = false;
    /// <summary>
    /// Counts error-help events, not raw errors. Both ShouldStop call sites use it to decide on a
    /// too-many-errors stop.
    /// </summary>
    private int errorCountForExit = 0;
    /// <summary>
    /// During reconstruction the logged DPI replaces the device's, so pixel sizes match those of
    /// the recording.
    /// </summary>
    private float DPI { get {
        return reconstructionOverrideDPI > 0 ?
            reconstructionOverrideDPI : UnityEngine.Screen.dpi;
    } }
    /// <summary>
    /// Errors made since the last correct circle. It triggers error help at HelpOnErrorThreshold
    /// and goes back to 0 on a correct circle or when help fires.
    /// </summary>
    private int errorCountForHelping = 0;
    /// <summary>
    /// Set when error help fires. It blocks OnDrag and path continuation until a stroke starts
    /// inside the last correct circle, which calls EndErrorHelp.
    /// </summary>
    private bool forceRestartDrawing = false;
    /// <summary>
    /// Blocks drawing after a too-many-errors stop, unless haveSoftStopped re-allows it.
    /// </summary>
    private bool haveTooManyErrors = false;
    /// <summary>
    /// Makes the stop handling in Update run only once per attempt.
    /// </summary>
    private bool haveEndedFromErrors = false;
    /// <summary>
    /// A soft stop saves an intermediate summary and screenshot but lets the user keep drawing.
    /// </summary>
    private bool haveSoftStopped = false;

    // Screenshotting
    private bool savingScreenshot;
    /// <summary>
    /// Set by FinishTask for task stages. Update advances the battery only once the screenshot
    /// coroutine has cleared savingScreenshot.
    /// </summary>
    private bool advanceAfterScreenshot;
    /// <summary>
    /// Incremented for every screenshot so each one gets its own file path from LogManager.
    /// </summary>
    private int screenshotLogIndex;
    
    private JsonObject reconstructionPlayback = null;
    /// <summary>
    /// Non-null means reconstruction mode. Element 0 is a header holding CircleInfo, and each later
    /// element is an event with a time "t" and an "Event" type.
    /// </summary>
    private JsonArray reconstructionEventData = null;
    private int reconstructionNextEventIndex = 0;
    /// <summary>
    /// Logged time of the first event minus Epoch.Time at load, so adding it to the current time
    /// gives the matching log time.
    /// </summary>
    private double reconstructionEpochTimeOffset = 0;
    private Vector2 reconstructionLastPointerLocation = Vector2.zero;
    private Vector2 reconstructionLastEnterCircleLocation = Vector2.zero;
    /// <summary>
    /// Label of the circle the logged pointer is inside; CircleCalculator.IsInside compares labels
    /// against it instead of geometry while reconstructing.
    /// </summary>
    private string reconstructInsideCircleLabel = null;
    /// <summary>
    /// A value of 0 means no override, and the DPI property then uses the screen's.
    /// </summary>
    private float reconstructionOverrideDPI = 0;

    /// <summary>
    /// Ensures the invalid-pressure error is logged at most once per engine instance.
    /// </summary>
    private bool loggedNaNPressure = false;
    #endregion

    #region Unity Lifecycle

    /// <summary>
    /// Wires the button and drag callbacks, and builds the pool, the begin and end labels and the
    /// arrow once. These objects are reparented and re-texted later rather than recreated per task.
    /// </summary>
    void Awake()
    {
        // Don't allow fast fade setting greater than slow fade.
        if (slowFadeTimeMS < fastFadeTimeMS)
            slowFadeTimeMS = fastFadeTimeMS;

        // Listen to UI events.
        quitButton.onClick.AddListener(QuitButtonPressed);
        continueButton.onClick.AddListener(ContinueButtonPressed);
        replayButton.onClick.AddListener(ReplayButtonPressed);

        // Interface interactions
        drawingImageClient.DrawMode = DrawingImageClient.DrawModeEnum.Draw;
        // The drawing client calls these four handlers. OnDragBegin's return value decides whether
        // OnDrag and OnDragEnd follow for that stroke, while OnRawDragEvent receives every pointer
        // event for stats and logging.
        drawingImageClient.OnDragBegin = OnDragBegin;
        drawingImageClient.OnDrag = OnDrag;
        drawingImageClient.OnDragEnd = OnDragEnd;
        drawingImageClient.OnRawDragEvent = OnRawDragEvent;

        // Pool of circle game objects.
        circlePool = new ConstructingPool<GameObject>(BuildCircleObject) { onCheckIn = CheckIn, onCheckOut = CheckOut };

        // setup begin and end text as 2 distinct objects, so they can overlap.
        beginText = Instantiate(startEndPrefab);
        beginText.transform.localScale = Vector3.one;
        beginText.SetActive(false);
        endText = Instantiate(startEndPrefab);
        endText.transform.localScale = Vector3.one;
        endText.SetActive(false);
        
        // Create arrow game object.
        arrowGameObject = Instantiate(arrowPrefab);
        arrowGameObject.transform.localScale = Vector3.one;
        arrowGameObject.SetActive(false);
        // Cached because AttachArrowGameObject and IncrementErrorCount relabel the arrow
        // repeatedly.
        arrowGameObjectLocalizedText = arrowGameObject.GetComponentInChildren<LocalizedText>();

        // Setup arrow bounce.
        this.arrowBouncer = new Bouncer(arrowGameObject, this.arrowBounceLength, this.arrowBounceSpeed);

        // Hide the quit button.
        if (quitButton != null)
        {
            quitButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The order is meaningful. Pending screenshot advancement and quitting return before anything
    /// else, so a finished or aborted task does no more work. Replay events are applied next, then
    /// the demonstration animation, then fades, and finally stop and soft-continue checks.
    /// </summary>
    void Update()
    {
        // SaveScreenshot captures at the end of a frame, so advancing here, before it finishes,
        // would leave the stage while the capture is still pending.
        if (advanceAfterScreenshot && !savingScreenshot)
        {
            advanceAfterScreenshot = false;
            BatteryManager.AdvanceBatteryStage();
            return;
        }

        // Quit as soon as possible (in case the quit button was clicked in Update).
        if (quitting)
        {
            // The flag is cleared first so the abort happens only once; ResetTask drops the stage
            // before the battery is aborted.
            quitting = false;

            // Cleanup
            ResetTask();
            BatteryManager.AbortBattery();
            return;
        }
        // Applies all due replayed pointer events before the rest of the frame's logic looks at
        // the state.
        UpdateReconstruction();

        // begin sample stuff
        if (demonstrationDrawer != null)
        {
            TrailMakingDemonstrationStageInfo demonstrationStageInfo = baseStageInfo as TrailMakingDemonstrationStageInfo;
            if (demonstrationStageInfo != null)
            {
                // A nonzero end time means a looping demo is pausing. After twice TimeBetweenNodes
                // has passed (for example 2 × 500 = 1000 time units), RestartTask rebuilds the
                // grid and a fresh SampleDrawer.
                if (this.lastDemonstrationDrawerEnd != 0.0)
                {
                    if (Epoch.Time - this.lastDemonstrationDrawerEnd > demonstrationStageInfo.TimeBetweenNodes * 2)
                    {
                        demonstrationDrawer.Reset();
                        this.lastDemonstrationDrawerEnd = 0.0;

                        RestartTask();
                    }
                }
                else if (!demonstrationDrawer.Update())
                {
                    // Update returning false means the animation finished. Continue appears; a
                    // looping demo keeps its drawer and starts the pause timer, while a one-shot
                    // demo drops the drawer so later frames skip this block.
                    continueButton.gameObject.SetActive(true);
                    demonstrationDrawerEndTime = Epoch.Time;
                    lastDemonstrationDrawerEnd = demonstrationStageInfo.Loop ? Epoch.Time : 0.0;
                    demonstrationDrawer = demonstrationStageInfo.Loop ? demonstrationDrawer : null;

                }
                else
                    this.lastDemonstrationDrawerEnd = 0.0;
            }
        }
        // end sample stuff

        fadingManager.Update();
        this.arrowBouncer.Update();

        // Check the soft continue time and whether the task should stop on time or errors.
        if (!(baseStageInfo is TrailMakingTaskStageInfo stageInfo) || summaryData == null || circleGrid == null ||
            haveTooManyErrors || lastCorrectCircle >= circleGrid.Circles.Length - 1)
            return;

        // Reaching this line requires a task stage with a grid and summary, no hard error stop,
        // and at least one circle still to reach. totalSeconds is counted from the first correct
        // circle, and intervalSeconds is 0 before any correct circle.
        double totalSeconds = summaryData.TimeSinceFirstCorrectCircle / 1000.0;
        double intervalSeconds = lastCorrectCircleTime > 0 ? (Epoch.Time - lastCorrectCircleTime) / 1000.0 : 0;
        // The stage's error behaviour decides from elapsed seconds and errorCountForExit. The out
        // flag asks for a soft stop, which keeps drawing allowed.
        TrailMakingStopType stopType = stageInfo.TrailMakingErrorBehavior.ShouldStop(totalSeconds, errorCountForExit, out bool triggerSoftStop);
        if (stopType != TrailMakingStopType.None)
        {
            // A time-up stop does not set haveTooManyErrors, so after it the user can still draw;
            // only the too-many-errors branch blocks further strokes.
            if (!haveEndedFromErrors)
            {
                if (stopType == TrailMakingStopType.TimesUp)
                {
                    completeText.GetComponent<LocalizedText>().SetText(configurationOptions.TimesUpText);
                    eventLog?.LogTimeUp();
                }
                else
                {
                    completeText.GetComponent<LocalizedText>().SetText(configurationOptions.TooManyErrorsText);
                    eventLog?.LogTooManyErrors();
                    haveTooManyErrors = true;
                }
                continueButton.gameObject.SetActive(true);
                haveEndedFromErrors = true;

                // A soft stop snapshots the summary and screen mid-task, and sets haveSoftStopped,
                // which re-enables the drag handlers despite haveTooManyErrors.
                if (triggerSoftStop)
                {
                    this.summaryData?.SaveIntermediateSummary();

                    string screenshotPath = LogManager.GetBinaryFileWritePath(this.screenshotLogIndex++, "Screenshot", ".png");
                    StartCoroutine(SaveScreenshot(screenshotPath));
                    haveSoftStopped = true;
                }
            }
        }
        else if (!softContinueReached && stageInfo.SoftContinueTime > 0 && intervalSeconds >= stageInfo.SoftContinueTime)
        {
            // Reached only when no stop applies. For example, with SoftContinueTime 30 the
            // Continue button appears once 30 seconds pass without a new correct circle;
            // SetLastCorrectCircle clears the flag and may hide the button again.
            continueButton.gameObject.SetActive(true);
            softContinueReached = true;
        }
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Entry point for each stage. It stores the stage and context, binds the stage's parameters,
    /// loads configuration, hides all task UI and blocks drawing; layout waits for
    /// PortraitAcquired.
    /// </summary>
    public void BeginTask(TrailMakingBaseStageInfo baseStageInfo, GlobalRuntimeContext scriptContext)
    {
        this.taskScriptContext = scriptContext;
        this.baseStageInfo = baseStageInfo;

        // Subscribe to our controls with the provided context.
        this.baseStageInfo.InitializeParameters(taskScriptContext);

        advanceAfterScreenshot = false;

        // Must run before PortraitAcquired leads to InitTask, because SetCircleGrid and
        // AttachArrowGameObject read configurationOptions.
        ApplyConfiguration();
        
        // Initialize UI.
        title.gameObject.SetActive(false);
        instructions.gameObject.SetActive(false);
        shortInstructions.gameObject.SetActive(false);
        continueButton.gameObject.SetActive(false);
        replayButton.gameObject.SetActive(false);
        completeText.gameObject.SetActive(false);
        // Prevent the user from drawing until the InMode event occurs.
        stateAllowsDrawing = false;

        // begin sample clear
        demonstrationDrawer = null;
        demonstrationDrawerEndTime = 0;
        this.lastDemonstrationDrawerEnd = 0.0;
        // end sample clear

        // Actual initialization is performed here because the canvas may be modified the first time screen and
        // UIManager is activated. We don't want this animation and effect to clash with the work.
        AllowPortraitAcquired = true;
    }

    /// <summary>
    /// Computes every pixel size from the DPI and the image size, applies reconstruction overrides
    /// when present, and then starts the stage through InitTask.
    /// </summary>
    protected override void PortraitAcquired()
    {
        ResetReconstruction();
        
        // Recreate our summary for safety sake.
        summaryData = new TrailMakingTaskSummaryData();

        // The pen radius is also pushed to the drawing client so the drawn stroke width matches
        // the radius used in hit tests.
        this.penPixelRadius = DrawingMath.ConvertToPixels(this.penRadiusUnit, this.penRadius, DPI);
        this.drawingImageClient.SetDrawRadius(SizeUnit.Pixels, this.penPixelRadius);

        // Example: a 1200 × 1600 px image at 200 DPI is 6 × 8 inches, giving fractions 6/8.5 ≈
        // 0.706 and 8/11 ≈ 0.727. The smaller, 0.706, scales the configured circle radius before
        // conversion to pixels.
        float screenWidthInches = this.drawingImageClient.ImageWidth / this.DPI;
        float screenHeightInches = this.drawingImageClient.ImageHeight / this.DPI;

        float widthFractionOf8Point5 = screenWidthInches / 8.5f;
        float heightFractionOf11 = screenHeightInches / 11.0f;
        float minimumFraction = Mathf.Min(widthFractionOf8Point5, heightFractionOf11);

        this.circlePixelRadius = DrawingMath.ConvertToPixels(
            this.circleRadiusUnit, this.circleRadius * minimumFraction, this.DPI);

        this.maximumContinuePathPixelDistance = DrawingMath.ConvertToPixels(this.maximumContinuePathDistanceUnit,
            this.maximumContinuePathDistance, this.DPI);

        // Clamps the circle radius to between 2.5% and 5% of the smaller image side; for a 1200 px
        // side that is 30 to 60 px, so a computed 20 px becomes 30.
        float minTextureSize = Mathf.Min(this.drawingImageClient.ImageWidth, this.drawingImageClient.ImageHeight);
        if (this.circlePixelRadius / minTextureSize > 0.05f)
            this.circlePixelRadius = minTextureSize * 0.05f;
        else if (this.circlePixelRadius / minTextureSize < 0.025f)
            this.circlePixelRadius = minTextureSize * 0.025f;

        // With a loaded recording, the logged pen and circle radii replace the computed ones, and
        // the continue distance is scaled by the same ratio; for example, computed 40 px and
        // logged 50 px give a factor of 1.25.
        if (this.reconstructionEventData != null)
        {
            JsonObject circleInfo = (JsonObject)((JsonObject)reconstructionEventData[0])["CircleInfo"];
            this.penPixelRadius = (int)circleInfo["PenPixelRadius"];
            float newCirclePixelRadius = (int)circleInfo["CirclePixelRadius"];
            float cirleRadiusScale = newCirclePixelRadius / this.circlePixelRadius;
            this.circlePixelRadius = newCirclePixelRadius;
            this.maximumContinuePathPixelDistance *= cirleRadiusScale;
        }
        
        InitTask();
    }

    // If this function returns false, our engine will ignore any other drag events that follow this. If it returns
    // true, then OnDrag will be used to indicate the drag position.
    private bool OnDragBegin(int x, int y)
    {
        // Any return of false here drops the whole stroke: OnDrag and OnDragEnd are not called for
        // it.
        if (this.quitting)
            return false;

        if (circleGrid == null || circleGrid.Circles.Length == 0)
            return false;

        if (!this.stateAllowsDrawing || this.summaryData == null)
            return false;

        // After a hard too-many-errors stop no stroke may start; after a soft stop drawing
        // continues.
        if (this.haveTooManyErrors && !this.haveSoftStopped)
            return false;

        int imageWidth = drawingImageClient.ImageWidth;
        int imageHeight = drawingImageClient.ImageHeight;
        if (imageWidth < 1 || imageHeight < 1)
            return false;

        // Pause and touch statistics are collected for real task stages only, never for
        // demonstrations or instructions.
        if (baseStageInfo is TrailMakingTaskStageInfo)
        {
            summaryData.InitPause(x, y);
            summaryData.RecordTouch();
        }

        // The first stroke must start inside the first circle, checked with the padded radius. A
        // stroke starting inside the last correct circle always resumes, and this is the only way
        // error help ends.
        CircleCalculator calculator = new CircleCalculator(this, x, y, imageWidth, imageHeight);
        // If no circle has been visited, then check if the beginning of this drag touched the first circle.
        if (lastCorrectCircle < 0)
            return calculator.IsInside(circleGrid.Circles[0], true);

        // If touching within current circle, and all circles haven't yet been visited, then continue redoing the path.
        if (lastCorrectCircle < circleGrid.Circles.Length && calculator.IsInside(circleGrid.Circles[lastCorrectCircle], true))
        {
            this.EndErrorHelp();
            return true;
        }

        // While error help is active, continuing from the old path is refused, so the user has to
        // restart from the last correct circle.
        if (forceRestartDrawing)
            return false;

        // If drag is close enough to the ends of the current path, allow continuing.
        if (currentPath != null && currentPath.Count > 0)
        {
            // Finds the point of the unfinished path nearest the touch using squared distances.
            // For example, a 30 px limit gives 900, so a nearest point at squared distance 800
            // qualifies and a straight line is plotted onto the image to bridge the gap.
            Vector2Int closestPoint = new Vector2Int(0, 0);
            float closestSqDist = float.MaxValue;
            foreach (Vector2Int p in currentPath)
            {
                float dx = p.x - x;
                float dy = p.y - y;
                float sqDist = dx*dx + dy*dy;
                if (closestSqDist > sqDist)
                {
                    closestPoint = p;
                    closestSqDist = sqDist;
                }
            }

            if (closestSqDist <= maximumContinuePathPixelDistance * maximumContinuePathPixelDistance)
            {
                // Connect the closest point to the new point with a line
                BezierCurves.PlotLine(
                    closestPoint.x, 
                    closestPoint.y, 
                    x, 
                    y, 
                    drawingImageClient.DrawOnImage);
                return true;
            }
        }
        
        return false;
    }

    /// <summary>
    /// Handles every accepted drag point: it gates as OnDragBegin does, records stats, extends
    /// currentPath and then hands off to circle entry or exit logic.
    /// </summary>
    private void OnDrag(int x, int y)
    {
        if (this.quitting)
            return;

        if (circleGrid == null || circleGrid.Circles.Length == 0)
            return;

        // forceRestartDrawing also stops points of a stroke that was already accepted, in case the
        // drag continues after error help fired.
        if (!this.stateAllowsDrawing || this.summaryData == null || this.forceRestartDrawing)
            return;

        if (this.haveTooManyErrors && !this.haveSoftStopped)
            return;

        int imageWidth = drawingImageClient.ImageWidth;
        int imageHeight = drawingImageClient.ImageHeight;
        if (imageWidth < 1 || imageHeight < 1)
            return;

        if (this.baseStageInfo is TrailMakingTaskStageInfo)
        {
            this.summaryData.RecordPause(x, y);
            if (currentPath.Count > 0)
            {
                // Adds the straight-line distance from the previous path point to the new one to
                // the travel distance between circles.
                this.summaryData.AppendBetweenCirclesDistanceTraveled(Vector2Int.Distance(currentPath.Last(), new Vector2Int(x, y)));
            }
        }

        // The point is appended before the hit test, so a stroke coloured on entering a circle
        // includes the entering point.
        currentPath.Add(new Vector2Int(x, y));

        int circleIndex = GetOverCircleIndex(x, y);

        if (circleIndex >= 0)
        {
            // EnteredCircle returns false only when a wrong entry fell in the safe area.
            // lastIntersectedCircle then stays unchanged, so the next point inside the same circle
            // is judged again.
            if (EnteredCircle(circleIndex, x, y))
                lastIntersectedCircle = circleIndex;

            return;
        }

        // Called for every point outside all circles, not just on the transition, which is why
        // ExitedCircle checks lastIntersectedCircle itself.
        ExitedCircle(x, y);
        lastIntersectedCircle = -1;
    }

    /// <summary>
    /// Records the lift for stats, locks drawing once the last circle is reached, and forgets the
    /// current circle so the next stroke's first circle is judged afresh.
    /// </summary>
    private void OnDragEnd(int x, int y)
    {
        if (this.summaryData != null && this.baseStageInfo is TrailMakingTaskStageInfo)
        {
            this.summaryData.RecordPause(x, y);
            this.summaryData.RecordLift();
        }

        // stops the user from drawing beyond the end line
        if (this.circleGrid != null && this.lastCorrectCircle == this.circleGrid.Circles.Length - 1)
            this.drawingImageClient.AllowDrawing = false;
        
        // End drag.
        lastIntersectedCircle = -1;
    }

    /// <summary>
    /// Receives every pointer down, drag and up for raw stats and the event log. It does not check
    /// quitting or stateAllowsDrawing, so strokes rejected by OnDragBegin are still recorded.
    /// </summary>
    private void OnRawDragEvent(DrawingImageClient.RawDragEventType type, UnityEngine.EventSystems.PointerEventData eventData, int x, int y)
    {
        if (this.circleGrid == null)
            return;

        if (this.forceRestartDrawing)
            return;

        if (this.haveTooManyErrors && !this.haveSoftStopped)
            return;

        int imageWidth = drawingImageClient.ImageWidth;
        int imageHeight = drawingImageClient.ImageHeight;
        if (imageWidth < 1 || imageHeight < 1)
            return;

        double pressure = 0.0;
        if (eventData != null) {
            // pointerId is used as an index into Input.touches only when in range; mouse pointers
            // have negative ids in Unity's event system, so they keep pressure 0.
            if (eventData.pointerId >= 0 && eventData.pointerId < Input.touches.Length)
            {
                // a finger on some tablets records NaN pressure
                Touch finger = Input.touches[eventData.pointerId];
                pressure = finger.pressure;

                // also put in a safety
                if (double.IsNaN(pressure) || double.IsInfinity(pressure))
                {
                    pressure = 0.0;

                    if (!this.loggedNaNPressure)
                    {
                        Debug.LogError(string.Format("Trails encountered invalid pressure value: {0}", pressure));
                        this.loggedNaNPressure = true;
                    }
                }
            }
        }

        switch (type)
        {
            case DrawingImageClient.RawDragEventType.Down:
                if (this.baseStageInfo is TrailMakingTaskStageInfo)
                {
                    this.summaryData?.InitRawStats(x, y);
                    this.eventLog?.LogDown(x, y);
                }
                
                break;
            case DrawingImageClient.RawDragEventType.Drag:
                // Uses the same padding rule as GetOverCircleIndex: padded for the last correct
                // circle and the next one, strict for every other circle.
                bool isInside = false;
                CircleCalculator calculator = new CircleCalculator(this, x, y, imageWidth, imageHeight);
                for (int i = 0; i < circleGrid.Circles.Length; i++)
                {
                    Circle circle = circleGrid.Circles[i];
                    bool pad = i == lastCorrectCircle || i == lastCorrectCircle + 1;
                    if (calculator.IsInside(circle, pad))
                    {
                        isInside = true;
                        break;
                    }
                }

                if (this.baseStageInfo is TrailMakingTaskStageInfo)
                {
                    this.summaryData?.RecordRawStats(x, y, pressure, isInside);
                    this.eventLog?.LogDrag(x, y, pressure);
                }
                
                break;
            case DrawingImageClient.RawDragEventType.Up:
                if (this.baseStageInfo is TrailMakingTaskStageInfo)
                {
                    this.summaryData?.ResetRawStats();
                    this.eventLog?.LogUp(x, y);
                }
                break;
        }
    }

    #region button responses

    /// <summary>
    /// Quitting needs a Yes in the modal. ConfirmQuit only sets a flag, and Update performs the
    /// teardown.
    /// </summary>
    private void QuitButtonPressed()
    {
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Confirm Quit",
            "Are you sure you want to quit the current battery?", response =>
            {
                switch (response)
                {
                    case ModalDialog.Response.Yes:
                        ConfirmQuit();
                        break;
                    case ModalDialog.Response.No:
                        break;
                    default:
                        Debug.LogError(string.Format("Unexpected ModalDialog.Response: {0}", response));
                        break;
                }
            });
    }

    private void ContinueButtonPressed()
    {
        FinishTask();
    }

    public void ReplayButtonPressed()
    {
        RestartTask();
    }

    #endregion

    #endregion

    #region Methods

    /// <summary>
    /// Stops any playing tone immediately; reset and abort wait for Update.
    /// </summary>
    private void ConfirmQuit()
    {
        clipPlayer.Stop();
        quitting = true;
    }

    /// <summary>
    /// Rebuilds the whole task surface for a grid, or for null on a non-grid stage. It resets
    /// progress, error state, fades and the image, places circle objects, and then starts the
    /// demonstration drawer or enables user drawing.
    /// </summary>
    public void SetCircleGrid(CircleGrid circleGrid)
    {
        // The orientation step may return null, and the later null checks then take the no-grid
        // path that shows the instructions title.
        circleGrid = CircleGrid.FixCircleGridOrientation(circleGrid);
        if (circleGrid != null)
            continueButton.gameObject.SetActive(false);

        // Destroy existing objects.
        circlePool.CheckInAll();
        beginText.SetActive(false);
        endText.SetActive(false);

        // Set path progression fields.
        this.circleGrid = circleGrid;
        // circleGrid is assigned just before this call so that SetLastCorrectCircle computes atEnd
        // against the new grid.
        SetLastCorrectCircle(-1);
        lastIncorrectCircle = -1;

        // Clear sample stuff.
        demonstrationDrawer = null;

        // Clear game objects.
        currentPath = new List<Vector2Int>();
        // Pooled objects were already returned above; this list is refilled in circle order below.
        circleGameObjects.Clear();

        // Clear faded lines.
        fadingManager.Clear();

        // Clear image.
        drawingImageClient.ClearImage();

        // Reset error counts
        errorCountForExit = 0;
        errorCountForHelping = 0;
        forceRestartDrawing = false;
        haveTooManyErrors = false;
        haveEndedFromErrors = false;
        haveSoftStopped = false;

        title.gameObject.SetActive(true);

        // Create new circle game objects.
        if (circleGrid != null)
        {
            title.text = circleGrid.Label;

            // Diameter in pixels, used as the size of every circle object.
            float circleSize = 2 * circlePixelRadius;
            Vector2 circleSizeVector = new Vector2(circleSize, circleSize);

            RectTransform imageRectTransform = drawingImageClient.GetComponent<RectTransform>();
            Vector2 drawingImageSize = new Vector2(imageRectTransform.rect.width, imageRectTransform.rect.height);

            // For non-sample grids, the circles' bounding box, widened by one radius in normalised
            // units, is passed to Circle.Rescaled. Example: 40 px radius on a 1000 px wide image
            // gives 0.04, so circles spanning x 0.2 to 0.7 give minX 0.16 and width 0.58.
            if (!circleGrid.IsSample)
            {
                float circleSizeX = circlePixelRadius / drawingImageClient.ImageWidth;
                float circleSizeY = circlePixelRadius / drawingImageClient.ImageHeight;

                float minX = circleGrid.Circles.Select(circle => circle.position.x - circleSizeX).Min();
                float maxX = circleGrid.Circles.Select(circle => circle.position.x + circleSizeX).Max();
                float minY = circleGrid.Circles.Select(circle => circle.position.y - circleSizeY).Min();
                float maxY = circleGrid.Circles.Select(circle => circle.position.y + circleSizeY).Max();

                circleGrid.ModifyCircles(circle => circle.Rescaled(minX, maxX - minX, minY, maxY - minY));
            }

            // A single-letter A to Z label, after uppercasing, is replaced by the configured
            // Alphabet character at that letter's index (for example "c" becomes Alphabet[2]) when
            // Alphabet is long enough. Other labels are shown unchanged, and the summary still
            // uses the grid's own label.
            foreach (Circle circle in circleGrid.Circles)
            {
                string label = circle.label;
                if (label.Length == 1) {
                    char charLetter = char.ToUpperInvariant(label[0]);
                    if (charLetter >= 'A' && charLetter <= 'Z') {
                        int index = charLetter - 'A';
                        if (index < configurationOptions.Alphabet.Length) {
                            label = configurationOptions.Alphabet[index].ToString();
                        }
                    }
                }
                GameObject circleObject = circlePool.CheckOut();
                RectTransform rt = circleObject.GetComponent<RectTransform>();
                rt.sizeDelta = circleSizeVector;
                // Positions are relative to the image rect's centre; for example, x 0.25 on an 800
                // px wide rect becomes -200.
                rt.localPosition = new Vector3((circle.position.x - 0.5f) * drawingImageSize.x,
                    (circle.position.y - 0.5f) * drawingImageSize.y);
                circleObject.GetComponentInChildren<Text>().text = label;
                circleObject.GetComponentInChildren<Image>().color = Color.black;

                circleGameObjects.Add(circleObject);
            }

            // Tweak begin and end displays.
            if (this.baseStageInfo is TrailMakingGridStageInfo gridStageInfo && gridStageInfo.ShowStartEnd && this.circleGameObjects.Count > 1)
            {
                // beginText setup
                beginText.transform.SetParent(this.circleGameObjects.First().GetComponent<RectTransform>(), false);
                // The begin and end labels are reparented to the first and last circle objects
                // only for grid stages with ShowStartEnd and at least two circles.
                beginText.GetComponent<LocalizedText>().SetText(this.configurationOptions.BeginText);
                
                // endText setup
                endText.transform.SetParent(this.circleGameObjects.Last().GetComponent<RectTransform>(), false);
                endText.GetComponent<LocalizedText>().SetText(this.configurationOptions.EndText);
            }

            // begin sample stuff
            if (this.baseStageInfo is TrailMakingDemonstrationStageInfo demonstrationStageInfo)
            {
                // The demonstration drawer produces points itself. Its callback repeats OnDrag's
                // circle logic, but it judges entry only when the circle changes, ends error help
                // when it re-enters the last correct circle, and updates lastIntersectedCircle on
                // every point.
                demonstrationDrawer = new SampleDrawer(drawingImageClient, circleGrid,
                    demonstrationStageInfo.TimeBetweenNodes, demonstrationStageInfo.DemoNodeCount, demonstrationStageInfo.DemonstrateError)
                {
                    OnPointChanged = (int x, int y) =>
                    {
                        currentPath.Add(new Vector2Int(x, y));

                        int circleIndex = GetOverCircleIndex(x, y);
                        if (circleIndex >= 0)
                        {
                            if (lastIntersectedCircle != circleIndex)
                            {
                                EnteredCircle(circleIndex, x, y);
                                if (lastCorrectCircle == circleIndex)
                                    this.EndErrorHelp();
                            }
                        }
                        else
                        {
                            ExitedCircle(x, y);
                        }
                        lastIntersectedCircle = circleIndex;
                    }
                };
                // disallow drawing, since we need to draw ourselves
                drawingImageClient.AllowDrawing = false;
            }
            else
            {
                demonstrationDrawer = null;
                // allow drawing now that we aren't drawing the line
                drawingImageClient.AllowDrawing = true;
            }
            // end sample stuff
        }
        else
        {
            // With no grid, the title shows the configured instructions heading and the surface
            // does not accept strokes.
            title.GetComponent<LocalizedText>().SetText(this.configurationOptions.InstructionsTitleText);
            drawingImageClient.AllowDrawing = false;
        }

        // draw the line after button (and others) are deactivated in the case of sample stuff
        DrawDemoLine();
    }

    #region Circle Setup

    /// <summary>
    /// Parenting to the drawing image makes the localPosition set in SetCircleGrid relative to that
    /// image.
    /// </summary>
    private GameObject BuildCircleObject()
    {
        var obj = Instantiate(circlePrefab);
        obj.transform.SetParent(drawingImageClient.GetComponent<RectTransform>());
        obj.transform.localScale = Vector3.one;
        return obj;
    }

    private void CheckIn(GameObject circleObject)
    {
        circleObject.SetActive(false);
    }

    private void CheckOut(GameObject circleObject)
    {
        circleObject.SetActive(true);
    }

    #endregion

    #region Game Logic

    /// <summary>
    /// Clears the stage, timing and per-attempt flags; circleGrid, summaryData and the event log
    /// are left for their own owners.
    /// </summary>
    private void ResetTask()
    {
        this.taskScriptContext = null;
        this.baseStageInfo = null;
        fadingManager.Clear();
        taskStartTime = 0;
        stateAllowsDrawing = false;
        safeAreaEnabled = false;
        safeTimeEnabled = false;
        softContinueReached = false;
        lastCorrectCircleTime = 0;

        this.demonstrationDrawer = null;
    }

    /// <summary>
    /// Starts or restarts the current stage. An existing event log means a restart of the same
    /// task, so it logs Restart and keeps the file; otherwise it opens a new log and writes Start
    /// after the grid is built.
    /// </summary>
    private void InitTask()
    {
        bool keepOldEventLog = eventLog != null;

        switch (baseStageInfo)
        {
            case TrailMakingInstructionsStageInfo instructionsStageInfo:
                instructions.text = instructionsStageInfo.Instructions;
                instructions.gameObject.SetActive(true);
                continueButton.gameObject.SetActive(true);
                break;
            case TrailMakingDemonstrationStageInfo demonstrationStageInfo:
                // Nothing needs to be done upon initializing the demonstration stage.
                break;
            case TrailMakingTaskStageInfo taskStageInfo:
                // The Replay button appears only in practice mode.
                replayButton.gameObject.SetActive(taskStageInfo.PracticeMode);
                stateAllowsDrawing = true;
                if (keepOldEventLog)
                    eventLog.LogRestart();
                else
                    eventLog = new TrailMakingTaskLog();

                // Only the stop error behaviour supplies safe-area and safe-timer settings; every
                // other behaviour turns both off.
                if (taskStageInfo.TrailMakingErrorBehavior is TrailMakingErrorBehaviorStop errorBehaviorStop)
                {
                    safeAreaEnabled = errorBehaviorStop.SafeArea;
                    safeTimeEnabled = errorBehaviorStop.SafeTimer;
                    errorBehaviorStop.ErrorVariable = false;
                }
                else
                {
                    safeAreaEnabled = false;
                    safeTimeEnabled = false;
                }
                break;
            default:
                Debug.LogError("Missing case statement for enum value " + baseStageInfo.GetType().Name);
                break;
        }

        // Non-grid stages pass a null label to GetCircleGridByLabel.
        string gridType = null;
        if (this.baseStageInfo is TrailMakingGridStageInfo gridStageInfo)
        {
            gridType = gridStageInfo.GridType;
            if (!string.IsNullOrWhiteSpace(gridStageInfo.Instructions))
            {
                shortInstructions.gameObject.SetActive(true);
                shortInstructions.text = gridStageInfo.Instructions;
            }
        }

        // Load the new circle grid.
        SetCircleGrid(CircleGrid.GetCircleGridByLabel(gridType));

        // Start is written after SetCircleGrid so GetCircleInfo logs the rescaled circle
        // positions.
        if (!keepOldEventLog && baseStageInfo is TrailMakingTaskStageInfo)
            eventLog?.LogStart(baseStageInfo.Serialize(), GetCircleInfo());

        this.AttachArrowGameObject();

        taskStartTime = Epoch.Time;
    }

    /// <summary>
    /// Puts the hint arrow on the Continue button when the stage asks for it, otherwise hides it.
    /// EndErrorHelp also calls this to move the arrow back from the restart circle.
    /// </summary>
    private void AttachArrowGameObject()
    {
        RectTransform attachRect = baseStageInfo != null && baseStageInfo.ShowContinueArrow ?
            this.continueButton.GetComponent<RectTransform>() :
            null;
        if (attachRect != null)
        {
            this.arrowGameObject.transform.SetParent(attachRect, false);
                this.arrowGameObject.SetActive(true);
        }
        else {
            arrowGameObject.SetActive(false);
        }
        arrowGameObjectLocalizedText.SetText(this.configurationOptions.TapArrowText);
    }

    /// <summary>
    /// Counts a reset for task stages, then reruns InitTask. summaryData is kept, while
    /// SetCircleGrid clears progress and the image.
    /// </summary>
    private void RestartTask()
    {
        if (this.baseStageInfo is TrailMakingTaskStageInfo)
            summaryData.IncrementReset();
        InitTask();
    }

    /// <summary>
    /// Writes the stage's log record, publishes outputs to the script context, saves player data
    /// and resets. Task stages defer battery advancement until their screenshot is written; other
    /// stages advance immediately.
    /// </summary>
    private void FinishTask()
    {
        switch (this.baseStageInfo)
        {
            case TrailMakingInstructionsStageInfo instructionStageInfo:
                LogManager.LogTrailMakingInstructions(taskStartTime, baseStageInfo.Serialize());
                break;
            
            case TrailMakingDemonstrationStageInfo demonstrationStageInfo:
                LogManager.LogTrailMakingDemonstration(taskStartTime, demonstrationDrawerEndTime, baseStageInfo.Serialize(), GetCircleInfo());
                break;

            case TrailMakingTaskStageInfo taskStageInfo:
                summaryData.Log(baseStageInfo.Serialize());
                eventLog?.LogEnd();
                eventLog?.CloseFile();
                eventLog = null;

                this.advanceAfterScreenshot = true;
                string screenshotPath = LogManager.GetBinaryFileWritePath(this.screenshotLogIndex++, "Screenshot", ".png");
                StartCoroutine(SaveScreenshot(screenshotPath));
                
                break;

            default:
                Debug.LogError("Missing state enum for logging task.");
                break;
        }

        // Runs before ResetTask, which sets baseStageInfo and taskScriptContext to null.
        this.baseStageInfo.PopulateScriptContextOutputs(this.taskScriptContext);
        this.summaryData = null;
        PlayerData.Save();

        ResetTask();
        // Prevents a second press from finishing twice; FocusAcquired makes the button
        // interactable again.
        continueButton.interactable = false;

        if (!advanceAfterScreenshot) {
            BatteryManager.AdvanceBatteryStage();
        }
    }

    /// <summary>
    /// Runs as a coroutine. savingScreenshot stays true from start to file write, which is what
    /// Update waits on before advancing.
    /// </summary>
    private IEnumerator SaveScreenshot(string filePath)
    {
        savingScreenshot = true;

        // Waiting for the end of the frame lets rendering finish, so ReadPixels captures the
        // completed frame.
        yield return new WaitForEndOfFrame();

        // Create a texture the size of the screen, RGB24 format
        Texture2D texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        // Read screen contents into the texture
        texture.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
        texture.Apply();

        // Encode texture into PNG and write the png
        byte[] pngBytes = texture.EncodeToPNG();

        // Destroy the temp texture variable to save the memory
        Destroy(texture);

        LogManager.LogBinaryFile(pngBytes, filePath);
        savingScreenshot = false;
    }

    /// <summary>
    /// Central progress update for reaching a circle. On a change it marks the first and final
    /// circles in the summary, shows completion text, restarts the soft-continue timer and draws
    /// the next hint line. It then recomputes Continue visibility on every call.
    /// </summary>
    private void SetLastCorrectCircle(int newLastCorrectCircle)
    {
        bool newCircle = lastCorrectCircle != newLastCorrectCircle;

        lastCorrectCircle = newLastCorrectCircle;
        lastIncorrectCircle = -1;

        // With an empty grid, -1 equals Length - 1, so atEnd is true even before anything is
        // reached.
        bool atEnd = this.circleGrid != null && this.lastCorrectCircle == this.circleGrid.Circles.Length - 1;

        if (newCircle)
        {
            // reset the correct circle loop
            if (lastCorrectCircle == 0 && baseStageInfo is TrailMakingTaskStageInfo)
                summaryData.FirstCorrectCircle();

            // Enable ContinueButton upon completion.
            if (atEnd)
            {
                if (baseStageInfo is TrailMakingTaskStageInfo)
                    summaryData.FinalCorrectCircle();
                LocalizedText alreadyExplanatoryText = this.completeText.GetComponent<LocalizedText>();
                // The completion text is set only if the time-up text is not already showing, so a
                // late finish keeps the time-up message.
                if (baseStageInfo is TrailMakingTaskStageInfo &&
                    alreadyExplanatoryText.CurrentText != configurationOptions.TimesUpText)
                {
                    this.completeText.GetComponent<LocalizedText>().SetText(configurationOptions.CompleteText);
                }
                continueButton.gameObject.SetActive(true);
            }

            // reset the soft continue time
            softContinueReached = false;
            lastCorrectCircleTime = Epoch.Time;

            // Hint lines from circle 0 are drawn by SetCircleGrid, so only later progress draws
            // here.
            if (lastCorrectCircle > 0)
                DrawDemoLine();
        }
        
        // this isn't a big deal, but don't set it if we don't have a grid
        if (circleGrid != null)
            continueButton.gameObject.SetActive(
                haveSoftStopped ||
                softContinueReached ||
                atEnd ||
                demonstrationDrawerEndTime != 0);
    }

    /// <summary>
    /// Draws grey dotted hint segments between consecutive circles, for task stages only.
    /// Incrementally, a segment from startIndex to startIndex + 1 is drawn while startIndex is
    /// below DemonstrateCount. With DemonstrateAllAtStart, everything is drawn from index 0 in one
    /// pass; for example, DemonstrateCount 3 draws 0→1 and 1→2.
    /// </summary>
    private void DrawDemoLine()
    {
        if (circleGrid == null)
            return;

        TrailMakingTaskStageInfo taskStageInfo = this.baseStageInfo as TrailMakingTaskStageInfo;

        int startIndex = lastCorrectCircle < 0 ? 0 : lastCorrectCircle;
        int endIndex = startIndex + 1;
        if (taskStageInfo == null || startIndex >= taskStageInfo.DemonstrateCount || endIndex >= circleGrid.Circles.Length ||
            (startIndex > 0 && taskStageInfo.DemonstrateAllAtStart))
            return;

        do
        {
            Vector2 dpSize = new Vector2(drawingImageClient.ImageWidth, drawingImageClient.ImageHeight);
            Circle startCircle = circleGrid.Circles[startIndex];
            Circle endCircle = circleGrid.Circles[endIndex];
            Vector2 start = startCircle.position * dpSize;
            Vector2 end = endCircle.position * dpSize;
            Vector2Int startInt = new Vector2Int(
                Mathf.RoundToInt(start.x),
                Mathf.RoundToInt(start.y));
            Vector2Int endInt = new Vector2Int(
                Mathf.RoundToInt(end.x),
                Mathf.RoundToInt(end.y));

            // Line width is a fiftieth of the image width and dots are a third of that; for
            // example, 1000 px gives 20 px lines and dots of about 6.7 px.
            float lineWidth = dpSize.x / 50f;
            float dotLength = lineWidth / 3f;

            drawingImageClient.DrawDottedLine(startInt, endInt, Color.gray, lineWidth, dotLength);
            startIndex++;
            endIndex++;
        } while (taskStageInfo.DemonstrateAllAtStart && startIndex + 1 < taskStageInfo.DemonstrateCount &&
            endIndex < circleGrid.Circles.Length);
    }

    /// <summary>
    /// Tests whether a point lies in a rectangle along the segment from the last correct circle to
    /// the next, extended by the padded radius at both ends, with a half-width of
    /// safeAreaHalfLength times the image width. It is false before the first correct circle, after
    /// the last one, or with fewer than two circles.
    /// </summary>
    private bool IsInSafeArea(Vector2Int pt)
    {
        if (circleGrid == null || circleGrid.Circles.Length <= 1 || drawingImageClient == null ||
            drawingImageClient.ImageWidth == 0 || lastCorrectCircle < 0 || lastCorrectCircle >= circleGrid.Circles.Length - 1)
            return false;

        Vector2 dpSize = new Vector2(drawingImageClient.ImageWidth, drawingImageClient.ImageHeight);

        float safeAreaHalfWidth = dpSize.x * safeAreaHalfLength;

        Circle priorCircle = circleGrid.Circles[lastCorrectCircle];
        Circle nextCircle = circleGrid.Circles[lastCorrectCircle + 1];
        Vector2 priorPos = priorCircle.position * dpSize;
        Vector2 nextPos = nextCircle.position * dpSize;
        Vector2 dir = (nextPos - priorPos).normalized;
        // Example: prior at (100,100), next at (500,100), radius 40, tolerance 5 and pen 4 give
        // base 49. The start moves to (51,100), the height is 498, and on a 1000 px wide image the
        // half-width is 61. Point (300,150) projects to height 249 at distance 50, so it is
        // inside.
        float baseRadius = circlePixelRadius + circlePixelTolerance + penPixelRadius; // Add to account for to pen path and pen radius

        // Adjust these to include a safe area aligned with the center.
        priorPos -= baseRadius * dir;
        float safeAreaHeight = (nextPos + baseRadius * dir - priorPos).magnitude;

        // Assume a rectangle of points that is safeAreaHeight in height (in the direction of the centers of the
        // two circles) with its center at the midway point between priorPos and nextPos, and a width of safeAreaHalfWidth.

        Vector2 offset = pt - priorPos;

        // Get height of point from base circle.
        float heightParam = Vector2.Dot(dir, offset);
        if (heightParam < 0 || heightParam > safeAreaHeight)
            return false;

        // Get width param of point
        Vector2 proj = heightParam * dir;
        Vector2 widthVector = offset - proj;
        float widthParam = widthVector.magnitude;

        return widthParam <= safeAreaHalfWidth;
    }

    #endregion
    /// <summary>
    /// Sets the button and begin texts from the battery configuration and keeps the options for
    /// later lookups.
    /// </summary>
    private void ApplyConfiguration() {
        configurationOptions = BatteryManager.GetConfiguration<ConfigurationOptions>();

        continueButton.GetComponent<LocalizedButton>().SetText(configurationOptions.ContinueButtonText);
        replayButton.GetComponent<LocalizedButton>().SetText(configurationOptions.RestartButtonText);
        beginText.GetComponent<LocalizedText>().SetText(configurationOptions.BeginText);
    }

    /// <summary>
    /// Builds the header logged at task start and for demonstrations: image size, DPI, pixel radii
    /// and circle centres in rounded pixels. It is empty with no grid. Reconstruction reads
    /// ScreenDPI, the resolution and both radii back from it.
    /// </summary>
    private JsonObject GetCircleInfo()
    {
        // begin circle layout logging
        JsonObject circleInfo = new JsonObject();
        if (circleGrid != null)
        {
            int x = drawingImageClient.ImageWidth;
            int y = drawingImageClient.ImageHeight;
            circleInfo["Label"] = circleGrid.Label;
            circleInfo["ResolutionWidth"] = x;
            circleInfo["ResolutionHeight"] = y;
            circleInfo["ScreenDPI"] = DPI;
            circleInfo["CircleCount"] = circleGrid.Circles.Length;
            circleInfo["CirclePixelRadius"] = circlePixelRadius;
            circleInfo["PenPixelRadius"] = penPixelRadius;
            circleInfo["CirclePixelTolerance"] = circlePixelTolerance;
            JsonArray circleArray = new JsonArray();
            foreach (Circle circle in circleGrid.Circles)
            {
                JsonObject circleRecord = new JsonObject();
                circleRecord["label"] = circle.label;
                circleRecord["x"] = Mathf.RoundToInt(circle.position.x * x);
                circleRecord["y"] = Mathf.RoundToInt(circle.position.y * y);
                circleArray.Add(circleRecord);
            }
            circleInfo["Circles"] = circleArray;
        }
        return circleInfo; 
    }

    /// <summary>
    /// Returns the first circle, in grid order, containing the point: padded for the last correct
    /// and next circle, strict for the rest. It returns -1 outside the image or when no circle
    /// contains the point. Callers must ensure circleGrid is not null.
    /// </summary>
    private int GetOverCircleIndex(int x, int y)
    {
        int circleIndex = -1;
        CircleCalculator calculator = new CircleCalculator(this, x, y, drawingImageClient.ImageWidth, drawingImageClient.ImageHeight);
        if (calculator.isValid)
        {
            Circle[] circles = circleGrid.Circles;
            for (int i = 0; i < circles.Length; i++)
            {
                bool pad = i == lastCorrectCircle || i == lastCorrectCircle + 1;
                if (calculator.IsInside(circles[i], pad))
                {
                    circleIndex = i;
                    break;
                }
            }
        }

        return circleIndex;
    }

    // Returns whether the algorithm should stop drawing a line, or whether the beginning of the line started already inside
    // the circle, implying that we just ignore the circle were in, since we will be exiting it shortly. Returns false
    // only if circle was entered for the first time but not correctly.
    private bool EnteredCircle(int overCircleIndex, int x, int y)
    {
        // Further points inside the circle already being visited are ignored here.
        if (lastIntersectedCircle == overCircleIndex)
            return true;

        // Muting of clip is taken care of by GlobalAudio
        bool playSound = baseStageInfo is TrailMakingGridStageInfo gridStageInfo && gridStageInfo.PlaySound;

        // The log records whether the entry was the expected next circle.
        if (this.baseStageInfo is TrailMakingTaskStageInfo)
            eventLog?.LogEnterCircle(circleGrid.Circles[overCircleIndex].label, x, y, lastCorrectCircle + 1 == overCircleIndex);

        // Entered correct circle
        if (lastCorrectCircle + 1 == overCircleIndex)
        {
            if (this.baseStageInfo is TrailMakingTaskStageInfo)
            {
                // The letter flag comes from the first character of the circle's label.
                this.summaryData?.RecordEnteredCorrectCircle(x, y, char.IsLetter(circleGrid.Circles[overCircleIndex].label[0]));
                this.summaryData?.IncrementCorrect();
            }

            // Fades the previous correct circle back to black quickly, highlights the new one in
            // green, and marks the stroke so far as correct.
            if (lastCorrectCircle >= 0 && lastCorrectCircle < circleGameObjects.Count)
                FadeCircleImage(circleGameObjects[lastCorrectCircle], true);

            SetCircleColor(circleGameObjects[overCircleIndex], correctCircleColor);
            MarkLastLine(true);
            errorCountForHelping = 0;

            // Play tone
            if (overCircleIndex < circleGrid.Circles.Length - 1)
            {
                // Each intermediate circle plays a tone built from its index; the final circle
                // plays the completion fanfare and is faded immediately.
                if (playSound)
                {
                    clipPlayer.PlayStream(new HarmonicComplex(overCircleIndex).stream);
                }
            }
            else
            {
                if (playSound)
                {
                    // assert that this game must be a grid, which it must be because
                    // demo grids don't play sounds, and grids always have an end position (or
                    // they are zero sized and soft fail)
                    clipPlayer.PlayStream(Fanfare.LevelCompleteFanfare().stream);
                }
                FadeCircleImage(circleGameObjects[overCircleIndex], true);
            }

            SetLastCorrectCircle(overCircleIndex);
        }
        // Enter incorrect circle
        else if (lastCorrectCircle != overCircleIndex && lastIncorrectCircle != overCircleIndex)
        {
            // If safe area check is enabled and the last line drawn (i.e. the end of our path in the panel
            // coordinates) is in the safe area return since we don't consider an error to have occurred.
            if (this.safeAreaEnabled && IsInSafeArea(new Vector2Int(x, y)))
                return false;

            // Reached only for a wrong circle that is neither the last correct circle nor the
            // circle already counted as wrong; re-entering the last correct circle does nothing.
            IncrementErrorCount();

            MarkLastLine(false);

            // Indicate incorrect.
            SetCircleColor(circleGameObjects[overCircleIndex], incorrectCircleColor);
            FadeCircleImage(circleGameObjects[overCircleIndex], false);
            
            // Play tone
            if (playSound)
                clipPlayer.PlayStream(new FeedbackChords(false, overCircleIndex).stream);

            // Keeps the same wrong circle from counting again until progress is made or error help
            // ends.
            lastIncorrectCircle = overCircleIndex;
        }

        return true;
    }

    /// <summary>
    /// Logs the exit once, since OnDrag then sets lastIntersectedCircle to -1. While
    /// lastCorrectCircle is also -1, the equality check below holds for every outside point.
    /// </summary>
    private void ExitedCircle(int x, int y)
    {
        if (lastIntersectedCircle >= 0 && this.baseStageInfo is TrailMakingTaskStageInfo)
            eventLog?.LogExitCircle(circleGrid.Circles[lastIntersectedCircle].label, x, y);

        // Exiting the correct circle, we finish the current path progression.
        if (lastIntersectedCircle == lastCorrectCircle)
            MarkLastLine(true);

        if (this.baseStageInfo is TrailMakingTaskStageInfo)
            summaryData?.RecordExitedCorrectCircle(x, y); // we don't know if we were correct yet, so when the stats are calculated later verify this case

        // stops the user from drawing beyond the end line
        if (this.lastCorrectCircle == this.circleGrid.Circles.Length - 1)
            this.drawingImageClient.AllowDrawing = false;
    }

    /// <summary>
    /// Counts an error in the summary. Errors made before the first correct circle never lead to
    /// help; from then on, enough errors trigger error help.
    /// </summary>
    private void IncrementErrorCount() {
        if (this.baseStageInfo is TrailMakingTaskStageInfo)
            this.summaryData?.IncrementError();

        if (this.lastCorrectCircle >= 0)
        {
            ++errorCountForHelping;
            if (this.baseStageInfo is TrailMakingTaskStageInfo taskInfo)
            {
                // Help needs HelpOnErrorThreshold errors since the last correct circle and, with
                // the safe timer, a long enough wait: for example, an average of 4000 requires at
                // least 6000 since the latest correct circle.
                if (taskInfo.HelpOnErrorThreshold > 0 && this.errorCountForHelping >= taskInfo.HelpOnErrorThreshold &&
                    (!safeTimeEnabled || this.summaryData.TimeSinceLatestCorrectCircle >= this.summaryData.AverageTimeBetweenCorrectCircles * 1.5))
                {
                    // This keeps the list that MarkLastLine then hands to a FadingPath;
                    // MarkLastLine starts a new currentPath, so the red path keeps exactly the
                    // failed stroke.
                    this.currentRedPath = this.currentPath;
                    MarkLastLine(incorrectColor, incorrectFadedColor, true);
                    this.summaryData?.IncrementHelp();
                    this.eventLog?.LogErrorHelp();

                    // Ends the current drag and forces a restart from the last correct circle; the
                    // next stroke must start there to clear this.
                    this.drawingImageClient.EndCurrentDrag();
                    this.forceRestartDrawing = true;
                    this.errorCountForHelping = 0;

                    ++this.errorCountForExit;
                    bool triggerSoftStop;
                    // Passing 0 seconds makes only the error count matter. The arrow moves to the
                    // restart circle unless this help causes a hard too-many-errors stop.
                    TrailMakingStopType stopType = taskInfo.TrailMakingErrorBehavior.ShouldStop(0, this.errorCountForExit, out triggerSoftStop);
                    if (stopType != TrailMakingStopType.TooManyErrors || triggerSoftStop)
                    {
                        RectTransform circleRT = this.circleGameObjects[this.lastCorrectCircle].GetComponent<RectTransform>();
                        this.arrowGameObject.transform.SetParent(circleRT, false);
                        this.arrowGameObject.SetActive(true);
                        this.arrowGameObjectLocalizedText.SetText(configurationOptions.RestartArrowText);
                    }
                }
            }
            else if (this.baseStageInfo is TrailMakingDemonstrationStageInfo)
            {
                // In demonstrations any counted error shows help at once, without a threshold or
                // exit count.
                this.currentRedPath = this.currentPath;
                MarkLastLine(incorrectColor, incorrectFadedColor, true);
                RectTransform circleRT = this.circleGameObjects[this.lastCorrectCircle].GetComponent<RectTransform>();
                this.arrowGameObject.transform.SetParent(circleRT, false);
                this.arrowGameObject.SetActive(true);
                this.arrowGameObjectLocalizedText.SetText(configurationOptions.RestartArrowText);
            }
        }
        else
        {
            this.errorCountForHelping = 0;
        }
    }

    /// <summary>
    /// Clears error help when a stroke starts in the last correct circle: it unblocks drawing,
    /// restores the arrow and quickly fades the red stroke from the faded incorrect colour to
    /// correctColor.
    /// </summary>
    private void EndErrorHelp() {
        this.forceRestartDrawing = false;
        this.errorCountForHelping = 0;
        this.lastIncorrectCircle = -1;
        AttachArrowGameObject();
        if (this.currentRedPath != null && this.currentRedPath.Count > 0)
        {
            this.fadingManager.Add(new FadingPath(this.drawingImageClient, this.currentRedPath,
                this.incorrectFadedColor, this.correctColor, this.fastFadeTimeMS));
            this.currentRedPath = null;
        }
    }

    #region Circle object styling

    private void SetCircleColor(GameObject circleObject, Color color)
    {
        Image image = circleObject != null ? circleObject.GetComponentInChildren<Image>() : null;
        if (image != null)
            image.color = color;
    }

    /// <summary>
    /// Fades the circle's image from its current colour to black, using the fast or the slow fade
    /// time.
    /// </summary>
    private void FadeCircleImage(GameObject circleObject, bool fastFade)
    {
        Image image = circleObject != null ? circleObject.GetComponentInChildren<Image>() : null;
        if (image == null)
            return;

        fadingManager.Add(new FadingImage(image, image.color, Color.black, fastFade ? fastFadeTimeMS : slowFadeTimeMS));
    }
    
    /// <summary>
    /// When the pen already draws in correctColor, a correct stroke is not recoloured: only the
    /// fade speed-up happens and the points are dropped.
    /// </summary>
    private void MarkLastLine(bool isCorrect)
    {
        if (isCorrect && !this.UseDrawingColor) {
            fadingManager.ApplyFasterFadeTime(fastFadeTimeMS);
            currentPath = new List<Vector2Int>(currentPath.Count);
            return;
        }
        MarkLastLine(isCorrect ? drawingColor : incorrectColor, isCorrect ? correctColor : incorrectFadedColor, isCorrect);
    }

    /// <summary>
    /// Correct marks call ApplyFasterFadeTime and add their path with the fast fade time, while
    /// incorrect marks fade slowly. An empty path adds nothing, and the new list keeps the old
    /// capacity.
    /// </summary>
    private void MarkLastLine(Color startColor, Color endColor, bool applyFasterFadeTime)
    {
        if (applyFasterFadeTime)
            fadingManager.ApplyFasterFadeTime(fastFadeTimeMS);

        // Barring error of 1, we don't need to hold on to an empty array of drag path data
        if (currentPath.Count > 0)
        {
            fadingManager.Add(new FadingPath(drawingImageClient, currentPath,
                startColor, endColor, applyFasterFadeTime ? fastFadeTimeMS : slowFadeTimeMS));
            currentPath = new List<Vector2Int>(currentPath.Count);
        }
    }

    #endregion

    #region updating

    public override void FocusAcquired()
    {
        base.FocusAcquired();

        // Raises the target frame rate to the display's refresh rate while the task has focus;
        // FocusLost restores the saved value.
        originalTargetFramerate = Application.targetFrameRate;
        Application.targetFrameRate = Screen.currentResolution.refreshRate;
        drawingImageClient.SetAsActiveImage();
        drawingImageClient.SetDrawRadius(SizeUnit.Pixels, this.penPixelRadius);
        drawingImageClient.DrawMode = DrawingImageClient.DrawModeEnum.Draw;
        // Sets the pen's colour to drawingColor or directly to correctColor, matching the two
        // MarkLastLine paths.
        drawingImageClient.OverrideColor = this.UseDrawingColor ? drawingColor : correctColor;
        // Undoes the lock FinishTask puts on the Continue button.
        continueButton.interactable = true;
    }

    public override void FocusLost()
    {
        base.FocusLost();
        
        // Closing the log here covers a battery aborted mid-task; FinishTask already closed and
        // cleared it otherwise.
        Application.targetFrameRate = originalTargetFramerate;

        // In case the battery was aborted while our task was in-progress.
        eventLog?.CloseFile();
        eventLog = null;
    }
    #endregion Update methods

    #region Reconstruction

    /// <summary>
    /// Point-in-circle test in normalised 0 to 1 image coordinates. A pixel-radius circle becomes
    /// an ellipse there, with semi-axes r/width and r/height, so inverse squared semi-axes are
    /// precomputed once per point.
    /// </summary>
    private readonly struct CircleCalculator
    {
        private readonly TrailMakingTaskEngine engine;

        private readonly float u;
        private readonly float v;
        
        private readonly float paddedCircleWidthInvSq;
        private readonly float paddedCircleHeightInvSq;
        private readonly float strictCircleWidthInvSq;
        private readonly float strictCircleHeightInvSq;

        public readonly bool isValid;

        public CircleCalculator(TrailMakingTaskEngine engine, int x, int y, int imageWidth, int imageHeight)
        {
            // Assigning default first gives every field a value before the constructor returns,
            // including the fields left unset when the point is outside the image.
            this = default(CircleCalculator);
            this.engine = engine;

            // A point outside the image is never inside any circle.
            this.isValid = x >= 0 && x < imageWidth && y >= 0 && y < imageHeight;
            if (this.isValid) {
                this.u = (float)x / imageWidth;
                this.v = (float)y / imageHeight;

                float strictWidth = engine.circlePixelRadius / imageWidth;
                float strictHeight = engine.circlePixelRadius / imageHeight;
                this.strictCircleWidthInvSq = 1 / (strictWidth * strictWidth);
                this.strictCircleHeightInvSq = 1 / (strictHeight * strictHeight);

                // The padded radius adds the tolerance and the pen radius. Example: r 40 on a 1000
                // × 2000 image gives strict semi-axes 0.04 and 0.02, and padding to 49 gives 0.049
                // and 0.0245.
                float padWidth = (engine.circlePixelRadius + circlePixelTolerance + engine.penPixelRadius) / imageWidth;
                float padHeight = (engine.circlePixelRadius + circlePixelTolerance + engine.penPixelRadius) / imageHeight;
                this.paddedCircleWidthInvSq = 1 / (padWidth * padWidth);
                this.paddedCircleHeightInvSq = 1 / (padHeight * padHeight);
            }
        }

        public bool IsInside(Circle circle, bool padded)
        {
            if (this.engine.reconstructionEventData != null) // ignore the drag position, only deal with DOWN and UP events from the log
            {
                return this.engine.reconstructInsideCircleLabel == circle.label;
            }

            if (!this.isValid)
                return false;

            float dx = circle.position.x - u;
            float dy = circle.position.y - v;
            float dx2 = dx * dx;
            float dy2 = dy * dy;
            float invWidth = padded ? this.paddedCircleWidthInvSq : this.strictCircleWidthInvSq;
            float invHeight = padded ? this.paddedCircleHeightInvSq : this.strictCircleHeightInvSq;
            // Ellipse equation: dx²/a² + dy²/b² ≤ 1. For example, a point 0.02 right of the centre
            // with a = 0.04 gives 0.25, so it is inside.
            return dx2 * invWidth + dy2 * invHeight <= 1;
        }
    }

    /// <summary>
    /// Loads a recorded event log for replay. It overrides the DPI and drawing texture size with
    /// the recorded ones and letterboxes the image rect so the recorded aspect ratio is kept. Any
    /// failure is logged, and fields assigned before the failure keep their values.
    /// </summary>
    private void LoadReconstructionFile(string filePath)
    {
        try
        {
            string reconstructionFileContents = System.IO.File.ReadAllText(filePath);
            this.reconstructionPlayback = (JsonObject)JsonValue.Parse(reconstructionFileContents);
            this.reconstructionEventData = (JsonArray)this.reconstructionPlayback["data"];
            JsonObject firstEventData = (JsonObject)this.reconstructionEventData[0];
            // The offset maps the first event's logged time onto the current time, so
            // UpdateReconstruction replays events at their original pace.
            this.reconstructionEpochTimeOffset = firstEventData["t"].AsNumber - RALNOFEN.Utility.Epoch.Time;

            JsonObject circleInfo = (JsonObject)firstEventData["CircleInfo"];
            this.reconstructionOverrideDPI = (int)circleInfo["ScreenDPI"];
            int recordedImageWidth = (int)circleInfo["ResolutionWidth"];
            int recordedImageHeight = (int)circleInfo["ResolutionHeight"];
            int currentImageWidth = this.drawingImageClient.ImageWidth;
            int currentImageHeight = this.drawingImageClient.ImageHeight;
            this.drawingImageClient.OverrideDrawingTextureSize = new Vector2Int(recordedImageWidth, recordedImageHeight);
            this.reconstructionNextEventIndex = 1; // 0 is header

            double currentAspectRatio = (double)currentImageWidth / currentImageHeight;
            double recordedAspectRatio = (double)recordedImageWidth / recordedImageHeight;
            RectTransform drawingImageRT = this.drawingImageClient.GetComponent<RectTransform>();
            // Example: a current 1000 × 2000 image (0.5) with a recorded 0.6 ratio gives scale
            // 1000 / 0.6 / 2000 ≈ 0.833. That leaves 0.167 unused, so the vertical anchors become
            // about 0.083 and 0.917.
            if (recordedAspectRatio > currentAspectRatio) // width is squeezed
            {
                double scale = currentImageWidth * (1 / recordedAspectRatio) / currentImageHeight;
                double uselesse = 1 - scale;
                drawingImageRT.anchorMin = new Vector2(0.0f, (float)(0.5 * uselesse));
                drawingImageRT.anchorMax = new Vector2(1.0f, (float)(1.0 - 0.5 * uselesse));
            }
            else if (recordedAspectRatio < currentAspectRatio) // height is squeezed
            {
                double scale = currentImageHeight * recordedAspectRatio / currentImageWidth;
                double uselesse = 1 - scale;
                drawingImageRT.anchorMin = new Vector2((float)(0.5 * uselesse), 0.0f);
                drawingImageRT.anchorMax = new Vector2((float)(1.0 - 0.5 * uselesse), 1.0f);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError(string.Format("Failed reconstructing file from path {0}: {1}", filePath, e));
        }
    }

    /// <summary>
    /// Replays, in order, every event whose logged time has passed the simulated log time. It
    /// drives the drawing client with fake pointer calls and sets the inside-circle label that
    /// IsInside uses.
    /// </summary>
    private void UpdateReconstruction()
    {
        if (this.reconstructionEventData == null ||
            this.reconstructionNextEventIndex >= this.reconstructionEventData.Count) {
            return;
        }

        double simulatedLogTime = Epoch.Time + this.reconstructionEpochTimeOffset;
        while (this.reconstructionNextEventIndex < this.reconstructionEventData.Count && 
            (double)this.reconstructionEventData[this.reconstructionNextEventIndex]["t"] <= simulatedLogTime) {

            JsonObject simulatedLogEvent = (JsonObject)this.reconstructionEventData[this.reconstructionNextEventIndex];
            ++this.reconstructionNextEventIndex;
            string eventType = simulatedLogEvent["Event"].AsString;
            switch (eventType) {
                case "Down":
                    // When a Down is immediately followed by EnterCircle, the label is set before
                    // the fake press, so OnDragBegin's IsInside sees the press inside that circle.
                    if (this.reconstructionNextEventIndex < this.reconstructionEventData.Count) {
                        JsonObject nextLogEvent = (JsonObject)this.reconstructionEventData[this.reconstructionNextEventIndex];
                        if (nextLogEvent["Event"].AsString == "EnterCircle") {
                            this.reconstructInsideCircleLabel = (string)nextLogEvent["label"];
                        }
                    }
                    float downX = (int)simulatedLogEvent["x"];
                    float downY = (int)simulatedLogEvent["y"];
                    Vector2 downPoint = new Vector2(downX, downY);
                    this.drawingImageClient.FakePointerDown(downPoint);
                    this.reconstructionLastPointerLocation = downPoint;
                    break;
                case "Drag":
                    float dragX = (int)simulatedLogEvent["x"];
                    float dragY = (int)simulatedLogEvent["y"];
                    Vector2 dragPoint = new Vector2(dragX, dragY);
                    // Drags are replayed as segments from the previous replayed pointer position.
                    this.drawingImageClient.FakePointerDrag(this.reconstructionLastPointerLocation, dragPoint);
                    this.reconstructionLastPointerLocation = dragPoint;
                    break;
                case "Up":
                    float upX = (int)simulatedLogEvent["x"];
                    float upY = (int)simulatedLogEvent["y"];
                    Vector2 upPoint = new Vector2(upX, upY);
                    this.drawingImageClient.FakePointerUp(upPoint);
                    this.reconstructionLastPointerLocation = upPoint;
                    this.reconstructInsideCircleLabel = null;
                    break;
                case "EnterCircle":
                    float enterX = (int)simulatedLogEvent["x"];
                    float enterY = (int)simulatedLogEvent["y"];
                    this.reconstructionLastEnterCircleLocation = new Vector2(enterX, enterY);
                    this.reconstructInsideCircleLabel = (string)simulatedLogEvent["label"];
                    break;
                case "ExitCircle":
                    this.reconstructInsideCircleLabel = null;
                    break;
                case "ErrorHelp":
                    // ErrorHelp is replayed only while inside a logged circle. It drags back to
                    // where that circle was last entered, holds there with the label restored,
                    // then lifts and clears the label.
                    if (this.reconstructInsideCircleLabel == null) {
                        break; // ignore in this case, since it's an unauthorized error correction
                    }
                    string thisCircleLabel = this.reconstructInsideCircleLabel;
                    this.reconstructInsideCircleLabel = null;

                    this.drawingImageClient.FakePointerDrag(this.reconstructionLastPointerLocation, this.reconstructionLastEnterCircleLocation);
                    this.reconstructionLastPointerLocation = this.reconstructionLastEnterCircleLocation;
                    this.reconstructInsideCircleLabel = thisCircleLabel;
                    this.drawingImageClient.FakePointerDrag(this.reconstructionLastPointerLocation, this.reconstructionLastPointerLocation);
                    this.drawingImageClient.FakePointerUp(this.reconstructionLastPointerLocation);
                    this.reconstructInsideCircleLabel = null;
                    break;
                case "Restart":
                    // A logged Restart reruns the stage exactly as the Replay button does.
                    this.ReplayButtonPressed();
                    break;
            }
        }
    }

    /// <summary>
    /// Leaves reconstruction mode: clears all replay state and restores the full-size anchors and
    /// the texture size of the image.
    /// </summary>
    private void ResetReconstruction()
    {
        this.reconstructionPlayback = null;
        this.reconstructionEventData = null;
        this.reconstructionLastPointerLocation = Vector2.zero;
        this.reconstructionLastEnterCircleLocation = Vector2.zero;
        this.reconstructionNextEventIndex = 0;
        this.reconstructionEpochTimeOffset = 0;
        this.reconstructInsideCircleLabel = null;
        this.reconstructionOverrideDPI = 0;

        this.drawingImageClient.OverrideDrawingTextureSize = Vector2Int.zero;
        RectTransform drawingImageRT = this.drawingImageClient.GetComponent<RectTransform>();
        drawingImageRT.anchorMin = Vector2.zero;
        drawingImageRT.anchorMax = Vector2.one;
    }

    #endregion

    #endregion
    
    /// <summary>
    /// The attributes give each configurable text and flag its display name and default. Alphabet
    /// maps single-letter circle labels to the characters shown, and UseDrawingColor chooses
    /// between a separate pen colour and drawing directly in correctColor.
    /// </summary>
    [PropertyChoiceTitle("Trail Making Options", "TrailMakingOptions")]
    [StringFieldDisplay("ContinueButtonText", "Continue Button Text", "Continue")]
    [StringFieldDisplay("RestartButtonText", "Restart Button Text", "Restart")]
    [StringFieldDisplay("BeginText", "Begin Text", "Begin")]
    [StringFieldDisplay("EndText", "End Text", "End")]
    [StringFieldDisplay("TimesUpText", "Time's Up Text", "Time's up")]
    [StringFieldDisplay("TooManyErrorsText", "Too Many Errors Text", "That's fine")]
    [StringFieldDisplay("CompleteText", "Complete Text", "Complete")]
    [StringFieldDisplay("TapArrowText", "Tap Arrow Text", "TAP")]
    [StringFieldDisplay("RestartArrowText", "Restart Arrow Text", "Restart")]
    [StringFieldDisplay("InstructionsTitleText", "Instructions Title Text", "Instructions")]
    [StringFieldDisplay("Alphabet", "Alphabet", "ABCDEFGHIJKLMNOPQRSTUVWXYZ")]
    [BoolDisplay("UseDrawingColor", "Separate Drawing Color", true)]
    public class ConfigurationOptions : CommonPropertyGroup, Stimuli.IBatteryStageConfiguration
    {
        /// <summary>
        /// Fixed name under which this configuration is listed.
        /// </summary>
        public string BatteryStageName
        {
            get { return "ACT: Trail Making"; }
        }

        /// <summary>
        /// When false, FocusAcquired sets the pen to correctColor and correct strokes are not
        /// recoloured.
        /// </summary>
        [DisplayInputField("UseDrawingColor")]
        public bool UseDrawingColor
        {
            get; set;
        }

        [DisplayInputField("ContinueButtonText")]
        public string ContinueButtonText
        {
            get;
            set;
        }

        [DisplayInputField("RestartButtonText")]
        public string RestartButtonText
        {
            get;
            set;
        }

        [DisplayInputField("BeginText")]
        public string BeginText
        {
            get;
            set;
        }

        [DisplayInputField("EndText")]
        public string EndText
        {
            get;
            set;
        }

        [DisplayInputField("TooManyErrorsText")]
        public string TooManyErrorsText
        {
            get;
            set;
        }

        [DisplayInputField("TimesUpText")]
        public string TimesUpText
        {
            get;
            set;
        }

        [DisplayInputField("CompleteText")]
        public string CompleteText
        {
            get;
            set;
        }

        [DisplayInputField("RestartArrowText")]
        public string RestartArrowText
        {
            get;
            set;
        }

        [DisplayInputField("TapArrowText")]
        public string TapArrowText
        {
            get;
            set;
        }

        [DisplayInputField("InstructionsTitleText")]
        public string InstructionsTitleText
        {
            get;
            set;
        }

        /// <summary>
        /// Indexed by letter position: character n replaces the label for the nth letter from A, so
        /// a string shorter than 26 leaves later letters unchanged.
        /// </summary>
        [DisplayInputField("Alphabet")]
        public string Alphabet {
            get;
            set;
        }
    }
}
