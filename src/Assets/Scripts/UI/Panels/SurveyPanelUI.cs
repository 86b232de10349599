// The survey stage panel, one Likert scale question answered from 1 to 5.
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using RALNOFEN.Utility;
using LightJson;
using Stimuli;
using UnityEngine;
using UnityEngine.UI;

public class SurveyPanelUI : ModePanel
{
    [Header("Survey UI Elements")]
    [SerializeField] private Text headerText;
    [SerializeField] private Text questionText;
    [SerializeField] private Text lowerBoundText;
    [SerializeField] private Text upperBoundText;
    [SerializeField] private Button response1Button, response2Button, response3Button, response4Button, response5Button;
    [SerializeField] private Button quitButton;

    private Button[] responseButtons;

    private SurveyStageInfo surveyStageInfo;
    private GlobalRuntimeContext scriptContext;
    private double startTime;

    private void Awake()
    {
        // Button order gives the answer: index i answers i + 1, so the first button is 1 and the
        // last is 5.
        responseButtons = new[] { response1Button, response2Button, response3Button, response4Button, response5Button };
        for (int i = 0; i < responseButtons.Length; i++)
        {
            // Each loop copies i into its own local; capturing i itself would make every button
            // send 6, the value after the loop ends.
            int response = i + 1;
            responseButtons[i].onClick.AddListener(() => ResponsePressed(response));
        }
        quitButton.onClick.AddListener(QuitButtonPressed);
        // The quit button starts hidden, and nothing in this class shows it.
        quitButton.gameObject.SetActive(false);
    }

    public void StartSurvey(SurveyStageInfo surveyStageInfo, GlobalRuntimeContext scriptContext)
    {
        // Parameters are initialized against the context before their texts are read.
        surveyStageInfo.InitializeParameters(scriptContext);

        this.surveyStageInfo = surveyStageInfo;
        this.scriptContext = scriptContext;

        headerText.text = surveyStageInfo.HeaderText;
        questionText.text = surveyStageInfo.QuestionText;
        lowerBoundText.text = surveyStageInfo.LowerBoundText;
        upperBoundText.text = surveyStageInfo.UpperBoundText;

        foreach (Button button in responseButtons) button.interactable = true;

        // The start time is kept for the log entry written with the answer.
        startTime = Epoch.Time;
    }

    private void ResponsePressed(int response)
    {
        // surveyStageInfo is cleared after an answer and on FocusLost, so a second press or a late
        // press does nothing.
        if (surveyStageInfo == null) return;
        foreach (Button button in responseButtons) button.interactable = false;

        surveyStageInfo.Response = response;
        // Response is set first so the outputs written into the script context include it.
        surveyStageInfo.PopulateScriptContextOutputs(scriptContext);

        LogManager.LogInput(surveyStageInfo.HeaderText, startTime, new JsonObject
        {
            ["Question"] = surveyStageInfo.QuestionText,
            ["Response"] = response
        });

        // Cleared before advancing, so no further answer is taken for this stage.
        surveyStageInfo = null;
        BatteryManager.AdvanceBatteryStage();
    }

    private void QuitButtonPressed()
    {
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Confirm Quit", "Are you sure you want to quit this battery?",
            response =>
            {
                if (response == ModalDialog.Response.Yes) BatteryManager.AbortBattery();
            });
    }

    public override void FocusAcquired()
    {
    }

    public override void FocusLost()
    {
        surveyStageInfo = null;
        scriptContext = null;
    }
}
