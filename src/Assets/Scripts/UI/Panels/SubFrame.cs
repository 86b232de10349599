// The program's own: a frame shown inside a panel (calibration, modules), which gains and loses focus as it shows and hides.
using UnityEngine;

public abstract class SubFrame : MonoBehaviour, ISubFrame
{
    public RectTransform RectTransform => transform as RectTransform;

    public RectTransform ParentRectTransform => transform.parent as RectTransform;

    public virtual void FocusAcquired()
    {
    }

    public virtual void FocusLost()
    {
    }

    public void SetVisibility(bool visible)
    {
        gameObject.SetActive(visible);
    }
}
