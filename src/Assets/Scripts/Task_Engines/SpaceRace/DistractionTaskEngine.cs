/*
 * Runs a timed side task over the pipe grid. SaveStimulus records a stimulus's color letter,
 * number, grid position and a randomly chosen tool. StartDistraction then shows that label and the
 * tool icon and puts the state machine into Playing, where Update drains a radial timer over ten
 * seconds. A correct tool drop calls SolvedDistraction, while a wrong drop or a timeout calls
 * MissedDistraction, which also leaves a distraction object on the grid. Either path leads to
 * Finished, which on the next frame resets the timer and tools and, outside boost phase and sync
 * mode, schedules the next start after a random 5 to 7 second delay counted down in Update.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using Stimuli.SpatialRelease;
using Stimuli.Pipes;

public class DistractionTaskEngine : MonoBehaviour
{ 

    /// <summary>
    /// State machine for the distraction timer
    /// </summary>
    private enum DistractionState
    {
        /// <summary>
        /// Ready waits for the next start, Playing drains the timer, and Finished lasts one frame
        /// before ResetDistraction returns to Ready.
        /// </summary>
        DistractionReady, 
        DistractionPlaying, 
        DistractionFinished, 
    }

    [Header("Panel Objects")]
    [SerializeField]
    GameObject gridPanel;

    [Header("Tool Panel Objects")]
    [SerializeField]
    GameObject wrenchToolObject;
    [SerializeField]
    GameObject sprayToolObject;
    [SerializeField]
    Image distractionTimerImage;
    [SerializeField]
    Animator distractionTimerAnimator;
    [SerializeField]
    Text distractionTimerText;
    [SerializeField]
    GameObject currentPipePosition;
    [SerializeField]
    Animator toolPanelLidAnimator;

    [Header("Tools Array")]
    [SerializeField]
    Tool[] toolsArray;

    [Header("Distraction Timer Tool Images")]
    [SerializeField]
    RawImage[] toolImageArray;
    [SerializeField]
    RawImage currentToolImage;

    [Header("Distraction Prefabs")]
    [SerializeField]
    GameObject distractionWrench;
    [SerializeField]
    GameObject distractionSpray;

    /// <summary>
    /// Tool the player must use for the current distraction; MAX means none has been chosen yet.
    /// The drop handler compares this against the dragged tool.
    /// </summary>
    public Tool.ToolType currentRandToolType = Tool.ToolType.MAX;

    /// <summary>
    /// Timer length in seconds; the fill drains by 1/10 each second.
    /// </summary>
    private static readonly int distractionTimerSeconds = 10;
    /// <summary>
    /// Bounds for the random wait between distractions when distractions are not synced.
    /// </summary>
    private static readonly float DISTRACTION_DELAY_MIN = 5f;
    private static readonly float DISTRACTION_DELAY_MAX = 7f;

    /// <summary>
    /// Animator bool parameter names set by AnimateStartDistraction and AnimateEndDistraction.
    /// </summary>
    private static readonly string IS_DISTRACTION_PLAYING = "IsDistractionPresent";
    private static readonly string IS_DISTRACTION_DONE = "IsDistractionDone";
    private static readonly string IS_DISTRACTION_ON = "IsDistractionOn";
    private static readonly string IS_DISTRACTION_OFF = "IsDistractionOff";

    private DistractionState distractionState;

    Vector3 wrenchToolInitialPosition = new Vector3(0, 0);
    Vector3 sprayToolInitialPosition = new Vector3(0, 0);
    Vector3 jumperToolInitialPosition = new Vector3(0, 0);
    Vector3 screwdriverToolInitialPosition = new Vector3(0, 0);

    /// <summary>
    /// Countdown to the next distraction; the Elapsed field keeps the chosen delay for the log
    /// message.
    /// </summary>
    private float distractionDelaySeconds;
    private float distractionDelaySecondsElapsed;
    /// <summary>
    /// True while a delay countdown is running; cleared when the distraction starts.
    /// </summary>
    private bool toggleDistractionDelay;

    /// <summary>
    /// Starts true. SaveStimulus and a delayed start set it false, and FinishDistraction sets it
    /// true again.
    /// </summary>
    public bool isDistractionFinished = true;
    public bool isDistractionCorrect;
    public bool isDistractionFailed;
    /// <summary>
    /// While true, a delay that reaches zero waits instead of starting, and ResetDistraction
    /// schedules no new delay.
    /// </summary>
    public bool isBoostPhaseEnabled;

    private string currentColorString;
    private string currentNumberString;
    private int currentDistractionPipeIndex;
    private GameObject currentDistraction;

    /// <summary>
    /// Letters for the timer label; SaveStimulus throws KeyNotFoundException for any value missing
    /// from these tables.
    /// </summary>
    Dictionary<SelectionColor, string> colorDictionary = new Dictionary<SelectionColor, string>
    {
        {SelectionColor.Blue,"B"},
        {SelectionColor.Green,"G"},
        {SelectionColor.Red,"R"},
        {SelectionColor.White,"W"},
        {SelectionColor.MAX,"M"},
    };

    Dictionary<SelectionNumber, string> numberDictionary = new Dictionary<SelectionNumber, string>
    {
        {SelectionNumber._1,"1"},
        {SelectionNumber._2,"2"},
        {SelectionNumber._3,"3"},
        {SelectionNumber._4,"4"},
        {SelectionNumber._5,"5"},
        {SelectionNumber._6,"6"},
        {SelectionNumber._7,"7"},
        {SelectionNumber._8,"8"},
        {SelectionNumber.MAX,"M"},
    };

    /// <summary>
    /// Chooses which distraction type a spawned prefab is given after a miss.
    /// </summary>
    Dictionary<Tool.ToolType, Distraction.DistractionType> toolToDistractionDictionary = new Dictionary<Tool.ToolType, Distraction.DistractionType>
    {
        {Tool.ToolType.Wrench,Distraction.DistractionType.DistractionWrench},
        {Tool.ToolType.Spray,Distraction.DistractionType.DistractionSpray},
        {Tool.ToolType.MAX,Distraction.DistractionType.MAX}
    };

    /// <summary>
    /// Every object spawned by a miss is pushed here. The stack is static, so all instances share
    /// it and it outlives this one.
    /// </summary>
    public static Stack<GameObject> distractionObjects = new Stack<GameObject>();

    private void Awake()
    {
        if (SpaceRaceEngine.enableDistractors)
        {
            // Tool start positions are recorded so ResetDistraction can snap dragged tools back;
            // with distractors off they stay at zero.
            distractionTimerImage.fillAmount = 1f;
            distractionTimerText.text = "";

            wrenchToolInitialPosition = (Vector3)wrenchToolObject.GetComponent<RectTransform>().anchoredPosition;
            sprayToolInitialPosition = (Vector3)sprayToolObject.GetComponent<RectTransform>().anchoredPosition;

            SetToolTypes();
        }
    }

    /// <summary>
    /// Distraction Timer controlled
    /// </summary>
    private void Update()
    {
        if (toggleDistractionDelay && SpaceRaceEngine.enableDistractors && !SpaceRaceEngine.enableDistractionSync)
        {
            // The countdown keeps running below zero during boost phase, so the distraction starts
            // on the first frame after boost ends.
            distractionDelaySeconds -= Time.deltaTime;
            if (distractionDelaySeconds <= 0f && !isBoostPhaseEnabled)
            {
                // Stopping the countdown here ensures the distraction starts only once per delay.
                toggleDistractionDelay = false;
                isDistractionFinished = false;
                Debug.Log("Starting distraction after delay of:" + distractionDelaySecondsElapsed);
                StartDistraction();
            }
        }

        switch(distractionState)
        {
            case DistractionState.DistractionReady: //Distraction Timer ready to accept inputs
                currentPipePosition.gameObject.SetActive(false);
               
                break;

            case DistractionState.DistractionPlaying: //Distraction Timer playing

                // The animator bools are set again on every frame while the timer plays.
                AnimateStartDistraction();
                currentPipePosition.gameObject.SetActive(true);
                // Drains 0.1 of the fill per second. The Image clamps fillAmount at 0, so the
                // equality test fires once the ten seconds are used up.
                distractionTimerImage.fillAmount -= 1f / distractionTimerSeconds * Time.deltaTime;

                if (distractionTimerImage.fillAmount == 0)
                {
                    MissedDistraction();
                    // MissedDistraction has already switched to Finished, so this call returns
                    // early.
                    SetDistractionState(DistractionState.DistractionFinished);
                }
                break;

            case DistractionState.DistractionFinished: //Distraction done
                // Finished holds for only one frame, because ResetDistraction moves the state back
                // to Ready.
                FinishDistraction();
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Starts the first distraction delay unless distractions are synced
    /// </summary>
    private void Start()
    {
        // Counts as correct until a distraction is missed.
        isDistractionCorrect = true;
        if(!SpaceRaceEngine.enableDistractionSync)
        {
            StartDistractionDelay();
        }
    }

    /// <summary>
    /// Gets a tool randomly from Tool.ToolType enum
    /// </summary>
    /// <typeparam name="ToolType"></typeparam>
    /// <returns></returns>
    public ToolType GetRandomToolType<ToolType>()
    {
        // Random.Range with ints excludes its upper bound, and the bound here is Length − 1, so
        // the last enum value is never returned. For Wrench, Spray and MAX it picks 0 or 1. Inside
        // this method the generic parameter named ToolType hides Tool.ToolType.
        var values = Enum.GetValues(typeof(ToolType));
        return (ToolType)values.GetValue(UnityEngine.Random.Range(0, values.Length - 1));
    }

    /// <summary>
    /// Returns current pipe index for the distraction timer
    /// </summary>
    /// <returns></returns>
    public int GetDistractionStimulusPipeIndex()
    {
        return currentDistractionPipeIndex;
    }

    /// <summary>
    /// Function to set tools to handle hand state change subscription for
    /// </summary>
    public void SetToolTypes()
    {
        // Relies on toolsArray holding the wrench at index 0 and the spray at index 1.
        toolsArray[0].SetToolType(Tool.ToolType.Wrench);
        toolsArray[1].SetToolType(Tool.ToolType.Spray);
    }

    /// <summary>
    /// Starts the next distraction
    /// </summary>
    public void StartDistraction()
    {
        // Uses the label and tool chosen by the latest SaveStimulus. Without one, the label is
        // empty and the MAX tool logs an error.
        StartDistractionTimer();
        SetToolTypes();
        // The label is the color letter followed by the number; for example, Blue and 3 give "B3".
        distractionTimerText.text = currentColorString + currentNumberString;

        switch(currentRandToolType)
        {
            case Tool.ToolType.Wrench:
                // toolImageArray holds the wrench icon at 0, the spray at 1, the solved icon at 2
                // and the missed icon at 3.
                currentToolImage.texture = toolImageArray[0].texture;
                break;

            case Tool.ToolType.Spray:
                currentToolImage.texture = toolImageArray[1].texture;
                break;

            default:
                Debug.LogError("Unknown tool type");
                break;
        }
    }

    /// <summary>
    /// Prepares for next delay for spawning
    /// </summary>
    private void StartDistractionDelay()
    {
        distractionDelaySeconds = UnityEngine.Random.Range(DISTRACTION_DELAY_MIN, DISTRACTION_DELAY_MAX);
        distractionDelaySecondsElapsed = distractionDelaySeconds;
        // In sync mode the delay is drawn but never counted down, so the next start must come from
        // a direct call to StartDistraction.
        if(!SpaceRaceEngine.enableDistractionSync)
        {
            toggleDistractionDelay = true;
        }
    }

    /// <summary>
    /// Spawns instance of prefab distractor
    /// </summary>
    /// <param name="distractionPrefab"></param>
    /// <param name="distractionToolType"></param>
    private void SpawnDistraction(GameObject distractionPrefab, Tool.ToolType distractionToolType)
    {
        // Parented to the grid panel, then given both the marker's anchored and world position, so
        // it lands on the saved pipe.
        GameObject instantiatedDistraction = Instantiate(distractionPrefab, gridPanel.transform, false) as GameObject;
        RectTransform instantiatedRectTransform = instantiatedDistraction.GetComponent<RectTransform>();
        Transform instantiatedTransform = instantiatedDistraction.GetComponent<Transform>();
        instantiatedRectTransform.anchoredPosition = currentPipePosition.GetComponent<RectTransform>().anchoredPosition;
        instantiatedTransform.position = currentPipePosition.GetComponent<Transform>().position;
        distractionObjects.Push(instantiatedDistraction);
        // The Distraction component gets its type from the tool through
        // toolToDistractionDictionary.
        instantiatedDistraction.GetComponent<Distraction>().SetDistractionType(toolToDistractionDictionary[distractionToolType]);
        currentDistraction = instantiatedDistraction;
    }

    /// <summary>
    /// Updates pipe position for distraction timer
    /// </summary>
    /// <param name="nextColor"></param>
    /// <param name="nextNumber"></param>
    /// <param name="nextStimulus"></param>
    /// <param name="nextIndex"></param>
    public void SaveStimulus(SelectionColor nextColor, SelectionNumber nextNumber, GameObject nextStimulus, int nextIndex)
    {
        currentColorString = colorDictionary[nextColor];
        currentNumberString = numberDictionary[nextNumber];
        currentDistractionPipeIndex = nextIndex;
        // The tool is picked here, so the icon and the correct drop are fixed before the
        // distraction starts.
        currentRandToolType = GetRandomToolType<Tool.ToolType>();
        // The marker moves to the stimulus and is shown only while the timer plays.
        currentPipePosition.GetComponent<RectTransform>().anchoredPosition = nextStimulus.GetComponent<RectTransform>().anchoredPosition;
        currentPipePosition.GetComponent<Transform>().position = nextStimulus.GetComponent<Transform>().position;
        isDistractionFinished = false;
    }

    /// <summary>
    /// Starts Distraction Timer
    /// </summary>
    private void StartDistractionTimer()
    {
        SetDistractionState(DistractionState.DistractionPlaying);
    }

    /// <summary>
    /// Sets distraction as finished
    /// </summary>
    public void FinishDistraction()
    {
        isDistractionFinished = true;
        AnimateEndDistraction();
        ResetDistraction();
    }

    /// <summary>
    /// Animate start of Distraction
    /// </summary>
    private void AnimateStartDistraction()
    {
        distractionTimerAnimator.SetBool(IS_DISTRACTION_DONE, false);
        distractionTimerAnimator.SetBool(IS_DISTRACTION_PLAYING, true);
        toolPanelLidAnimator.SetBool(IS_DISTRACTION_ON, true);
        toolPanelLidAnimator.SetBool(IS_DISTRACTION_OFF, false);
    }

    /// <summary>
    /// Animate stop of distraction
    /// </summary>
    private void AnimateEndDistraction()
    {
        distractionTimerAnimator.SetBool(IS_DISTRACTION_DONE, true);
        distractionTimerAnimator.SetBool(IS_DISTRACTION_PLAYING, false);
        toolPanelLidAnimator.SetBool(IS_DISTRACTION_ON, false);
        toolPanelLidAnimator.SetBool(IS_DISTRACTION_OFF, true);
    }

    /// <summary>
    /// Reset all values to starting for restarting a new distraction and show tools
    /// </summary>
    private void ResetDistraction()
    {
        // Resets the timer fill and label and returns the tools to their Awake positions after any
        // drag.
        distractionTimerImage.fillAmount = 1f;
        distractionTimerText.text = "";
        wrenchToolObject.GetComponent<RectTransform>().anchoredPosition = (Vector2)wrenchToolInitialPosition;
        sprayToolObject.GetComponent<RectTransform>().anchoredPosition = (Vector2)sprayToolInitialPosition;
        // No new delay is scheduled during boost phase or in sync mode.
        if(!isBoostPhaseEnabled && !SpaceRaceEngine.enableDistractionSync)
        {
            StartDistractionDelay();
        }
        // Returning to Ready hides the marker on the next Update.
        SetDistractionState(DistractionState.DistractionReady);
    }

    /// <summary>
    /// When distraction is solved
    /// </summary>
    public void SolvedDistraction()
    {
        isDistractionCorrect = true;
        currentToolImage.texture = toolImageArray[2].texture;
        // currentDistraction is the object spawned by the most recent miss, so a correct solve
        // removes it from the grid.
        Destroy(currentDistraction);
        SetDistractionState(DistractionState.DistractionFinished);
    }

    /// <summary>
    /// When distraction is missed
    /// </summary>
    public void MissedDistraction()
    {
        // Reached from a timeout or a wrong tool drop. The state switches before the spawn, and
        // the spawned object becomes currentDistraction for a later SolvedDistraction to remove.
        isDistractionCorrect = false;
        currentToolImage.texture = toolImageArray[3].texture;
        SetDistractionState(DistractionState.DistractionFinished);
        switch (currentRandToolType)
        {
            case Tool.ToolType.Wrench:
                SpawnDistraction(distractionWrench, Tool.ToolType.Wrench);
                break;

            case Tool.ToolType.Spray:
                SpawnDistraction(distractionSpray, Tool.ToolType.Spray);
                break;

            default:
                Debug.LogError("Unknown distraction type");
                break;
        }
    }

    /// <summary>
    /// Private method to control state machine
    /// </summary>
    /// <param name="newState"></param>
    private void SetDistractionState(DistractionState newState)
    {
        // Setting the current state again does nothing; the switch on the old state only logs an
        // unknown value.
        if (distractionState == newState)
            return;
        switch (distractionState)
        {
            case DistractionState.DistractionReady:
                break;

            case DistractionState.DistractionPlaying:
                break;

            case DistractionState.DistractionFinished:
                break;

            default:
                Debug.LogError("Unknown distraction state");
                break;
        }
        distractionState = newState;
    }
}
