/*
 * Runs the menu shell as one MonoBehaviour that shows one additively loaded scene at a time,
 * picked by a WindowState value that GetScene maps to a scene name. Every switch goes through the
 * SetWindow coroutine: it snapshots the old view onto a copy panel, then deactivates or unloads
 * the old scene and loads or reactivates the new one. It then gives the new scene's ModePanel
 * focus, slides it in and runs a per-caller callback that fills the scene with stage or assessment
 * data. A stack of scene and state pairs keeps pushed scenes loaded but inactive, so
 * PopWindowState can return to them without reloading. At start it handles recalibration and the
 * server version check, then waits for pending posts and migrates log files while a status panel
 * shows progress.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using System.Threading.Tasks;

using RALNOFEN.UI.Panels;
using RALNOFEN.Users;
using RALNOFEN.MonoUtility;
using RALNOFEN.Audio;
using RALNOFEN.Utility;
using RALNOFEN.Web;
using RALNOFEN.Web.Utility;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Scripting;

using ACT.Drawing;
using ACT.TrailMaking;
using ACT.WordList;
using ACT.Question;

using Stimuli;
using Stimuli.Pod;

using Pod;

using Cognitive.MatrixReasoning;

/// <summary>
/// Singleton to manage state of parent scene of menu.
/// </summary>
public class MenuManager : MonoBehaviour
{
    // State ///////////////////////////////////////////////////////////////////

    private struct WindowStackEntry
    {
        // Construction and Destruction   //////////
        
        public WindowStackEntry(Scene scene, WindowState windowState)
        {
            this.scene = scene;
            this.windowState = windowState;
        }
        
        /// <summary>
        /// Scene handle kept so a popped entry can be shown again without another load; a scene
        /// pushed by PushCurrentWindowState is only deactivated, because SetWindow skips the unload
        /// when the stack top holds the current state.
        /// </summary>
        public readonly Scene scene;
        public readonly WindowState windowState;
    }
    
    /// <summary>
    /// Each value except MAX is mapped to a scene name in GetScene and listed in
    /// PreAwakeSceneInitialization; a new value missing from either switch throws when that window
    /// is shown. MAX is never loaded and marks "nothing shown yet" in currentWindowState.
    /// </summary>
    public enum WindowState
    {
        // Setup
        Title,
        Battery, Assessments,
        
        // Task Assessments
        QAAQTask, QCCQTask, SRTask, DSITask, DigitSequenceTask, DialTask, YesNoTask, OpenInvervalTask, REABXTask,
        
        // Settings and maintenance
        Settings, Manage, ViewReports, 
        
        // Other
        Break, Input, Survey, Instructions, Report, Visualization,
        
        // Misc assessments
        MatrixReasoning, DogsAndMonkeys, CorsiBlocks,
        DrawingTask, TrailMakingTask, WordListTask, QuestionTask,
        
        // Pod
        PodInitialization,
        
        // More task assessments
        CustomSelectionTask, PipesTask, Avdat, ReadingSpeed,
        
        // Space race
        SpaceRace, SpaceRaceTutorial,

        MAX
    }

    // Editor

    [UnityEngine.Header("Engine References")]
    [SerializeField] private DownloadCache downloadCache = null;

    // Basics

    [UnityEngine.Header("Modals")]
    [SerializeField] private ModalDialog modalDialog = null;
    [SerializeField] private ModalListDialog modalListDialog = null;

    /// <summary>
    /// Shown while the server version check and the log uploads run; CheckVersion and HandleUploads
    /// write its text and hide it when done. It is also handed to the Settings and Instructions
    /// scenes during their setup.
    /// </summary>
    [SerializeField] private StatusPanel statusPanel = null;

    // Animation

    [SerializeField] private float flipTime = 0.3f;

    /// <summary>
    /// Axis along which both the outgoing copy panel and the incoming panel slide; flipTime above
    /// is the length of each slide.
    /// </summary>
    [SerializeField] private Axis panelAxis = default;

    /// <summary>
    /// Stays MAX until the first SetWindow run updates it, which is how SetWindow detects the first
    /// window and places it without a slide.
    /// </summary>
    private WindowState currentWindowState = WindowState.MAX;

    /// <summary>
    /// Scenes left loaded but inactive, most recent on top; only PushCurrentWindowState adds
    /// entries, and only PopWindowState and ClearWindowStack remove them.
    /// </summary>
    private readonly System.Collections.Generic.Stack<WindowStackEntry> windowStack = new System.Collections.Generic.Stack<WindowStackEntry>();

    /// <summary>
    /// Holds a snapshot of the outgoing view, so the old scene can be deactivated at once while its
    /// image slides away.
    /// </summary>
    [SerializeField] private CopyPanel copyPanel = null;

    /// <summary>
    /// Null before the first load and during the frames between deactivating the old scene and the
    /// end of the new load; PushCurrentWindowState pushes nothing while it is null.
    /// </summary>
    private Scene? currentScene = null;

    /// <summary>
    /// Dialogs are initialized first so that scenes loaded later can show modals. The first window
    /// is Settings: with currentWindowState still MAX and no scene yet, SetWindow uses no copy
    /// panel and puts the panel at the origin without a slide.
    /// </summary>
    private void Awake()
    {
        // Initialize
        modalDialog.Initialize();
        modalListDialog.Initialize();

        // Start
        SetWindowState(WindowState.Settings, ShowPanelMode.CONTROL);
    }

    /// <summary>
    /// Clears the recalibration flag before showing the modal so the notice appears once, and runs
    /// the version check only after the user confirms; without the flag the check runs at once.
    /// </summary>
    private void Start()
    {
        if (Calibration.RecalibrationNeeded)
        {
            Calibration.RecalibrationNeeded = false;
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK_ONLY, "Recalibration", "The calibration procedures and data have changed. It is recommended you recalibrate.", response => CheckVersion());
            return;
        }

        CheckVersion();
    }

    /// <summary>
    /// Shows the status panel for the server request. The callback hides it after the
    /// unsupported-version notice or when offline, and otherwise leaves it up for HandleUploads,
    /// which hides it once migration finishes.
    /// </summary>
    private void CheckVersion()
    {
        statusPanel.gameObject.SetActive(true);

        AWSServer.UsingAcceptedServerVersion(statusPanel, (internet, validServerVersion) =>
        {
            if (!validServerVersion)
            {
                // User uses an unaccepted version and needs to update app
                statusPanel.gameObject.SetActive(false);
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK_ONLY, "Please Update", "App version is no longer supported. Please update.", null);
            }
            else if (internet)
            {
                HandleUploads();
            }
            else
            {
                statusPanel.gameObject.SetActive(false);
            }
        });
    }

    /// <summary>
    /// Switch main panel.
    /// </summary>
    /// <param name="windowState"> New window. </param>
    /// <param name="mode"> How to handle the current panel. </param>
    public void SetWindowState(WindowState windowState, ShowPanelMode mode = ShowPanelMode.CONTROL, Scene? scene = null, System.Action<Scene> initializationCallback = null)
    {
        // Starts a separate SetWindow coroutine for each call and returns at once; the switch
        // finishes over later frames, after which the optional callback receives the new scene.
        StartCoroutine(SetWindow(windowState, mode, scene, initializationCallback));
    }

    /// <summary>
    /// Saves the current scene on the stack before switching, so SetWindow leaves it loaded and
    /// PopWindowState can return to it; the callback runs once the new scene is loaded and focused.
    /// </summary>
    public void PushWindowState(WindowState windowState, System.Action<Scene> initializationCallback = null)
    {
        PushCurrentWindowState();

        SetWindowState(windowState, ShowPanelMode.PUSH, initializationCallback: initializationCallback);
    }

    public void PushCurrentWindowState()
    {
        // Does nothing while no scene is shown, such as before the first load or during a
        // transition, so no entry is created without a scene.
        if (currentScene.HasValue)
        {
            windowStack.Push(new WindowStackEntry(currentScene.Value, currentWindowState));
        }
    }

    /// <summary>
    /// Pop previous window.
    /// </summary>
    public void PopWindowState()
    {
        // An empty stack makes this a no-op.
        if (windowStack.Count > 0)
        {
            WindowStackEntry previousWindow = windowStack.Pop();

            // Passing the stored scene makes SetWindow reactivate it instead of loading a new
            // copy; the scene being left is unloaded unless the new stack top holds its state.
            SetWindowState(previousWindow.windowState, ShowPanelMode.POP, previousWindow.scene);
        }
    }

    /// <summary>
    /// Clear out super stack without doing anything.
    /// </summary>
    public void ClearWindowStack()
    {
        // The scenes of the dropped entries are not unloaded here; they stay loaded and inactive.
        windowStack.Clear();
    }

    /// <summary>
    /// Opens the battery editor pushed over the current window and, once its scene is ready,
    /// selects the named battery in it.
    /// </summary>
    public void PushBatteryToEditor(string batteryName)
    {
        PushWindowState(WindowState.Battery, scene =>
        {
            BatteryCustomizationUI customUI = scene.GetMonoBehaviour<BatteryCustomizationUI>();

            customUI.FillSelectedBattery(batteryName);
        });
    }

    /// <summary>
    /// Switch main panel.
    /// </summary>
    /// <param name="windowState"> New window. </param>
    /// <param name="mode"> How to handle the current panel. </param>
    private System.Collections.IEnumerator SetWindow(WindowState windowState, ShowPanelMode mode, Scene? scene, System.Action<Scene> initializationCallback)
    {
        // currentWindowState is set to the requested state before the first yield, so only the
        // very first call sees MAX here.
        bool isInitialScene = currentWindowState == WindowState.MAX;

        // Showing the window that is already current skips deactivating, loading and unloading;
        // the panel only has its focus reset and, unless the mode is CANCEL, slides in again.
        bool sameScene = !isInitialScene && currentScene.HasValue && (windowState == this.currentWindowState);

        // The copy panel is used whenever there is a view to snapshot and the mode is not CANCEL;
        // CANCEL switches with no animation at all.
        bool useCopyPanel = currentScene.HasValue && mode != ShowPanelMode.CANCEL;

        // Start panel swipe animation.
        if (useCopyPanel)
        {
            StartCopyPanel();
        }

        // Handle current Scene
        Scene? previousScene = null;

        // Set only when leaving a scene that no stack entry will return to.
        bool unloadPreviousScene = false;

        if (!sameScene && currentScene.HasValue)
        {
            // If the stack top holds the current state, PushCurrentWindowState has just saved this
            // scene, so it must stay loaded. Example: PushWindowState from Assessments pushes
            // (scene, Assessments); the top state then equals Assessments, so the scene is only
            // deactivated.
            if (windowStack.Count == 0 || windowStack.Peek().windowState != this.currentWindowState)
            {
                unloadPreviousScene = true;
            }

            previousScene = currentScene;

            // Deactivated at once, since the copy panel already shows its image; any unload waits
            // until the new panel has focus.
            previousScene.Value.SetActive(false);

            // Cleared for the in-between frames, so PushCurrentWindowState ignores calls made
            // while the new scene is loading.
            currentScene = null;
        }

        // Set new panel effective immediately, as both following states should be identical.
        this.currentWindowState = windowState;

        if (!sameScene)
        {
            // A scene handed in by PopWindowState is already loaded and is reused as it is.
            if (scene.HasValue)
            {
                currentScene = scene.Value;
            }
            else
            {
                // Scene is new, load it
                string sceneName = GetScene(windowState);

                // Loaded additively, so this manager's scene and any pushed scenes stay loaded
                // alongside it.
                AsyncOperation sceneProgress = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

                // The handle is fetched by name right away, so currentScene refers to the scene
                // before its load completes.
                currentScene = SceneManager.GetSceneByName(sceneName);

                if (!currentScene.HasValue)
                {
                    throw new System.ArgumentException($"Cannot find scene named {sceneName}");
                }

                // Wait until load is complete
                bool loadComplete = false;

                // The completion event sets a flag that the loop below polls once per frame, so
                // the rest of SetWindow runs on a later frame, after the load.
                sceneProgress.completed += _ => loadComplete = true;

                while (!loadComplete)
                {
                    yield return null;
                }
            }
        }

        // Specify directional movement.
        bool newPanelInferior = true;

        // newPanelInferior picks the slide direction: CONTROL, SHOW and PUSH move the views one
        // way, while POP and HIDE reverse both translators. CANCEL keeps true, but no slide
        // happens for it.
        switch (mode)
        {
            case ShowPanelMode.CONTROL:
            case ShowPanelMode.SHOW:
            case ShowPanelMode.PUSH:

                newPanelInferior = true;
                break;

            case ShowPanelMode.POP:
            case ShowPanelMode.HIDE:

                newPanelInferior = false;
                break;

            case ShowPanelMode.CANCEL:
                // Direction is irrelevant, keep default
                break;

            // Unknown modes are logged and treated as forward moves.
            default:
                newPanelInferior = true;
                Debug.LogError($"Unrecognized {nameof(ShowPanelMode)}: {mode}");
                break;
        }

        // The snapshot slides out over flipTime, and the callback passed to Activate releases the
        // copy panel's focus.
        if (useCopyPanel)
        {
            // Hide old panel.
            copyPanel.LerpHandler.Activate(
                this.flipTime,
                new ModePanelTranslator(Direction.ASCENDING, panelAxis, newPanelInferior ? Orientation.ASCENDING : Orientation.DESCENDING),
                null,
                panel => panel.FocusLost());
        }

        if (!sameScene)
        {
            // The new scene is activated before its panels are configured and before the old panel
            // loses focus.
            currentScene.Value.SetActive(true);
            
            // Execute pre-awake initialization. Awake has likely already been called, but others usually have not.
            PreAwakeSceneInitialization(windowState, currentScene.Value);

            // Interrupt the old panel in this situation.
            if (previousScene.HasValue)
            {
                // The old scene's panel loses focus only after the new scene is active; in the
                // same-scene case the new panel's focus is reset below instead.
                ModePanel previousPanel = previousScene.Value.GetMonoBehaviour<ModePanel>();

                previousPanel.FocusLost();
            }
        }

        // Enable new panel.
        ModePanel newPanel = currentScene.Value.GetMonoBehaviour<ModePanel>();

        // In the same scene one panel is both old and new, so it loses focus and then regains it
        // as a reset.
        if (sameScene)
        {
            // Release old input right away.
            newPanel.FocusLost();
        }

        // Focus is acquired before any unload and before the initialization callback runs.
        newPanel.FocusAcquired();

        // Unload after new scene is set to active and focus is acquired to avoid execution order errors
        // due to GameObjects disabling.
        if (unloadPreviousScene)
        {
            // Polled through isDone each frame, so the initialization callback runs only after the
            // old scene has been unloaded.
            AsyncOperation unloadSceneProgress = SceneManager.UnloadSceneAsync(previousScene.Value);

            // Wait until unload is complete
            while (!unloadSceneProgress.isDone)
            {
                yield return null;
            }
        }

        // Enter new panel from outside the screen.
        // Only skip this in cases where there is no old panel to originate from.
        // Unless it is the same panel, which may either be resetting or returning from a copy panel cascade.
        if ((mode != ShowPanelMode.CANCEL) && !isInitialScene)
        {
            // Uses the opposite direction and orientation of the outgoing translator, keyed on the
            // same newPanelInferior flag, over the same flipTime.
            ModePanelTranslator enter = new ModePanelTranslator(Direction.DESCENDING, panelAxis, newPanelInferior ? Orientation.DESCENDING : Orientation.ASCENDING);
        
            // Jump to start and activate transition.
            newPanel.LerpHandler.Activate(this.flipTime, enter, null);

            // Calling the translator with 0 puts the panel at the start of its slide right away,
            // which is the "jump to start" step.
            enter.CallAction(0f);
        }
        else
        {
            // With CANCEL, or on the first window, the panel is placed at the origin with no
            // animation.
            newPanel.RectTransform.localPosition = Vector2.zero;
        }


        // Initialize
        initializationCallback?.Invoke(currentScene.Value);
    }

    /// <summary>
    /// Each Initiate method below follows one pattern: switch with PUSH to the window's scene, then
    /// in the callback find its controller with GetMonoBehaviour and hand it the stage data. They
    /// do not call PushCurrentWindowState, so PUSH only sets the slide direction here, and the
    /// scene being left is unloaded unless the stack top already holds its state.
    /// </summary>
    public void InitiateInstructions(InstructionsStageInfo instructionsStageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.Instructions, ShowPanelMode.PUSH, initializationCallback: scene =>
        {
            InstructionsPanelUI instructionsUI = scene.GetMonoBehaviour<InstructionsPanelUI>();

            instructionsUI.ShowInstructions(instructionsStageInfo, scriptContext);
        });
    }

    /// <summary>
    /// The tutorial has its own scene, separate from the SpaceRace scene that InitiateTask opens.
    /// </summary>
    public void InitiateSpaceRaceTutorial(SpaceRaceTutorialStageInfo tutorialStageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.SpaceRaceTutorial, ShowPanelMode.PUSH, initializationCallback: scene =>
        {
            SpaceRaceEngineTutorial spaceRaceTutorial = scene.GetMonoBehaviour<SpaceRaceEngineTutorial>();

            spaceRaceTutorial.StartSpaceRaceInstructions(tutorialStageInfo, scriptContext);
        });
    }


    public void InitiateSurvey(SurveyStageInfo surveyStageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.Survey, ShowPanelMode.PUSH, initializationCallback: scene =>
        {
            SurveyPanelUI surveyPanelUI = scene.GetMonoBehaviour<SurveyPanelUI>();

            surveyPanelUI.StartSurvey(surveyStageInfo, scriptContext);
        });
    }

    public void InitiateVisualization(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.Visualization, ShowPanelMode.PUSH, initializationCallback: scene =>
        {
            VisualizationPanelUI visualizationPanelUI = scene.GetMonoBehaviour<VisualizationPanelUI>();

            visualizationPanelUI.ShowVisualization(assessmentInfo, scriptContext);
        });
    }

    public void InitiateMatrixReasoning(MatrixReasoningStageInfo matrixReasoningStageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.MatrixReasoning, ShowPanelMode.PUSH, initializationCallback: scene =>
        {
            MatrixReasoningEngine matrixReasoningEngine = scene.GetMonoBehaviour<MatrixReasoningEngine>();

            matrixReasoningEngine.PrepareMRAssessment(matrixReasoningStageInfo, scriptContext);
        });
    }

    public void InitiateDogsAndMonkeys(DogsAndMonkeysStageInfo dogsAndMonkeysStageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.DogsAndMonkeys, ShowPanelMode.PUSH, initializationCallback: scene =>
        {
            Cognitive.DogsAndMonkeys.DogsAndMonkeysEngine dogsAndMonkeysEngine = scene.GetMonoBehaviour<Cognitive.DogsAndMonkeys.DogsAndMonkeysEngine>();

            dogsAndMonkeysEngine.PrepareAssessment(dogsAndMonkeysStageInfo, scriptContext);
        });
    }

    public void InitiateCorsiBlocks(CorsiBlocksStageInfo corsiBlocksStageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.CorsiBlocks, ShowPanelMode.PUSH, initializationCallback: scene =>
        {
            Cognitive.CorsiBlocks.NeoCorsiBlocksEngine corsiBlocksEngine = scene.GetMonoBehaviour<Cognitive.CorsiBlocks.NeoCorsiBlocksEngine>();

            corsiBlocksEngine.PrepareAssessment(corsiBlocksStageInfo, scriptContext);
        });
    }

    /// <summary>
    /// The drawing engine receives the shared download cache together with its stage info; the word
    /// list task below gets the cache the same way.
    /// </summary>
    public void InitiateDrawingTask(DrawingBaseStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.DrawingTask, ShowPanelMode.PUSH, initializationCallback: scene =>
        {
            DrawingTaskEngine drawingTaskEngine = scene.GetMonoBehaviour<DrawingTaskEngine>();

            drawingTaskEngine.BeginTask(stageInfo, this.downloadCache);
        });
    }

    public void InitiateTrailMakingTask(TrailMakingBaseStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.TrailMakingTask, ShowPanelMode.PUSH, initializationCallback: scene =>
        {
            TrailMakingTaskEngine trailMakingTaskEngine = scene.GetMonoBehaviour<TrailMakingTaskEngine>();

            trailMakingTaskEngine.BeginTask(stageInfo, scriptContext);
        });
    }

    public void InitiateWordListTask(WordListBaseStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.WordListTask, ShowPanelMode.PUSH, initializationCallback: scene =>
        {
            WordListTaskEngine wordListTaskEngine = scene.GetMonoBehaviour<WordListTaskEngine>();

            wordListTaskEngine.BeginTask(stageInfo, this.downloadCache);
        });
    }

    public void InitiateQuestionTask(QuestionBaseStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.QuestionTask, ShowPanelMode.PUSH, initializationCallback: scene =>
        {
            QuestionTaskEngine questionTaskEngine = scene.GetMonoBehaviour<QuestionTaskEngine>();

            // The question engine also receives this manager instance along with the stage info
            // and script context.
            questionTaskEngine.BeginTask(stageInfo, scriptContext, this);
        });
    }

    public void InitiateAvdatTask(AvdatStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.Avdat, ShowPanelMode.PUSH, initializationCallback: scene =>
        {
            AvdatTaskEngine avdatTaskEngine = scene.GetMonoBehaviour<AvdatTaskEngine>();

            avdatTaskEngine.BeginTask(stageInfo, scriptContext);
        });
    }

    public void InitiateReadingSpeedTask(ReadingSpeedStageInfo stageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.ReadingSpeed, ShowPanelMode.PUSH, initializationCallback: scene =>
        {
            ReadingSpeedTaskEngine readingSpeedTaskEngine = scene.GetMonoBehaviour<ReadingSpeedTaskEngine>();

            readingSpeedTaskEngine.BeginTask(stageInfo, scriptContext);
        });
    }

    /// <summary>
    /// hideTransition maps to CANCEL, which switches with no copy panel and no slide; otherwise the
    /// mode is PUSH. Task types without a scene here go to an error break with duration 6 that does
    /// not end on its own but can be skipped. Error breaks always use PUSH, whatever hideTransition
    /// is.
    /// </summary>
    public void InitiateTask(AssessmentInfo assessment, GlobalRuntimeContext scriptContext, bool hideTransition)
    {
        ShowPanelMode showPanelMode = hideTransition ? ShowPanelMode.CANCEL : ShowPanelMode.PUSH;

        switch (assessment.TaskType)
        {
            case TaskType._4I2C:

                InitiateErrorBreak($"Four Interval Choice Tasks\n\nNot Yet Fully Implemented: " + assessment.Name, 6, false, true, scriptContext);

                break;

            case TaskType._3I2A:

                InitiateErrorBreak($"Three Interval Tasks\n\nNot Yet Fully Implemented: " + assessment.Name, 6, false, true, scriptContext);

                break;

            case TaskType._4I2A:

                // Each task case has the same shape: its own WindowState, then its engine's
                // BeginTask with the assessment and context once the scene is ready.
                SetWindowState(WindowState.QAAQTask, showPanelMode, initializationCallback: scene =>
                {
                    QAAQTaskEngine qaaqTaskEngine = scene.GetMonoBehaviour<QAAQTaskEngine>();

                    qaaqTaskEngine.BeginTask(assessment, scriptContext);
                });

                break;

            case TaskType.CRMGrid:

                SetWindowState(WindowState.SRTask, showPanelMode, initializationCallback: scene =>
                {
                    SpatialReleaseEngine spatialReleaseEngine = scene.GetMonoBehaviour<SpatialReleaseEngine>();

                    spatialReleaseEngine.BeginTask(assessment, scriptContext);
                });

                break;

            case TaskType.CRMPipes:

                SetWindowState(WindowState.PipesTask, showPanelMode, initializationCallback: scene =>
                {
                    PipesTaskEngine pipesTaskEngine = scene.GetMonoBehaviour<PipesTaskEngine>();

                    pipesTaskEngine.BeginTask(assessment, scriptContext);
                });

                break;

            case TaskType.SpaceRacePipes:

                SetWindowState(WindowState.SpaceRace, showPanelMode, initializationCallback: scene =>
                {
                    SpaceRaceEngine spaceRaceTaskEngine = scene.GetMonoBehaviour<SpaceRaceEngine>();

                    spaceRaceTaskEngine.BeginTask(assessment, scriptContext);
                });

                break;

            case TaskType.REABX:

                SetWindowState(WindowState.REABXTask, showPanelMode, initializationCallback: scene =>
                {
                    SwipeTaskEngine swipeTaskEngine = scene.GetMonoBehaviour<SwipeTaskEngine>();

                    swipeTaskEngine.BeginTask(assessment, scriptContext);
                });

                break;

            case TaskType.DSI:

                SetWindowState(WindowState.DSITask, showPanelMode, initializationCallback: scene =>
                {
                    DichoticSentencesTaskEngine dichoticSentencesTaskEngine = scene.GetMonoBehaviour<DichoticSentencesTaskEngine>();

                    dichoticSentencesTaskEngine.BeginTask(assessment, scriptContext);
                });

                break;

            case TaskType.DigitSequence:

                SetWindowState(WindowState.DigitSequenceTask, showPanelMode, initializationCallback: scene =>
                {
                    DigitSequenceEngine digitSequenceEngine = scene.GetMonoBehaviour<DigitSequenceEngine>();

                    digitSequenceEngine.BeginTask(assessment, scriptContext);
                });

                break;

            case TaskType.DialTask:

                SetWindowState(WindowState.DialTask, showPanelMode, initializationCallback: scene =>
                {
                    DialTaskEngine dialTaskEngine = scene.GetMonoBehaviour<DialTaskEngine>();

                    dialTaskEngine.BeginTask(assessment, scriptContext);
                });

                break;

            case TaskType.YesNo:

                SetWindowState(WindowState.YesNoTask, showPanelMode, initializationCallback: scene =>
                {
                    YesNoTaskEngine yesNoTaskEngine = scene.GetMonoBehaviour<YesNoTaskEngine>();

                    yesNoTaskEngine.BeginTask(assessment, scriptContext);
                });

                break;


            case TaskType.OpenInterval:

                SetWindowState(WindowState.OpenInvervalTask, showPanelMode, initializationCallback: scene =>
                {
                    OpenIntervalTaskEngine openIntervalTaskEngine = scene.GetMonoBehaviour<OpenIntervalTaskEngine>();

                    openIntervalTaskEngine.BeginTask(assessment, scriptContext);
                });

                break;
            case TaskType.CustomSelection:

                SetWindowState(WindowState.CustomSelectionTask, showPanelMode, initializationCallback: scene =>
                {
                    CustomSelectionTaskEngine customSelectionEngine = scene.GetMonoBehaviour<CustomSelectionTaskEngine>();

                    customSelectionEngine.BeginTask(assessment, scriptContext);
                });

                break;

            // Any other TaskType is logged and also shown as an error break naming the type and
            // the assessment.
            default:

                Debug.LogError($"Unexpected TaskType: {assessment.TaskType}");

                InitiateErrorBreak($"Unexpected TaskType ({assessment.TaskType}) for Task: {assessment.Name}", 6, false, true, scriptContext);

                break;
        }
    }

    // Should be higher priority than even error breaks.
    public void InitiateLockdown(string message, bool showQuitButton)
    {
        // Reuses the Instructions scene but calls ShowLockdown with a fixed title in place of
        // stage instructions.
        SetWindowState(WindowState.Instructions, ShowPanelMode.PUSH, initializationCallback: scene =>
        {
            InstructionsPanelUI instructionsUI = scene.GetMonoBehaviour<InstructionsPanelUI>();

            instructionsUI.ShowLockdown("Session Completed", message, showQuitButton);
        });
    }

    /// <summary>
    /// Breaks and error breaks share the Break scene; this overload takes its settings from the
    /// stage info.
    /// </summary>
    public void InitiateBreak(BreakStageInfo breakStageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.Break, ShowPanelMode.PUSH, initializationCallback: scene =>
        {
            BreakPanelUI breakUI = scene.GetMonoBehaviour<BreakPanelUI>();

            breakUI.StartBreak(breakStageInfo, scriptContext);
        });
    }

    /// <summary>
    /// The error is logged right after the switch is scheduled; since the scene load is
    /// asynchronous, the log can appear before the break panel is filled.
    /// </summary>
    public void InitiateErrorBreak(string breakText, int breakDuration, bool automaticallyEnd, bool allowSkip, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.Break, ShowPanelMode.PUSH, initializationCallback: scene =>
        {
            BreakPanelUI breakUI = scene.GetMonoBehaviour<BreakPanelUI>();

            breakUI.StartBreak(breakText, breakDuration, automaticallyEnd, allowSkip, scriptContext);
        });

        Debug.LogError($"Error break initiated with message: {breakText}");
    }

    public void InitiatePodInitialization(PodInitializationStageInfo podInitializationStageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.PodInitialization, ShowPanelMode.PUSH, initializationCallback: scene =>
        {
            PodInitializationPanelUI podInitializationUI = scene.GetMonoBehaviour<PodInitializationPanelUI>();

            podInitializationUI.StartPodInitialization(podInitializationStageInfo, scriptContext);
        });
    }

    public void InitiateInput(InputStageInfo inputStageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.Input, ShowPanelMode.PUSH, initializationCallback: scene =>
        {
            InputPanelUI inputUI = scene.GetMonoBehaviour<InputPanelUI>();

            inputUI.StartInput(inputStageInfo, scriptContext);
        });
    }

    public void InitiateReport(ReportStageInfo reportStageInfo, GlobalRuntimeContext scriptContext)
    {
        SetWindowState(WindowState.Report, ShowPanelMode.PUSH, initializationCallback: scene =>
        {
            ReportPanelUI reportUI = scene.GetMonoBehaviour<ReportPanelUI>();

            reportUI.ShowReport(reportStageInfo, scriptContext);
        });
    }

    /// <summary>
    /// Snapshots the current view into the copy panel, gives it focus and centers it, so it covers
    /// the screen while the scene underneath changes.
    /// </summary>
    private void StartCopyPanel()
    {
        // Prepare viewport image.
        copyPanel.TakeSnapshot();
        copyPanel.FocusAcquired();

        copyPanel.RectTransform.localPosition = Vector2.zero;
    }

    /// <summary>
    /// Plays the same two-part slide as SetWindow without changing scenes. betweenSwipeAction runs
    /// after the snapshot, so whatever it changes stays hidden under the copy panel and shows only
    /// on the panel sliding in. afterSwipeAction goes to the incoming panel's lerp, and
    /// newPanelInferior has the same meaning as in SetWindow.
    /// </summary>
    public void SimulatePanelSwipe(ModePanel panel, System.Action betweenSwipeAction = null, System.Action<ModePanel> afterSwipeAction = null, bool newPanelInferior = true)
    {
        StartCopyPanel();

        betweenSwipeAction?.Invoke();

        // Hide old panel.
        copyPanel.LerpHandler.Activate(
            this.flipTime,
            new ModePanelTranslator(Direction.ASCENDING, panelAxis, newPanelInferior ? Orientation.ASCENDING : Orientation.DESCENDING),
            null,
            panelToRelease => panelToRelease.FocusLost());

        // Show new panel.
        ModePanelTranslator enter = new ModePanelTranslator(Direction.DESCENDING, panelAxis, newPanelInferior ? Orientation.DESCENDING : Orientation.ASCENDING);

        // Jump to start and activate transition.
        panel.LerpHandler.Activate(this.flipTime, enter, null, afterSwipeAction);

        enter.CallAction(0f);
    }

    /// <summary>
    /// Opens the assessment editor pushed over the current window, then loads the shared assessment
    /// into it.
    /// </summary>
    public void PushSharedAssessmentToEditor(AssessmentInfo assessment)
    {
        PushWindowState(MenuManager.WindowState.Assessments, scene =>
        {
            AssessmentSettingsUI assessmentSettingsUI = scene.GetMonoBehaviour<AssessmentSettingsUI>();

            assessmentSettingsUI.LoadAssessmentInfo(assessment);
        });
    }

    /// <summary>
    /// Same as the shared variant, but loads local assessment stage info.
    /// </summary>
    public void PushLocalAssessmentToEditor(LocalAssessmentStageInfo localAssessmentStageInfo)
    {
        PushWindowState(MenuManager.WindowState.Assessments, scene =>
        {
            AssessmentSettingsUI assessmentSettingsUI = scene.GetMonoBehaviour<AssessmentSettingsUI>();

            assessmentSettingsUI.LoadLocalAssessmentInfo(localAssessmentStageInfo);
        });
    }

    /// <summary>
    /// Runs right after the new scene is activated and before the caller's callback, wiring menu
    /// scenes to this manager, the download cache or the status panel. Task and stage scenes need
    /// nothing here and are set up by their callbacks. MAX, or any value not listed, throws.
    /// </summary>
    private void PreAwakeSceneInitialization(WindowState windowState, Scene scene)
    {
        switch (windowState)
        {
            case WindowState.Settings:

                SettingsInnerPanel settingsInnerPanel = scene.GetMonoBehaviour<SettingsInnerPanel>();

                settingsInnerPanel.Initialize(this, downloadCache, statusPanel);

                break;

            case WindowState.Title:

                TitleScreenUI titleScreenUI = scene.GetMonoBehaviour<TitleScreenUI>();

                titleScreenUI.Initialize(this);

                break;

            case WindowState.Assessments:

                AssessmentSettingsUI assessmentSettingsUI = scene.GetMonoBehaviour<AssessmentSettingsUI>();

                assessmentSettingsUI.Initialize(this);

                break;

            case WindowState.Battery:

                BatteryCustomizationUI batteryCustomizationUI = scene.GetMonoBehaviour<BatteryCustomizationUI>();

                batteryCustomizationUI.Initialize(this);

                break;

            case WindowState.Manage:

                ManagePanelUI managePanelUI = scene.GetMonoBehaviour<ManagePanelUI>();

                managePanelUI.Initialize(this);

                break;

            case WindowState.ViewReports:

                ViewReportsPanelUI viewReportsPanelUI = scene.GetMonoBehaviour<ViewReportsPanelUI>();

                viewReportsPanelUI.Initialize(this);

                break;

            case WindowState.Instructions:

                InstructionsPanelUI instructionsPanelUI = scene.GetMonoBehaviour<InstructionsPanelUI>();

                instructionsPanelUI.Initialize(statusPanel);

                break;

            case WindowState.QAAQTask:
            case WindowState.QCCQTask:
            case WindowState.SRTask:
            case WindowState.DSITask:
            case WindowState.DigitSequenceTask:
            case WindowState.DialTask:
            case WindowState.YesNoTask:
            case WindowState.OpenInvervalTask:
            case WindowState.REABXTask:
            case WindowState.Break:
            case WindowState.Input:
            case WindowState.Survey:
            case WindowState.Report:
            case WindowState.Visualization:
            case WindowState.MatrixReasoning:
            case WindowState.DogsAndMonkeys:
            case WindowState.CorsiBlocks:
            case WindowState.DrawingTask:
            case WindowState.TrailMakingTask:
            case WindowState.WordListTask:
            case WindowState.QuestionTask:
            case WindowState.PodInitialization:
            case WindowState.CustomSelectionTask:
            case WindowState.PipesTask:
            case WindowState.Avdat:
            case WindowState.ReadingSpeed:
            case WindowState.SpaceRace:
            case WindowState.SpaceRaceTutorial:

                // No preliminary configuration needed

                break;

            default:

                throw new System.Exception($"{nameof(WindowState)} Unsupported: {windowState}");
        }
    }
    
    /// <summary>
    /// Maps each WindowState to the scene name passed to LoadSceneAsync, so each name must match a
    /// scene the build can load. Several names differ from their states: SRTask loads
    /// CRMGridTaskScene and REABXTask loads SwipeTaskScene. MAX throws.
    /// </summary>
    private string GetScene(WindowState windowState)
    {
        switch (windowState)
        {
            // Setup
            case WindowState.Title: return "TitleScene";
            case WindowState.Settings: return "SettingsMenuScene";
            case WindowState.Battery: return "BatteryEditorScene";
            case WindowState.Assessments: return "AssessmentEditorScene";
 
            // Settings and maintenance
            case WindowState.Manage: return "ManageEditorScene";
            case WindowState.ViewReports: return "ViewReportsScene";

            // Simulations
            case WindowState.Instructions: return "InstructionsScene";
            case WindowState.Input: return "InputScene";
            case WindowState.Break: return "BreakScene";
            case WindowState.Report: return "ReportScene";

            // Pod
            case WindowState.PodInitialization: return "PodInitializationScene";

            // Misc assessments
            case WindowState.Visualization: return "VisualizationScene";

            // Task tests
            case WindowState.QAAQTask: return "QAAQTaskScene";
            case WindowState.QCCQTask: return "QCCQTaskScene";
            case WindowState.SRTask: return "CRMGridTaskScene";
            case WindowState.REABXTask: return "SwipeTaskScene";
            case WindowState.DialTask: return "DialTaskScene";
            case WindowState.DSITask: return "DichoticSentencesTaskScene";
            case WindowState.DigitSequenceTask: return "DigitSequenceTaskScene";
            case WindowState.YesNoTask: return "YesNoTaskScene";
            case WindowState.OpenInvervalTask: return "OpenIntervalTaskScene";

            // Custom Assessments
            case WindowState.CustomSelectionTask: return "CustomSelectionTaskScene";

            // Misc Assessments
            case WindowState.CorsiBlocks: return "CorsiTaskScene";
            case WindowState.MatrixReasoning: return "MatrixReasoningTaskScene";
            case WindowState.DogsAndMonkeys: return "DogsAndMonkeysTaskScene";
            case WindowState.Survey: return "SurveyScene";
            case WindowState.WordListTask: return "WordListScene";
            case WindowState.DrawingTask: return "DrawingScene";
            case WindowState.TrailMakingTask: return "TrailMakingScene";
            case WindowState.QuestionTask: return "QuestionScene";
            case WindowState.PipesTask: return "PipesScene";
            case WindowState.Avdat: return "AvdatScene";
            case WindowState.ReadingSpeed: return "ReadingSpeedScene";

            // Space Race
            case WindowState.SpaceRace: return "SpaceRaceScene";
            case WindowState.SpaceRaceTutorial: return "SpaceRaceTutorialScene";

            default:

                throw new System.Exception($"{nameof(WindowState)} Unsupported: {windowState}");
        }
    }

    // Uploading

    private void ReportRemainingFiles(int remainingFiles)
    {
        statusPanel.Status = $"Remaining Files: {remainingFiles}";
    }

    /// <summary>
    /// Progress callback that puts uploadStage before the user name; with stage "Uploading" and
    /// user "u1" the title reads "Uploading u1".
    /// </summary>
    private void ReportUserName(string username)
    {
        statusPanel.Title = $"{uploadStage} {username}";
    }

    /// <summary>
    /// Set by HandleUploads before any progress is reported; empty until then.
    /// </summary>
    private string uploadStage = "";

    /// <summary>
    /// Runs only after CheckVersion found internet and an accepted version. Progress&lt;T&gt;
    /// captures the synchronization context current at construction, so both report callbacks are
    /// posted back to that context when the migration code reports.
    /// </summary>
    private async void HandleUploads()
    {
        System.IProgress<string> reportUserName = new System.Progress<string>(ReportUserName);
        System.IProgress<int> reportRemainingFiles = new System.Progress<int>(ReportRemainingFiles);

        uploadStage = "Uploading";

        // Polls every 100 ms until no posts are in flight, so migration starts only after they
        // finish; the count shown is refreshed on each pass.
        while (Rest.GetNumActivePosts() > 0)
        {
            statusPanel.Status = $"Waiting for {Rest.GetNumActivePosts()} pending uploads...";

            await Task.Delay(100);
        }

        // Migration reports user names and remaining-file counts through the two Progress objects;
        // the status panel is hidden only after it completes.
        await LogFilesTos3.MigrateFiles(
            PlayerData.GetMigrationData("PushLogs", "Organization", "Study"),
            reportUserName,
            reportRemainingFiles,
            ApplicationData.Name);

        statusPanel.gameObject.SetActive(false);
    }
}
