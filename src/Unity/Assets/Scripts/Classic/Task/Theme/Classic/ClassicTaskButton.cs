/*
 * Shows a task button's state by tinting its Image with the base's GetStateColor and turning on a
 * tick or cross mark for feedback. In the flashing states, SetState applies the flash color but
 * records the state as NonCued. Update counts down the inherited remainingFeedbackTime, then hides
 * both marks and calls SetState with NonCued.
 */
using UnityEngine;
using UnityEngine.UI;
using static Theme.IntervalTasks;

public class ClassicTaskButton : PsuedoButton
{
    [SerializeField]
    private GameObject correctMark;
    [SerializeField]
    private GameObject errorMark;
    /// <summary>
    /// Taken from this GameObject in Awake. SetState uses it for every state.
    /// </summary>
    private Image buttonImage;

    private void Awake()
    {
        buttonImage = GetComponent<Image>();

        // Only logged. A missing Image makes every later SetState fail on buttonImage.
        if (buttonImage == null)
        {
            Debug.LogError("No Image found on object: " + gameObject.name);
        }
    }

    private void Update()
    {
        if (remainingFeedbackTime > 0.0f)
        {
            remainingFeedbackTime -= Time.deltaTime;

            // Clearing the marks here is what ends the feedback, because the NonCued branch only
            // recolors the button.
            if (remainingFeedbackTime < 0.0f)
            {
                errorMark.SetActive(false);
                correctMark.SetActive(false);
                SetState(IntervalButtonState.NonCued);
            }
        }
    }

    protected override void SetState(IntervalButtonState newState)
    {
        switch (newState)
        {
            case IntervalButtonState.Clickable:
            case IntervalButtonState.Pressed:
            case IntervalButtonState.Disabled:
            case IntervalButtonState.Cued:
            case IntervalButtonState.NonCued:

                buttonImage.color = GetStateColor(newState);
                break;

            case IntervalButtonState.FlashingCorrect:

                correctMark.SetActive(true);
                buttonImage.color = GetStateColor(newState);
                // The flash color stays on screen while eState records NonCued, so the stored
                // state shows no flashing even while the flash is visible.
                newState = IntervalButtonState.NonCued;
                break;

            case IntervalButtonState.FlashingIncorrect:

                errorMark.SetActive(true);
                buttonImage.color = GetStateColor(newState);
                newState = IntervalButtonState.NonCued;
                break;

            default:
                Debug.LogError($"Unexpected PsuedoButton State: {newState}");
                break;
        }

        eState = newState;
    }
}
