// The assessment editor, which edits a shared or local assessment's property groups, saves it and tests it.
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.UI;
using RALNOFEN.Parameters.View;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using Serialization;
using Stimuli;
using UnityEngine;
using UnityEngine.UI;

public class AssessmentSettingsUI : ModePanel
{
    [Header("Engine References")]
    [SerializeField] private WidgetFactory widgetFactory;

    [Header("Assessment UI Elements")]
    [SerializeField] private Text titleText;
    [SerializeField] private GameObject editorArea;
    [SerializeField] private Button saveButton;
    [SerializeField] private Button testButton;
    [SerializeField] private Button visualizeButton;
    [SerializeField] private Button cancelButton;

    /// <summary>
    /// Set by Initialize; the test, visualize and cancel handlers read it, so Initialize must run
    /// before any of those buttons is pressed.
    /// </summary>
    private MenuManager menuManager;

    // The copy being edited, and the local stage it came from (null for a shared assessment)
    private AssessmentInfo assessment;
    private LocalAssessmentStageInfo localStage;

    private void Awake()
    {
        saveButton.onClick.AddListener(SaveButtonPressed);
        // Test and visualize each get the object returned by Clone, not the one the editor is
        // bound to.
        testButton.onClick.AddListener(() => BatteryManager.RunTestAssessment(assessment.Clone(), menuManager));
        visualizeButton.onClick.AddListener(() => BatteryManager.VisualizeAssessment(assessment.Clone(), menuManager));
        cancelButton.onClick.AddListener(() => menuManager.PopWindowState());
    }

    public void Initialize(MenuManager menuManager)
    {
        this.menuManager = menuManager;
    }

    public void LoadAssessmentInfo(AssessmentInfo assessmentInfo)
    {
        // Clearing the local stage makes SaveButtonPressed take the shared-assessment path.
        localStage = null;
        Edit(assessmentInfo, "Shared Assessment");
    }

    public void LoadLocalAssessmentInfo(LocalAssessmentStageInfo localAssessmentStageInfo)
    {
        localStage = localAssessmentStageInfo;
        Edit(localAssessmentStageInfo.AssessmentInfo, "Local Assessment");
    }

    private void Edit(AssessmentInfo assessmentInfo, string title)
    {
        // The editor works on the object Clone returns, so the source is only replaced when a
        // local stage is saved.
        assessment = assessmentInfo.Clone();
        assessment.BuildPartialPropertyGroup();
        titleText.text = title;
        RebuildEditor();
    }

    private void RebuildEditor()
    {
        // Unity's Destroy takes effect at the end of the frame, so the old widgets are still
        // present while the new ones are built.
        foreach (Transform child in editorArea.transform)
        {
            Destroy(child.gameObject);
        }

        // RebuildEditor passes itself as the callback, so a call back into it clears and rebuilds
        // the whole area.
        PropertyGroupEditor.Build(assessment, editorArea, widgetFactory, RebuildEditor);
    }

    public override void FocusAcquired()
    {
    }

    public override void FocusLost()
    {
    }

    private void SaveButtonPressed()
    {
        // A name that is empty or only whitespace stops the save before anything is written.
        if (string.IsNullOrWhiteSpace(assessment.Name))
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Invalid Name", "You must enter a name for the assessment before you can save it.");
            return;
        }

        if (localStage != null)
        {
            // A local save only assigns the stage's AssessmentInfo and re-parents it; no
            // serialization call is made here.
            localStage.AssessmentInfo = assessment.Clone();
            localStage.AssessmentInfo.SetParent(localStage);
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Assessment Saved", "The local assessment has been updated.");
            return;
        }

        // The first attempt does not overwrite; OVERWRITE_QUERY_NEEDED asks the user, and only an
        // OK answer retries with overwrite set to true.
        SaveDataResult result = AssessmentSerialization.AddSharedAssessment(assessment.Clone(), false);
        if (result == SaveDataResult.OVERWRITE_QUERY_NEEDED)
        {
            ModalDialog.ShowCustomSimpleModal("Overwrite Assessment?",
                $"Are you sure you want to overwrite the assessment named \"{assessment.Name}\"?", "Overwrite", "Cancel", null,
                response =>
                {
                    // The retry clones the assessment as it stands when the user answers.
                    if (response == ModalDialog.Response.OK) ShowSaveResult(AssessmentSerialization.AddSharedAssessment(assessment.Clone(), true));
                });
            return;
        }

        ShowSaveResult(result);
    }

    private void ShowSaveResult(SaveDataResult result)
    {
        switch (result)
        {
            case SaveDataResult.CREATE:
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Assessment Saved", "Your assessment has been successfully saved.");
                break;
            case SaveDataResult.OVERWRITE:
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Assessment Saved", "Your assessment has been successfully overwritten.");
                break;
            case SaveDataResult.NO_OVERWRITE_STANDARD:
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Invalid Name", $"You cannot overwrite the standard assessment named \"{assessment.Name}\".");
                break;
            // Any other result is shown by its enum name.
            default:
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Save Failed", $"Unable to save the assessment \"{assessment.Name}\": {result}.");
                break;
        }
    }
}
