// The settings window, the first one shown; it leads to the title window and holds the calibration and module frames.
using RALNOFEN.UI.Panels;
using RALNOFEN.Users;
using UnityEngine;
using UnityEngine.UI;

public class SettingsInnerPanel : ModePanel
{
    [Header("Frames")]
    [SerializeField] private GameObject settingsFrame;
    [SerializeField] private CalibrationPanel calibrationPanel;
    [SerializeField] private PodCalibrationPanel podCalibrationPanel;
    [SerializeField] private ModulesUI modulesUI;

    [Header("Settings UI Elements")]
    [SerializeField] private InputField userNameInputField;
    [SerializeField] private Button continueButton;
    [SerializeField] private Button calibrateButton;
    [SerializeField] private Button podCalibrateButton;
    [SerializeField] private Button modulesButton;
    [SerializeField] private Button manageButton;
    [SerializeField] private Button viewReportsButton;
    [SerializeField] private Button closeFrameButton;

    private MenuManager menuManager;
    private DownloadCache downloadCache;
    private StatusPanel statusPanel;

    private SubFrame currentFrame;

    private void Awake()
    {
        continueButton.onClick.AddListener(ContinueButtonPressed);
        calibrateButton.onClick.AddListener(() => ShowFrame(calibrationPanel));
        podCalibrateButton.onClick.AddListener(() => ShowFrame(podCalibrationPanel));
        modulesButton.onClick.AddListener(() => ShowFrame(modulesUI));
        manageButton.onClick.AddListener(() => menuManager.PushWindowState(MenuManager.WindowState.Manage));
        viewReportsButton.onClick.AddListener(() => menuManager.PushWindowState(MenuManager.WindowState.ViewReports));
        closeFrameButton.onClick.AddListener(() => ShowFrame(null));
        userNameInputField.onEndEdit.AddListener(UserNameEdited);

        // All three frames start hidden; ShowFrame shows one at a time.
        calibrationPanel.SetVisibility(false);
        podCalibrationPanel.SetVisibility(false);
        modulesUI.SetVisibility(false);
    }

    public void Initialize(MenuManager menuManager, DownloadCache downloadCache, StatusPanel statusPanel)
    {
        this.menuManager = menuManager;
        this.downloadCache = downloadCache;
        this.statusPanel = statusPanel;
    }

    public override void FocusAcquired()
    {
        userNameInputField.text = PlayerData.UserName;
        // Focus always returns to the settings view with the name reloaded from PlayerData.
        ShowFrame(null);
    }

    public override void FocusLost()
    {
        // Only the open frame is told; it stays current and visible.
        currentFrame?.FocusLost();
    }

    // A calibration frame reports here when its run ends or is cancelled
    public void CalibrationRunFinished()
    {
        ShowFrame(null);
    }

    // Shows one frame in place of the settings, or the settings themselves for null
    private void ShowFrame(SubFrame frame)
    {
        // The old frame is told FocusLost before it is hidden; choosing the same frame again gives
        // it FocusLost then FocusAcquired.
        if (currentFrame != null)
        {
            currentFrame.FocusLost();
            currentFrame.SetVisibility(false);
        }

        currentFrame = frame;
        // The settings frame and the close button are always shown in opposite states.
        settingsFrame.SetActive(frame == null);
        closeFrameButton.gameObject.SetActive(frame != null);

        if (frame != null)
        {
            frame.SetVisibility(true);
            frame.FocusAcquired();
        }
    }

    private void UserNameEdited(string userName)
    {
        PlayerData.UserName = userName;
        PlayerData.Save();
        // The field is rewritten from PlayerData.UserName after saving, so it shows whatever value
        // the property keeps.
        userNameInputField.text = PlayerData.UserName;
    }

    private void ContinueButtonPressed()
    {
        // The name field is applied again here, even if onEndEdit already applied it.
        UserNameEdited(userNameInputField.text);
        menuManager.PushWindowState(MenuManager.WindowState.Title);
    }
}
