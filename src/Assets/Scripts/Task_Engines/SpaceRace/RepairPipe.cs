using UnityEngine;
using UnityEngine.EventSystems;

/* Description:   When a certain tool is dropped on a desired target and solves the mini game. Keeps track of tool to win game
 */

public class RepairPipe : MonoBehaviour, IDropHandler
{
    private Tool.ToolType repairToolType = Tool.ToolType.MAX;

    public Tool.ToolType currentToolType = Tool.ToolType.MAX;

    [Header("Distraction Task Engine")]
    [SerializeField]
    DistractionTaskEngine distractionTaskEngine;


    /// <summary>
    /// Sets the kind of tool type the correct next move is
    /// </summary>
    /// <param name="newRepairToolType"></param>
    public void SetRepairToolType(Tool.ToolType newRepairToolType)
    {
        repairToolType = newRepairToolType;
        currentToolType = newRepairToolType;
    }

    public void OnDrop(PointerEventData eventData)
    {
        if (eventData.pointerDrag != null)
        {
            if (repairToolType == distractionTaskEngine.currentRandToolType)
            {
                distractionTaskEngine.SolvedDistraction();
            }
            else
            {
                distractionTaskEngine.MissedDistraction();
            }
            eventData.pointerDrag.GetComponent<RectTransform>().anchoredPosition = GetComponent<RectTransform>().anchoredPosition;
            eventData.pointerDrag.GetComponent<Transform>().position = GetComponent<Transform>().position;
        }
    }
}
