/*
 * Shows the screens between trial runs: per-stage instructions, the end-of-assessment accuracy and
 * response-time figures, or a plain ending message. Each screen activates the panel and its
 * button. Pressing the button hides the panel and calls the engine's Play, which starts the stage
 * just described or, after the final screen, finishes the assessment.
 */
using System;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Cognitive.DogsAndMonkeys
{
    public class DogsAndMonkeysStats : MonoBehaviour
    {
        [Header("Engine References")]
        [SerializeField] private DogsAndMonkeysEngine engine = default;

        [Header("UI Elements")]
        [SerializeField] private Text statsTitleField = default;
        [SerializeField] private Text aboveText = default;
        [SerializeField] private Text belowText = default;
        [SerializeField] private GameObject fakeGamePanel = default;
        [SerializeField] private Image dogImage = default;
        [SerializeField] private Image monkeyImage = default;
        [SerializeField] private GameObject statsContainer = default;
        [SerializeField] private Text targetAccuracyText = default;
        [SerializeField] private Text nonTargetAccuracyText = default;
        [SerializeField] private Text targetRTText = default;
        [SerializeField] private Text nonTargetRTText = default;

        [Header("Buttons")]
        [SerializeField] private Button playButton = default;

        private void Awake()
        {
            // The single button is reused on every screen; only its label changes.
            playButton.onClick.AddListener(Play);
        }

        /// <summary>
        /// The engine passes its current stage here each time it enters its instruction state.
        /// </summary>
        public void DisplayInstructions(DogsAndMonkeysEngine.Stage stage)
        {
            switch(stage)
            {
                case DogsAndMonkeysEngine.Stage.Title:
                    DisplayText("Dogs And Monkeys", "", "");
                    playButton.GetComponentInChildren<Text>().text = "Start";
                    break;
                case DogsAndMonkeysEngine.Stage.TargetPractice:
                    // Target practice shows the sample panel with only the dog image visible.
                    DisplayText("Dogs", "When you see a dog, tap the button that's on the <b>same</b> side of the screen as the dog.", "Give it a try!", true);
                    playButton.GetComponentInChildren<Text>().text = "Practice";
                    break;
                case DogsAndMonkeysEngine.Stage.Target:
                    DisplayText("Dogs", "Now you are going to play Dogs for real.\n\nTry to be as accurate and as fast as possible.\n\nRemember to tap the button on the <b>same</b> side as the dog.", "");
                    playButton.GetComponentInChildren<Text>().text = "Start";
                    break;

                case DogsAndMonkeysEngine.Stage.NonTargetPractice:
                    // Non-target practice shows the sample panel with only the monkey image
                    // visible.
                    DisplayText("Monkeys", "Monkeys are tricky.  You have to tap the button that's on the <b>opposite</b> side of the screen as the monkey.", "Give it a try!", false, true);
                    playButton.GetComponentInChildren<Text>().text = "Practice";
                    break;
                case DogsAndMonkeysEngine.Stage.NonTarget:
                    DisplayText("Monkeys", "Now you are going to play Monkeys for real.\n\nTry to be as accurate and as fast as possible.\n\nRemember to tap the button <b>opposite</b> the monkey.", "");
                    playButton.GetComponentInChildren<Text>().text = "Start";
                    break;

                case DogsAndMonkeysEngine.Stage.MixedPractice:
                    DisplayText("Dogs And Monkeys", 
                        "Now you are going to practice Dogs And Monkeys together.\n\nRemember to tap the button on the <b>same</b> side for dogs and on the <b>opposite</b> side for monkeys.\n\nGive it a try!", 
                        "");
                    playButton.GetComponentInChildren<Text>().text = "Practice";
                    break;
                case DogsAndMonkeysEngine.Stage.Mixed:
                    DisplayText("Dogs And Monkeys", "Now you are going to play Dogs And Monkeys for real.\n\nTry to be as accurate and as fast as possible.", "");
                    playButton.GetComponentInChildren<Text>().text = "Start";
                    break;
                // Other stages, such as None or Done, only log an error; the panel and button are
                // still shown below.
                default:
                    Debug.LogError($"Stage unsupported: {stage}");
                    break;
            }

            gameObject.SetActive(true);
            playButton.gameObject.SetActive(true);

            // The stats block stays hidden on instruction screens.
            statsContainer.SetActive(false);
        }

        /// <summary>
        /// Takes accuracies as fractions and response times as raw numbers; for example, 0.875
        /// prints as "87.5%", and a response time of 412.6 prints as "413 ms".
        /// </summary>
        public void DisplayStats(double targetAccuracy, double nonTargetAccuracy, double targetRT, double nonTargetRT)
        {
            DisplayText("Congratulations!", "", "");

            targetAccuracy *= 100;
            nonTargetAccuracy *= 100;

            targetAccuracyText.text = string.Format("{0:F1}%", targetAccuracy);
            nonTargetAccuracyText.text = string.Format("{0:F1}%", nonTargetAccuracy);
            targetRTText.text = string.Format("{0:F0} ms", targetRT);
            nonTargetRTText.text = string.Format("{0:F0} ms", nonTargetRT);

            playButton.GetComponentInChildren<Text>().text = "Continue";

            gameObject.SetActive(true);
            playButton.gameObject.SetActive(true);

            statsContainer.SetActive(true);
        }

        public void DisplayEnd()
        {
            // Used when the stage info turns off the ending score; the stats block is hidden.
            DisplayText("Congratulations!", "You are finished with Dogs and Monkeys.", "");
            playButton.GetComponentInChildren<Text>().text = "Continue";
            gameObject.SetActive(true);
            playButton.gameObject.SetActive(true);
            statsContainer.SetActive(false);
        }

        /// <summary>
        /// The panel hides itself before Play so the trial display is not covered.
        /// </summary>
        protected void Play()
        {
            gameObject.SetActive(false);
            engine.Play();
        }

        /// <summary>
        /// Empty strings hide their text objects. The sample panel shows if either image is
        /// requested, and an image that is not requested is made fully transparent.
        /// </summary>
        private void DisplayText(string title, string above, string below, bool showDog = false, bool showMonkey = false)
        {
            statsTitleField.text = title;

            aboveText.text = above;
            aboveText.gameObject.SetActive(above != "");

            belowText.text = below;
            belowText.gameObject.SetActive(below != "");

            fakeGamePanel.SetActive(showDog || showMonkey);
            dogImage.color = showDog ? Color.white : Color.clear;
            monkeyImage.color = showMonkey ? Color.white : Color.clear;
        }
    }
}
