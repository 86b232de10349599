/*
 * Keeps a RectTransform matched to the screen's safe area. While the object is enabled, a
 * coroutine checks at the end of each frame and, when the safe area or the canvas pixel rect
 * changes, turns the safe area into normalized anchors.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Canvas))]
public class SafeArea : MonoBehaviour
{
    [SerializeField]
    private RectTransform safeAreaTransform;
    /// <summary>
    /// Starting from zero rects means the first frame with a non-zero safe area always triggers an
    /// update.
    /// </summary>
    private Rect lastSafeArea = Rect.zero;
    private Rect lastCanvasPixelRect = Rect.zero;
    private Canvas canvas;
    private Coroutine checkSafeAreaCoroutine;

    private void Awake()
    {
        canvas = GetComponent<Canvas>();
    }

    private void OnEnable()
    {
        StartCheckSafeArea();
    }

    private void OnDisable()
    {
        StopCheckSafeArea();
    }

    #region CONTINUOUS SAFE AREA CHECK
    private void StartCheckSafeArea()
    {
        if (checkSafeAreaCoroutine == null)
        {
            // The null check stops a second polling coroutine from starting if OnEnable runs again
            // without OnDisable.
            checkSafeAreaCoroutine = StartCoroutine(ApplySafeArea());
        }
    }

    private void StopCheckSafeArea()
    {
        if (checkSafeAreaCoroutine != null)
        {
            StopCoroutine(checkSafeAreaCoroutine);
            checkSafeAreaCoroutine = null;
        }
    }

    private IEnumerator ApplySafeArea()
    {
        while (true)
        {
            yield return new WaitForEndOfFrame();
            Rect safeArea = Screen.safeArea;
            Rect canvasPixelRect = canvas.pixelRect;
            // Without a target transform the loop keeps polling but records nothing, so a later
            // assignment is picked up.
            if (safeAreaTransform != null)
            {
                // An unchanged safe area and canvas rect leave the anchors as they are.
                if (safeArea == lastSafeArea && canvasPixelRect == lastCanvasPixelRect)
                {
                    continue;
                }

                lastSafeArea = safeArea;
                lastCanvasPixelRect = canvasPixelRect;

                Vector2 anchorMin = safeArea.position;
                Vector2 anchorMax = safeArea.position + safeArea.size;
                // Example: a 1000x2000 canvas with a safe area at (0,100), sized 1000x1800, gives
                // anchorMin (0,0.05) and anchorMax (1,0.95).
                anchorMin.x /= canvasPixelRect.width;
                anchorMin.y /= canvasPixelRect.height;
                anchorMax.x /= canvasPixelRect.width;
                anchorMax.y /= canvasPixelRect.height;

                safeAreaTransform.anchorMin = anchorMin;
                safeAreaTransform.anchorMax = anchorMax;
            }
        }
    }
    #endregion //CONTINUOUS SAFE AREA CHECK
}
