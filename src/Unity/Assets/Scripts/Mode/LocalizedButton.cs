/*
 * Shows either a caption or, when the caption is blank, a square icon-style button. SetText with
 * blank text hides the child Text and sets a flag. Update then starts a coroutine that, at the end
 * of each frame, sets the width to the current height and rebuilds the layout whenever the height
 * changes. Non-blank text restores the width recorded in Awake and stops the coroutine. ResetText
 * puts back the original caption and width.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

[RequireComponent(typeof(RectTransform))]
class LocalizedButton : MonoBehaviour
{
    /// <summary>
    /// Caption captured in Awake, used by ResetText.
    /// </summary>
    string originalTextValue = "";
    RectTransform rectTransform;
    Text text;
    /// <summary>
    /// Width from before any square resizing, restored by SetText with non-blank text and by
    /// ResetText.
    /// </summary>
    float originalWidth;
    /// <summary>
    /// Last height seen by CheckHeight. SetText sets it to 0 so the next check always resizes.
    /// </summary>
    float lastHeight;
    Coroutine checkHeightCoroutine;
    /// <summary>
    /// Set only while the caption is hidden. StartCheckHeight starts the coroutine only when this
    /// flag is true.
    /// </summary>
    bool needCheckHeightCoroutine;

    void Awake()
    {
        // Guarded so SetText and ResetText can call Awake before Unity does, and so later calls do
        // nothing.
        if (rectTransform != null)
            return;

        rectTransform = GetComponent<RectTransform>();
        text = GetComponentInChildren<Text>();

        originalWidth = rectTransform.sizeDelta.x;

        if (text != null)
            originalTextValue = text.text;
    }

    void Update()
    {
        // Called every frame because the flag may be set while no coroutine runs, and this starts
        // one as soon as it is needed.
        StartCheckHeight();
    }

    void OnEnable()
    {
        StartCheckHeight();
    }

    void OnDisable()
    {
        // Unity stops coroutines on disable. Clearing the handle here lets OnEnable or Update
        // start a new one.
        StopCheckHeight();
    }

    IEnumerator CheckHeight()
    {
        while (true)
        {
            // Waits for the end of the frame so the layout has settled before the height is read.
            yield return new WaitForEndOfFrame();
            if (text != null)
            {
                if (!text.gameObject.activeSelf)
                {
                    float height = rectTransform.rect.height;
                    if (height != lastHeight)
                    {
                        // Makes the button square. For example, a height of 80 sets the sizeDelta
                        // width to 80. The layout is then rebuilt from the root so neighbouring
                        // elements move into place.
                        rectTransform.sizeDelta = new Vector2(height, rectTransform.sizeDelta.y);
                        LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform.root.GetComponent<RectTransform>());
                    }
                    lastHeight = height;
                }
            }
        }
    }

    void StartCheckHeight()
    {
        // At most one coroutine runs at a time, because the handle is non-null while one is
        // active.
        if (needCheckHeightCoroutine && checkHeightCoroutine == null)
        {
            checkHeightCoroutine = StartCoroutine(CheckHeight());
        }
    }

    void StopCheckHeight()
    {
        if (checkHeightCoroutine != null)
        {
            StopCoroutine(checkHeightCoroutine);
            checkHeightCoroutine = null;
        }
    }

    public void SetText(string newTextValue)
    {
        Awake();

        // Blank means null, empty or whitespace only. In that case the caption is hidden, and
        // squaring happens later in CheckHeight.
        if (string.IsNullOrWhiteSpace(newTextValue))
        {
            if (text != null)
            {
                text.gameObject.SetActive(false);
                needCheckHeightCoroutine = true;
            }
        }
        else
        {
            rectTransform.sizeDelta = new Vector2(originalWidth, rectTransform.sizeDelta.y);

            if (text != null)
            {
                text.text = newTextValue;
                text.gameObject.SetActive(true);
                // With a caption, the square sizing no longer applies, so the coroutine and its
                // flag are switched off.
                StopCheckHeight();
                needCheckHeightCoroutine = false;
            }
        }

        lastHeight = 0;
    }

    /// <summary>
    /// Restores the width and caption. The flag is left unchanged, but CheckHeight does nothing
    /// while the caption is active.
    /// </summary>
    public void ResetText()
    {
        Awake();

        rectTransform.sizeDelta = new Vector2(originalWidth, rectTransform.sizeDelta.y);

        if (text != null && originalTextValue != null)
        {
            text.text = originalTextValue;
            text.gameObject.SetActive(true);
        }
    }
}
