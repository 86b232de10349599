/*
 * Shows one response choice's state with two Outline effects added to its button: an inner black
 * border and an outer highlight. The highlight colour means selected (white), correct (green) or
 * wrong (red). The Selected, Correct and Wrong setters keep selection and wrongness exclusive and
 * switch both outlines on or off together. SetupButtons gives the button its id and reports clicks
 * to the engine, and UpdateSelection and PracticeHighlight compare that id with indices the engine
 * sends.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Cognitive.MatrixReasoning
{
    /// <summary>
    /// Button class to handle button setup and toggling between correct and incorrect appearance
    /// </summary>
    public class MatrixReasoningButton : MonoBehaviour
    {
        // Correct/Selected By Default
        protected Outline selectionHighlight;

        // Incorrect
        protected Outline selectionBorder;

        [SerializeField]
        protected Button button;

        [SerializeField]
        protected Vector2 outerBorderSize;

        [SerializeField]
        protected Vector2 innerBorderSize;

        protected int id;
        protected Color correctColor = new Color(0f, 1f, 0f);
        protected Color selectedColor = new Color(1f, 1f, 1f);
        protected Color wrongColor = new Color(1f, 0f, 0f);

        /// <summary>
        /// Shared by Selected and Correct, which differ only in the highlight colour they set.
        /// </summary>
        protected bool _selected;
        public bool Selected
        {
            get
            {
                return _selected;
            }

            // Setting true clears Wrong through its setter. Wrong's setter does not call back into
            // Selected when it is given false, so the two setters do not recurse.
            set
            {
                _selected = value;

                if (_selected)
                {
                    selectionHighlight.effectColor = selectedColor;
                    Wrong = false;
                }

                selectionHighlight.enabled = (_selected || Wrong);
                selectionBorder.enabled = (_selected || Wrong);
            }
        }

        public bool Correct
        {
            set
            {
                // Writes the same flag as Selected but paints the highlight green, so a later
                // Selected read returns true for a correct button.
                _selected = value;

                if (_selected)
                {
                    selectionHighlight.effectColor = correctColor;
                    Wrong = false;
                }

                selectionHighlight.enabled = (_selected || Wrong);
                selectionBorder.enabled = (_selected || Wrong);
            }
        }

        protected bool _wrong;
        public bool Wrong
        {
            get
            {
                return _wrong;
            }

            set
            {
                _wrong = value;

                // Setting true clears the selection, so only the red state remains. Both outlines
                // stay enabled because Wrong is now true.
                if (_wrong)
                {
                    selectionHighlight.effectColor = wrongColor;
                    Selected = false;
                }

                selectionHighlight.enabled = (_selected || Wrong);
                selectionBorder.enabled = (_selected || Wrong);
            }
        }

        /// <summary>
        /// Initializes components on awkae
        /// </summary>
        private void Awake()
        { 
            // Every setter dereferences both outlines, so they rely on Awake having created them
            // first.
            if (selectionBorder == null)
            {
                selectionBorder = button.gameObject.AddComponent<Outline>();
                selectionBorder.effectDistance = innerBorderSize;
                selectionBorder.effectColor = Color.black;
                selectionBorder.enabled = false;
            }

            if (selectionHighlight == null)
            {
                selectionHighlight = button.gameObject.AddComponent<Outline>();
                selectionHighlight.effectDistance = outerBorderSize;
                selectionHighlight.effectColor = selectedColor;
                selectionHighlight.enabled = false;
            }
        }

        /// <summary>
        /// Sets up the Matrix Buttons with the specified id
        /// </summary>
        /// <param name="engine"></param>
        /// <param name="index"></param>
        public void SetupButtons(MatrixReasoningEngine engine, int index)
        {
            // The listener reads the id field at click time, not the index given here. Each call
            // adds one more listener.
            id = index;
            button.onClick.AddListener(delegate { engine.MatrixButtonClicked(id); });
        }

        /// <summary>
        /// Updates the selection based on the provided selection index
        /// </summary>
        /// <param name="selectionIndex"></param>
        public void UpdateSelection(int selectionIndex)
        {
            // A selectionIndex that matches no id, such as the engine's -1, turns both outlines
            // off.
            Selected = (selectionIndex == id);
            Wrong = false;
        }

        public void PracticeHighlight(int correctIndex, int wrongIndex)
        {
            // Wrong is applied after Correct, so a wrong pick ends up red. For example,
            // correctIndex 2 and wrongIndex 5 make button 2 green and button 5 red, while
            // wrongIndex -1 marks only button 2.
            Correct = (id == correctIndex);
            Wrong = (id == wrongIndex);
        }
    }
}
