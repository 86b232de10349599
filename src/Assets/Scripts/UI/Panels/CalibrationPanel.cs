/*
 * Runs a two-step, per-ear calibration: the user plays a tone, reads the measured level, types it
 * in, and the value is stored as the left and then the right level. The "Begin/Next/Finish" button
 * drives a state machine that goes from None to Left to Right. After Right, both levels go to
 * FinishCalibration and the settings panel is told the run is over. Playback is tracked separately
 * in status. The clip player's end callback only sets Ending, and Update later clears it and
 * resets the button label. FocusAcquired must run before each run, because it resets the UI,
 * status, levels and state.
 */
using RALNOFEN.Audio;
using Stimuli;
using Stimuli.CustomCalibration;
using Stimuli.Transforms;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static RALNOFEN.Audio.Calibration;

public class CalibrationPanel : SubFrame
{
    [Header("Engine References")]
    [SerializeField]
    private RALNOFENClipPlayer clipPlayer;
    [SerializeField]
    private SettingsInnerPanel innerPanelManager;

    [Header("Calibration Panel UI")]
    [SerializeField]
    private Text calibrationChannelText;
    [SerializeField]
    private Dropdown stimDropdown;
    [SerializeField]
    private InputField measuredLevelInputField;
    [SerializeField]
    private Button playToneButton;
    [SerializeField]
    private Button nextToneButton;
    [SerializeField]
    private Text nextToneText;
    [SerializeField]
    private Button cancelCalibrationButton;

    private CalibrationStimulus calibrationStim;
    private SoundBase calibrationSound;
    /// <summary>
    /// Dropdown option indexes equal Tone integer values, so this field and stimDropdown.value can
    /// be compared and converted directly.
    /// </summary>
    private Tone currentCalibrationTone = Tone.Thousand;
    private AudioChannel currentCalibrationChannel;

    private PlaybackStatus status;
    private enum PlaybackStatus { None, Playing, Ending, MAX };

    // Calibration state machine
    private enum CalibrationState { None, Left, Right, MAX};
    /// <summary>
    /// Stays None until the first press of the next button; after that it is only changed through
    /// DisplayState.
    /// </summary>
    private CalibrationState state;

    // Initialize calibration level
    double levelLeft = 91;
    double levelRight = 91;

    private void Awake()
    {
        // Create calibration stim
        calibrationStim = new CalibrationStimulus
        {
            // Base stimulus
            ApplyToTargetInterval = true,
            TransformCollection = new TransformCollection
            {
                Transforms = new List<Stimuli.Transforms.TransformBase>()
            }
        };
        // The sound is built once and reused. PlayTone and OnStimChanged change calibrationStim's
        // fields before building each new stream from it.
        calibrationSound = calibrationStim.ConstructSound();

        // Events
        playToneButton.onClick.AddListener(PlayToneButtonPressed);
        nextToneButton.onClick.AddListener(NextToneButtonPressed);
        cancelCalibrationButton.onClick.AddListener(CancelCalibrationButtonPressed);

        // Tone Stim
        List<string> toneNames = new List<string>();
        // Lists the names of Tone values 0 through 5 in order, which keeps each option index equal
        // to its Tone integer.
        for (Tone tone = 0; (int)tone < 6; tone++)
        {
            toneNames.Add(GetToneName(tone));
        }

        stimDropdown.ClearOptions();
        stimDropdown.AddOptions(toneNames);
        // The value is set before the listener is attached, so OnStimChanged does not fire during
        // setup.
        stimDropdown.value = (int)currentCalibrationTone;
        stimDropdown.RefreshShownValue();
        stimDropdown.onValueChanged.AddListener(OnStimChanged);

        // Measured Level Input
        measuredLevelInputField.onEndEdit.AddListener(MeasuredLevelInputFinished);
    }

    public override void FocusAcquired()
    {
        // Initialize Calibration Panel State
        // Tone
        stimDropdown.value = (int)Tone.Thousand;
        stimDropdown.RefreshShownValue();
        // Playback
        status = PlaybackStatus.None;
        playToneButton.GetComponentInChildren<Text>().text = "Play";
        // Callback
        clipPlayer.playbackEndedNotifier += PlaybackEnded;
        // Measured Level
        measuredLevelInputField.text = "";
        // The input and play button stay locked until the first press ("Begin") moves the panel
        // into the Left state.
        measuredLevelInputField.interactable = false;
        playToneButton.interactable = false;
        // Next tone
        nextToneText.text = "Begin";
        nextToneButton.interactable = true;
        // Average measured levels
        levelLeft = 89;
        levelRight = 89;
        // State machine
        state = CalibrationState.None;
    }

    public override void FocusLost()
    {
        StopTone();
        clipPlayer.Clear();
    }

    // Update calibration state and UI elements
    private void DisplayState(CalibrationState state)
    {
        // Stores the new state, picks its channel and preloads the field with that channel's
        // stored level. Right after Begin, for example, the field shows the left level returned by
        // InitiateCalibration.
        this.state = state;
        switch (state)
        {
            case CalibrationState.Left:
                currentCalibrationChannel = AudioChannel.Left;
                measuredLevelInputField.text = levelLeft.ToString();
                nextToneText.text = "Next";
                break;
            case CalibrationState.Right:
                currentCalibrationChannel = AudioChannel.Right;
                measuredLevelInputField.text = levelRight.ToString();
                nextToneText.text = "Finish";
                break;
            default:
                Debug.LogError(string.Format("Unexpected CalibrationState: {0}", state));
                // Any other state is logged, and the method returns before the UI is unlocked or a
                // tone is played.
                return;
        }

        // UI
        playToneButton.interactable = true;
        measuredLevelInputField.interactable = true;
        nextToneButton.interactable = true;
        calibrationChannelText.text = currentCalibrationChannel.ToString();

        // Playback
        PlayTone();
    }

    // Event
    private void PlayToneButtonPressed()
    {
        // A single button toggles between stopping the current tone and starting a new one.
        if (status == PlaybackStatus.Playing)
        {
            StopTone();
        }
        else
        {
            PlayTone();
        }
    }

    private void StopTone()
    {
        clipPlayer.Stop(false);
        status = PlaybackStatus.None;
        playToneButton.GetComponentInChildren<Text>().text = "Play";
    }

    /// <summary>
    /// Channel, tone and RMS are written to the stimulus on every call, because the reused sound's
    /// stream is built from it right after.
    /// </summary>
    private void PlayTone()
    {
        // Setup calibration parameters
        calibrationStim.PresentationChannel = currentCalibrationChannel;
        calibrationStim.CalibrationSound = currentCalibrationTone;
        calibrationStim.StimulusRMS = 30.0 / 960.0;

        // Create sound
        clipPlayer.PlayStream(calibrationSound.BuildStream(true, 0));
        status = PlaybackStatus.Playing;
        playToneButton.GetComponentInChildren<Text>().text = "Stop";
    }

    private void Update()
    {
        switch (status)
        {
            // Ending is set only by PlaybackEnded. Here it becomes None and the label goes back to
            // "Play" on the next frame.
            case PlaybackStatus.Ending:
                // End tone
                status = PlaybackStatus.None;
                playToneButton.GetComponentInChildren<Text>().text = "Play";
                break;
            case PlaybackStatus.None:
            case PlaybackStatus.Playing:
                break;
            default:
                Debug.LogError(string.Format("Unexpected PlaybackStatus: {0}", status));
                break;
        }
    }

    // Event
    private void NextToneButtonPressed()
    {
        // On the first press ("Begin"), InitiateCalibration supplies both starting levels and the
        // panel moves to Left without reading the field.
        if (state == CalibrationState.None)
        {
            // Initialize calibration levels
            (levelLeft, levelRight) = InitiateCalibration();

            DisplayState(CalibrationState.Left);
            return;
        }

        // Stop tone
        StopTone();

        // Measured level readout
        double measuredLevel = double.Parse(measuredLevelInputField.text);

        // Example: if the field holds 92.5 in the Left state, levelLeft becomes 92.5 and the Right
        // state loads levelRight into the field. In Right, the same step stores levelRight and
        // finishes the run.
        if (state == CalibrationState.Left)
        {
            levelLeft = measuredLevel;

            DisplayState(CalibrationState.Right);
            return;
        }
        else if (state == CalibrationState.Right)
        {
            levelRight = measuredLevel;

            // FinishCalibration, from the statically imported Calibration class, receives both
            // levels before the settings panel is told the run is over.
            FinishCalibration(levelLeft, levelRight);
            innerPanelManager.CalibrationRunFinished();
        }
    }

    private void CancelCalibrationButtonPressed()
    {
        // Cancelling ends the run without calling FinishCalibration, so the levels entered are not
        // passed on.
        innerPanelManager.CalibrationRunFinished();
    }

    private void PlaybackEnded()
    {
        status = PlaybackStatus.Ending;
    }

    private void OnStimChanged(int value)
    {
        // Acts only when the index actually changes. While stopped, the new tone is just stored
        // and PlayTone uses it next time.
        if ((int)currentCalibrationTone != value)
        {
            currentCalibrationTone = (Tone)value;
            if (status == PlaybackStatus.Playing)
            {
                // Restarts playback with the new tone and keeps the channel and RMS from the last
                // PlayTone.
                clipPlayer.Stop(false);
                calibrationStim.CalibrationSound = currentCalibrationTone;
                clipPlayer.PlayStream(calibrationSound.BuildStream(true, 0));
                status = PlaybackStatus.Playing;
            }
        }
    }

    private void MeasuredLevelInputFinished(string input)
    {
        double value;
        // Next is enabled only when the text parses as a double; for example, "abc" or an empty
        // field disables it.
        nextToneButton.interactable = double.TryParse(input, out value);
    }
}
