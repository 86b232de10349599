/*
 * Drives one on-screen Corsi block: its button colour, an overlay that hides it, and a gopher, dog
 * or monkey figure that an Animator raises and lowers. The engine gives the block an id and a
 * stimulus type, then starts a timed cue. The cue is either a colour highlight (WholeBlockCue) or
 * a rise-and-fall (GoUpThenGoDown), and both last engine.CueDisplayTime. The two cues share one
 * nested Timer, and Update polls it every frame to end whichever cue is active. Start creates that
 * timer, so it must run before any cue or Update call.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Cognitive.CorsiBlocks
{
    public class CorsiButtonController : MonoBehaviour
    {
        [SerializeField]
        private NeoCorsiBlocksEngine engine;

        [SerializeField]
        private Button corsiButton;

        [SerializeField]
        private GameObject corsiAnimalsGroup;

        [SerializeField]
        private GameObject anonymousBlock;
        [SerializeField]
        private GameObject gopher;
        [SerializeField]
        private GameObject dog;
        [SerializeField]
        private GameObject monkey;

        [SerializeField]
        private Animator gopherAnimator;
        [SerializeField]
        private Animator dogAnimator;
        [SerializeField]
        private Animator monkeyAnimator;

        private int buttonID;

        /// <summary>
        /// Only SetAnimalType assigns this, and only for an animal type. Choosing Block keeps the
        /// previous animator. GoUp, GoDown and ResetAnimals therefore need an animal type to have
        /// been set first.
        /// </summary>
        private Animator currentAnimator;

        /// <summary>
        /// There is one deadline for both cue kinds, so starting a second cue replaces the first
        /// one's end time.
        /// </summary>
        private Timer timer;
        
        /// <summary>
        /// SetAnimalType has no case for MAX, so MAX falls to its default branch, which only logs.
        /// </summary>
        public enum StimulusType { Block, Gopher, Dog, Monkey, MAX }
        public StimulusType CurrentAnimalType { get; private set; }

        /// <summary>
        /// Hashing once lets the Animator calls skip the string lookup: "Up" is used as a bool and
        /// "Reset" as a trigger.
        /// </summary>
        private int upHash = Animator.StringToHash("Up");
        private int resetHash = Animator.StringToHash("Reset");

        /// <summary>
        /// Blue is the resting colour, and green is the cue highlight.
        /// </summary>
        private Color shown = new Color(0, 0, 1, 1);
        private Color highlighted = new Color(0, 1, 0, 1);

        private bool wholeBlockCueActive;
        private bool goUpThenGoDownActive;
        
        void Start()
        {
            timer = new Timer();
        }

        public void Update()
        {
            // IsTimeUp returns true only once for each StartTimer call, because it clears its own
            // running flag.
            if (timer.IsTimeUp())
            {
                // The colour cue is checked first. If both cues are active, this branch restores
                // the colour, drops the rise-and-fall flag and returns, so GoDown is skipped and
                // the animal stays up.
                if (wholeBlockCueActive)
                {
                    BlockBaseColor();
                    goUpThenGoDownActive = false;

                    return;
                }
                if (goUpThenGoDownActive)
                {
                    GoDown();
                    wholeBlockCueActive = false;
                }
            }
        }

        public void SetButtonID(int id)
        {
            buttonID = id;
        }

        /// <summary>
        /// The Block case hides all three animals but leaves CurrentAnimalType's old animator in
        /// currentAnimator.
        /// </summary>
        public void SetAnimalType(StimulusType stimulusType)
        {
            switch (stimulusType)
            {
                case StimulusType.Block:
                    CurrentAnimalType = StimulusType.Block;

                    gopher.SetActive(false);
                    dog.SetActive(false);
                    monkey.SetActive(false);
                    break;

                case StimulusType.Gopher:
                    CurrentAnimalType = StimulusType.Gopher;

                    currentAnimator = gopherAnimator;

                    gopher.SetActive(true);
                    dog.SetActive(false);
                    monkey.SetActive(false);
                    break;

                case StimulusType.Dog:
                    CurrentAnimalType = StimulusType.Dog;

                    currentAnimator = dogAnimator;

                    gopher.SetActive(false);
                    dog.SetActive(true);
                    monkey.SetActive(false);
                    break;

                case StimulusType.Monkey:
                    CurrentAnimalType = StimulusType.Monkey;

                    currentAnimator = monkeyAnimator;

                    gopher.SetActive(false);
                    dog.SetActive(false);
                    monkey.SetActive(true);
                    break;

                default:
                    Debug.Log(string.Format("Unrecognized StimulusType {0}", stimulusType));
                    break;
            }
        }

        /// <summary>
        /// This block is placed at the button's position, raised by half the difference in their
        /// heights. For example, a 300-tall block over a 100-tall button gets an offset of 100, so
        /// with centred pivots both bottom edges line up.
        /// </summary>
        public void Initialize(Button button)
        {
            float buttonImageHeight = button.GetComponent<RectTransform>().rect.height;

            float yPivotOffset = this.gameObject.GetComponent<RectTransform>().rect.height / 2 - buttonImageHeight / 2;

            this.transform.position = new Vector3(button.transform.position.x, button.transform.position.y + yPivotOffset, button.transform.position.z);
        }

        /// <summary>
        /// Clearing the flag here stops Update from treating the colour cue as still running.
        /// </summary>
        public void BlockBaseColor()
        {
            corsiButton.image.color = shown;
            wholeBlockCueActive = false;
        }
        
        public void BlockHighlightColor()
        {
            corsiButton.image.color = highlighted;
        }

        public void WholeBlockCue()
        {
            BlockHighlightColor();

            wholeBlockCueActive = true;
            timer.StartTimer(engine.CueDisplayTime);            
        }

        public void GoUp()
        {
            currentAnimator.SetBool(upHash, true);
        }

        public void GoDown()
        {
            currentAnimator.SetBool(upHash, false);
        }

        /// <summary>
        /// GoDown runs later from Update, once the shared timer passes CueDisplayTime.
        /// </summary>
        public void GoUpThenGoDown()
        {
            GoUp();

            goUpThenGoDownActive = true;
            timer.StartTimer(engine.CueDisplayTime);
        }

        /// <summary>
        /// Fires the Reset trigger, then sets Up to true, so the Animator sees the animal as up
        /// after the reset.
        /// </summary>
        public void ResetAnimals()
        {
            currentAnimator.SetTrigger(resetHash);
            currentAnimator.SetBool(upHash, true);
        }

        /// <summary>
        /// These Activate methods change visibility only; CurrentAnimalType and currentAnimator
        /// stay as they were.
        /// </summary>
        public void ActivateGopher()
        {
            gopher.SetActive(true);

            dog.SetActive(false);
            monkey.SetActive(false);
        }

        public void ActivateDogAndMonkey()
        {
            dog.SetActive(true);
            monkey.SetActive(true);

            gopher.SetActive(false);
        }

        public void ActivateDogAndGopher()
        {
            dog.SetActive(true);
            gopher.SetActive(true);

            monkey.SetActive(false);
        }

        public void HideCorsiAnimalGroup()
        {
            corsiAnimalsGroup.SetActive(false);
        }

        public void MakeAnonymous()
        {
            anonymousBlock.SetActive(true);
        }

        public void RevealAnonymous()
        {
            anonymousBlock.SetActive(false);
        }

        /// <summary>
        /// Time.time is scaled game time, so changing Time.timeScale stretches or shrinks cue
        /// durations.
        /// </summary>
        internal class Timer
        {
            private float endTime;
            private bool timerRunning = false;

            public void StartTimer(float duration)
            {
                endTime = Time.time + duration;
                timerRunning = true;
            }

            public bool IsTimeUp()
            {
                // The comparison is strict, so the timer fires on the first frame that falls after
                // the deadline.
                if (timerRunning && Time.time > endTime)
                {
                    timerRunning = false;

                    return true;
                }
                return false;
            }
        }
    }
}
