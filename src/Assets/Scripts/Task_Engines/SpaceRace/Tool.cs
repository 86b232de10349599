using UnityEngine;
using UnityEngine.EventSystems;

/* Description:   A tool that can be used to repair a pipe, can be dragged and dropped
 */


public class Tool : MonoBehaviour, IDragHandler, IDropHandler, IBeginDragHandler, IEndDragHandler
{
    /// <summary>
    /// MAX marks "no tool". GetRandomToolType never returns the last value, so new tools must go
    /// before MAX.
    /// </summary>
    public enum ToolType
    {
        Wrench,
        Spray,
        MAX
    }

    private ToolType currentToolType = ToolType.MAX;

    [Header("Repair Pipe Script")]
    [SerializeField]
    RepairPipe repairPipeScript;

    [Header("Canvas")]
    [SerializeField]
    private Canvas canvas;

    /// <summary>
    /// Set the tool type
    /// </summary>
    /// <param name="toolType"></param>
    public void SetToolType(ToolType toolType)
    {
        currentToolType = toolType;
    }

    /// <summary>
    /// Get the tool type
    /// </summary>
    /// <returns></returns>
    public ToolType GetToolType()
    {
        return currentToolType;
    }

    #region IDragHandler
    public void OnDrag(PointerEventData eventData)
    {
        // Dividing by scaleFactor turns the screen-space delta into canvas units, so the tool
        // follows the pointer at any canvas scale.
        this.GetComponent<RectTransform>().anchoredPosition += eventData.delta / canvas.scaleFactor;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        this.GetComponent<CanvasGroup>().alpha = .55f;
        // Turning off raycast blocking lets the drop hit the target under the tool rather than the
        // tool itself.
        this.GetComponent<CanvasGroup>().blocksRaycasts = false;
        // Tells RepairPipe which tool is in hand before any drop happens.
        repairPipeScript.SetRepairToolType(currentToolType);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        this.GetComponent<CanvasGroup>().alpha = 1f;
        this.GetComponent<CanvasGroup>().blocksRaycasts = true;
    }

    /// <summary>
    /// Empty body; present only to satisfy IDropHandler.
    /// </summary>
    public void OnDrop(PointerEventData eventData)
    {

    }
    #endregion
}
