/*
 * Runs a left/right response task in stages: a target stimulus is answered by tapping the button
 * on the same side, a non-target by tapping the opposite side. The stats panel's button calls
 * Play, which builds a randomized stimulus list for the current stage. Update then counts an
 * inter-trial interval down into a display period. Each button press or 15 second timeout scores,
 * logs and counts one trial. After the last trial, AdvanceStage either repeats a failed practice
 * stage or moves to the next stage that has trials, re-showing instructions, until a final stats
 * screen. PrepareAssessment must run before the first Play after Title, because stage selection
 * reads its stage info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine;
using RALNOFEN.Utility;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;
using Logging = RALNOFEN.IO.Logging;
using RALNOFEN.UI.Panels;
using Random = UnityEngine.Random;
using RALNOFEN.Audio;

namespace Cognitive.DogsAndMonkeys
{
    public class DogsAndMonkeysEngine : ModePanel
    {
        /// <summary>
        /// IncrementStage steps through these with ++, and several checks compare against Done, so
        /// the declared order is the order of play and Done must stay after every playable stage.
        /// </summary>
        public enum Stage
        {
            None,
            Title,
            TargetPractice,
            Target,
            NonTargetPractice,
            NonTarget,
            MixedPractice,
            Mixed,
            Done,
        }

        /// <summary>
        /// Only Display and ITI are timed by Update; the other states wait for the stats panel's
        /// button to call Play.
        /// </summary>
        private enum State
        {
            Uninitialized,
            Explanation,
            Display,
            ITI,
            Stats,
        }

        /// <summary>
        /// The underlying values are the element types handed to the sequence generator, so this
        /// order must match the count array its constructor builds.
        /// </summary>
        private enum Stim
        {
            TargetLeft,
            TargetRight,
            NonTargetLeft,
            NonTargetRight,
            MAX
        }

        [Header("Engine References")]
        [SerializeField] private DogsAndMonkeysStats statsPanel = default;

        [Header("UI Elements")]
        [SerializeField] private GameObject trialRoot = default;
        [SerializeField] private Button leftButton = default;
        [SerializeField] private Button rightButton = default;
        [SerializeField] private Image leftImage = default;
        [SerializeField] private Image rightImage = default;
        [SerializeField] private Image positiveFeedback = default;
        [SerializeField] private Image negativeFeedback = default;
        [SerializeField] private Sprite nonTargetSprite = default;
        [SerializeField] private Sprite targetSprite = default;

        // Config
        private const float MIN_ITI = 1f;
        /// <summary>
        /// With VARIABLE_ITI at 0, every ITI lasts exactly MIN_ITI; TIME_OUT is how long a stimulus
        /// waits, in seconds of Time.deltaTime, before TimeOut scores it as no response.
        /// </summary>
        private const float VARIABLE_ITI = 0f;
        private const float TIME_OUT = 15f;

        //  State
        private float stateTimeRemaining;
        /// <summary>
        /// Only alpha differs, so stimuli are hidden by making them transparent rather than by
        /// deactivating them.
        /// </summary>
        private Color shown = new Color(1, 1, 1, 1);
        private Color hidden = new Color(1, 1, 1, 0);
        /// <summary>
        /// Trial order for the stage in progress, indexed by trialNum.
        /// </summary>
        private List<Stim> stim = new List<Stim>();
        /// <summary>
        /// Both flags are set on entering Display and read by Input and TimeOut to score and log
        /// the trial.
        /// </summary>
        private bool displayedIsTarget = true;
        private bool rightDisplayed;
        /// <summary>
        /// Number of finished trials in the current stage; it is also the index of the next
        /// stimulus.
        /// </summary>
        private int trialNum;
        /// <summary>
        /// Reset by every Play, so these cover only the stage in progress; AdvanceStage compares
        /// hits with the practice minimums.
        /// </summary>
        private int hits;
        private int noResponse;

        /// <summary>
        /// Per-type tallies for the final accuracy figures, also reset by Play.
        /// </summary>
        private int targetHits;
        private int targetMisses;
        private int targetNoResponse;

        private int nonTargetHits;
        private int nonTargetMisses;
        private int nonTargetNoResponse;

        /// <summary>
        /// Response times of hits only, one accumulator per stimulus type.
        /// </summary>
        private StatsAccumulator targetRTAccumulator;
        private StatsAccumulator nonTargetRTAccumulator;


        private double assessmentStartTime;
        /// <summary>
        /// Epoch.Time when the current stimulus appeared; response times are measured from it.
        /// </summary>
        private double stimPresentationTime;

        /// <summary>
        /// Decides which feedback image SetState shows when entering ITI after a trial.
        /// </summary>
        private bool lastCorrect = false;
        private Stimuli.DogsAndMonkeysStageInfo stageInfo;
        private RALNOFEN.Scripting.GlobalRuntimeContext scriptContext;

        private State currentState = State.Uninitialized;
        private Stage currentStage = Stage.None;

        /// <summary>
        /// Builds a stimulus order from a count per Stim, rejecting any candidate that would extend
        /// a run of the same side or the same type beyond a limit, through the base class's attempt
        /// and element-test hooks.
        /// </summary>
        private class DogsAndMonkeysSequenceGenerator : ElementTypeSequenceGenerator
        {
            private readonly int totalTrialCount;
            private readonly bool enforceTypeCondition, enforceSideCondition;
            private int maxSameSide = 3, maxSameType = 3;

            /// <summary>
            /// Gives all four stimuli the same count.
            /// </summary>
            public DogsAndMonkeysSequenceGenerator(int countPerStim) : this(countPerStim, countPerStim, 
                countPerStim, countPerStim) { }

            /// <summary>
            /// Counts per side; for example, (5, 0) yields five left and five right targets and no
            /// non-targets, 10 trials in all.
            /// </summary>
            public DogsAndMonkeysSequenceGenerator(int targetCountEachSide, int nonTargetCountEachSide)
                : this(targetCountEachSide, targetCountEachSide, nonTargetCountEachSide, nonTargetCountEachSide) {}

            /// <summary>
            /// The array follows the Stim order, so GenerateStimList can cast each element type
            /// straight back to Stim.
            /// </summary>
            public DogsAndMonkeysSequenceGenerator(int targetLeftCount, int targetRightCount,
                int nonTargetLeftCount, int nonTargetRightCount) : base(new int[]
            {
                targetLeftCount, targetRightCount, nonTargetLeftCount, nonTargetRightCount
            })
            {
                // A run rule applies only when both of its kinds are present; with targets only,
                // every element shares a type, and a type limit would reject everything once the
                // sequence reached it.
                enforceTypeCondition = targetLeftCount + targetRightCount > 0 && nonTargetLeftCount + nonTargetRightCount > 0;
                enforceSideCondition = targetLeftCount + nonTargetLeftCount > 0 && targetRightCount + nonTargetRightCount > 0;

                totalTrialCount = targetLeftCount + targetRightCount + nonTargetLeftCount + nonTargetRightCount;
            }

            public List<Stim> GenerateStimList()
            {
                // A null result from the base becomes an empty list.
                return GenerateFullList()?.Cast<Stim>()?.ToList() ?? new List<Stim>();
            }

            /// <summary>
            /// Each later attempt loosens both run limits: 3, then 4, then 6, then the full trial
            /// count, which no run can exceed; attempt numbers above 3 return false without setting
            /// up an attempt.
            /// </summary>
            protected override bool InitializeAttempt(int attemptNumber)
            {
                switch (attemptNumber)
                {
                    case 0:
                        maxSameSide = 3;
                        maxSameType = 3;
                        break;
                    case 1:
                        maxSameSide = 4;
                        maxSameType = 4;
                        break;
                    case 2:
                        maxSameSide = 6;
                        maxSameType = 6;
                        break;
                    case 3:
                        maxSameSide = totalTrialCount;
                        maxSameType = totalTrialCount;
                        break;
                    default:
                        return false;
                }

                // The limits are set before the base attempt is initialized.
                base.InitializeAttempt(attemptNumber);

                return true;
            }

            protected override bool TestElement(int elementType)
            {
                var stim = (Stim)elementType;
                bool testFailed = false;

                // countIndex is the number of elements placed so far; the side check needs at
                // least maxSameSide of them to look back over.
                int countIndex = CurrentSequence.Count;
                if (enforceSideCondition && countIndex >= maxSameSide)
                {
                    testFailed = true;
                    // The candidate fails only if all of the last maxSameSide elements share its
                    // side; with a limit of 3 and the last three on the right, another right
                    // stimulus would make a run of four and is rejected.
                    for (int stimOffset = 1; stimOffset <= maxSameSide; stimOffset++)
                    {
                        Stim pastStim = (Stim)CurrentSequence[countIndex - stimOffset];
                        bool matchingSide = StimMatchesSide(stim, pastStim);

                        if (!matchingSide)
                        {
                            testFailed = false;
                            break;
                        }
                    }
                }

                // The type check is skipped once the side check has already failed, and it uses
                // the same look-back rule.
                if (!testFailed && enforceTypeCondition && countIndex >= maxSameType)
                {
                    testFailed = true;
                    for (int stimOffset = 1; stimOffset <= maxSameType; stimOffset++)
                    {
                        Stim pastStim = (Stim)CurrentSequence[countIndex - stimOffset];
                        bool matchingType = StimMatchesType(stim, pastStim);

                        if (!matchingType)
                        {
                            testFailed = false;
                            break;
                        }
                    }
                }

                return !testFailed;
            }
        }

        private void Awake()
        {
            // Left passes false and right passes true as rightPressed.
            leftButton.onClick.AddListener(() => Input(false));
            rightButton.onClick.AddListener(() => Input(true));
        }

        private void Update()
        {
            switch (currentState)
            {
                case State.Display:
                    // The display countdown reaching zero scores the trial as no response.
                    stateTimeRemaining -= Time.deltaTime;
                    if (stateTimeRemaining <= 0)
                    {
                        TimeOut();
                    }
                    break;
                case State.ITI:
                    stateTimeRemaining -= Time.deltaTime;
                    if (stateTimeRemaining <= 0)
                    {
                        // The end of the ITI shows the next stimulus from stim[trialNum].
                        SetState(State.Display);
                    }
                    break;
                case State.Uninitialized:
                case State.Explanation:
                case State.Stats:
                    break;
                default: 
                    Debug.LogError($"Unsupported state: {currentState}");
                    break;
            }
        }

        public override void FocusAcquired()
        {
            // Start time passed to the summary log at the end.
            assessmentStartTime = Epoch.Time;

            // Initial sprites configured for the assessment
            leftImage.sprite = nonTargetSprite;
            rightImage.sprite = targetSprite;

            // From None, AdvanceStage passes, and IncrementStage stops at Title because Title
            // falls into its default case, so the Title instructions are shown first.
            stim.Clear();
            currentState = State.Uninitialized;
            currentStage = Stage.None;

            AdvanceStage();
        }

        /// <summary>
        /// Clears progress so the next FocusAcquired starts again from Title; stageInfo is left in
        /// place.
        /// </summary>
        public override void FocusLost()
        {
            stim.Clear();
            currentState = State.Uninitialized;
            currentStage = Stage.None;
            scriptContext = null;
        }

        public void PrepareAssessment(Stimuli.DogsAndMonkeysStageInfo dogsAndMonkeysStageInfo,
            RALNOFEN.Scripting.GlobalRuntimeContext runtimeContext)
        {
            // Stage parameters are resolved against the runtime context before the counts below
            // are read.
            dogsAndMonkeysStageInfo.InitializeParameters(runtimeContext);
            
            scriptContext = runtimeContext;
            stageInfo = dogsAndMonkeysStageInfo;

            // Force min correct to be achievable with the loaded parameters
            stageInfo.NumPracticeMinCorrect = Math.Min(stageInfo.NumPracticeMinCorrect, stageInfo.NumPracticeRoundsEachSide * 2);
            // Target and non-target practice run NumPracticeRoundsEachSide * 2 trials, so 4 rounds
            // with a minimum of 10 clamp the minimum to 8; the mixed practice minimum is clamped
            // the same way to the sum of its four counts.
            int mixedPracticeSize = stageInfo.NumMixedPracticeLeftTargetRounds + stageInfo.NumMixedPracticeRightTargetRounds + stageInfo.NumMixedPracticeLeftNonTargetRounds + stageInfo.NumMixedPracticeRightNonTargetRounds;
            stageInfo.NumMixedPracticeMinCorrect = Math.Min(stageInfo.NumMixedPracticeMinCorrect, mixedPracticeSize);

            // Each preparation starts a fresh trial log.
            LogManager.CreateNewDogsAndMonkeysLog();
        }

        // Private stage control
        private void AdvanceStage()
        {
            // Does the current stage pass?
            bool stagePassed = true;
            // Only practice stages can fail. A failed practice leaves currentStage unchanged, so
            // its instructions show again and the next Play reruns it with a new list.
            switch(currentStage)
            {
                case Stage.TargetPractice:
                    if(hits < stageInfo.NumPracticeMinCorrect)
                    {
                        stagePassed = false;
                    }
                    break;
                case Stage.NonTargetPractice:
                    if (hits < stageInfo.NumPracticeMinCorrect)
                    {
                        stagePassed = false;
                    }
                    break;
                case Stage.MixedPractice:
                    if (hits < stageInfo.NumMixedPracticeMinCorrect)
                    {
                        stagePassed = false;
                    }
                    break;
                case Stage.Mixed:
                    break;
            }

            if (stagePassed)
            {
                IncrementStage();
            }

            // Reaching Done switches to the final stats screen instead of instructions.
            if (currentStage < Stage.Done)
            {
                SetState(State.Explanation);
            }
            else
            {
                SetState(State.Stats);
            }
        }

        private void IncrementStage()
        {
            // Iterate the stage, and skip any stages where the stage configured 
            // for 0 trials
            while (currentStage < Stage.Done)
            {
                // Stages configured with zero trials are skipped; for example, with zero practice
                // rounds, the step after Title passes TargetPractice and lands on Target if
                // training rounds are above zero. Title and Done reach the default case, which
                // ends the loop.
                currentStage++;
                switch (currentStage)
                {
                    case Stage.TargetPractice:
                    case Stage.NonTargetPractice:
                        if (stageInfo.NumPracticeRoundsEachSide > 0)
                        {
                            return;
                        }
                        break;
                    case Stage.Target:
                    case Stage.NonTarget:
                        if (stageInfo.NumTrainingRoundsEachSide > 0)
                        {
                            return;
                        }
                        break;
                    case Stage.MixedPractice:
                        int trialCount = stageInfo.NumMixedPracticeLeftTargetRounds + stageInfo.NumMixedPracticeRightTargetRounds +
                        stageInfo.NumMixedPracticeLeftNonTargetRounds + stageInfo.NumMixedPracticeRightNonTargetRounds;
                        if (trialCount > 0)
                        {
                            return;
                        }
                        break;
                    case Stage.Mixed:
                        trialCount = stageInfo.NumMixedLeftTargetRounds + stageInfo.NumMixedRightTargetRounds +
                        stageInfo.NumMixedLeftNonTargetRounds + stageInfo.NumMixedRightNonTargetRounds;
                        if (trialCount > 0)
                        {
                            return;
                        }
                        break;
                    default:
                        return;
                }
            }
        }

        // Trial structure
        private void TimeOut()
        {
            // Stimulus position is logged as 0 for right and 1 for left; a timeout logs choice -1
            // and incorrect.
            LogManager.LogDogsAndMonkeysTrial(currentStage, trialNum, displayedIsTarget, (rightDisplayed ? 0 : 1), -1, false, stimPresentationTime);
            trialNum++;
            noResponse++;
            lastCorrect = false;

            // Record target/non specific performance stats
            if (displayedIsTarget)
            {
                targetNoResponse++;
            }
            else
            {
                nonTargetNoResponse++;
            }

            // After the last trial the stage is evaluated; otherwise the next ITI starts.
            if (trialNum >= stim.Count)
            {
                AdvanceStage();
            }
            else
            { 
                SetState(State.ITI);
            }
        }

        private void SetState(State newState)
        {
            // Set sprites to hidden for all states but the display state
            if (newState != State.Display)
            {
                // Display is left to its own case below, which shows one image and hides the
                // other.
                leftImage.color = hidden;
                rightImage.color = hidden;
            }

            // Disable trial root when not in display state
            trialRoot.SetActive(newState == State.Display);

            // Show feedback only in practice stages when entering the ITI state after a trial
            positiveFeedback.gameObject.SetActive((currentStage == Stage.MixedPractice || currentStage == Stage.NonTargetPractice || currentStage == Stage.TargetPractice) && (lastCorrect && trialNum > 0 && newState == State.ITI));
            // Each feedback image is on only when entering ITI after at least one trial of a
            // practice stage, and then lastCorrect picks which; all other transitions switch both
            // off.
            negativeFeedback.gameObject.SetActive((currentStage == Stage.MixedPractice || currentStage == Stage.NonTargetPractice || currentStage == Stage.TargetPractice) && (!lastCorrect && trialNum > 0 && newState == State.ITI));

            // Set before the switch because Update and Input read it.
            currentState = newState;

            switch (currentState)
            {
                case State.Explanation:
                    // The panel's button calls Play, which starts the stage shown here.
                    statsPanel.DisplayInstructions(currentStage);
                    break;
                case State.Stats:
                    // Every finished trial is a hit, a miss or no response, so misses are derived;
                    // for example, 20 trials with 15 hits and 2 timeouts give 3 misses. Play reset
                    // all counters, so these figures cover only the final stage played.
                    LogManager.LogDogsAndMonkeysSummary(hits, trialNum - hits - noResponse, noResponse, assessmentStartTime);
                    if (stageInfo.ShowEndingScore)
                    {
                        int targetTrials = targetHits + targetMisses + targetNoResponse;
                        int nonTargetTrials = nonTargetHits + nonTargetMisses + nonTargetNoResponse;
                        // Accuracy counts timeouts as trials; for example, 9 hits, 1 miss and 2
                        // timeouts give 9 / 12 = 0.75.
                        double targetAccuracy = (double)targetHits / (double)targetTrials;
                        double nonTargetAccuracy = (double)nonTargetHits / (double)nonTargetTrials;
                        statsPanel.DisplayStats(targetAccuracy, nonTargetAccuracy, targetRTAccumulator.Mean, nonTargetRTAccumulator.Mean);
                    }
                    else
                    {
                        statsPanel.DisplayEnd();
                    }
                    break;
                case State.Display:
                    // Side and type are read from the stimulus at trialNum; Input and TimeOut
                    // increment trialNum only after scoring.
                    rightDisplayed = StimIsRight(stim[trialNum]);
                    displayedIsTarget = StimIsTarget(stim[trialNum]);

                    Image displayed = rightDisplayed ? rightImage : leftImage;
                    Image hiddenImage = rightDisplayed ? leftImage : rightImage;

                    displayed.sprite = displayedIsTarget ? targetSprite : nonTargetSprite;
                    displayed.color = shown;
                    hiddenImage.color = hidden;

                    // The timeout countdown and the response-time origin both start at the moment
                    // the stimulus is shown.
                    stateTimeRemaining = TIME_OUT;
                    stimPresentationTime = Epoch.Time;
                    break;
                case State.ITI:
                    // Random.value lies between 0 and 1, so the interval spans MIN_ITI to MIN_ITI
                    // + VARIABLE_ITI.
                    stateTimeRemaining = MIN_ITI + Random.value * VARIABLE_ITI;
                    rightImage.color = hidden;
                    leftImage.color = hidden;
                    break;
                default:
                    Debug.LogError($"Unsupported state: {currentState}");
                    break;
            }
        }

        // Public call to continue from the explanation state
        public void Play()
        {
            // Every Play zeroes the per-stage counters and accumulators before any list is built.
            trialNum = 0;
            hits = 0;
            noResponse = 0;
            targetHits = 0;
            targetMisses = 0;
            targetNoResponse = 0;
            nonTargetHits = 0;
            nonTargetMisses = 0;
            nonTargetNoResponse = 0;
            targetRTAccumulator = new StatsAccumulator();
            nonTargetRTAccumulator = new StatsAccumulator();

            switch (currentStage)
            {
                case Stage.None:
                case Stage.Title:
                    // None and Title only advance to the next stage's instructions; no trials run
                    // for them.
                    AdvanceStage();
                    break;
                case Stage.TargetPractice:
                    // (n, 0) gives n left and n right targets and no non-targets.
                    stim = new DogsAndMonkeysSequenceGenerator(stageInfo.NumPracticeRoundsEachSide, 0).GenerateStimList();
                    SetState(State.ITI);
                    break;
                case Stage.Target:
                    stim = new DogsAndMonkeysSequenceGenerator(stageInfo.NumTrainingRoundsEachSide, 0).GenerateStimList();
                    SetState(State.ITI);
                    break;
                case Stage.NonTargetPractice:
                    // (0, n) gives n left and n right non-targets and no targets.
                    stim = new DogsAndMonkeysSequenceGenerator(0, stageInfo.NumPracticeRoundsEachSide).GenerateStimList();
                    SetState(State.ITI);
                    break;
                case Stage.NonTarget:
                    stim = new DogsAndMonkeysSequenceGenerator(0, stageInfo.NumTrainingRoundsEachSide).GenerateStimList();
                    SetState(State.ITI);
                    break;
                case Stage.MixedPractice:
                    stim = new DogsAndMonkeysSequenceGenerator(
                        stageInfo.NumMixedPracticeLeftTargetRounds, 
                        stageInfo.NumMixedPracticeRightTargetRounds,
                        stageInfo.NumMixedPracticeLeftNonTargetRounds,
                        stageInfo.NumMixedPracticeRightNonTargetRounds).GenerateStimList();
                    SetState(State.ITI);
                    break;
                case Stage.Mixed:
                    stim = new DogsAndMonkeysSequenceGenerator(
                        stageInfo.NumMixedLeftTargetRounds, 
                        stageInfo.NumMixedRightTargetRounds,
                        stageInfo.NumMixedLeftNonTargetRounds,
                        stageInfo.NumMixedRightNonTargetRounds).GenerateStimList();
                    SetState(State.ITI);
                    break;
                case Stage.Done:
                    // Save player data with an updated timestamp
                    RALNOFEN.Users.PlayerData.Save();

                    // Reached when Continue is pressed on the final screen; control passes to the
                    // next battery stage.
                    BatteryManager.AdvanceBatteryStage();
                    break;
                default:
                    Debug.LogError($"Unsupported Stage: {currentStage}");
                    SetState(State.ITI);
                    break;
            }
        }

        /// User action
        private void Input(bool rightPressed)
        {
            // Presses outside Display are ignored, so taps during the ITI or on instruction
            // screens neither score nor advance.
            if (currentState != State.Display)
            {
                return;
            }

            double responseTime = Epoch.Time - stimPresentationTime;
            // A target needs the pressed side to equal the shown side, and a non-target needs them
            // to differ. For example, with a non-target on the left and a right press,
            // rightPressed == rightDisplayed is false, which equals displayedIsTarget, so the
            // trial is a hit.
            bool hit = displayedIsTarget == (rightPressed == rightDisplayed);

            LogManager.LogDogsAndMonkeysTrial(currentStage, trialNum, displayedIsTarget, 
                (rightDisplayed ? 0 : 1), (rightPressed ? 0 : 1), hit, stimPresentationTime);

            // Cleared first so that only a hit leaves it true for the feedback shown on the next
            // ITI.
            lastCorrect = false;

            if (hit)
            {
                hits++;
                lastCorrect = true;

                if(displayedIsTarget)
                {
                    this.targetHits++;
                    // Only hits add response times, so the means shown at the end exclude misses.
                    targetRTAccumulator.Append(responseTime);
                }
                else
                {
                    this.nonTargetHits++;
                    nonTargetRTAccumulator.Append(responseTime);
                }
            }
            else if(displayedIsTarget)
            {
                this.targetMisses++;
            }
            else
            {
                this.nonTargetMisses++;
            }

            trialNum++;
            // Same end-of-list check as TimeOut.
            if (trialNum >= stim.Count)
            {
                AdvanceStage();
            }
            else
            { 
                SetState(State.ITI);
            }
        }

        private static bool StimMatchesSide(Stim a, Stim b)
        {
            return StimIsRight(a) == StimIsRight(b);
        }

        private static bool StimMatchesType(Stim a, Stim b)
        {
            return StimIsTarget(a) == StimIsTarget(b);
        }

        /// <summary>
        /// TargetLeft and TargetRight are the target stimuli.
        /// </summary>
        private static bool StimIsTarget(Stim a)
        {
            return a == Stim.TargetLeft || a == Stim.TargetRight;
        }

        private static bool StimIsRight(Stim a)
        {
            // TargetRight and NonTargetRight are the right-side stimuli.
            return a == Stim.TargetRight || a == Stim.NonTargetRight;
        }
    }
}
