/*
 * Drives a rotating dial whose angle maps to an integer step. Initialize sets the range and a
 * random visual offset. Update then changes the angle according to the state: a knob drag adds its
 * delta, and holding one rotator button turns the dial at a rate that ramps up over time. RotateTo
 * stores the angle, rotates the two bodies in opposite directions, and slides 16 tick lines around
 * the rim. GetCurrentStep converts the angle to a step. In masked mode the angle is unbounded, and
 * the steps run up and back down so the range shows no end stop. Start must run before Initialize,
 * because RotateTo needs the lines and dialDim that Start sets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RALNOFEN.Mathematics;

public class TaskDial : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField]
    private RectTransform mainRotationBody;
    [SerializeField]
    private RectTransform counterRotationBody;
    [SerializeField]
    private RectTransform bodyLineContainer;
    [SerializeField]
    private DialKnob dialKnob;

    [Header("Prefabs")]
    [SerializeField]
    private GameObject bodyLinePrefab;

    readonly List<RectTransform> bodyLines = new List<RectTransform>(LINE_COUNT);
    const int LINE_COUNT = 16;

    double dialDim;

    enum DialButton { Right, Left, MAX };
    /// <summary>
    /// Holds the pressed state for each button, indexed by DialButton. MAX is only the array
    /// length.
    /// </summary>
    readonly bool[] buttonStates = new bool[(int)DialButton.MAX];

    bool maskBounds;

    /// <summary>
    /// This random offset in degrees is added to the drawn rotation, so the same step appears at a
    /// different orientation after each Initialize.
    /// </summary>
    double zeroAngle;
    double maxAngle;

    int stepRange;

    double anglePerStep;

    int startRotationStep = -1;

    enum DialState { Stationary, RotatingRight, RotatingLeft, Dragging, MAX };
    const double MAX_ROTATION_SPEED = 100;
    const double MAX_ROTATION_SPEED_TIME = 2;
    DialState dialState;

    double currentAngle;

    /// <summary>
    /// Stays true while a single-button rotation has not been interrupted by a drag or a two-button
    /// press. Releasing a clean rotation can add the tap nudge.
    /// </summary>
    bool cleanRotation;
    double startRotationAngle;
    double startRotationTime;

    // Start is called before the first frame update
    void Start()
    {
        for (int i = 0; i < LINE_COUNT; i++)
        {
            bodyLines.Add(Instantiate(bodyLinePrefab, bodyLineContainer).GetComponent<RectTransform>());
        }

        dialDim = mainRotationBody.rect.size.x;
    }

    void Update()
    {
        switch (dialState)
        {
            case DialState.Dragging:
                // The knob's delta is added each frame, so the dial keeps turning while the
                // pointer sits away from the knob's direction.
                RotateTo(currentAngle + dialKnob.GetDeltaAngle());
                break;
            case DialState.RotatingRight:
                // ramp up rotation rate instead of constant rotation
                RotateTo(currentAngle + Time.deltaTime * GeneralMath.SmoothStep(10, MAX_ROTATION_SPEED, (Time.time - startRotationTime) / MAX_ROTATION_SPEED_TIME));
                break;
            case DialState.RotatingLeft:
                // ramp up rotation rate instead of constant rotation
                RotateTo(currentAngle - Time.deltaTime * GeneralMath.SmoothStep(10, MAX_ROTATION_SPEED, (Time.time - startRotationTime) / MAX_ROTATION_SPEED_TIME));
                break;
            case DialState.Stationary:
                break;
            default:
                throw new Exception(string.Format("Unsupported DialState: {0}", dialState));
        }
    }

    public void Initialize(bool maskBounds, int stepRange, int initialStep, double rotationsPerStep)
    {
        zeroAngle = UnityEngine.Random.Range(0f, 360f);

        // For example, initialStep 3 with rotationsPerStep 0.5 gives 540 degrees.
        currentAngle = initialStep * 360 * rotationsPerStep;

        this.maskBounds = maskBounds;
        this.stepRange = stepRange;

        anglePerStep = 360 * rotationsPerStep;

        if (maskBounds)
        {
            // Masked mode spans 2*stepRange-2 steps per cycle. For example, stepRange 5 gives 8
            // steps, and GetCurrentStep folds them into 0,1,2,3,4,3,2,1.
            maxAngle = (2 * stepRange - 2) * 360 * rotationsPerStep;
        }
        else
        {
            maxAngle = stepRange * 360 * rotationsPerStep;
        }

        RotateTo(currentAngle);
        for (int i = 0; i < buttonStates.Length; i++)
        {
            buttonStates[i] = false;
        }

        dialKnob.Initialize(this);

        dialState = DialState.Stationary;
    }

    //// Dial UI
    public void RotateRightCallback(bool depressed)
    {
        RotateCallback(DialButton.Right, depressed);
    }

    public void RotateLeftCallback(bool depressed)
    {
        RotateCallback(DialButton.Left, depressed);
    }

    void RotateCallback(DialButton button, bool depressed)
    {
        buttonStates[(int)button] = depressed;

        // While a drag is active, the button state is still recorded, but the tap nudge is
        // cancelled.
        if (dialState == DialState.Dragging)
        {
            cleanRotation = false;
            return;
        }

        //Check for stationary condition:
        if (!buttonStates[(int)DialButton.Right] && !buttonStates[(int)DialButton.Left])
        {
            // Both buttons released
            if (cleanRotation == true &&
                Math.Abs(currentAngle - startRotationAngle) < anglePerStep && GetCurrentStep() == startRotationStep)
            {
                switch (dialState)
                {
                    case DialState.RotatingRight:
                        RotateTo(currentAngle + anglePerStep);
                        break;
                    case DialState.RotatingLeft:
                        RotateTo(currentAngle - anglePerStep);
                        break;
                    case DialState.Stationary:
                        Debug.Log("Rotate callback called while already stationary");
                        break;
                    case DialState.Dragging:
                    default:
                        throw new Exception(string.Format("Unsupported DialState: {0}", dialState));
                }
            }
            dialState = DialState.Stationary;
            return;

        }

        // Reaching here means at least one button is down, so equal states mean both are pressed.
        if (buttonStates[(int)DialButton.Right] == buttonStates[(int)DialButton.Left])
        {
            // Both buttons pressed
            dialState = DialState.Stationary;
            cleanRotation = false;
            return;

        }

        // Single button pressed
        DialState intendedState = buttonStates[(int)DialButton.Left] ? DialState.RotatingLeft : DialState.RotatingRight;
        // Start values are recorded only when the direction changes, so a repeated press callback
        // does not restart the speed ramp.
        if (intendedState != dialState)
        {
            startRotationStep = GetCurrentStep();
            startRotationAngle = currentAngle;
            dialState = intendedState;
            startRotationTime = Time.time;
            cleanRotation = true;
        }
    }

    public void RotateTo(double angle)
    {
        currentAngle = angle;

        if (!maskBounds)
        {
            // Only unmasked dials are clamped. Masked dials let the angle grow freely and wrap it
            // in GetCurrentStep.
            currentAngle = GeneralMath.Clamp(currentAngle, 0, maxAngle);
        }

        mainRotationBody.localEulerAngles = (float)(-currentAngle + zeroAngle) * Vector3.forward;
        counterRotationBody.localEulerAngles = (float)(currentAngle - zeroAngle) * Vector3.forward;

        // Normalises the drawn angle into the range 0 to 360. For example, -30 becomes 330.
        double modAngle = ((-currentAngle + zeroAngle) % 360 + 360) % 360;

        double baseAngle = 45;
        // The lines are 22.5 degrees apart, so only the offset within one spacing matters. For
        // example, modAngle 350 gives 45 + 10 = 55.
        double relAngle = baseAngle + (360 - modAngle) % (360 / (double)LINE_COUNT);
        // For example, dialDim 360 gives a radius of 150.
        double radius = dialDim * 15 / 36;

        for (int i = 0; i < LINE_COUNT; i++)
        {
            double lineAngle = relAngle + 360 / (double)LINE_COUNT * i;

            // Using sine for x and cosine for y measures the angle clockwise from straight up, so
            // 0 degrees places the line at (0, radius).
            float xOffset = (float)(radius * Math.Sin(Math.PI * lineAngle / 180));
            float yOffset = (float)(radius * Math.Cos(Math.PI * lineAngle / 180));

            bodyLines[i].localPosition = new Vector3(xOffset, yOffset, 0);
        }
    }

    public int GetCurrentStep()
    {
        // Wraps the angle into [0, maxAngle), including negative angles.
        double boundsedAngle = (currentAngle % maxAngle + maxAngle) % maxAngle;
        if (maskBounds)
        {
            // For stepRange 5 with 18-degree steps, maxAngle is 144. At 110 degrees, 8 × 110 / 144
            // gives 6.1, which truncates to 6, and 6 folds to 8 - 6 = 2.
            int step = (int)GeneralMath.Clamp((2 * stepRange - 2) * boundsedAngle / maxAngle, 0, 2 * stepRange - 3);
            if (step >= stepRange)
            {
                step = 2 * stepRange - 2 - step;
            }
            return step;
        }
        else
        {
            // Special case the upper bound because otherwise it would map to 0 due to % maxAngle
            if (currentAngle == maxAngle)
            {
                boundsedAngle = maxAngle;
            }
            // For example, with stepRange 5 and maxAngle 180, 100 degrees gives 5 × 100 / 180 =
            // 2.78, so the step is 2. At exactly 180 the product is 5, which is clamped to 4.
            return (int)GeneralMath.Clamp(stepRange * (boundsedAngle / maxAngle), 0, stepRange - 1);
        }
    }

    public void NotifyDraggingStarted()
    {
        dialState = DialState.Dragging;
    }

    public void NotifyDraggingStopped()
    {
        // A rotator button still held at this point does not resume rotating until its next
        // callback.
        dialState = DialState.Stationary;
    }
}
