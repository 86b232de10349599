/*
 * Runs one countdown per component: StartTimer sets the time and callback and shows the text,
 * Update counts it down each frame and redraws it as MM:SS, and on reaching zero it hides the text
 * and fires the callback once.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Cognitive
{
	public class AssessmentTimer : MonoBehaviour
	{
		[SerializeField]
		Text timerText;

		float remainingTime;
		int lastSecondCount;

		public delegate void TimerElapsed ();

		TimerElapsed elapsedCallbacks;

		void Update ()
		{
			if (remainingTime > 0) {
				remainingTime -= Time.deltaTime;
				int seconds = (int)remainingTime;
				if (seconds != lastSecondCount) {
					lastSecondCount = seconds;
					// Redrawn only when the truncated second changes; 125.4 s truncates to 125,
					// shown as 02:05.
					timerText.text = (lastSecondCount / 60).ToString ("D2") + ":" + (lastSecondCount % 60).ToString ("D2");
				}
				if (remainingTime <= 0) {
					timerText.text = "00:00";
					SetTimerVisible (false);
					if (elapsedCallbacks != null) {
						var callbackTemp = elapsedCallbacks;
						// Cleared before invoking, so a callback that calls StartTimer keeps the
						// new callback it installs.
						elapsedCallbacks = null;
						callbackTemp ();
					}
				}
			}
		}

		public void StartTimer (float seconds, TimerElapsed elapsedCallback){
			remainingTime = seconds;
			elapsedCallbacks = elapsedCallback;
			SetTimerVisible(true);
		}

		public void KillTimer(){
			remainingTime = 0;
			elapsedCallbacks = null;
			timerText.text = "00:00";
			SetTimerVisible(false);
		}

		public float GetRemainingTime (){
			return remainingTime;
		}

		public void SetTimerVisible(bool visible){
			timerText.gameObject.SetActive(visible);
		}
	}
}
