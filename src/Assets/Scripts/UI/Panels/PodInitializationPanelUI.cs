/*
 * Shows a waiting message while a pod initializes on a background task, then reports the outcome
 * and lets the user continue. StartPodInitialization stores the stage info and script context and
 * resets the UI. It then starts CheckInitialization through Task.Run. That task writes
 * initializationResult and sets state to ResultReady. Update polls state on the main thread, shows
 * the continue button and one of three messages, and moves on to AppliedResult. The continue
 * button aborts the battery when the stage requires a pod that PodManager has not initialized, and
 * advances the battery otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Threading.Tasks;
using System;
using Stimuli.Pod;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using RALNOFEN.Users;

namespace Pod
{
    public class PodInitializationPanelUI : ModePanel
    {
        #region Inspector

        [Header("Break UI Elements")]
        [SerializeField]
        private Text messageText;

        [SerializeField]
        private Button quitButton;

        [SerializeField]
        private Button continueButton;

        /// <summary>
        /// AwaitingResult lasts while the background check runs. ResultReady is set by that check
        /// for Update to pick up. AppliedResult follows once the message is shown. MAX is the idle
        /// value before a start and after focus is lost.
        /// </summary>
        private enum State
        {
            AwaitingResult,
            ResultReady,
            AppliedResult,
            MAX
        }

        #endregion

        private void Awake()
        {
            quitButton.onClick.AddListener(QuitButtonPressed);
            continueButton.onClick.AddListener(ContinueButtonPressed);

            // The quit button starts hidden, and nothing in this class makes it visible again.
            quitButton.gameObject.SetActive(false);
        }

        void Update()
        {
            switch (state)
            {
                // The background task only flips state, and the text and button are changed here
                // in Update. Moving straight to AppliedResult means the message is written once
                // per initialization.
                case State.ResultReady:
                {
                    continueButton.gameObject.SetActive(true);

                    // The three messages match what ContinueButtonPressed will do next: advance,
                    // abort because the stage requires a pod, or advance without one.
                    if (initializationResult)
                    {
                        messageText.text = "Initialization Successful";
                    }
                    else if (podInitInfo.RequirePod)
                    {
                        messageText.text = "Initialization Failed\n\nAborting Battery";
                    }
                    else
                    {
                        messageText.text = "Initialization Failed\n\nContinuing Without Pod";
                    }

                    state = State.AppliedResult;
                    break;
                }
                case State.AwaitingResult:
                case State.AppliedResult:
                case State.MAX:
                    break;
                default:
                    Debug.LogError($"Unexpected State: {state}");
                    break;
            }
        }

        /// <summary>
        /// This must be called before Update shows anything, because state starts at MAX. The
        /// result is reset to false and state to AwaitingResult before the task starts, so a result
        /// from an earlier run is never shown.
        /// </summary>
        public void StartPodInitialization(PodInitializationStageInfo podInitInfo, GlobalRuntimeContext scriptContext)
        {
            this.scriptContext = scriptContext;

            this.podInitInfo = podInitInfo;

            this.scriptContext = scriptContext;

            // The stage's parameters are initialized against the context here, before RequirePod
            // is read in Update and in ContinueButtonPressed.
            podInitInfo.InitializeParameters(this.scriptContext);

            continueButton.gameObject.SetActive(false);
            messageText.text = "Please Wait\n\nInitializing";
            initializationResult = false;
            state = State.AwaitingResult;

            Task.Run(CheckInitialization);
        }

        /// <summary>
        /// When no "PodPort" key is stored, the result stays false, so a missing port is reported
        /// as a failed initialization. Otherwise it awaits PodManager.Initialize with the stored
        /// port string.
        /// </summary>
        private async void CheckInitialization()
        {
            initializationResult = false;

            if (PlayerData.GlobalData.HasKey("PodPort"))
            {
                initializationResult = await PodManager.Initialize(PlayerData.GlobalData.GetString("PodPort", ""));
            }

            state = State.ResultReady;
        }

        private void ContinueButtonPressed()
        {
            // This checks PodManager.Initialized rather than the stored initializationResult.
            if (podInitInfo.RequirePod
                && !PodManager.Initialized)
            {
                BatteryManager.AbortBattery();
                return;
            }

            BatteryManager.AdvanceBatteryStage();
        }

        private void QuitButtonPressed()
        {
            // The battery is aborted only on a Yes answer. No closes the dialog with no other
            // effect.
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Confirm Quit", "Are you sure you want to quit this battery?", (response) =>
            {
                switch (response)
                {
                    case ModalDialog.Response.Yes:
                        BatteryManager.AbortBattery();
                        break;
                    case ModalDialog.Response.No:
                        break;
                    default:
                        Debug.LogError($"Unexpected ModalDialog.Response: {response}");
                        break;
                }
            });
        }

        #region FocusablePanel

        public override void FocusAcquired()
        {}

        /// <summary>
        /// Dropping the stage info and parking state at MAX keeps Update from acting until
        /// StartPodInitialization runs again.
        /// </summary>
        public override void FocusLost()
        {
            scriptContext = null;
            podInitInfo   = null;
            initializationResult = false;
            state = State.MAX;
        }

        #endregion

        #region Initialization

        GlobalRuntimeContext scriptContext;
        PodInitializationStageInfo podInitInfo;

        bool initializationResult;
        State state = State.MAX;

        #endregion
    }
}
