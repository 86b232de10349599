// The battery editor's panels for adding a stage of a chosen kind and for editing a stage's values.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LightJson;
using LightJson.Serialization;
using Stimuli;
using RALNOFEN.Parameters;
using RALNOFEN.UI.Dialogs;
using UnityEngine;
using UnityEngine.UI;

public class AddBatteryStagePanelControl : MonoBehaviour
{
    [SerializeField] private GameObject addSpecialPanel;
    [SerializeField] private Dropdown stageTypeDropdown;
    [SerializeField] private InputField nameInputField;      // Assessment name, or stage label, of the new stage
    [SerializeField] private Button addButton;
    [SerializeField] private Button cancelButton;

    [SerializeField] private GameObject editPanel;
    [SerializeField] private InputField stageJsonInputField;   // The edited stage's values, as JSON
    [SerializeField] private Button saveEditButton;
    [SerializeField] private Button cancelEditButton;

    private List<Type> stageTypes;
    private BatteryStageUIInfo editedStage;

    private void Awake()
    {
        addButton.onClick.AddListener(AddButtonPressed);
        cancelButton.onClick.AddListener(CloseAddSpecialPanel);
        saveEditButton.onClick.AddListener(SaveEditPressed);
        cancelEditButton.onClick.AddListener(CloseEditPanel);
    }

    // The kinds a battery holds, with the assessment stages offered as new, shared or cloned ones
    private static List<Type> GetStageTypes()
    {
        var batteryStageTypes = typeof(BatteryInfo).GetProperty(nameof(BatteryInfo.Stages)).GetCustomAttribute<AppendAdditionAttribute>().types;
        return new[] { typeof(NewAssessmentStageInfo), typeof(AddSharedAssessmentStageInfo), typeof(CloneBatteryStageInfo) }
            .Concat(batteryStageTypes.Where(t => t != typeof(LocalAssessmentStageInfo) && t != typeof(SharedAssessmentStageInfo)))
            .ToList();
    }

    private static string GetTitle(Type type)
    {
        return type.GetCustomAttribute<PropertyChoiceTitleAttribute>()?.title ?? type.Name;
    }

    public void OpenAddSpecialPanel()
    {
        stageTypes = stageTypes ?? GetStageTypes();
        stageTypeDropdown.ClearOptions();
        stageTypeDropdown.AddOptions(stageTypes.Select(GetTitle).ToList());
        stageTypeDropdown.value = 0;
        nameInputField.text = "";
        addSpecialPanel.SetActive(true);
    }

    public void CloseAddSpecialPanel()
    {
        addSpecialPanel.SetActive(false);
    }

    private void AddButtonPressed()
    {
        var newStage = (BatteryStageInfo)Activator.CreateInstance(stageTypes[stageTypeDropdown.value]);
        newStage.BuildPartialPropertyGroup();

        string name = nameInputField.text.Trim();
        if (name.Length > 0)
        {
            switch (newStage)
            {
                case NewAssessmentStageInfo newAssessment: newAssessment.AssessmentName = name; break;
                case AddSharedAssessmentStageInfo sharedAssessment: sharedAssessment.AssessmentName = name; break;
                case GeneralBatteryStageInfo generalStage: generalStage.StageLabel = name; break;
                case ScriptStageInfo scriptStage: scriptStage.StageLabel = name; break;
                case ConditionalSubBatteryStageInfo conditionalStage: conditionalStage.StageLabel = name; break;
                case VisualizationStageInfo visualizationStage: visualizationStage.StageLabel = name; break;
            }
        }

        // A cloned stage is the first of the battery named, or of the battery in the editor when none is
        if (newStage is CloneBatteryStageInfo clone)
        {
            clone.BatteryName = name.Length > 0 ? name : CloneBatteryStageInfo.GetBatteriesList()[0];
        }

        // No nameless assessment, no missing shared assessment or cloned stage (the other kinds are edited once added)
        bool madeFromName = newStage is NewAssessmentStageInfo || newStage is AddSharedAssessmentStageInfo || newStage is CloneBatteryStageInfo;
        if (madeFromName && !newStage.CurrentValuesValid())
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Invalid Stage", $"A {GetTitle(newStage.GetType())} stage can't be added with these values.");
            return;
        }

        if (FindObjectOfType<BatteryCustomizationUI>().SubmitNewBatteryStage(newStage))
        {
            CloseAddSpecialPanel();
        }
    }

    public void LoadBatteryStageUIInfo(BatteryStageUIInfo stageUIInfo)
    {
        editedStage = stageUIInfo;
        stageJsonInputField.text = stageUIInfo.StageInfo.Serialize().ToString(true);
        editPanel.SetActive(true);
    }

    public void CloseEditPanel()
    {
        editedStage = null;
        editPanel.SetActive(false);
    }

    private void SaveEditPressed()
    {
        JsonObject data;
        try
        {
            data = JsonValue.Parse(stageJsonInputField.text).AsJsonObject;
        }
        catch (JsonParseException e)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Invalid Stage", e.Message);
            return;
        }

        editedStage.StageInfo.Deserialize(data);
        FindObjectOfType<BatteryCustomizationUI>().RefreshStageInfo();
        CloseEditPanel();
    }
}
