/*
 * Base for image tiles in interval tasks that act as buttons: pointer events become
 * IntervalButtonState changes through the abstract SetState, while the task drives phases by
 * calling Feedback, Cue, BeginITI and NoFeedback, which lock input, and BeginResponse, the only
 * call here that can unlock it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using static Theme.IntervalTasks;

[RequireComponent(typeof(Image))]
public abstract class PsuedoButton : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IPointerUpHandler, IPointerDownHandler
{
	public delegate void ClickHandler();
	public ClickHandler onClick;

	/// <summary>
	/// Compared by Cue to skip redundant state changes; remainingFeedbackTime is set by Feedback
	/// for subclasses to count down.
	/// </summary>
	protected IntervalButtonState eState;
	protected float remainingFeedbackTime;
	private bool interactable = true;

	void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
	{
		if (!this.interactable)
			return;
		this.onClick?.Invoke();
	}

	void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
	{
		if (!this.interactable)
			return;
		// Re-entering while this tile holds the press restores Pressed; entering with no press
		// shows Clickable, and a press begun on another object leaves the state unchanged.
		if (eventData.pointerPress == this.gameObject)
			this.SetState(IntervalButtonState.Pressed);
		else if (eventData.pointerPress == null)
			this.SetState(IntervalButtonState.Clickable);
	}

	void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
	{
		if (!this.interactable)
			return;
		this.SetState(IntervalButtonState.Clickable);
	}

	void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
	{
		if (!this.interactable)
			return;
		this.SetState(IntervalButtonState.Pressed);
	}

	void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
	{
		if (!this.interactable)
			return;
	}

	protected abstract void SetState(IntervalButtonState newState);

	public void Feedback(bool correct, float duration)
	{
		this.interactable = false;
		this.remainingFeedbackTime = duration;
		this.SetState(correct ? IntervalButtonState.FlashingCorrect : IntervalButtonState.FlashingIncorrect);
	}

	public void Cue(bool cued)
	{
		this.interactable = false;
		IntervalButtonState newState = cued ? IntervalButtonState.Cued : IntervalButtonState.NonCued;
		// SetState runs only when the cue state actually differs.
		if (this.eState != newState)
			this.SetState(newState);

    }

	public void BeginITI()
	{
		this.interactable = false;
		this.SetState(IntervalButtonState.NonCued);
	}

	public void BeginResponse(bool choosable)
	{
		// Passing false keeps input locked and shows Disabled instead of Clickable.
		this.interactable = choosable;
		this.SetState(choosable ? IntervalButtonState.Clickable : IntervalButtonState.Disabled);
	}

	public void NoFeedback()
	{
		this.interactable = false;
		this.SetState(IntervalButtonState.NonCued);
	}

}
