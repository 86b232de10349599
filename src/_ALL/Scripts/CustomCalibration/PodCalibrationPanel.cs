/*
 * Drives a step-by-step calibration of a Pod-based headphone setup. The user connects the Pod over
 * a COM port and a sound level meter over the network, then each ear is measured in turn across
 * pure tones, narrowbands and one broadband noise. Button presses and async helpers only request a
 * step by writing newPhase. Update applies that request through HandleNewPhase at the start of
 * each frame, then watches the shared completed flag and the stageTimer deadline to move on or
 * fail. For each level, a measurement method plays a stimulus, reads the meter and rescales RMS
 * until the reading lands near the target SPL, then pushes the value into AudiometricCalibration.
 * One CancellationTokenSource per run is created on Begin and cancelled on error or focus loss,
 * and it stops pending meter reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Audiometry;
using RALNOFEN.Settings;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Users;
using Stimuli;
using Stimuli.CustomCalibration;
using Integrations.SLM;
using Stimuli.Pod;
using Stimuli.Transforms;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// A UI Panel for calibrating Pod-Based Audiometric setups
/// </summary>
public class PodCalibrationPanel : SubFrame
{
    [Header("Engine References")]
    [SerializeField] private PodAwareClipPlayer clipPlayer;
    /// <summary>
    /// Receives the cancel-button notification so the settings panel can end the calibration run.
    /// </summary>
    [SerializeField] private SettingsInnerPanel innerPanelManager;
    
    [Header("Calibration Panel UI")]
    [SerializeField] private Text calibrationChannelText;

    [SerializeField] private Text instructionsText;
    [SerializeField] private Button continueButton;
    [SerializeField] private Text continueButtonText;
    [SerializeField] private Button cancelCalibrationButton;
    /// <summary>
    /// Filled in FocusAcquired from PodManager.GetPorts, and its selected index is used directly
    /// into comPorts, so the options and that array must stay in step.
    /// </summary>
    [SerializeField] private Dropdown comPortDropdown;
    /// <summary>
    /// Holds two fixed options set in Awake; the text of the selected option is passed to the
    /// meter's Connect call.
    /// </summary>
    [SerializeField] private Dropdown slmChannelDropdown;
    [SerializeField] private InputField ipInputField;
    [SerializeField] private InputField userNameInputField;
    [SerializeField] private InputField passwordInputField;

    #region Calibration State Variables
    /// <summary>
    /// Steps of the calibration in run order. PrepareNextMeasurement relies on this order, since
    /// phase + 1 takes CalibrateLeft to SetUpRight and CalibrateRight to Verify. MAX is not a step
    /// but a sentinel.
    /// </summary>
    private enum Phase
    {
        Ready,
        ConnectPod,
        ConnectingPod,
        ConnectSLM,
        ConnectingSLM,
        SetUpLeft,
        CalibrateLeft,
        SetUpRight,
        CalibrateRight,
        Verify,
        DisplayError,
        MAX
    }

    /// <summary>
    /// Pending transition, where MAX means none. Buttons, Update and the async helpers write it,
    /// and HandleNewPhase applies it and then clears it back to MAX.
    /// </summary>
    private PodCalibrationPanel.Phase newPhase = PodCalibrationPanel.Phase.MAX;
    
    /// <summary>
    /// The stimulus objects are built once in Awake and reused. The measurement methods change
    /// frequency or band edges, RMS and channel before each playback, and BuildStream is called on
    /// the matching Sound for every playback.
    /// </summary>
    private PodCalibrationTone calibrationToneStim;
    private SoundBase calibrationToneSound;
    private PodCalibrationBand calibrationBandStim;
    private SoundBase calibrationBandSound;

    /// <summary>
    /// Created on the ConnectSLM step from the entered address and credentials; every noise-floor,
    /// ceiling and calibration reading goes through it.
    /// </summary>
    private SoundLevelMeter soundLevelMeter;
    /// <summary>
    /// Created when Begin is pressed, then cancelled, disposed and set to null on error or focus
    /// loss. The async methods treat a null or cancelled source as a reason to stop after an await.
    /// </summary>
    private CancellationTokenSource calibrationCancellationSource;
    /// <summary>
    /// Handshake between the async helpers and Update. Each helper clears it before its first await
    /// and sets it when done, and Update moves on only when it sees it true. It is still true from
    /// a successful SLM connection when CalibrateLeft begins, so the first measurement starts on
    /// the next frame.
    /// </summary>
    private bool completed = false;
    private Phase phase = Phase.Ready;
    /// <summary>
    /// Set on entering CalibrateLeft or CalibrateRight; every stimulus played and every value
    /// pushed uses this channel.
    /// </summary>
    private AudioChannel currentCalibrationChannel;
    /// <summary>
    /// Which stimulus family PrepareNextMeasurement is on. It is reset to Tones for each ear and
    /// then walked through Tones, Narrowbands and WideBand.
    /// </summary>
    private AudiometricCalibration.CalibrationSet calibrationSet = AudiometricCalibration.CalibrationSet.MAX;

    /// <summary>
    /// 26 tone frequencies in Hz, visited in order for each ear; frequencyIndex points into this
    /// array while calibrationSet is Tones.
    /// </summary>
    private static readonly double[] toneFrequencies = new[]
    {
        250d, 315d, 400d, 500d, 630d, 800d,
        1000d, 1260d, 1500d, 1580d, 2000d, 2520d,
        3000d, 3180d, 4000d, 5040d, 6000d, 6340d, 8000d,
        10000d, 10080d, 11200d, 12500d, 12700d, 14000d,
        16000d
    };
    /// <summary>
    /// 19 narrowband centre frequencies in Hz, indexed by frequencyIndex while calibrationSet is
    /// Narrowbands.
    /// </summary>
    private static readonly double[] bandFrequencies = new[]
    {
        250d, 315d, 400d, 500d, 630d, 800d,
        1000d, 1260d, 1580d, 2000d, 2520d,
        3180d, 4000d, 5040d, 6340d, 8000d, 10080d,
        12700d, 16000d
    };

    private int frequencyIndex = 0;

    /// <summary>
    /// Deadline in Time.time seconds for the current connect or measurement step. Update reports an
    /// error once Time.time passes it without completed being set.
    /// </summary>
    private double stageTimer = 0;
    private string[] comPorts;
    
    /// <summary>
    /// Current level in dB HL. PrepareNextMeasurement lowers it before each measurement, so seeding
    /// it with 115 makes the first measured level 110.
    /// </summary>
    private double stimulusLevel = 91d;
    /// <summary>
    /// NaN means not yet measured for the current frequency. Both are reset whenever the frequency,
    /// the set or the ear changes, so each frequency gets one silent noise-floor reading and one
    /// fixed-RMS ceiling reading.
    /// </summary>
    private double noiseFloorSPL = double.NaN;
    private double presentationCeilingSPL = double.NaN;
    private string errorText = "";

    /// <summary>
    /// Levels sweep down from LEVEL_UPPER_BOUND in steps of LEVEL_STRIDE while they stay at or
    /// above LEVEL_LOWER_BOUND: 110, 105 and so on down to 5, which is 22 levels per frequency.
    /// </summary>
    private const double LEVEL_LOWER_BOUND = 1;
    private const double LEVEL_UPPER_BOUND = 110;
    private const double LEVEL_STRIDE = 5;

    /// <summary>
    /// Each timeout is added to Time.time to form stageTimer for its kind of step.
    /// </summary>
    private const double CONNECT_POD_TIMEOUT = 30; // seconds
    private const double CONNECT_SLM_TIMEOUT = 60; // seconds
    private const double MEASURE_SLM_TIMEOUT = 240; // seconds
    /// <summary>
    /// Length in seconds of each meter reading. The measurement methods also subtract it from the
    /// target SPL in their noise-floor check and use it in the fixed ceiling RMS.
    /// </summary>
    private const double MEASURE_SLM_TIME = 5; // seconds
    #endregion

    /// <summary>
    /// Builds both calibration stimuli, each with an empty transform list, and their Sounds once.
    /// Then it wires the two buttons and fills the SLM channel dropdown with two fixed options,
    /// selecting the first.
    /// </summary>
    private void Awake()
    {
        calibrationToneStim = new PodCalibrationTone
        {
            ApplyToTargetInterval = true,
            TransformCollection = new TransformCollection
            {
                Transforms = new List<TransformBase>()
            }
        };
        calibrationToneSound = calibrationToneStim.ConstructSound();

        calibrationBandStim = new PodCalibrationBand
        {
            ApplyToTargetInterval = true,
            TransformCollection = new TransformCollection
            {
                Transforms = new List<TransformBase>()
            }
        };
        calibrationBandSound = calibrationBandStim.ConstructSound();
        
        cancelCalibrationButton.onClick.AddListener(CancelCalibrationButtonPressed);
        continueButton.onClick.AddListener(ContinueButtonPressed);

        slmChannelDropdown.ClearOptions();
        slmChannelDropdown.options.Add(new Dropdown.OptionData("Channel1"));
        slmChannelDropdown.options.Add(new Dropdown.OptionData("Channel2"));
        slmChannelDropdown.value = 0;
        slmChannelDropdown.RefreshShownValue();
    }

    /// <summary>
    /// Resets to Ready and rebuilds the COM port list each time the panel is shown. The saved
    /// PodPort is preselected when it is still present; otherwise index 0 is chosen, which is also
    /// the value when no port exists.
    /// </summary>
    public override void FocusAcquired()
    {
        continueButtonText.text = "Begin";
        continueButton.interactable = true;
        phase = newPhase = Phase.Ready;
        errorText = "";

        comPorts = PodManager.GetPorts();
        comPortDropdown.options.Clear();
        int selection = 0;
        string savedString = null;
        if (PlayerData.GlobalData.HasKey("PodPort"))
        {
            savedString = PlayerData.GlobalData.GetString("PodPort", "");
        }
        for (int i = 0; i < comPorts.Length; ++i)
        {
            string comPort = comPorts[i];
            comPortDropdown.options.Add(new Dropdown.OptionData(comPort));
            if (savedString != null && comPort == savedString)
            {
                selection = i;
            }
        }
        comPortDropdown.value = selection;
        comPortDropdown.RefreshShownValue();
        
        // Every input group stays hidden until HandleNewPhase reveals it for the step that needs
        // it.
        comPortDropdown.transform.parent.gameObject.SetActive(false);
        slmChannelDropdown.transform.parent.gameObject.SetActive(false);
        ipInputField.transform.parent.gameObject.SetActive(false);
        userNameInputField.transform.parent.gameObject.SetActive(false);
        passwordInputField.transform.parent.gameObject.SetActive(false);
        calibrationChannelText.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Stops playback and cancels pending meter reads. Setting the source to null lets the async
    /// measurement methods see, after their awaits, that the run has ended.
    /// </summary>
    public override void FocusLost()
    {
        StopTone();
        clipPlayer.Clear();
        calibrationCancellationSource?.Cancel();
        calibrationCancellationSource?.Dispose();
        calibrationCancellationSource = null;
    }

    private void StopTone()
    {
        clipPlayer.Stop();
    }

    /// <summary>
    /// Applies any pending transition first, so the switch below sees the current phase. Only the
    /// connecting and calibrating phases poll here; the others wait for a button press.
    /// </summary>
    private void Update()
    {
        HandleNewPhase();
        
        switch (phase)
        {
            case Phase.ConnectingPod:
                // ConnectPod sets completed from PodManager.Initialize. A failed connect requests
                // DisplayError itself, so this branch only handles success and timeout.
                if (completed)
                {
                    newPhase = Phase.ConnectSLM;
                }
                else if (Time.time > stageTimer)
                {
                    errorText = $"Failed to connect to Pod within {CONNECT_POD_TIMEOUT} seconds";
                    newPhase = Phase.DisplayError;
                }
                break;
            case Phase.ConnectingSLM:
                if (completed)
                {
                    newPhase = Phase.SetUpLeft;
                }
                else if (Time.time > stageTimer)
                {
                    errorText = $"Failed to connect to SLM within {CONNECT_SLM_TIMEOUT} seconds";
                    newPhase = Phase.DisplayError;
                }
                break;
            case Phase.CalibrateLeft:
            case Phase.CalibrateRight:
                if (completed)
                {
                    // Each measurement method sets completed to false before its first await, so
                    // this fires once per finished measurement and starts the next one.
                    PrepareNextMeasurement();
                }
                else if (Time.time > stageTimer)
                {
                    errorText = "Failed to receive SLM response within 10 seconds";
                    newPhase = Phase.DisplayError;
                    // Halts any stimulus still playing when the meter has not answered before the
                    // deadline.
                    StopTone();
                }
                break;
            case Phase.Ready:
            case Phase.ConnectPod:
            case Phase.ConnectSLM:
            case Phase.SetUpLeft:
            case Phase.SetUpRight:
            case Phase.Verify:
            case Phase.DisplayError:
                break;
            // MAX is only the pending-transition sentinel and is never set as the current phase by
            // HandleNewPhase.
            case Phase.MAX:
            default:
                Debug.LogError($"Unexpected Calibration Phase: {phase}");
                break;
        }
    }

    /// <summary>
    /// Leaves the run by notifying the settings panel; no calibration state is reset in this
    /// method.
    /// </summary>
    private void CancelCalibrationButtonPressed()
    {
        innerPanelManager.CalibrationRunFinished();
    }

    /// <summary>
    /// Acts on the phase the user is confirming. The button is disabled first so a second click
    /// cannot start the same step twice. HandleNewPhase re-enables it for steps that wait on the
    /// user, and the validation failures below re-enable it directly.
    /// </summary>
    private void ContinueButtonPressed()
    {
        continueButton.interactable = false;
        switch (phase)
        {
            case Phase.Ready:
                newPhase = Phase.ConnectPod;
                // Every later connect call and meter read in this run takes its token from this
                // source.
                calibrationCancellationSource = new CancellationTokenSource();
                break;
            case Phase.ConnectPod:
                newPhase = Phase.ConnectingPod;
                // The deadline is set before the async call starts, so Update never compares
                // against a value left from an earlier step.
                stageTimer = Time.time + CONNECT_POD_TIMEOUT;
                ConnectPod();
                break;
            case Phase.ConnectSLM:
                string ipAddress = ipInputField.text.Trim();
                string userName = userNameInputField.text.Trim();
                string password = passwordInputField.text.Trim();
                
                // Returning here leaves the phase at ConnectSLM, so the user can correct the
                // fields and press Continue again.
                if (!VerifyIPAddress(ipAddress))
                {
                    ModalDialog.ShowSimpleModal(ModalDialog.Mode.Error, "IP Parsing Error",
                        "IP Address Not Valid.\nEnter SLM IP Address.");
                    continueButton.interactable = true;
                    return;
                }

                if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
                {
                    ModalDialog.ShowSimpleModal(ModalDialog.Mode.Error, "Credentials Not Provided",
                        "Sound Level Meter requires the web UserName and Password be provided.\n" +
                        "These are set in the device preferences.");
                    continueButton.interactable = true;
                    return;
                }

                // A new meter object is built for each attempt from the trimmed inputs and the
                // SLMLogging setting.
                soundLevelMeter = new SoundLevelMeter(ipAddress, userName, password, 
                    BaseSettingsMenu.GetSettingBool("SLMLogging"));
                newPhase = Phase.ConnectingSLM;
                stageTimer = Time.time + CONNECT_SLM_TIMEOUT;
                ConnectSLM();
                break;
            case Phase.SetUpLeft:
                // Starts a new calibration before any value is pushed, using the RETSPL set named
                // DD450. The right ear continues the same calibration, so SetUpRight does not call
                // this.
                AudiometricCalibration.InitiateCalibration(RETSPLManager.GetRETSPL("DD450"));
                newPhase = Phase.CalibrateLeft;
                break;
            case Phase.SetUpRight:
                newPhase = Phase.CalibrateRight;
                break;
            case Phase.Verify:
                // Commits all pushed values once both ears are done, then returns to Ready.
                AudiometricCalibration.PushCalibrationResults();
                newPhase = Phase.Ready;
                calibrationChannelText.transform.parent.gameObject.SetActive(false);
                break;
            case Phase.DisplayError:
                newPhase = Phase.Ready;
                break;
            case Phase.MAX:
            default:
                Debug.LogError($"Unexpected Calibration Phase: {phase}");
                break;
        }
    }

    /// <summary>
    /// Opens the Pod on the selected COM port. On success it marks the Pod in use and saves the
    /// port under PodPort, so FocusAcquired preselects it next time. A failed open, or a run
    /// cancelled during the await, switches to DisplayError.
    /// </summary>
    private async void ConnectPod()
    {
        completed = false;
        // With no ports, value 0 is not below Length 0, so this reports that no port is selected.
        if (comPortDropdown.value < comPorts.Length)
        {
            string comPort = comPorts[comPortDropdown.value];
            completed = await PodManager.Initialize(comPort);
            if (!completed || calibrationCancellationSource.IsCancellationRequested)
            {
                errorText = "Failed to connect to Pod";
                newPhase = Phase.DisplayError;
            }
            else
            {
                PodManager.PodInUse = true;
                PlayerData.GlobalData.SetString("PodPort", comPort);
            }
        }
        else
        {
            errorText = "No ComPort selected for Pod";
            newPhase = Phase.DisplayError;
        }
    }

    /// <summary>
    /// Connects the meter using the selected channel text and the run's token. completed carries
    /// success to Update, which then moves on to SetUpLeft.
    /// </summary>
    private async void ConnectSLM()
    {
        completed = false;
        completed = await soundLevelMeter.Connect(slmChannelDropdown.options[slmChannelDropdown.value].text,
            calibrationCancellationSource.Token);
        if (!completed || calibrationCancellationSource.IsCancellationRequested)
        {
            errorText = "Failed to connect to SLM";
            newPhase = Phase.DisplayError;
        }
    }

    /// <summary>
    /// Advances the sweep by one step and starts the matching measurement. Within a set, the level
    /// drops by 5 dB; once it would fall below 1, it wraps to 110, the next frequency starts and
    /// its cached floor and ceiling are cleared. For example, at 1000 Hz and level 5 the next call
    /// gives 0, so it becomes 1260 Hz at 110. Past the last frequency, the set changes with level
    /// 115 and index 0, and goto lets the next case apply its own 5 dB drop, so it also begins at
    /// 110.
    /// </summary>
    private void PrepareNextMeasurement()
    {
        switch (calibrationSet)
        {
            case AudiometricCalibration.CalibrationSet.Tones:
                stimulusLevel -= LEVEL_STRIDE;
                if (stimulusLevel < LEVEL_LOWER_BOUND)
                {
                    stimulusLevel = LEVEL_UPPER_BOUND;
                    ++frequencyIndex;
                    noiseFloorSPL = double.NaN;
                    presentationCeilingSPL = double.NaN;
                    
                    if (frequencyIndex >= toneFrequencies.Length)
                    {
                        // Bump into next calibration set
                        stimulusLevel = 115;
                        frequencyIndex = 0;
                        
                        calibrationSet = AudiometricCalibration.CalibrationSet.Narrowbands;
                        goto case AudiometricCalibration.CalibrationSet.Narrowbands;
                    }
                }
                MeasureToneLevel(toneFrequencies[frequencyIndex], stimulusLevel);
                break;
            case AudiometricCalibration.CalibrationSet.Narrowbands:
                stimulusLevel -= LEVEL_STRIDE;
                if (stimulusLevel < LEVEL_LOWER_BOUND)
                {
                    stimulusLevel = LEVEL_UPPER_BOUND;
                    ++frequencyIndex;
                    noiseFloorSPL = double.NaN;
                    presentationCeilingSPL = double.NaN;
                    
                    if (frequencyIndex >= bandFrequencies.Length)
                    {
                        // Bump into next calibration set
                        stimulusLevel = 115;
                        frequencyIndex = 0;
                        
                        calibrationSet = AudiometricCalibration.CalibrationSet.WideBand;
                        goto case AudiometricCalibration.CalibrationSet.WideBand;
                    }
                }
                MeasureNarrowbandLevel(bandFrequencies[frequencyIndex], stimulusLevel);
                break;
            case AudiometricCalibration.CalibrationSet.WideBand:
                stimulusLevel -= LEVEL_STRIDE;
                if (stimulusLevel < LEVEL_LOWER_BOUND)
                {
                    // last measurement done.
                    // Bump to the next phase
                    stimulusLevel = LEVEL_UPPER_BOUND;
                    // phase + 1 depends on the enum order. completed stays true here, but the
                    // phase change on the next frame keeps Update from calling back into this
                    // method.
                    newPhase = phase + 1;
                }
                else
                {
                    MeasureBroadbandLevel(stimulusLevel);
                }
                break;
            default:
                Debug.LogError($"Unexpected Stimulus Phase: {phase}");
                errorText = $"Unexpected Stimulus Phase: {phase}";
                newPhase = Phase.DisplayError;
                break;
        }
    }

    /// <summary>
    /// Finds the RMS that gives the target SPL for one tone at one level, then stores it. It reads
    /// a silent noise floor and a fixed-RMS ceiling once per frequency and skips levels outside
    /// them. Otherwise it alternates playback and meter readings, starting from the estimate. Skips
    /// and successes set completed, and failed reads request DisplayError.
    /// </summary>
    private async void MeasureToneLevel(double frequency, double levelHL)
    {
        instructionsText.text = $"Measuring {frequency}Hz, {levelHL} dB";
        completed = false;
        stageTimer = Time.time + MEASURE_SLM_TIMEOUT;
        // The Pod's filter is set for this frequency before any reading is taken.
        await PodManager.PrepareToneFilter(frequency);
        
        if (double.IsNaN(noiseFloorSPL))
        {
            // Read with nothing playing, so the result is the background level at this frequency.
            noiseFloorSPL = await soundLevelMeter.GetToneLevel(frequency, MEASURE_SLM_TIME, 
                calibrationCancellationSource.Token);
            // A null source means the run ended during the read, so the method leaves without
            // setting completed or requesting a phase.
            if (calibrationCancellationSource == null)
            {
                return;
            }
        }
                
        if (double.IsNaN(presentationCeilingSPL))
        {
            calibrationToneStim.Frequency = frequency;
            // Ceiling probe at a fixed RMS of the square root of 5 over 2, about 1.118. Targets
            // above this reading are skipped for the whole frequency.
            calibrationToneStim.TargetRMS = Math.Sqrt(MEASURE_SLM_TIME) / 2;
            calibrationToneStim.PresentationChannel = currentCalibrationChannel;
            await clipPlayer.PlayStreamAsync(calibrationToneSound.BuildStream());

            presentationCeilingSPL = await soundLevelMeter.GetToneLevel(frequency, MEASURE_SLM_TIME,
                calibrationCancellationSource.Token);

            StopTone();

            // A null source counts as cancelled through ?? true, so focus loss or an earlier error
            // both end the method here.
            if (calibrationCancellationSource?.IsCancellationRequested ?? true)
            {
                errorText = "Failed to receive measurement from SLM";
                newPhase = Phase.DisplayError;
                return;
            }
        }
        
        // Target in dB SPL for this level, which every meter reading below is compared against.
        double targetLevelSPL = AudiometricCalibration.GetLevelSPL(frequency, levelHL);
        // Skips when the target minus 5 is at or below the noise floor, or when it is above the
        // ceiling. With a floor of 30 and a ceiling of 100, only targets above 35 and up to 100
        // are calibrated. Skips still set completed, so the sweep moves on.
        if (targetLevelSPL - MEASURE_SLM_TIME <= noiseFloorSPL ||
            targetLevelSPL > presentationCeilingSPL)
        {
            Debug.Log($"Skipping {currentCalibrationChannel} Tone {frequency}Hz, {levelHL} db HL: Out Of Range " +
                      $"({noiseFloorSPL}, {presentationCeilingSPL})");
            completed = true;
            return;
        }
        
        Debug.Log($"Calibrating {currentCalibrationChannel} Tone {frequency}Hz, {levelHL} db HL. " +
                  $"({targetLevelSPL} db SPL)");
        // Starting guess for the RMS; each pass of the loop refines it.
        double estimateRMS = AudiometricCalibration.EstimateRMS(AudiometricCalibration.CalibrationSet.Tones,
            currentCalibrationChannel, frequency, levelHL);
        // Tolerance is a ratio on the dB value: 1% below 8000 Hz and 2% from 8000 Hz up. A target
        // of 80 accepts 79.21 to 80.8, or 78.43 to 81.6 with the wider ratio.
        double range = frequency < 8000 ? 1.01d : 1.02d;
        while (true)
        {
            // An RMS above 3 is treated as beyond the output, so this level is dropped without
            // storing a value.
            if (estimateRMS > 3)
            {
                completed = true;
                Debug.LogWarning($"Skipping calibration of {frequency}Hz, {levelHL}db HL because it exceeds output");
                return;
            }

            // The deadline is renewed for each playback, so the timeout bounds one reading rather
            // than the whole search.
            stageTimer = Time.time + MEASURE_SLM_TIMEOUT;
            calibrationToneStim.Frequency = frequency;
            calibrationToneStim.TargetRMS = estimateRMS;
            calibrationToneStim.PresentationChannel = currentCalibrationChannel;
            await clipPlayer.PlayStreamAsync(calibrationToneSound.BuildStream());
            
            double measuredLevel = await soundLevelMeter.GetToneLevel(
                frequency, MEASURE_SLM_TIME, calibrationCancellationSource.Token);

            StopTone();

            if (calibrationCancellationSource?.IsCancellationRequested ?? true)
            {
                errorText = "Failed to receive measurement from SLM";
                newPhase = Phase.DisplayError;
                return;
            }

            // Check to see if the current value is within range of the target
            if (measuredLevel >= targetLevelSPL / range && measuredLevel <= targetLevelSPL * range)
            {
                break;
            }

            // Converts the dB gap to an amplitude ratio. A target of 80 and a reading of 74
            // multiply the RMS by 10^(6/20), about 1.995.
            estimateRMS *= Math.Pow(10, (targetLevelSPL - measuredLevel) / 20);
        }
        
        // A NaN estimate is not pushed, but completed is still set so the sweep continues.
        if (!double.IsNaN(estimateRMS))
        {
            Debug.Log($"{frequency}Hz, {levelHL}db HL -> RMS = {estimateRMS}");
            AudiometricCalibration.PushCalibrationValue(levelHL, AudiometricCalibration.CalibrationSet.Tones, 
                frequency, currentCalibrationChannel, estimateRMS);
        }
        completed = true;
    }
    
    /// <summary>
    /// Same search as MeasureToneLevel, but it plays a band of noise around the centre frequency,
    /// takes meter readings over that band and stores results under Narrowbands.
    /// </summary>
    private async void MeasureNarrowbandLevel(double frequency, double levelHL)
    {
        instructionsText.text = $"Measuring Narrowband {frequency}Hz, {levelHL} dB";
        completed = false;
        stageTimer = Time.time + MEASURE_SLM_TIMEOUT;
        // Band edges are the centre divided and multiplied by 2^(1/6) below 8000 Hz, or by
        // 2^(1/12) from 8000 Hz up. For example, 1000 Hz gives about 891 to 1122 Hz, and 8000 Hz
        // about 7551 to 8476 Hz.
        double ratio = frequency < 8000 ? Math.Pow(2, 1d / 6) : Math.Pow(2, 1d / 12); 
        double lowerFrequency = frequency / ratio;
        double upperFrequency = frequency * ratio;
        
        // The Pod's filter is set for this band before any reading is taken.
        await PodManager.PrepareNarrowbandFilter(frequency);
        
        if (double.IsNaN(noiseFloorSPL))
        {
            // Silent reading over the same band edges that the stimulus will use.
            noiseFloorSPL = await soundLevelMeter.GetNarrowBandLevel(lowerFrequency, upperFrequency, MEASURE_SLM_TIME,
                calibrationCancellationSource.Token);
            if (calibrationCancellationSource == null)
            {
                return;
            }
        }

        if (double.IsNaN(presentationCeilingSPL))
        {
            calibrationBandStim.LowerFrequency = lowerFrequency;
            calibrationBandStim.UpperFrequency = upperFrequency;
            // Ceiling probe at the same fixed RMS as the tone method, played as noise between the
            // band edges.
            calibrationBandStim.TargetRMS = Math.Sqrt(MEASURE_SLM_TIME) / 2;
            calibrationBandStim.PresentationChannel = currentCalibrationChannel;
            await clipPlayer.PlayStreamAsync(calibrationBandSound.BuildStream());

            presentationCeilingSPL = await soundLevelMeter.GetNarrowBandLevel(lowerFrequency, upperFrequency,
                MEASURE_SLM_TIME, calibrationCancellationSource.Token);

            StopTone();

            if (calibrationCancellationSource?.IsCancellationRequested ?? true)
            {
                errorText = "Failed to receive measurement from SLM";
                newPhase = Phase.DisplayError;
                return;
            }
        }
        
        // The centre frequency keys both the target SPL and the stored value.
        double targetLevelSPL = AudiometricCalibration.GetLevelSPL(frequency, levelHL);
        if (targetLevelSPL - MEASURE_SLM_TIME <= noiseFloorSPL ||
            targetLevelSPL > presentationCeilingSPL)
        {
            Debug.Log($"Skipping {currentCalibrationChannel} Narrowband {frequency}Hz, {levelHL} db HL: Out Of Range " +
                      $"({noiseFloorSPL}, {presentationCeilingSPL})");
            completed = true;
            return;
        }
        
        Debug.Log($"Calibrating {frequency}Hz, {levelHL} db HL. " +
                  $"({targetLevelSPL} db SPL)");
        double estimateRMS = AudiometricCalibration.EstimateRMS(AudiometricCalibration.CalibrationSet.Narrowbands,
            currentCalibrationChannel, frequency, levelHL);
        // Same 1% or 2% tolerance split at 8000 Hz as the tone method.
        double range = frequency < 8000 ? 1.01d : 1.02d;
        while (true)
        {
            if (estimateRMS > 3)
            {
                completed = true;
                Debug.LogWarning($"Skipping calibration of {frequency}Hz, {levelHL}db HL because it exceeds output");
                return;
            }

            stageTimer = Time.time + MEASURE_SLM_TIMEOUT;
            calibrationBandStim.LowerFrequency = lowerFrequency;
            calibrationBandStim.UpperFrequency = upperFrequency;
            calibrationBandStim.TargetRMS = estimateRMS;
            calibrationBandStim.PresentationChannel = currentCalibrationChannel;
            await clipPlayer.PlayStreamAsync(calibrationBandSound.BuildStream());
            
            double measuredLevel = await soundLevelMeter.GetNarrowBandLevel(
                lowerFrequency, upperFrequency, MEASURE_SLM_TIME, 
                calibrationCancellationSource.Token);

            StopTone();

            if (calibrationCancellationSource?.IsCancellationRequested ?? true)
            {
                errorText = "Failed to receive measurement from SLM";
                newPhase = Phase.DisplayError;
                return;
            }

            // Check to see if the current value is within range of the target
            if (measuredLevel >= targetLevelSPL / range && measuredLevel <= targetLevelSPL * range)
            {
                break;
            }

            // Same dB-to-amplitude rescaling as the tone search.
            estimateRMS *= Math.Pow(10, (targetLevelSPL - measuredLevel) / 20);
        }
        
        if (!double.IsNaN(estimateRMS))
        {
            AudiometricCalibration.PushCalibrationValue(levelHL, AudiometricCalibration.CalibrationSet.Narrowbands, 
                frequency, currentCalibrationChannel, estimateRMS);
        }
        completed = true;
    }
    
    /// <summary>
    /// Same search for one fixed noise band from 2000 to 14000 Hz, with the meter reading its
    /// broadband level. The target lookup and the stored value both use 2000 Hz as their frequency
    /// key.
    /// </summary>
    private async void MeasureBroadbandLevel(double levelHL)
    {
        instructionsText.text = $"Measuring Broadband {levelHL} dB";
        completed = false;
        stageTimer = Time.time + MEASURE_SLM_TIMEOUT;
        await PodManager.PrepareBroadbandFilter();
        
        if (double.IsNaN(noiseFloorSPL))
        {
            noiseFloorSPL = await soundLevelMeter.GetBroadBandLevel(MEASURE_SLM_TIME,
                calibrationCancellationSource.Token);
            if (calibrationCancellationSource == null)
            {
                return;
            }
        }
                
        if (double.IsNaN(presentationCeilingSPL))
        {
            // The band edges are fixed, so the ceiling is measured once per ear, because nothing
            // advances the frequency in this set.
            calibrationBandStim.LowerFrequency = 2000;
            calibrationBandStim.UpperFrequency = 14000;
            calibrationBandStim.TargetRMS = Math.Sqrt(MEASURE_SLM_TIME) / 2;
            calibrationBandStim.PresentationChannel = currentCalibrationChannel;
            await clipPlayer.PlayStreamAsync(calibrationBandSound.BuildStream());

            presentationCeilingSPL = await soundLevelMeter.GetBroadBandLevel(MEASURE_SLM_TIME,
                calibrationCancellationSource.Token);

            StopTone();

            if (calibrationCancellationSource?.IsCancellationRequested ?? true)
            {
                errorText = "Failed to receive measurement from SLM";
                newPhase = Phase.DisplayError;
                return;
            }
        }
        
        double targetLevelSPL = AudiometricCalibration.GetLevelSPL(2000, levelHL);
        if (targetLevelSPL - MEASURE_SLM_TIME <= noiseFloorSPL ||
            targetLevelSPL > presentationCeilingSPL)
        {
            Debug.Log($"Skipping {currentCalibrationChannel} Broadband, {levelHL} db HL: Out Of Range " +
                      $"({noiseFloorSPL}, {presentationCeilingSPL})");
            completed = true;
            return;
        }

        double estimateRMS = AudiometricCalibration.EstimateRMS(AudiometricCalibration.CalibrationSet.WideBand,
            currentCalibrationChannel, 2000, levelHL);
        // A single 1% tolerance, matching tones below 8000 Hz.
        double range = 1.01d;
        while (true)
        {
            if (estimateRMS > 3)
            {
                completed = true;
                Debug.LogWarning($"Skipping calibration of broadband, {levelHL}db HL because it exceeds output");
                return;
            }

            stageTimer = Time.time + MEASURE_SLM_TIMEOUT;
            calibrationBandStim.LowerFrequency = 2000;
            calibrationBandStim.UpperFrequency = 14000;
            calibrationBandStim.TargetRMS = estimateRMS;
            calibrationBandStim.PresentationChannel = currentCalibrationChannel;
            await clipPlayer.PlayStreamAsync(calibrationBandSound.BuildStream());
            
            double measuredLevel = await soundLevelMeter.GetBroadBandLevel(
                MEASURE_SLM_TIME, 
                calibrationCancellationSource.Token);

            StopTone();

            if (calibrationCancellationSource?.IsCancellationRequested ?? true)
            {
                errorText = "Failed to receive measurement from SLM";
                newPhase = Phase.DisplayError;
                return;
            }

            // Check to see if the current value is within range of the target
            if (measuredLevel >= targetLevelSPL / range && measuredLevel <= targetLevelSPL * range)
            {
                break;
            }

            estimateRMS *= Math.Pow(10, (targetLevelSPL - measuredLevel) / 20);
        }

        if (!double.IsNaN(estimateRMS))
        {
            AudiometricCalibration.PushCalibrationValue(levelHL, AudiometricCalibration.CalibrationSet.WideBand, 
                2000, currentCalibrationChannel, estimateRMS);
        }
        completed = true;
    }

    /// <summary>
    /// Applies a pending transition. It updates the instructions, the button and the visible inputs
    /// for the step being entered, then makes that step current and clears newPhase to MAX. Running
    /// this at the top of Update keeps UI changes in one place even when async methods request
    /// them.
    /// </summary>
    private void HandleNewPhase()
    {
        if (newPhase == Phase.MAX)
        {
            return;
        }
        
        switch (newPhase)
        {
            case Phase.Ready:
                instructionsText.text = "Press \"Begin\" to initiate calibration";
                continueButton.interactable = true;
                continueButtonText.text = "Begin";
                break;
            case Phase.ConnectPod:
                instructionsText.text = "Connect Pod";
                continueButton.interactable = true;
                continueButtonText.text = "Continue";
                // The port picker is shown only while the user chooses, and ConnectingPod hides it
                // again.
                comPortDropdown.transform.parent.gameObject.SetActive(true);
                break;
            case Phase.ConnectSLM:
                slmChannelDropdown.transform.parent.gameObject.SetActive(true);
                ipInputField.transform.parent.gameObject.SetActive(true);
                userNameInputField.transform.parent.gameObject.SetActive(true);
                passwordInputField.transform.parent.gameObject.SetActive(true);
                instructionsText.text = "Connect SLM and enter IP Address";
                continueButton.interactable = true;
                continueButtonText.text = "Continue";
                break;
            case Phase.ConnectingPod:
                instructionsText.text = "Connecting to Pod";
                comPortDropdown.transform.parent.gameObject.SetActive(false);
                break;
            case Phase.ConnectingSLM:
                instructionsText.text = "Connecting to SLM";
                slmChannelDropdown.transform.parent.gameObject.SetActive(false);
                ipInputField.transform.parent.gameObject.SetActive(false);
                userNameInputField.transform.parent.gameObject.SetActive(false);
                passwordInputField.transform.parent.gameObject.SetActive(false);
                break;
            case Phase.SetUpLeft:
                instructionsText.text = "Prepare Left (Black) headphone";
                continueButton.interactable = true;
                continueButtonText.text = "Continue";
                calibrationChannelText.transform.parent.gameObject.SetActive(true);
                calibrationChannelText.text = "Left";
                break;
            case Phase.SetUpRight:
                instructionsText.text = "Prepare Right (Red) headphone";
                continueButton.interactable = true;
                continueButtonText.text = "Continue";
                calibrationChannelText.transform.parent.gameObject.SetActive(true);
                calibrationChannelText.text = "Right";
                break;
            case Phase.Verify:
                instructionsText.text = "Please Verify Calibration Details";
                continueButton.interactable = true;
                continueButtonText.text = "Finish";
                // Releases the Pod once both ears are measured; DisplayError releases it as well.
                PodManager.PodInUse = false;
                break;
            case Phase.CalibrateLeft:
            case Phase.CalibrateRight:
                // Entering either Calibrate phase resets the sweep to the Tones set and the first
                // frequency, clears the floor and ceiling, and sets the level to 115, so the first
                // measured level is 110.
                currentCalibrationChannel = newPhase == Phase.CalibrateLeft 
                    ? AudioChannel.Left : AudioChannel.Right;
                noiseFloorSPL = double.NaN;
                presentationCeilingSPL = double.NaN;
                calibrationSet = AudiometricCalibration.CalibrationSet.Tones;
                frequencyIndex = 0;
                stimulusLevel = 115;
                break;
            case Phase.DisplayError:
                Debug.LogError($"Unexpected Calibration Error: " + errorText);
                instructionsText.text = "Calibration Error: " + errorText;
                continueButton.interactable = true;
                continueButtonText.text = "Finish";
                // Cancelling stops pending meter reads, and the null source makes a running
                // measurement method return after its await.
                calibrationCancellationSource?.Cancel();
                calibrationCancellationSource?.Dispose();
                calibrationCancellationSource = null;
                PodManager.PodInUse = false;
                break;
            case PodCalibrationPanel.Phase.MAX:
            default:
                Debug.LogError($"Unexpected New Calibration Phase: {phase}");
                return;
        }
        
        phase = newPhase;
        newPhase = Phase.MAX;
    }

    private static bool VerifyIPAddress(string ipAddress)
    {
        if (string.IsNullOrWhiteSpace(ipAddress))
        {
            return false;
        }
        
        var ips = ipAddress.Split('.');
        if (ips.Length != 4)
        {
            return false;
        }

        return ips.All(ip =>
        {
            if (!int.TryParse(ip, out int ipIntValue))
            {
                return false;
            }

            return ipIntValue >= 0 && ipIntValue <= 255;
        });
    }
}
