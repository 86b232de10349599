/*
 * Tracks a pointer press on the dial knob and reports it to its TaskDial. Pressing stores the dial
 * centre in screen space and starts dragging, each drag event stores the pointer position, and
 * releasing ends the drag. While dragging, TaskDial calls GetDeltaAngle every frame and adds the
 * result to its angle. Initialize must run before any pointer event, because the handlers use the
 * stored references.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DialKnob : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IDragHandler, IEndDragHandler
{
    RectTransform rt;
    RectTransform dialTransform;
    TaskDial taskDial;

    bool dragging;
    Vector3 dragPosition;
    Vector3 screenCenter;

    public void Initialize(TaskDial taskDial)
    {
        rt = GetComponent<RectTransform>();
        this.taskDial = taskDial;
        dialTransform = taskDial.GetComponent<RectTransform>();
        dragging = false;
    }

    #region IEventInterface Handlers
    void IEndDragHandler.OnEndDrag(PointerEventData eventData)
    {

    }

    void IDragHandler.OnDrag(PointerEventData eventData)
    {
        dragPosition = eventData.position;
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {

    }

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        dragging = true;
        // The centre is captured once per press, so the angle is measured around where the dial
        // was when the press began.
        screenCenter = dialTransform.position;
        dragPosition = eventData.position;
        taskDial.NotifyDraggingStarted();
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        // The guard keeps a release without a matching press from sending a second stop
        // notification.
        if (dragging)
        {
            dragging = false;
            taskDial.NotifyDraggingStopped();
        }
    }
    #endregion

    /// <summary>
    /// Returns the signed angle in degrees, between -180 and 180, from the knob's current direction
    /// to the pointer's direction, both taken from the stored centre. It is recomputed from the
    /// knob's position on each call.
    /// </summary>
    public double GetDeltaAngle()
    {
        Vector3 originalVector = rt.position - screenCenter;
        Vector3 dragVector = dragPosition - screenCenter;

        return Vector3.SignedAngle(originalVector, dragVector, Vector3.back);
    }
}
