/*
 * Shows a text page during a battery in one of two modes. ShowInstructions displays stage text
 * with a Continue button that advances the battery. ShowLockdown displays a message, hides the
 * button, relabels it "Quit", and starts HandleUploads. HandleUploads waits for pending REST
 * posts, migrates log files to storage while reporting the number of files left on the status
 * panel, and only then shows the button if quitting is allowed. Initialize must supply the status
 * panel before ShowLockdown is used.
 */
using System;
using System.Threading.Tasks;
using RALNOFEN.MonoUtility;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.View;
using RALNOFEN.Scripting;
using RALNOFEN.Study;
using RALNOFEN.UI.Panels;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using RALNOFEN.Web;
using RALNOFEN.Web.Utility;
using Study;
using Stimuli;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Serves as the UI code to show text during a battery.
/// </summary>
public class InstructionsPanelUI : ModePanel
{
    [Header("Engine References")]
    [SerializeField]
    private WidgetFactory widgetFactory;

    [Header("Instructions UI Elements")]
    [SerializeField]
    private Text titleText;

    [SerializeField]
    private GameObject widgetArea;

    [SerializeField]
    private Button continueButton;

    /// <summary>
    /// Supplied by Initialize. HandleUploads and ReportRemainingFiles dereference it.
    /// </summary>
    private StatusPanel statusPanel = null;

    /// <summary>
    /// Set only by ShowLockdown. It decides whether the button quits the application or advances
    /// the battery, and whether the button reappears after uploads.
    /// </summary>
    private bool showQuitButton = false;

    private void Awake()
    {
        continueButton.onClick.AddListener(ContinueButtonPressed);
    }

    public void Initialize(StatusPanel statusPanel)
    {
        this.statusPanel = statusPanel;
    }

    public void ShowInstructions(InstructionsStageInfo instructionsStageInfo, GlobalRuntimeContext runtimeContext)
    {
        // Parameters are resolved against the runtime context before the header and text are read.
        instructionsStageInfo.InitializeParameters(runtimeContext);

        // set our title text
        titleText.text = instructionsStageInfo.HeaderText;

        // reset some things
        foreach (Transform child in widgetArea.transform)
        {
            GameObject.Destroy(child.gameObject);
        }

        CreateInstructionsWidget(instructionsStageInfo.InstructionsText);

        // Makes the button visible again, since a lockdown hides it.
        continueButton.gameObject.SetActive(true);
        continueButton.interactable = true;
    }

    public void ShowLockdown(string title, string message, bool showQuitButton)
    {
        // set our title text
        titleText.text = title;

        // reset some things
        foreach (Transform child in widgetArea.transform)
        {
            GameObject.Destroy(child.gameObject);
        }

        // create the text
        CreateInstructionsWidget(message);

        // The label is changed while the button is hidden. HandleUploads reveals the button only
        // when showQuitButton is true.
        continueButton.GetComponentInChildren<Text>().text = "Quit";
        continueButton.gameObject.SetActive(false);

        this.showQuitButton = showQuitButton;

        // Not awaited, because HandleUploads is async void. ShowLockdown returns at once while the
        // uploads carry on over later frames.
        HandleUploads();
    }

    /// <summary>
    /// Uses a vertically fitting container so long text grows the area downward. Best fit is turned
    /// off so the text keeps the fixed size of 45.
    /// </summary>
    private void CreateInstructionsWidget(string instructionsText)
    {
        var instructionsContainer = widgetFactory.GetContainerWidget(WidgetFactory.ContainerConfig.VerticalFitContent,
                                                                     flexibleLayoutScale: 1,
                                                                     parent: widgetArea);

        var text = widgetFactory.CreateLabelWidget(instructionsContainer,
                                                   instructionsText,
                                                   itemOptions: WidgetFactory.TextItemFormattingOptions.None,
                                                   alignment: TextAnchor.UpperLeft).GetComponent<Text>();
        text.fontSize = 45;
        text.resizeTextForBestFit = false;
    }

    private void ContinueButtonPressed()
    {
        // The same button serves both modes, and this flag picks its action.
        if (showQuitButton)
        {
            Application.Quit();
        }
        else
        {
            // Disabled before advancing so a second click cannot advance twice.
            continueButton.interactable = false;
            BatteryManager.AdvanceBatteryStage();
        }
    }

    public override void FocusAcquired()
    {

    }

    public override void FocusLost()
    {
    }

    /// <summary>
    /// Progress callback for the migration, which rewrites the status text with the latest count of
    /// files left.
    /// </summary>
    private void ReportRemainingFiles(int remainingFiles)
    {
        statusPanel.Status = $"Please wait while we upload the latest data files.\nRemaining Files: {remainingFiles}";
    }

    /// <summary>
    /// Runs in three phases in order: wait for active posts, pause, then migrate the files. The
    /// panel is hidden only after the migration's task completes.
    /// </summary>
    private async void HandleUploads()
    {
        statusPanel.gameObject.SetActive(true);
        statusPanel.Title = "Uploading Data";

        // If there were any posts taking place, wait until they are finished.
        while (Rest.GetNumActivePosts() > 0)
        {
            statusPanel.Status = $"Waiting for {Rest.GetNumActivePosts()} pending uploads...";
            // Polls every 100 ms and refreshes the count shown while posts are still active.
            await Task.Delay(100);
        }

        // Upload log files.
        statusPanel.Status = "Please wait while we upload the latest data files.";

        // A fixed four-second pause between the posts finishing and the migration starting.
        await Task.Delay(4000);

        // Migrates the files of one entry describing the current logging name, study and
        // organization. Text progress is discarded, and count progress feeds ReportRemainingFiles.
        await LogFilesTos3.MigrateFiles(new[] {
                                          new MigrationData
                                          {
                                              userName = PlayerData.LoggingName,
                                              study = Study.RALNOFENScience.Study,
                                              organization = Study.RALNOFENScience.Organization
                                          }},
                                      new Progress<string>(value => { }),
                                      new Progress<int>(ReportRemainingFiles),
                                      ApplicationData.Name);

        statusPanel.gameObject.SetActive(false);

        // Allow quitting if necessary.
        if (showQuitButton)
        {
            // The button appears only after uploads, so the user cannot quit while files are still
            // being sent.
            continueButton.gameObject.SetActive(true);
            continueButton.interactable = true;
        }
    }
}
