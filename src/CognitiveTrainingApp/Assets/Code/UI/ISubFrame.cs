/*
 * Contract for a UI sub-frame: its own and parent transforms, its game object, focus gain and loss
 * notices, and visibility control.
 */
using UnityEngine;

public interface ISubFrame
{
    RectTransform RectTransform { get; }
    RectTransform ParentRectTransform { get; }
    GameObject gameObject { get; }

    void FocusAcquired();
    void FocusLost();
    void SetVisibility(bool visible);
}
