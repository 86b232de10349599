/*
 * Drives the frog-on-a-lily-pad look of a task button by switching which frog image is visible and
 * tinting the lily pad for each IntervalButtonState. The SetState override does all of the visual
 * work and also records the new state in the inherited eState field. Update counts down the
 * inherited remainingFeedbackTime. When that countdown runs out, it calls SetState with NonCued,
 * so flashing feedback falls back to the plain frog.
 */
using UnityEngine;
using UnityEngine.UI;
using static Theme.IntervalTasks;

public class FunTaskButton : PsuedoButton
{

    /// <summary>
    /// Background image. It is the only image whose color changes, and it is tinted only in the
    /// Clickable and Pressed states.
    /// </summary>
    [SerializeField] private Image lillypadImage;
    /// <summary>
    /// Plain frog, shown for Clickable, Pressed, NonCued and FlashingIncorrect.
    /// </summary>
    [SerializeField] private Image frogImage;
    [SerializeField] private Image singingFrogImage;
    [SerializeField] private Image crownFrogImage;
    /// <summary>
    /// Shown only for FlashingIncorrect, on top of the plain frog.
    /// </summary>
    [SerializeField] private Image noFrogImage;

    private void Update()
    {
        // Only a positive countdown is ticked, so a button with no pending feedback does nothing
        // each frame.
        if (remainingFeedbackTime > 0.0f)
        {
            remainingFeedbackTime -= Time.deltaTime;

            // The reset happens on the frame the value first drops below zero. For example, 0.01
            // left with a 0.016 s frame gives -0.006 and triggers NonCued. Because the value is
            // then negative, the reset does not repeat.
            if (remainingFeedbackTime < 0.0f)
            {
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
        // Every known branch sets all four frog images explicitly, so no frog left over from the
        // previous state stays visible.
        switch (newState)
        {
            case IntervalButtonState.Clickable:
            case IntervalButtonState.Pressed:
                frogImage.gameObject.SetActive(true);
                singingFrogImage.gameObject.SetActive(false);
                crownFrogImage.gameObject.SetActive(false);
                noFrogImage.gameObject.SetActive(false);
                // Only these two states take their tint from the base's GetStateColor. Every other
                // state puts the pad back to white.
                lillypadImage.color = GetStateColor(newState);
                break;
            case IntervalButtonState.Disabled:
                frogImage.gameObject.SetActive(false);
                singingFrogImage.gameObject.SetActive(false);
                crownFrogImage.gameObject.SetActive(false);
                noFrogImage.gameObject.SetActive(false);
                lillypadImage.color = Color.white;
                break;
            case IntervalButtonState.NonCued:
                singingFrogImage.gameObject.SetActive(false);
                frogImage.gameObject.SetActive(true);
                crownFrogImage.gameObject.SetActive(false);
                noFrogImage.gameObject.SetActive(false);
                lillypadImage.color = Color.white;
                break;
            case IntervalButtonState.Cued:
                singingFrogImage.gameObject.SetActive(true);
                frogImage.gameObject.SetActive(false);
                crownFrogImage.gameObject.SetActive(false);
                noFrogImage.gameObject.SetActive(false);
                lillypadImage.color = Color.white;
                break;
            case IntervalButtonState.FlashingCorrect:
            // The two flashing states share a branch. The comparisons pick the crown frog for a
            // correct answer, and the plain frog plus the no-frog image for a wrong one.
            case IntervalButtonState.FlashingIncorrect:
                singingFrogImage.gameObject.SetActive(false);
                crownFrogImage.gameObject.SetActive(newState == IntervalButtonState.FlashingCorrect);
                frogImage.gameObject.SetActive(newState == IntervalButtonState.FlashingIncorrect);
                noFrogImage.gameObject.SetActive(newState == IntervalButtonState.FlashingIncorrect);
                lillypadImage.color = Color.white;
                break;
            default:
                // An unknown state leaves the images as they were, but it is still stored below.
                Debug.LogError($"Unexpected PsuedoButton State: {newState}");
                break;
        }

        eState = newState;
    }
}
