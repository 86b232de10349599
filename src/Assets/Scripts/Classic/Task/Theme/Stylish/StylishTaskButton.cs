/*
 * Shows a task button's state by swapping the sprite on a single Image and turning on a tick or
 * cross mark for flashing feedback. SetState chooses the sprite and records the state in the
 * inherited eState. Update counts down the inherited remainingFeedbackTime. When it runs out,
 * Update hides both marks before returning the button to NonCued.
 */
using UnityEngine;
using UnityEngine.UI;
using static Theme.IntervalTasks;

public class StylishTaskButton : PsuedoButton
{

    [SerializeField]
    private Image image;

    [SerializeField]
    private Sprite passiveImage;

    [SerializeField]
    private Sprite highlightImage;

    [SerializeField]
    private Sprite correctImage;

    [SerializeField]
    private Sprite wrongImage;

    [SerializeField]
    private Sprite pressedImage;

    /// <summary>
    /// Turned on only by FlashingCorrect and turned off only by Update's timeout, so it stays
    /// visible even if another state is set in between.
    /// </summary>
    [SerializeField]
    private GameObject correctMark;

    [SerializeField]
    private GameObject errorMark;

    private void Update()
    {
        if (remainingFeedbackTime > 0.0f)
        {
            remainingFeedbackTime -= Time.deltaTime;

            // Both marks are cleared here rather than in SetState, because the NonCued branch only
            // swaps the sprite.
            if (remainingFeedbackTime < 0.0f)
            {
                errorMark.SetActive(false);
                correctMark.SetActive(false);
                SetState(IntervalButtonState.NonCued);
            }
        }
    }

    /// <summary>
    /// This is an override for the SetState function that will properly set the PsuedoButton's state, as
    /// well as the Image associated with the current state.
    /// </summary>
    protected override void SetState(IntervalButtonState newState)
    {
        switch (newState)
        {
            case IntervalButtonState.Disabled:
            case IntervalButtonState.NonCued:
                // overrideSprite draws over the Image's own sprite without replacing it, so each
                // branch only has to pick the sprite to draw.
                image.overrideSprite = passiveImage;
                break;
            case IntervalButtonState.Pressed:
                image.overrideSprite = pressedImage;
                break;
            case IntervalButtonState.Clickable:
            case IntervalButtonState.Cued:
                image.overrideSprite = highlightImage;
                break;
            case IntervalButtonState.FlashingIncorrect:
                errorMark.SetActive(true);
                image.overrideSprite = wrongImage;
                break;
            case IntervalButtonState.FlashingCorrect:
                correctMark.SetActive(true);
                image.overrideSprite = correctImage;
                break;
            default:
                // An unknown state keeps the current sprite but is still recorded in eState.
                Debug.LogError($"Unexpected PsuedoButton State: {newState}");
                break;
        }

        eState = newState;
    }
}
