// The base of the frames shown inside the settings window (calibration, pod calibration, modules).
using UnityEngine;

public abstract class SubFrame : MonoBehaviour, ISubFrame
{
    public RectTransform RectTransform => transform as RectTransform;

    public RectTransform ParentRectTransform => transform.parent as RectTransform;

    public abstract void FocusAcquired();

    public abstract void FocusLost();

    public virtual void SetVisibility(bool visible)
    {
        gameObject.SetActive(visible);
    }
}
