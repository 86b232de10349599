// The battery editor's panels for adding a stage of a chosen kind and for editing a stage's values.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Stimuli;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.UI;
using RALNOFEN.Parameters.View;
using RALNOFEN.UI.Dialogs;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The add panel builds a fresh stage of the chosen kind. The edit panel works on a clone of an
/// existing stage and copies it back only on save, so cancelling leaves the original untouched.
/// </summary>
public class AddBatteryStagePanelControl : MonoBehaviour
{
    [SerializeField] private WidgetFactory widgetFactory;

    [SerializeField] private GameObject addSpecialPanel;
    [SerializeField] private Dropdown stageTypeDropdown;
    [SerializeField] private GameObject addEditorArea;       // The new stage's values, each with the widget its attribute names
    [SerializeField] private Button addButton;
    [SerializeField] private Button cancelButton;

    [SerializeField] private GameObject editPanel;
    [SerializeField] private GameObject editEditorArea;      // A copy of the edited stage's values, kept when saved
    [SerializeField] private Button saveEditButton;
    [SerializeField] private Button cancelEditButton;

    /// <summary>
    /// Built on the first OpenAddSpecialPanel; its order is the dropdown's option order, so the
    /// dropdown value indexes it directly.
    /// </summary>
    private List<Type> stageTypes;
    private BatteryStageInfo newStage;
    private BatteryStageUIInfo editedStage;
    private BatteryStageInfo editedCopy;

    private void Awake()
    {
        stageTypeDropdown.onValueChanged.AddListener(_ => NewStageOfSelectedType());
        addButton.onClick.AddListener(AddButtonPressed);
        cancelButton.onClick.AddListener(CloseAddSpecialPanel);
        saveEditButton.onClick.AddListener(SaveEditPressed);
        cancelEditButton.onClick.AddListener(CloseEditPanel);
    }

    // The kinds a battery holds, with the assessment stages offered as new, shared or cloned ones
    private static List<Type> GetStageTypes()
    {
        // The kinds are read from the AppendAddition attribute on BatteryInfo.Stages. The two
        // assessment stage kinds found there are swapped for the three kinds at the front of the
        // list.
        var batteryStageTypes = typeof(BatteryInfo).GetProperty(nameof(BatteryInfo.Stages)).GetCustomAttribute<AppendAdditionAttribute>().types;
        return new[] { typeof(NewAssessmentStageInfo), typeof(AddSharedAssessmentStageInfo), typeof(CloneBatteryStageInfo) }
            .Concat(batteryStageTypes.Where(t => t != typeof(LocalAssessmentStageInfo) && t != typeof(SharedAssessmentStageInfo)))
            .ToList();
    }

    private static string GetTitle(Type type)
    {
        // Falls back to the bare type name when the type has no title attribute.
        return type.GetCustomAttribute<PropertyChoiceTitleAttribute>()?.title ?? type.Name;
    }

    public void OpenAddSpecialPanel()
    {
        stageTypes = stageTypes ?? GetStageTypes();
        stageTypeDropdown.ClearOptions();
        stageTypeDropdown.AddOptions(stageTypes.Select(GetTitle).ToList());
        // A Dropdown fires onValueChanged only when its value actually changes, so the new stage
        // is built explicitly on the next line instead of relying on that event.
        stageTypeDropdown.value = 0;
        NewStageOfSelectedType();
        addSpecialPanel.SetActive(true);
    }

    private void NewStageOfSelectedType()
    {
        // The selected kind must have a public parameterless constructor for Activator to create
        // it.
        newStage = (BatteryStageInfo)Activator.CreateInstance(stageTypes[stageTypeDropdown.value]);
        newStage.BuildPartialPropertyGroup();
        RebuildEditor(addEditorArea, newStage);
    }

    // The stage's property group editor, built as the assessment editor builds an assessment's
    private void RebuildEditor(GameObject editorArea, BatteryStageInfo stage)
    {
        foreach (Transform child in editorArea.transform)
        {
            // Destroy takes effect at the end of the frame, so the children can be destroyed while
            // the transform is still being iterated.
            Destroy(child.gameObject);
        }

        PropertyGroupEditor.Build(stage, editorArea, widgetFactory, () => RebuildEditor(editorArea, stage));
    }

    public void CloseAddSpecialPanel()
    {
        addSpecialPanel.SetActive(false);
    }

    private void AddButtonPressed()
    {
        // No nameless assessment, no missing shared assessment or cloned stage (the other kinds are edited once added)
        bool madeFromName = newStage is NewAssessmentStageInfo || newStage is AddSharedAssessmentStageInfo || newStage is CloneBatteryStageInfo;
        // Only these three kinds are checked before adding; a failed check shows a dialog and
        // keeps the panel open.
        if (madeFromName && !newStage.CurrentValuesValid())
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Invalid Stage", $"A {GetTitle(newStage.GetType())} stage can't be added with these values.");
            return;
        }

        // The panel closes only when the battery accepts the stage; otherwise it stays open with
        // the entered values.
        if (FindObjectOfType<BatteryCustomizationUI>().SubmitNewBatteryStage(newStage))
        {
            CloseAddSpecialPanel();
        }
    }

    public void LoadBatteryStageUIInfo(BatteryStageUIInfo stageUIInfo)
    {
        editedStage = stageUIInfo;
        // The editor works on a clone, so the stored stage changes only when Save copies the
        // values back.
        editedCopy = (BatteryStageInfo)stageUIInfo.StageInfo.Clone();
        RebuildEditor(editEditorArea, editedCopy);
        editPanel.SetActive(true);
    }

    public void CloseEditPanel()
    {
        editedStage = null;
        editPanel.SetActive(false);
    }

    private void SaveEditPressed()
    {
        // Values are copied by serializing the clone and deserializing into the original, which
        // keeps the same stage object that editedStage refers to.
        editedStage.StageInfo.Deserialize(editedCopy.Serialize());
        FindObjectOfType<BatteryCustomizationUI>().RefreshStageInfo();
        CloseEditPanel();
    }
}
