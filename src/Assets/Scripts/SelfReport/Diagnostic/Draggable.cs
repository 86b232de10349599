/*
 * Lets a UI graphic be dragged with the mouse while keeping the grab offset, so it does not jump
 * to the cursor. On drop, it hands its local position to the registered callback and then snaps
 * back to its home location. The home location is taken from the starting position in Awake and
 * can later be re-read or set directly.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

[RequireComponent(typeof(Graphic))]
public class Draggable : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IDragHandler, IEndDragHandler, IBeginDragHandler
{
    Vector3 offset;
    Vector3 homeLocation;
    Action<Vector2> dropAction;


    void Awake()
    {
        UpdateHomeLocation();
    }

    public void InitializeDraggable(Action<Vector2> dropAction)
    {
        this.dropAction = dropAction;
    }

    public void UpdateHomeLocation()
    {
        homeLocation = transform.localPosition;
    }

    public void SetHomeLocation(Vector3 newLocation)
    {
        homeLocation = newLocation;
    }

    public Vector3 GetHomeLocation()
    {
        return homeLocation;
    }

    #region IEventInterface Handlers
    void IDragHandler.OnDrag(PointerEventData eventData)
    {
        // The graphic follows Input.mousePosition minus the offset recorded at drag start, so the
        // grabbed point stays under the cursor.
        transform.position = Input.mousePosition - offset;
    }

    void IEndDragHandler.OnEndDrag(PointerEventData eventData)
    {
        // The callback receives the drop position before the reset on the next line. Reversing the
        // two would report the home location instead.
        dropAction?.Invoke(transform.localPosition);

        transform.localPosition = homeLocation;
    }

    void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
    {
        offset = Input.mousePosition - transform.position;
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {

    }

    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {

    }

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {

    }
    #endregion
}
