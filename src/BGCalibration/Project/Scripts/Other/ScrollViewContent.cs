// A list's content object as it sits in a scene's scroll view (ScrollRect, then Viewport, then content).
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Named in SceneTable for a serialized field that a scene fills with a scroll view's content: on waking, puts its object
/// inside the viewport of a new ScrollRect at the object's place.
/// </summary>
public class ScrollViewContent : MonoBehaviour
{
    private void Awake()
    {
        // Builds ScrollRect, then Viewport, then this object as content, at this object's former
        // place.
        ScrollRect scrollRect = new GameObject(name + " Scroll View").AddComponent<ScrollRect>();
        // Passing false keeps local values rather than world positions for each reparented object.
        scrollRect.transform.SetParent(transform.parent, false);
        RectTransform viewport = (RectTransform)new GameObject("Viewport", typeof(RectTransform)).transform;
        viewport.SetParent(scrollRect.transform, false);
        scrollRect.viewport = viewport;
        // The object is moved under the viewport only after the viewport sits under the scroll
        // view.
        transform.SetParent(viewport, false);
        scrollRect.content = GetComponent<RectTransform>();
    }
}
