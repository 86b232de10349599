/*
 * Previews the stimuli an assessment would produce, and lets the user step its adaptive algorithm
 * by hand. ShowVisualization keeps a clone of the assessment. InitiateRun then initializes the
 * clone's parameters, scripts and algorithm and has a StimulusCollectionRenderer build either a
 * target-only set or a target-plus-standard set. While waiting is set, Update polls the renderer;
 * once the sound is ready it either reports the error or draws the graphic for the chosen
 * interval, plot type and channel, and re-enables the buttons. The simulate buttons submit a
 * made-up trial result and rebuild the set. Saving writes WAV files, plus one JSON of the
 * assessment, into a folder stamped at FocusAcquired.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using Stimuli;
using RALNOFEN.UI.Panels;
using RALNOFEN.Utility;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.IO;
using RALNOFEN.Scripting;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

public class VisualizationPanelUI : ModePanel
{
    [Header("Engine References")]
    [SerializeField]
    private RALNOFENClipPlayer clipPlayer;

    [Header("UI Elements")]
    [SerializeField]
    private Dropdown plotTypeDropdown;
    [SerializeField]
    private Dropdown intervalDropdown;
    [SerializeField]
    private Dropdown channelDropdown;
    [SerializeField]
    private GameObject visualizationWidgetArea;
    [SerializeField]
    private Text visualizationTitle;
    [SerializeField]
    private RectTransform titlePanel;
    [SerializeField]
    private RectTransform bodyPanel;

    [Header("Buttons")]

    [SerializeField]
    private Button playButton;
    [SerializeField]
    private Button regenerateButton;
    [SerializeField]
    private Button saveWavButton;
    [SerializeField]
    private Button closeButton;

    [SerializeField]
    private Button simulateCorrectButton;
    [SerializeField]
    private Button simulateIncorrectButton;
    [SerializeField]
    private Button simulateRestartButton;
    [SerializeField]
    private Button simulateParametersButton;

    [Header("Parameters")]

    [SerializeField]
    private RectTransform parameterPanel;
    [SerializeField]
    private Text parameterText1;
    [SerializeField]
    private Text parameterText2;

    #region Helpers

    /// <summary>
    /// The dropdown index is cast straight to PlotType. This works because Awake fills the options
    /// in enum order, from 0 up to MAX - 1.
    /// </summary>
    private PlotType CurrentPlotType
    {
        get { return (PlotType)(plotTypeDropdown.value); }
    }

    /// <summary>
    /// Index 0 is Target and 1 is Standard. The value is passed as the interval index to
    /// SoundReady, GetClip and GenerateGraphic.
    /// </summary>
    private int CurrentInterval
    {
        get { return intervalDropdown.value; }
    }

    /// <summary>
    /// The cast relies on the option order Left, Right, Both matching AudioChannel values 0, 1 and
    /// 2.
    /// </summary>
    private AudioChannel CurrentChannel
    {
        get { return (AudioChannel)(channelDropdown.value); }
    }

    #endregion

    private void Awake()
    {
        closeButton.onClick.AddListener(ClosePanel);
        regenerateButton.onClick.AddListener(Regenerate);
        playButton.onClick.AddListener(Play);
        saveWavButton.onClick.AddListener(SaveSetAsWav);

        simulateCorrectButton.onClick.AddListener(SimulateCorrect);
        simulateIncorrectButton.onClick.AddListener(SimulateIncorrect);
        simulateRestartButton.onClick.AddListener(SimulateRestart);
        simulateParametersButton.onClick.AddListener(ToggleParameters);

        // The default values assigned in the editor get messed up for some reason, so I do it here
        {
            var names = new List<string>();

            // Building the names from the enum keeps each option's index equal to its PlotType
            // value.
            for (PlotType i = 0; i < PlotType.MAX; ++i)
            {
                names.Add(i.ToDisplayName());
            }

            plotTypeDropdown.ClearOptions();
            plotTypeDropdown.AddOptions(names);
            plotTypeDropdown.value = 0;
            plotTypeDropdown.RefreshShownValue();

            // All three dropdowns share ChangedPlotType, because a change to any of them needs the
            // same clip reset and redraw.
            plotTypeDropdown.onValueChanged.AddListener(ChangedPlotType);
        }

        {
            intervalDropdown.ClearOptions();
            intervalDropdown.AddOptions(new List<string> { "Target", "Standard" });
            intervalDropdown.value = 0;
            intervalDropdown.RefreshShownValue();

            intervalDropdown.onValueChanged.AddListener(ChangedPlotType);
        }

        {
            channelDropdown.ClearOptions();
            channelDropdown.AddOptions(new List<string> { "Left", "Right", "Both" });
            channelDropdown.value = 0;
            channelDropdown.RefreshShownValue();

            channelDropdown.onValueChanged.AddListener(ChangedPlotType);
        }
    }

    /// <summary>
    /// Clearing waiting before dropping the renderer matters: Update tests waiting first and only
    /// then calls stimCollection, so a null renderer is never touched.
    /// </summary>
    private void ClosePanel()
    {
        stimCollection = null;
        waiting = false;
        BatteryManager.AdvanceBatteryStage();
    }

    /// <summary>
    /// Every child of the widget area is destroyed before a new graphic is drawn.
    /// </summary>
    private void ObliterateWidgets()
    {
        foreach (Transform child in visualizationWidgetArea.transform)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// The panel works on the object returned by assessmentInfo.Clone(), and every later step,
    /// including the simulate buttons, uses that object rather than the passed one.
    /// </summary>
    public void ShowVisualization(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
    {
        ObliterateWidgets();
        assessment = assessmentInfo.Clone();
        this.scriptContext = scriptContext;

        // The ?? operator falls back only when Name is null, not when it is empty. The fallback
        // uses the first stimulus's selection title.
        visualizationTitle.text = assessment.Name
                                ?? assessment.StimulusCollection.Stimuli[0]
                                               .GetSelectionTitle();

        // InitiateRun decides fullStimulusSet, so it must run before the interval dropdown's
        // visibility is set from it.
        InitiateRun();

        intervalDropdown.gameObject.SetActive(fullStimulusSet);

        plotTypeDropdown.value = 0;
        plotTypeDropdown.RefreshShownValue();

        intervalDropdown.value = 0;
        intervalDropdown.RefreshShownValue();

        channelDropdown.value = 0;
        channelDropdown.RefreshShownValue();

        // These buttons stay disabled until Update sees the sound ready. The parameters toggle is
        // left alone.
        saveWavButton.interactable = false;
        regenerateButton.interactable = false;
        playButton.interactable = false;
        simulateCorrectButton.interactable = false;
        simulateIncorrectButton.interactable = false;
        simulateRestartButton.interactable = false;
    }

    /// <summary>
    /// The steps run in this order: parameters, scripts, the algorithm, a typed Initialize for the
    /// task kind, InitializeAssessment, and then a new renderer. SimulateRestart reuses this method
    /// to start over with trial 1.
    /// </summary>
    private void InitiateRun()
    {
        assessment.InitializeParameters(scriptContext);

        assessment.InitializeScripts(scriptContext);

        showSimulateError = true;

        algorithm = assessment.TaskConfiguration.GetAlgorithm();

        // The first matching case wins. Most tasks initialize their algorithm with 0.5, dial tasks
        // with no argument, and yes-no tasks with 0. Interval, REABX and yes-no tasks build both
        // intervals. Dial tasks also turn off the simulate-incorrect button. Any other
        // configuration throws NotSupportedException.
        switch (assessment.TaskConfiguration)
        {
            case ICRMGridTask crm:
                crm.GetAlgorithm().Initialize(0.5);
                fullStimulusSet = false;
                break;
            case ICRMPipesTask crm:
                crm.GetAlgorithm().Initialize(0.5);
                fullStimulusSet = false;
                break;
            case ISpaceRacePipesTask spr:
                spr.GetAlgorithm().Initialize(0.5);
                fullStimulusSet = false;
                break;
            case ISentenceTaskParameters st:
                st.GetAlgorithm().Initialize(0.5);
                fullStimulusSet = false;
                break;
            case IDialTaskParameters dt:
                dt.GetAlgorithm().Initialize();
                fullStimulusSet = false;
                showSimulateError = false;
                break;
            case IDigitSequenceTask ds:
                ds.GetAlgorithm().Initialize(0.5);
                fullStimulusSet = false;
                break;
            case IIntervalTaskParameters it:
                it.GetAlgorithm().Initialize(0.5);
                fullStimulusSet = true;
                break;
            case IREABXTask rb:
                rb.GetAlgorithm().Initialize(0.5);
                fullStimulusSet = true;
                break;
            case IYesNoTask yn:
                yn.GetAlgorithm().Initialize(0);
                fullStimulusSet = true;
                break;
            default:
                throw new NotSupportedException(string.Format("Unsupported Task Configuration: {0}", assessment.TaskConfiguration));
        }

        assessment.InitializeAssessment();

        // The player is stopped because any clip still playing belongs to the previous renderer.
        stimCollection = assessment.StimulusCollection.ConstructSound();
        clipPlayer.Stop(false);

        // Each array has one entry per interval index: two for target plus standard, one for
        // target only.
        if (fullStimulusSet)
        {
            stimCollection.BuildSet(standardVisualizationSet);
        }
        else
        {
            stimCollection.BuildSet(targetOnlyVisualizationSet);
        }

        // Setting waiting hands control to Update, which polls until the new set is ready.
        waiting = true;
        trialNum = 1;

        UpdateParameterText();
    }

    /// <summary>
    /// This rebuilds the set on the same renderer and keeps trialNum. Its buttons stay disabled
    /// until Update finds the sound ready.
    /// </summary>
    private void Regenerate()
    {
        if (fullStimulusSet)
        {
            stimCollection.BuildSet(standardVisualizationSet);
        }
        else
        {
            stimCollection.BuildSet(targetOnlyVisualizationSet);
        }

        waiting = true;
        saveWavButton.interactable = false;
        regenerateButton.interactable = false;
        playButton.interactable = false;
        simulateCorrectButton.interactable = false;
        simulateIncorrectButton.interactable = false;
        simulateRestartButton.interactable = false;

        UpdateParameterText();
    }

    private void Update()
    {
        // Only the interval currently selected is checked for readiness. The && stops
        // stimCollection from being touched when waiting is false.
        if (waiting && stimCollection.SoundReady(CurrentInterval))
        {
            ObliterateWidgets();

            // On an error, the report is shown once and then cleared. Only Regenerate is
            // re-enabled, and no graphic is drawn.
            if (!string.IsNullOrEmpty(stimCollection.errorReport))
            {
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok,
                                            "Stimulus Error",
                                            stimCollection.errorReport);
                stimCollection.errorReport = null;
                waiting = false;
                regenerateButton.interactable = true;
                return;
            }

            saveWavButton.interactable = true;
            playButton.interactable = true;
            regenerateButton.interactable = true;

            // Simulate correct is off once the algorithm reports IsDone. Simulate incorrect also
            // needs showSimulateError, which InitiateRun clears for dial tasks.
            simulateCorrectButton.interactable = !algorithm.IsDone();
            simulateIncorrectButton.interactable = !algorithm.IsDone()
                                                && showSimulateError;
            simulateRestartButton.interactable = true;

                       stimCollection.GenerateGraphic(CurrentInterval, CurrentPlotType, CurrentChannel)
                         .PopulateWidget(visualizationWidgetArea);

            waiting = false;
        }
    }

    /// <summary>
    /// The clip is reset before it plays, so each press plays the interval once from the start.
    /// </summary>
    private void Play()
    {
        clipPlayer.Stop(false);
        var clip = stimCollection.GetClip(CurrentInterval);
        clip.Reset();
        clipPlayer.PlayStream(clip,loop:false);
    }

    /// <summary>
    /// The index argument is ignored and the current values of all three dropdowns are read. While
    /// a build is pending this does nothing, because Update will draw with whatever is selected
    /// when the sound is ready.
    /// </summary>
    private void ChangedPlotType(int a)
    {
        if (!waiting)
        {
            clipPlayer.Stop(false);

            stimCollection.GetClip(CurrentInterval).Reset();

            ObliterateWidgets();
            stimCollection.GenerateGraphic(CurrentInterval, CurrentPlotType, CurrentChannel)
              .PopulateWidget(visualizationWidgetArea);
        }
    }

    /// <summary>
    /// When Name is empty, the base name is "Custom_" followed by the item titles joined with
    /// underscores; titles A and B give Custom_A_B. The name is then sanitized, falling back to
    /// CustomAssessment. Files go into a subfolder named basename_timestamp under the date-stamped
    /// Stimuli data directory.
    /// </summary>
    private void SaveSetAsWav()
    {
        string basename = assessment.Name;
        if (string.IsNullOrEmpty(basename))
        {
            basename =
                "Custom_" + string.Join("_",
                                        assessment.StimulusCollection.Stimuli
                                     .Select((x) => x.ItemTitle));
        }

        basename = FilePath.SanitizeForFilename(basename, fallback:"CustomAssessment");
        string directory
            = DataManagement.PathForDataDirectory("Stimuli", dateStampFolder:true);
        var folder = Path.Combine(directory,  basename + "_" + dateTimeString);
        Directory.CreateDirectory(folder);

        // CRM grid and pipes tasks save only interval 0, as basename.wav. Other tasks save
        // _Target.wav, plus _Standard.wav when both intervals were built.
        if (assessment.TaskConfiguration is ICRMGridTask
         || assessment.TaskConfiguration is ICRMPipesTask)
        {
            stimCollection.Save(0,
                                FilePath.NextAvailableFilePath(Path.Combine(folder,
                                                                            basename
                                                                          + ".wav")));
        }
        else
        {
            stimCollection.Save(0,
                                FilePath.NextAvailableFilePath(Path.Combine(folder,
                                                                            basename
                                                                          + "_Target.wav")));
            if (fullStimulusSet)
            {
                stimCollection.Save(1,
                                    FilePath.NextAvailableFilePath(Path.Combine(folder,
                                                                                basename
                                                                              + "_Standard.wav")));
            }
        }

        // taskSerialized and dateTimeString are both reset in FocusAcquired. Repeated saves during
        // one focus period therefore share a folder, and the JSON is written only by the first
        // save.
        if (!taskSerialized)
        {
            taskSerialized = true;
            File.WriteAllText(Path.Combine(folder, basename + ".json"),
                              assessment.Serialize().ToString(pretty:false));
        }
    }

    /// <summary>
    /// Binary-outcome algorithms get a success, and response-collection algorithms get a response
    /// of 0. The set is then rebuilt so the preview shows the next trial's stimulus.
    /// </summary>
    private void SimulateCorrect()
    {
        trialNum += 1;
        clipPlayer.Stop(false);

        switch (algorithm)
        {
            case IBinaryOutcomeAlgorithm binary:
            {
                binary.SubmitTrialResult(result:true);
                break;
            }
            case IResponseCollectionAlgorithm response:
            {
                response.SubmitTrialResult(0);
                break;
            }
                        default:
                  Debug.LogError($"Unexpected IAlgorithm type: {algorithm}");
                  break;
        }

        Regenerate();
    }

    /// <summary>
    /// Only binary-outcome algorithms can take a failure. Any other type is logged, and the set is
    /// still rebuilt.
    /// </summary>
    private void SimulateIncorrect()
    {
        trialNum += 1;
        clipPlayer.Stop(false);

        switch (algorithm)
        {
            case IBinaryOutcomeAlgorithm binary:
            {
                binary.SubmitTrialResult(result:false);
                break;
            }
                        default:
                  Debug.LogError($"Unexpected IAlgorithm type: {algorithm}");
                  break;
        }

        Regenerate();
    }

    private void SimulateRestart()
    {
        InitiateRun();
    }

    private void ToggleParameters()
    {
        showingParameters = !showingParameters;

        UpdateParameterLayout();
    }

    /// <summary>
    /// With parameters shown, the title spans 0.92 to 1, the parameter panel 0.8 to 0.92, and the
    /// body 0.15 to 0.8. With them hidden, the title spans 0.90 to 1, the body 0.15 to 0.90, and
    /// the panel is inactive.
    /// </summary>
    private void UpdateParameterLayout()
    {
        titlePanel.anchorMin = showingParameters
                             ? new Vector2(0.0f, 0.92f)
                             : new Vector2(0.0f, 0.90f);
        titlePanel.anchorMax = new Vector2(1.0f, 1.0f);

        parameterPanel.anchorMin = new Vector2(0.0f, 0.8f);
        parameterPanel.anchorMax = new Vector2(1.0f, 0.92f);
        parameterPanel.gameObject.SetActive(showingParameters);

        bodyPanel.anchorMin = new Vector2(0.0f, 0.15f);
        bodyPanel.anchorMax = showingParameters
                            ? new Vector2(1.0f, 0.8f)
                            : new Vector2(1.0f, 0.90f);

        UpdateParameterText();
    }

    /// <summary>
    /// The lines are "Trial: n" followed by the assessment's controlled-parameter lines. Fewer than
    /// five lines all go in the first text. Otherwise the first text takes (count + 1) / 2 lines: 5
    /// lines split 3 and 2, and 6 lines split 3 and 3.
    /// </summary>
    private void UpdateParameterText()
    {
        if (!showingParameters)
        {
            return;
        }

        var parameterLines
            = assessment.GetControlledParameterLines()
                        .Prepend($"Trial: {trialNum}")
                        .ToArray();

        if (parameterLines.Length < 5)
        {
            parameterText1.text = string.Join("\n", parameterLines);
            parameterText2.text = "";
        }
        else
        {
            int linesInSecond = (parameterLines.Length + 1) / 2;
            parameterText1.text = string.Join("\n", parameterLines.Take(linesInSecond));
            parameterText2.text = string.Join("\n", parameterLines.Skip(linesInSecond));
        }
    }

    public override void FocusAcquired()
    {
        // The timestamp is taken once per focus and names the save folder, for example
        // 24_03_05_14_30_00.
        dateTimeString = DateTime.Now.ToString("yy_MM_dd_HH_mm_ss");
        taskSerialized = false;

        showingParameters = false;
        UpdateParameterLayout();

        parameterText1.text = "";
        parameterText2.text = "";
    }

    /// <summary>
    /// This calls Cleanup on the assessment, so ShowVisualization must have set it beforehand.
    /// </summary>
    public override void FocusLost()
    {
        clipPlayer.Clear();

        assessment.Cleanup();

        scriptContext = null;
        stimCollection = null;
        assessment = null;

        algorithm = null;

        parameterText1.text = "";
        parameterText2.text = "";
    }

    private string dateTimeString = "";

    private StimulusCollectionRenderer stimCollection;
    readonly private bool[] standardVisualizationSet
        = new bool[] { true, false };
    readonly private bool[] targetOnlyVisualizationSet = new bool[] { true };

    /// <summary>
    /// This is cleared only for dial tasks. It gates the simulate-incorrect button.
    /// </summary>
    private bool showSimulateError = true;

    private bool fullStimulusSet = true;

    /// <summary>
    /// This is true from each build request until Update handles the ready sound or its error.
    /// </summary>
    private bool waiting = false;
    private bool taskSerialized = false;

    private int trialNum = 1;

    private bool showingParameters = false;

    GlobalRuntimeContext scriptContext;
    AssessmentInfo assessment;

    IAlgorithm algorithm;
}
