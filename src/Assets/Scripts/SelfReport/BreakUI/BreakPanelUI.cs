/*
 * Runs a timed break screen. StartBreak sets the countdown, the flags and the button states, then
 * applies the configured texts. Update counts down while not paused and redraws the m:ss label
 * only when the whole-second value changes. At zero it either calls EndBreak, which advances the
 * battery stage, or turns the skip button into a Continue button. The quit and skip buttons pause
 * the countdown while a yes/no modal is open, and answering No resumes it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using RALNOFEN.Scripting;
using RALNOFEN.Parameters;
using Stimuli;
using RALNOFEN.UI.Dialogs;

public class BreakPanelUI : RALNOFEN.UI.Panels.ModePanel
{
    [Header("Break UI Elements")]
    [SerializeField] private Button quitButton;
    [SerializeField] private Button skipBreakButton;
    [SerializeField] private Text breakText;
    [SerializeField] private Text countDownText;

    private ConfigurationOptions configurationOptions;

    /// <summary>
    /// StartBreak compares its text against this value. The default text therefore never overwrites
    /// the label set from configuration.
    /// </summary>
    const string initialBreakText = "Take a break";
    /// <summary>
    /// When true, Update stops counting down. EndBreak, the Continue wait and both confirmation
    /// dialogs set it.
    /// </summary>
    bool paused = false;
    /// <summary>
    /// When true, the skip button acts as Continue and ends the break without asking for
    /// confirmation.
    /// </summary>
    bool waitingForContinue = false;
    float remainingSeconds;
    bool automaticallyEnd;

    RALNOFEN.Scripting.GlobalRuntimeContext scriptContext = null;


    private void Awake()
    {
        quitButton.onClick.AddListener(QuitButtonPressed);
        skipBreakButton.onClick.AddListener(SkipBreakButtonPressed);

        quitButton.gameObject.SetActive(false);
    }


    /// <summary>
    /// Holds the seconds value last shown in the label. A value of -1 means nothing is cached, so
    /// the next check always counts as a change.
    /// </summary>
    private int lastSeconds = -1;
    private void Update()
    {
        if (paused == false && remainingSeconds > 0)
        {
            remainingSeconds -= Time.deltaTime;

            // For example, 125.4 seconds remaining gives m = 2 and s = 5, which displays as
            // "2:05".
            int m = (int)Math.Floor(remainingSeconds / 60);
            int s = (int)Math.Floor(remainingSeconds - (m * 60));

            // The end-of-break check sits inside this change test. Once the time goes negative, m
            // becomes -1 and s becomes about 59, which differs from the cached 0 and so triggers
            // the end branch.
            if (s != lastSeconds)
            {
                if (remainingSeconds > 0)
                {
                    lastSeconds = s;
                    countDownText.text = String.Format("{0}:{1:D2}", m, s);
                }
                else
                {
                    //note: remainingSeconds <= 0
                    lastSeconds = -1;

                    if (automaticallyEnd == true)
                    {
                        EndBreak();
                    }
                    else
                    {
                        WaitForContinuePress();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Disables the skip button and halts the countdown before asking BatteryManager to move on.
    /// Both timeout and the skip/Continue button reach this.
    /// </summary>
    public void EndBreak()
    {
        skipBreakButton.interactable = false;
        paused = true;

        lastSeconds = -1;

        // Call the battery manager to close the panel.
        BatteryManager.AdvanceBatteryStage();
    }
    
    private void WaitForContinuePress()
    {
        paused = true;
        // Makes the button visible even when allowSkip was false, because it is now the only way
        // to leave the break.
        skipBreakButton.gameObject.SetActive(true);
        skipBreakButton.GetComponentInChildren<Text>().text = "Continue";
        waitingForContinue = true;
    }


    //Called by the BreakManager when this panel is about to be display.
    //(allows us to start the timing from zero)
    public void StartBreak(BreakStageInfo breakInfo, GlobalRuntimeContext scriptContext)
    {
        // Parameters are resolved against the script context before their values are read on the
        // next line.
        breakInfo.InitializeParameters(scriptContext);
        this.StartBreak(breakInfo.BreakText, breakInfo.BreakDuration, breakInfo.AutomaticallyEndBreak, breakInfo.AllowSkipBreak, scriptContext);
    }

    /// <summary>
    ///  Called by a script action
    /// </summary>
    /// <param name="breakText">The text to display during the break</param>
    /// <param name="breakDuration">The minimum duration of the break, in seconds</param>
    /// <param name="automaticallyEnd">False if the break must be manually ended by pressing the continue button</param>
    /// <param name="allowSkip">False if the break should not give the subject the opportunity to skip</param>
    /// <param name="scriptContext"></param>
    public void StartBreak(string breakText, int breakDuration, bool automaticallyEnd, bool allowSkip, GlobalRuntimeContext scriptContext)
    {
        this.scriptContext = scriptContext;

        // Durations under 2 seconds are raised to 2. For example, a duration of 0 shows "0:02".
        remainingSeconds = breakDuration;
        if (remainingSeconds < 2)
        {
            remainingSeconds = 2;
        }

        int m = (int)Math.Floor(remainingSeconds / 60);
        int s = (int)Math.Floor(remainingSeconds - (m * 60));

        countDownText.text = String.Format("{0}:{1:D2}", m, s);
        // Caching the displayed seconds keeps the first Update from redrawing the same value.
        lastSeconds = s;

        paused = false;
        waitingForContinue = false;
        this.automaticallyEnd = automaticallyEnd;

        skipBreakButton.gameObject.SetActive(allowSkip);
        // EndBreak leaves the button non-interactable, so a new break must re-enable it.
        skipBreakButton.interactable = true;

        // Configured texts are applied first, so an explicit non-default breakText set below
        // overrides them.
        ApplyConfiguration();

        if (breakText != initialBreakText)
        {
            this.breakText.text = breakText;
        }
    }

    private void QuitButtonPressed()
    {
        paused = true;

        ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Confirm Quit", "Are you sure you want to quit this battery?", (ModalDialog.Response response) => {
            switch (response)
            {
                case ModalDialog.Response.Yes:
                    BatteryManager.AbortBattery();
                    break;
                case ModalDialog.Response.No:
                    // If the countdown had already run out, resuming does nothing, because Update
                    // ignores a remainingSeconds at or below 0.
                    paused = false;
                    break;
                default:
                    Debug.LogError(String.Format("Unexpected ModalDialog.Response: {0}", response));
                    break;
            }
        });
    }

    private void SkipBreakButtonPressed()
    {
        if (waitingForContinue == true)
        {
            EndBreak();
        }
        else
        {
            paused = true;

            ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo, "Confirm Skip", "Are you sure you want to skip this break?", (ModalDialog.Response response) => {
                switch (response)
                {
                    case ModalDialog.Response.Yes:

                        EndBreak();

                        break;
                    case ModalDialog.Response.No:
                        paused = false;

                        break;
                    default:
                        Debug.LogError(String.Format("Unexpected ModalDialog.Response: {0}", response));
                        break;
                }
            });
        }
    }





    #region ModePanel Function Overrides


    public override void FocusAcquired()
    {

    }

    public override void FocusLost()
    {
        // Drops the reference passed to StartBreak once the panel loses focus.
        this.scriptContext = null;
    }



    /// <summary>
    /// Apply the latest configuration options.
    /// </summary>
    private void ApplyConfiguration()
    {
        // Reads the options from BatteryManager on every break start, so each break reflects the
        // current configuration.
        configurationOptions = BatteryManager.GetConfiguration<ConfigurationOptions>();

        skipBreakButton.GetComponent<LocalizedButton>().SetText(configurationOptions.SkipBreakText);
        quitButton.GetComponent<LocalizedButton>().SetText(configurationOptions.QuitButtonText);
        breakText.GetComponent<LocalizedText>().SetText(configurationOptions.BreakText);
    }


    /// <summary>
    /// The options used to configure a break stage.
    /// </summary>
    [PropertyChoiceTitle("Break Options","BreakOptions")]
    [StringFieldDisplay(nameof(SkipBreakText), "Skip Break Text", "Skip Break")]
    [StringFieldDisplay(nameof(BreakText), "Break Text", "Take a break")]
    [StringFieldDisplay(nameof(QuitButtonText), "Quit Button Text", "Quit")]
    public class ConfigurationOptions : CommonPropertyGroup, IBatteryStageConfiguration
    {
        [DisplayInputField(nameof(SkipBreakText))]
        public string SkipBreakText { get; set; }

        [DisplayInputField(nameof(BreakText))]
        public string BreakText { get; set; }

        [DisplayInputField(nameof(QuitButtonText))]
        public string QuitButtonText { get; set; }


        public string BatteryStageName => "Break";
    }
    #endregion
}
