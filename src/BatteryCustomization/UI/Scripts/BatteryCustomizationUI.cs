using RALNOFEN.Extensions;
using RALNOFEN.IO;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;
using RALNOFEN.Study;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using Serialization;
using Stimuli;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This script manages the interface for CreativityBattery/Customization.
/// It takes input from user and produces new batteries based on their selections.
/// It is a child of ModePanel
/// </summary>
public class BatteryCustomizationUI : ModePanel
{
    #region Editor Variables
    [Header("Engine References")]
    [SerializeField] private InfoPanelControl infoPanelControl;                           // The class that holds Battery preview info
    [SerializeField] private AddBatteryStagePanelControl addSpecialPanelControl;          // The class that handles adding new battery stages

    [Header("Battery Fields and Panels")]
    [SerializeField] private InputField batteryNameInputField;                            // This input field is where the user enters a battery's name
    [SerializeField] private InputField batteryDescriptionInputField;                     // This input field is where the user enters a battery's description

    [Header("Battery Stage Fields and Panels")]
    [SerializeField] private GameObject batteryStageScrollArea;

    [Header("Battery Stage Button")]
    [SerializeField] private Button moveUpButton;                                       // The 'MoveUp' button in the AddBatteryStage section of the UI
    [SerializeField] private Button removeButton;                                       // The 'Remove' button in the right button column
    [SerializeField] private Button moveDownButton;                                     // The 'MoveDown' button in the AddBatteryStage section of the UI
    [SerializeField] private Button addSpecialButton;                                   // The 'AddSpecial' button in the AddBatteryStage section of the UI

    [SerializeField] private Button testStageButton;
    [SerializeField] private Button editStageButton;
    [SerializeField] private Button visualizeStageButton;                               // The 'Visualize' button in the AddBatteryStage section of the UI

    [Header("Customize Battery Buttons")]
    [SerializeField] private Button saveButton;                                         // The save button in CreativityBattery
    [SerializeField] private Button runButton;                                          // The run button in CreativityBattery
    [SerializeField] private Button cancelButton;                                       // The cancel button in CreativityBattery

    [Header("Prefabs")]
    [SerializeField] private GameObject taskTextButton;                                 // The prefab button used to create assessment buttons 
    #endregion

    #region Member Variables
    MenuManager menuManager;

    //Currently selected battery stage's info.
    private BatteryStageUIInfo selectedStageInfo;

    //battery created and passed between Battery Customization and Battery Customization Local.    
    private readonly List<BatteryStageUIInfo> batteryStageInfoList = new List<BatteryStageUIInfo>();

    //Selected battery stage.  To be restored on return from customization.
    private BatteryStageUIInfo stashedSelectedStageInfo;

    //Get functions
    public static Func<IEnumerable<BatteryStageInfo>> GetCurrentStageList;

    private BatteryInfo tempBatteryInfo;
    #endregion

    /// <summary>
    /// Registers the button listeners.
    /// </summary>
    private void Awake()
    {
        saveButton.onClick.AddListener(SaveBattery);
        runButton.onClick.AddListener(RunBattery);
        cancelButton.onClick.AddListener(CancelButtonClicked);

        testStageButton.onClick.AddListener(TestButtonClicked);
        editStageButton.onClick.AddListener(EditButtonClicked);
        visualizeStageButton.onClick.AddListener(VisualizeButtonClicked);

        removeButton.onClick.AddListener(RemoveSelectedAssessment);
        addSpecialButton.onClick.AddListener(AddBatteryStage);
        // Up and down share one method, with the direction passed as a flag.
        moveUpButton.onClick.AddListener(() => MoveSelectedStage(true));
        moveDownButton.onClick.AddListener(() => MoveSelectedStage(false));
    }

    /// <summary>
    /// Initialize with a reference to the menu manager.
    /// </summary>
    /// <param name="menuManager"></param>
    public void Initialize(MenuManager menuManager)
    {
        // Must be called before Run, Test, Edit, Visualize or Cancel, all of which use
        // menuManager.
        this.menuManager = menuManager;
    }

    /// <summary>
    /// Handle focus being acquired.
    /// </summary>
    public override void FocusAcquired()
    {
        DeselectCurrent();
        selectedStageInfo = null;

        // Restores the selection saved before leaving for the editor or visualizer. The stash is
        // dropped in every case; it is reapplied only if that stage is still in the list.
        if (stashedSelectedStageInfo != null)
        {
            if (batteryStageInfoList.Contains(stashedSelectedStageInfo))
            {
                selectedStageInfo = stashedSelectedStageInfo;
                selectedStageInfo.SetButtonState(true);
            }

            stashedSelectedStageInfo = null;

            // Refreshes the button text and info panel so they show any changes made to the stage
            // while this panel was out of focus.
            RefreshStageInfo();
        }

        UpdateSelection();
    }

    /// <summary>
    /// Handle focus being lost.
    /// </summary>
    public override void FocusLost()
    {
    }

    /// <summary>
    /// This function is a main event listener.  The function is called from BatteryButtonControl
    /// if any of the created battery buttons is clicked.  
    /// </summary>
    /// <param name="newSelectedStage">The currently pressed battery button.</param>
    public void BatteryButtonPressed(BatteryStageUIInfo newSelectedStage)
    {
        if (newSelectedStage == null)
        {
            Debug.LogWarning("Likely unintentional use of null argument for BatteryButtonPressed");
            if (selectedStageInfo != null)
            {
                selectedStageInfo.SetButtonState(false);
                selectedStageInfo = null;
            }
            return;
        }

        if (selectedStageInfo == null) // Check if a 'selectedButton' is already active
        {
            // If no 'selected' button is active, set the pressed button as the 'selected'
            selectedStageInfo = newSelectedStage;
            selectedStageInfo.SetButtonState(true);
        }
        else // If a 'selectedButton' is already active...
        {
            selectedStageInfo.SetButtonState(false);

            // Clicking the selected stage again toggles it off. Clicking a different stage moves
            // the selection to that stage.
            if (selectedStageInfo == newSelectedStage) // If the 'selected' is already active...
            {
                selectedStageInfo = null;                  // Reset the 'selected'
            }
            else // If a different button is clicked...
            {
                selectedStageInfo = newSelectedStage;      // Change the battery to the new 'selected'
                selectedStageInfo.SetButtonState(true);
            }
        }

        UpdateSelection();
    }

    /// <summary>
    /// Populate the UI with the battery stages in a BatteryInfo.
    /// Used when enterring CreativityBattery.
    /// Deep copies the input.
    /// </summary>
    /// <param name="newBatteryStageInfoList"></param>
    public void FillBatteryStages(List<BatteryStageInfo> newBatteryStageInfoList)
    {
        //Remove old battery stages.
        foreach (var stageInfo in batteryStageInfoList.ToArray())
        {
            // Iterates over a copy because RemoveBatteryStage removes items from the list being
            // enumerated.
            RemoveBatteryStage(stageInfo);
        }

        //Add stages as UI elements.
        if (newBatteryStageInfoList != null)
        {
            foreach (var newStageInfo in newBatteryStageInfoList)
            {
                AddUIInfo(new BatteryStageUIInfo(newStageInfo));
            }
        }

        //Move buttons in hierarchy to match list.
        for (int i = 0; i < batteryStageInfoList.Count; i++)
        {
            batteryStageInfoList[i].SetButtonPosition(i);
        }
    }

    /// <summary>
    /// Add the given BatteryStageUIInfo to the UI.
    /// </summary>
    /// <param name="newUIInfo"></param>
    public void AddUIInfo(BatteryStageUIInfo newUIInfo)
    {
        batteryStageInfoList.Add(newUIInfo);
        newUIInfo.AddToUI(batteryStageScrollArea, this, taskTextButton);
    }

    /// <summary>
    /// Regenerate text from selected stage info.
    /// </summary>
    public void RefreshStageInfo()
    {
        if (selectedStageInfo != null)
        {
            selectedStageInfo.SetProperScrollPosition();
            selectedStageInfo.RefreshName();
            infoPanelControl.ShowBatteryStage(selectedStageInfo.StageInfo); //SHOW STAGE INFO
        }
        else
        {
            infoPanelControl.ClearPanel();
        }
    }

    /// <summary>
    /// Submits a new battery stage.  Performs any necessary initialization including converting clone battery stages.
    /// </summary>
    /// <param name="newStageInfo"></param>
    public bool SubmitNewBatteryStage(BatteryStageInfo newStageInfo)
    {
        //Convert clone battery stages.
        if (newStageInfo is CloneBatteryStageInfo cloneStageInfo)
        {
            newStageInfo = cloneStageInfo.GetBatteryStageInfo();
        }

        //Finalize new assessment if any.
        else if (newStageInfo is AddSharedAssessmentStageInfo addSharedAssessmentStageInfo)
        {
            if (addSharedAssessmentStageInfo.CopyAsLocal)
            {
                // The local stage wraps the Clone() result rather than the shared assessment
                // object itself.
                newStageInfo = new LocalAssessmentStageInfo(addSharedAssessmentStageInfo.GetAssessment().Clone());
            }
            else
            {
                newStageInfo = new SharedAssessmentStageInfo(addSharedAssessmentStageInfo.AssessmentName);
            }
        }
        else if (newStageInfo is NewAssessmentStageInfo newAssessmentStageInfo)
        {
            var newAssessmentInfo = new AssessmentInfo()
            {
                Name = newAssessmentStageInfo.AssessmentName
            };
            newAssessmentInfo.BuildPartialPropertyGroup();

            if (newAssessmentStageInfo.AddAsLocal)
            {
                newStageInfo = new LocalAssessmentStageInfo(newAssessmentStageInfo.AssessmentName);
            }
            else
            {
                // Passing false means an existing shared assessment is never overwritten. Any
                // result other than CREATE shows a dialog and returns false with the list
                // unchanged.
                var assessmentSaveResult = AssessmentSerialization.AddSharedAssessment(newAssessmentInfo, false);
                switch (assessmentSaveResult)
                {
                    case SaveDataResult.CREATE:
                        newStageInfo = new SharedAssessmentStageInfo(newAssessmentStageInfo.AssessmentName);
                        break;
                    case SaveDataResult.NO_OVERWRITE_STANDARD:
                        ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Assessment Creation Failed", $"Standard Shared Assessment already exists with name {newAssessmentStageInfo.AssessmentName}.");
                        return false;
                    case SaveDataResult.OVERWRITE_QUERY_NEEDED:
                        ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Assessment Creation Failed", $"Shared assessment already exists with name {newAssessmentStageInfo.AssessmentName}.");
                        return false;
                    default:
                        ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Assessment Creation Failed", $"Unable to save with name {newAssessmentStageInfo.AssessmentName}.  Result: {assessmentSaveResult}.");
                        Debug.LogError($"Unable to save with name {newAssessmentStageInfo.AssessmentName}.  Result: {assessmentSaveResult}");
                        return false;
                }
            }
        }

        var newUIInfo = new BatteryStageUIInfo(newStageInfo);
        AddUIInfo(newUIInfo);
        // Selects the new stage and scrolls to it.
        ExternalHighlightStage(newUIInfo);
        return true;
    }

    /// <summary>
    /// Remove a battery stage.
    /// </summary>
    /// <param name="info"></param>
    private void RemoveBatteryStage(BatteryStageUIInfo info)
    {
        if (!batteryStageInfoList.Contains(info))
        {
            Debug.LogError("Tried to remove assessment that wasn't present: " + info.StageInfo.DisplayText);
            return;
        }

        // Selection is cleared before the button is destroyed, so UpdateSelection does not scroll
        // to a button that is going away.
        if (info == selectedStageInfo) //Update if currently selected.
        {
            selectedStageInfo = null;
            UpdateSelection();
        }

        info.DestroyButton();
        batteryStageInfoList.Remove(info);
    }

    /// <summary>
    /// Gets the current BatteryStageInfo list.
    /// </summary>
    /// <returns></returns>
    private IEnumerable<BatteryStageInfo> GetCurrentStages()
    {
        // Lazy projection over the live list. Each enumeration reflects the stages at that moment,
        // not when the delegate was handed out.
        return batteryStageInfoList.Select(x => x.StageInfo);
    }

    /// <summary>
    /// Listener for add special button. Initializes and goes to the add special menu.
    /// </summary>
    private void AddBatteryStage()
    {
        // Published through the static delegate before the panel opens, so the add panel can read
        // the current stages.
        GetCurrentStageList = GetCurrentStages;
        addSpecialPanelControl.OpenAddSpecialPanel();
    }

    /// <summary>
    /// This function is called when the 'Remove' button is clicked.
    /// It is used to remove the selected battery from an array and from the view.
    /// </summary>
    public void RemoveSelectedAssessment()
    {
        if (selectedStageInfo != null)
        {
            selectedStageInfo.DestroyButton();
            batteryStageInfoList.Remove(selectedStageInfo);
            selectedStageInfo = null;
            UpdateSelection();
        }
    }

    /// <summary>
    /// Moves the currently selected stage (if any) up (true) or down (false) one step.
    /// </summary>
    private void MoveSelectedStage(bool up)
    {
        if (selectedStageInfo == null) { return; } //No selected stage.

        int selectedIndex = batteryStageInfoList.IndexOf(selectedStageInfo);


        // The top stage is index 0 and the bottom stage is Count - 1. Moving past either end is
        // ignored.
        if (selectedIndex == (up ? 0 : batteryStageInfoList.Count - 1)) { return; } //Stage already at top / bottom

        int adjacentIndex = selectedIndex + (up ? -1 : 1);

        //Adjust relative button position of currently selected stage.
        //Up = -1, Down = +1.
        selectedStageInfo.AdjustButtonPosition(up ? -1 : 1);

        //Swap stage info in list.
        batteryStageInfoList[selectedIndex] = batteryStageInfoList[adjacentIndex];
        // The list swap must mirror the sibling move above, or later moves and the up/down button
        // states will act on the wrong neighbour.
        batteryStageInfoList[adjacentIndex] = selectedStageInfo;

        //Force update the canvases so relative button positions are up to date.
        Canvas.ForceUpdateCanvases();

        //Update selection.
        UpdateSelection();
    }

    /// <summary>
    /// This function is called when the 'Run' button is clicked.
    /// It compiles a new custom battery, loads it into the BatteryManager and
    /// then runs the new battery.
    /// </summary>
    public void RunBattery()
    {
        var trimmedName = batteryNameInputField.text.Trim();
        // An empty or whitespace-only name runs under "tempTest". Unlike saving, a name is not
        // required to run.
        if (trimmedName == "") { trimmedName = "tempTest"; }

        tempBatteryInfo = new BatteryInfo(trimmedName, batteryDescriptionInputField.text, batteryStageInfoList.Select(x => x.StageInfo));
        BatteryManager.RunBattery(tempBatteryInfo, menuManager);      // Run the new battery
    }

    /// <summary>
    /// Updates the state of buttons based on selection.
    /// </summary>
    public void UpdateSelection()
    {
        bool stageSelected = selectedStageInfo != null;

        removeButton.interactable = stageSelected;

        int selectionIndex = stageSelected ? batteryStageInfoList.IndexOf(selectedStageInfo) : -1;


        // A lone stage is both first and last, so both move buttons are disabled. With no
        // selection the index is -1 and both stay disabled.
        moveUpButton.interactable = stageSelected && selectionIndex != 0;
        moveDownButton.interactable = stageSelected && selectionIndex != batteryStageInfoList.Count - 1;

        if (selectedStageInfo != null)
        {
            selectedStageInfo.SetProperScrollPosition();
            infoPanelControl.ShowBatteryStage(selectedStageInfo.StageInfo);
        }
        else
        {
            infoPanelControl.ClearPanel();
        }

        // A missing selection or stage info counts as not testable and not visualizable.
        testStageButton.interactable = selectedStageInfo?.StageInfo?.IsTestable ?? false;
        visualizeStageButton.interactable = selectedStageInfo?.StageInfo?.IsVisualizable ?? false;
        editStageButton.interactable = stageSelected;
    }

    /// <summary>
    /// Used to reset currently selected stage.
    /// </summary>
    public void DeselectCurrent()
    {
        if (selectedStageInfo != null)
        {
            selectedStageInfo.SetButtonState(false);
            selectedStageInfo = null;
            UpdateSelection();
        }
    }

    /// <summary>
    /// Can request to highlight stage after scrolling.
    /// </summary>
    /// <param name="info"></param>
    public void ExternalHighlightStage(BatteryStageUIInfo info)
    {
        if (info == null)
        {
            DeselectCurrent();
            return;
        }

        if (batteryStageInfoList.Contains(info))
        {
            // Forces a layout pass so a just-added button has a real position before
            // BatteryButtonPressed scrolls to it.
            Canvas.ForceUpdateCanvases();

            //BatteryButtonPressed will update highticks.
            if (selectedStageInfo != info)
            {
                // Skipped when the stage is already selected, because BatteryButtonPressed toggles
                // and would deselect it.
                BatteryButtonPressed(info);
            }
        }
        else
        {
            Debug.LogError($"Tried to highlight non-existing BatteryStageUIInfo: {info}");
            DeselectCurrent();
        }
    }

    /// <summary>
    /// Tries to fill in the battery based on the given input.
    /// If battery name is not in the serialization resources, resets all fields to default.
    /// </summary>
    /// <param name="batteryName"></param>
    public void FillSelectedBattery(string batteryName)
    {
        if (!string.IsNullOrEmpty(batteryName))
        {
            var batteryInfo = BatterySerialization.GetBattery(batteryName);
            if (batteryInfo != null)
            {
                FillBatteryStages(batteryInfo.GetStagesListDeepClone());
                batteryNameInputField.text = batteryInfo.Name;
                batteryDescriptionInputField.text = batteryInfo.Description;
                return;
            }
        }

        FillBatteryStages(null);
        batteryNameInputField.text = "";
        batteryDescriptionInputField.text = "";
    }

    #region Button Clicked Methods
    /// <summary>
    /// This function is called when the 'Save' button is clicked.
    /// It creates a new Battery and saves it.
    /// </summary>
    private void SaveBattery()
    {
        // IF there is no name for the battery, don't allow them to save the battery and ask for a name
        if (string.IsNullOrWhiteSpace(batteryNameInputField.text))
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Invalid Name", "You must enter a name for the battery before you can save it.", (response) =>
            {
                batteryNameInputField.ActivateInputField();
                batteryNameInputField.Select();
            });
            return;
        }

        var newBattery = SerializeCurrentBattery();

        // Passing false asks for no overwrite. Both conflict results keep the battery in
        // tempBatteryInfo so OverwriteQueryListener can retry with overwrite allowed.
        var saveResult = BatterySerialization.AddBattery(newBattery, false);
        switch (saveResult)
        {
            case SaveDataResult.CREATE:
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Battery Saved", "Your battery has been successfully saved.");
                break;
            case SaveDataResult.OVERWRITE:
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Battery Saved", "Your battery has been successfully overwritten.");
                break;
            case SaveDataResult.NO_OVERWRITE_STANDARD:
                tempBatteryInfo = newBattery;
                ModalDialog.ShowCustomSimpleModal(
                    "Overwrite Standard Battery?",
                    "Are you sure you want to overwrite the Standard Battery named \"" + batteryNameInputField.text.Trim() + "\"? This may change the behavior of some of the downloaded standard batteries.",
                    "Overwrite", 
                    "Cancel", 
                    null, 
                    OverwriteQueryListener);
                break;
            case SaveDataResult.OVERWRITE_QUERY_NEEDED:
                tempBatteryInfo = newBattery;
                ModalDialog.ShowCustomSimpleModal(
                    "Overwrite Battery?", 
                    "Are you sure you want to overwrite the Battery named \"" + batteryNameInputField.text.Trim() + "\"?", 
                    "Overwrite", 
                    "Cancel", 
                    null, 
                    OverwriteQueryListener);
                break;
            default:
                Debug.LogError($"Unexpected SaveDataResult: {saveResult}");
                break;
        }
    }

    /// <summary>
    /// This listener is called when the user is prompted with a "Battery already exists" message.
    /// Depending on whether they wish to overwrite the existing battery the program will either
    /// save the new information or revert back to an editable state.
    /// </summary>
    /// <param name="response"></param>
    void OverwriteQueryListener(ModalDialog.Response response)
    {
        switch (response)
        {
            case ModalDialog.Response.OK:
                //Overwrite old battery.
                ShowOverwriteAttemptResult(BatterySerialization.AddBattery(tempBatteryInfo, true));
                break;
            case ModalDialog.Response.CANCEL:
                //Don't overwrite battery.  Re-focus the name input box.
                batteryNameInputField.ActivateInputField();
                batteryNameInputField.Select();
                batteryNameInputField.selectionAnchorPosition = 0;
                batteryNameInputField.selectionFocusPosition = batteryNameInputField.text.Length;
                // Returns before tempBatteryInfo is cleared, so the pending battery is kept after
                // cancelling. The whole name is selected for retyping.
                return;
            default:
                Debug.LogError($"Unrecognized Response: {response}");
                return;
        }
        tempBatteryInfo = null;
    }

    /// <summary>
    /// Show a message indicating whether an overwrite attempt that utilized the "Users may be prompted if overwrite" argument [true] was successful or not.
    /// </summary>
    /// <param name="saveResult"></param>
    private void ShowOverwriteAttemptResult(SaveDataResult saveResult)
    {
        switch (saveResult)
        {
            case SaveDataResult.CREATE:
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Battery Saved", "Your battery has been successfully saved.");
                break;
            case SaveDataResult.OVERWRITE:
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Battery Saved", "Your battery has been successfully overwritten.");
                break;
            case SaveDataResult.NO_OVERWRITE_STANDARD:
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Invalid Name", "You cannot overwrite the battery named \"" + batteryNameInputField.text.Trim() + "\" because it is a Standard Battery.");
                break;
            // No message is shown for this result.
            case SaveDataResult.NOT_FOUND:
                break;
            default:
                Debug.LogError($"Unrecognized SaveDataResult: {saveResult}");
                break;
        }
    }
    /// <summary>
    /// Serializes the current state of the customization screen into a battery info.
    /// </summary>
    /// <returns></returns>
    private BatteryInfo SerializeCurrentBattery()
    {
        // Name and description are both trimmed here. CancelButtonClicked compares this same form
        // against saved data.
        return new BatteryInfo(
            batteryNameInputField.text.Trim(), 
            batteryDescriptionInputField.text.Trim(), 
            batteryStageInfoList.Select(x => x.StageInfo));
    }

    /// <summary>
    /// This function is called when the 'Test' button is clicked.
    /// It compiles a list of stages and attempts to run them as a battery.
    /// </summary>
    private void TestButtonClicked()
    {
        // Collects every configuration stage before the selected stage, plus the selected stage
        // itself. Later stages are not included. For example, with [Config A, Assess B, Config C,
        // Assess D (selected), E] the result is [A, C, D].
        List<BatteryStageInfo> stageInfoList = new List<BatteryStageInfo>();
        foreach (var stageButton in batteryStageInfoList)
        {
            if (stageButton == selectedStageInfo) //Once we reach the selected stage.
            {
                stageInfoList.Add(stageButton.StageInfo); //Add to list.
                break;
            }
            if (stageButton.StageInfo is ConfigurationStageInfo) //Check if configuration stage.
            {
                stageInfoList.Add(stageButton.StageInfo); //Add to list.
            }
        }
        BatteryManager.RunTestBatteryStage(stageInfoList, menuManager);
    }

    /// <summary>
    /// This function is called when the 'Edit' button is clicked.
    /// It pushes a custom assessment to the stack and goes to the local battery customization menu,
    /// or loads the standard GUI for assessment information.
    /// </summary>
    private void EditButtonClicked()
    {
        // UsesStandardEditor is checked first, so it takes precedence over the stage's type. Only
        // the other branches stash the selection, because they leave this panel.
        if (selectedStageInfo.StageInfo.UsesStandardEditor)
        {
            //Get existing data.
            addSpecialPanelControl.LoadBatteryStageUIInfo(selectedStageInfo);
        }
        else if (selectedStageInfo.StageInfo is LocalAssessmentStageInfo localInfo)
        {
            stashedSelectedStageInfo = selectedStageInfo;
            menuManager.PushLocalAssessmentToEditor(localInfo);
        }
        else if (selectedStageInfo.StageInfo is SharedAssessmentStageInfo sharedInfo)
        {
            stashedSelectedStageInfo = selectedStageInfo;

            //Assume missing assessments will be corrected in the editor.
            if (sharedInfo.GetAssessment() == null)
            {
                menuManager.PushSharedAssessmentToEditor(new AssessmentInfo() { Name = sharedInfo.AssessmentName });
            }
            else
            {
                menuManager.PushSharedAssessmentToEditor(sharedInfo.GetAssessment());
            }
        }
        else
        {
            Debug.LogError($"Unexpected BatteryStageType: {selectedStageInfo.StageInfo}");
        }
    }

    /// <summary>
    /// This function is called when the 'Visualize' button is clicked.
    /// It pushes a local assessment to the stack and goes to the Visualize menu.
    /// </summary>
    private void VisualizeButtonClicked()
    {
        var stageInfo = selectedStageInfo.StageInfo;
        if (stageInfo is LocalAssessmentStageInfo localInfo)
        {
            stashedSelectedStageInfo = selectedStageInfo;
            BatteryManager.VisualizeAssessment(localInfo.AssessmentInfo, menuManager);
            return;
        }
        if (stageInfo is SharedAssessmentStageInfo sharedInfo)
        {
            // Here a missing shared assessment stops with a message, and nothing is stashed
            // because the panel is not left.
            if (sharedInfo.GetAssessment() == null)
            {
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Assessment Missing", $"This shared assessment cannot be found.");
                return;
            }

            stashedSelectedStageInfo = selectedStageInfo;
            BatteryManager.VisualizeAssessment(sharedInfo.GetAssessment(), menuManager);
            return;
        }

        Debug.LogError($"Unexpected BatteryStageType: {selectedStageInfo.StageInfo}");
    }

    /// <summary>
    /// Prompts the user for confirmation if there are unsaved changes, returns to the main
    /// menu if the user responds affirmitively
    /// </summary>
    private void CancelButtonClicked()
    {
        // If the battery is different than the last time it was accepted or Saved
        if (BatterySerialization.HasUnsavedChanges(SerializeCurrentBattery()))
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Unsaved Changes", "This battery appears to have unsaved changes.  Would you like to save before leaving the editor?",
                delegate(ModalDialog.Response response)
                {
                    switch (response)
                    {
                        case ModalDialog.Response.YES:
                            // Choosing Yes saves but stays on this screen. Only No leaves without
                            // saving.
                            SaveBattery();
                            break;

                        case ModalDialog.Response.NO:
                            menuManager.PopWindowState();
                            break;

                        default:
                            // Only YES and NO are expected from a YesNo dialog.
                            throw new ArgumentException("Unexpected response: " + response);
                    }
                });
        }

        // If the batteries are sames
        else
        {
            menuManager.PopWindowState();
        }
    }
    #endregion
}
#region BatteryStageUIInfo

/// <summary>
/// Contains information about the task shown in the UI
/// </summary>
public class BatteryStageUIInfo
{
    /// <summary>
    /// Reference to the button that is active in the scene
    /// </summary>
    protected GameObject Button { get; private set; }

    /// <summary>
    /// Set of information about the task
    /// </summary>
    public BatteryStageInfo StageInfo { get; private set; }

    /// <summary>
    /// Initialize info with stage info.  Cannot be changed later.
    /// </summary>
    /// <param name="stageInfo"></param>
    public BatteryStageUIInfo(BatteryStageInfo stageInfo)
    {
        StageInfo = stageInfo;
    }

    /// <summary>
    /// Adds the stage UI element to the provided UI.
    /// </summary>
    /// <param name="container"></param>
    /// <param name="manager"></param>
    /// <param name="template"></param>
    public void AddToUI(GameObject container, BatteryCustomizationUI manager, GameObject template)
    {
        Button = UnityEngine.Object.Instantiate(template);
        // Passing false keeps the prefab's local layout values instead of preserving its world
        // position under the new parent.
        Button.transform.SetParent(container.transform, false);
        Button.name = "StageButton";

        Button.GetComponentInChildren<Text>().text = StageInfo.DisplayText;
        // The listener captures this instance, so clicks report the UI info object that is stored
        // in the list.
        Button.GetComponent<Button>().onClick.AddListener(() => manager.BatteryButtonPressed(this));

        SetButtonState(false);
    }

    /// <summary>
    /// Updates UI text with new StageInfo.DisplayText.
    /// </summary>
    public void RefreshName()
    {
        if (Button != null)
        {
            Button.GetComponentInChildren<Text>().text = StageInfo.DisplayText;
        }
    }

    /// <summary>
    /// Sets the button state to on or off.
    /// </summary>
    /// <param name="active"></param>
    public void SetButtonState(bool active)
    {
        Button.GetComponent<ListViewButtonControl>().SetButtonState(active);
    }

    /// <summary>
    /// Destroys the button when this item is removed from UI when no longer used.
    /// </summary>
    public void DestroyButton()
    {
        // Unparents first because Destroy only takes effect at the end of the frame. Detaching
        // removes the button from the container's childCount and sibling indices at once, which
        // the position and scroll math depend on.
        Button.transform.SetParent(null);
        UnityEngine.Object.Destroy(Button);
        // Cleared so that RefreshName skips a removed stage. SetButtonState and the position
        // methods do not check for null and would throw after this.
        Button = null;
    }

    /// <summary>
    /// Sets the position of the UI element at the given index.
    /// </summary>
    /// <param name="position"></param>
    public void SetButtonPosition(int position)
    {
        // The index counts every child of the container. It matches the list index only while the
        // container holds nothing but stage buttons.
        if (Button.transform.GetSiblingIndex() != position)
        {
            Button.transform.SetSiblingIndex(position);
        }
    }

    /// <summary>
    /// Adjusts UI position by the given adjustment.
    /// </summary>
    /// <param name="adjustment"></param>
    public void AdjustButtonPosition(int adjustment)
    {
        int currentIndex = Button.transform.GetSiblingIndex();
        int newIndex = currentIndex + adjustment;
        // No bounds check. The caller must keep the new index within the container's children.
        Button.transform.SetSiblingIndex(newIndex);
    }

    /// <summary>
    /// Scrolls UI list as necessary to ensure this button is visible.
    /// </summary>
    public void SetProperScrollPosition()
    {
        VerticalLayoutGroup verticalLayoutGroup = Button.transform.parent.GetComponent<VerticalLayoutGroup>();
        if (verticalLayoutGroup == null) { Debug.LogError("No Vertical Layout Group!"); return; }

        // Assumes the container is the scroll content and sits exactly two levels below the
        // ScrollRect (content, then viewport, then scroll rect). Changing the prefab hierarchy
        // breaks this lookup.
        ScrollRect scrollRect = Button.transform.parent.parent.parent.GetComponent<ScrollRect>();
        if (scrollRect == null) { Debug.LogError("No scrollrect!"); return; }

        // Leaves the scroll position untouched when the button is already visible, so selecting a
        // visible stage does not make the list jump.
        if (scrollRect.viewport.IsChildFullyVisible(Button.GetComponent<RectTransform>())) { return; } //Exit early if child is fully visible.

        //Stats for use in math.
        float verticalSpacing = verticalLayoutGroup.spacing;
        float childHeight = Button.GetComponent<RectTransform>().rect.height;
        float selectedPosition = Button.transform.position.y;
        float firstElementPosition = Button.transform.parent.GetChild(0).transform.position.y;
        float viewportHeight = scrollRect.GetComponent<RectTransform>().rect.height;
        // Scrolls so the button sits at its proportional place in the scrollable range. The
        // distance below the first child is divided by the scrollable height, which is content
        // height (childCount × (childHeight + spacing)) minus viewport height. The result is
        // clamped to 0..1 and then inverted, because verticalNormalizedPosition 1 is the top. For
        // example, 10 children of height 40 with spacing 10 give 500; a 200-high viewport leaves
        // 300 to scroll. A button 150 below the first child gives 0.5, so the scroll position
        // becomes 0.5.
        int childCount = Button.transform.parent.childCount;

        //Currently selected computed absolute distance as fraction of scrolling needed.
        float normalizedPosition = GeneralMath.Clamp((firstElementPosition - selectedPosition) / ((childCount * (childHeight + verticalSpacing)) - viewportHeight), 0, 1);

        //Set scroll position.
        scrollRect.verticalNormalizedPosition = 1 - normalizedPosition;
    }
}
#endregion
