// The battery editor's preview of the selected stage.
using Stimuli;
using RALNOFEN.Parameters;
using UnityEngine;
using UnityEngine.UI;

public class InfoPanelControl : MonoBehaviour
{
    [SerializeField] private Text stageTypeText;
    [SerializeField] private Text stageNameText;
    [SerializeField] private Text stageDetailsText;

    /// <summary>
    /// Fills the three texts from the stage; ClearPanel blanks the same three.
    /// </summary>
    public void ShowBatteryStage(BatteryStageInfo stageInfo)
    {
        stageTypeText.text = stageInfo.DisplayStageTypeText;
        stageNameText.text = stageInfo.DisplayName;
        // The details text shows the stage's whole serialized form, so every value it saves
        // appears here.
        stageDetailsText.text = stageInfo.Serialize().ToString(true);
    }

    public void ClearPanel()
    {
        stageTypeText.text = "";
        stageNameText.text = "";
        stageDetailsText.text = "";
    }
}
