// The title window, which runs a saved battery or the user's study session and leads to the editors
// and the maintenance windows.
using System;
using System.Linq;
using RALNOFEN.Study;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using Serialization;
using Stimuli;
using Study;
using UnityEngine;
using UnityEngine.UI;

public class TitleScreenUI : ModePanel
{
    [Header("Title UI Elements")]
    [SerializeField] private Dropdown batteryDropdown;
    [SerializeField] private Button runBatteryButton;
    [SerializeField] private Button editBatteryButton;
    [SerializeField] private Button newBatteryButton;
    [SerializeField] private Button newAssessmentButton;
    [SerializeField] private Button manageButton;
    [SerializeField] private Button viewReportsButton;
    [SerializeField] private Button settingsButton;
    [SerializeField] private Button sessionButton;

    private MenuManager menuManager;

    private void Awake()
    {
        // Serialization and the protocol manager are set up in Awake, before any button handler
        // can run.
        SerializationManager.Initialize();
        CustomProtocolManager.InitializeProtocolManager();

        sessionButton.onClick.AddListener(SessionPressed);
        runBatteryButton.onClick.AddListener(RunBatteryPressed);
        editBatteryButton.onClick.AddListener(() => menuManager.PushBatteryToEditor(SelectedBattery));
        // An empty name asks the editor for a new battery.
        newBatteryButton.onClick.AddListener(() => menuManager.PushBatteryToEditor(""));
        newAssessmentButton.onClick.AddListener(() => menuManager.PushSharedAssessmentToEditor(new AssessmentInfo()));
        manageButton.onClick.AddListener(() => menuManager.PushWindowState(MenuManager.WindowState.Manage));
        viewReportsButton.onClick.AddListener(() => menuManager.PushWindowState(MenuManager.WindowState.ViewReports));
        // Settings pops the window state, since the settings window pushes the title window when
        // Continue is pressed.
        settingsButton.onClick.AddListener(() => menuManager.PopWindowState());
    }

    public void Initialize(MenuManager menuManager)
    {
        this.menuManager = menuManager;
    }

    public override void FocusAcquired()
    {
        batteryDropdown.ClearOptions();
        // Battery names are listed in sorted order.
        batteryDropdown.AddOptions(BatterySerialization.GetVisibleBatteryNames().OrderBy(x => x).ToList());
        batteryDropdown.RefreshShownValue();

        // With no batteries, run and edit stay disabled and SelectedBattery would return "".
        bool any = batteryDropdown.options.Count > 0;
        runBatteryButton.interactable = any;
        editBatteryButton.interactable = any;

        // The user's protocol has a session left and its lockout is over
        sessionButton.interactable = ProtocolManager.GetSession(ProtocolManager.SessionNumber) != null && RALNOFENScience.LockoutRelease <= DateTime.Now;
    }

    public override void FocusLost()
    {
    }

    private string SelectedBattery => batteryDropdown.options.Count > 0 ? batteryDropdown.options[batteryDropdown.value].text : "";

    private void RunBatteryPressed()
    {
        // The battery is looked up again by name and may be gone since the list was built, so null
        // is reported instead of run.
        BatteryInfo battery = BatterySerialization.GetBattery(SelectedBattery);
        if (battery == null)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Battery Missing", $"The battery \"{SelectedBattery}\" cannot be found.");
            return;
        }

        BatteryManager.RunBattery(battery, menuManager);
    }

    // Starts the session, or resumes the one under way at the element it stands at
    private void SessionPressed()
    {
        ProtocolManager.ExecuteNextElement(true);
    }
}
