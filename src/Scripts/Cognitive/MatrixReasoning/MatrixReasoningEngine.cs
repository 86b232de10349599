/*
 * Runs the matrix-reasoning task as a state machine over the Stage enum. AdvanceStage steps to the
 * next stage and asks the stats panel to show its instructions, and Play loads the practice or
 * assessment set for the current stage and shows its first item. Within a stage, response clicks
 * reach MatrixButtonClicked, and Next and Previous move through items; each action is logged with
 * its item, choice, answer and direction. selectionList holds one choice per item (-1 for none),
 * Submit scores it at the end of the assessment, and practice may repeat once with a second set
 * after too many errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using RALNOFEN.UI.Dialogs;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using static RALNOFEN.IO.DataManagement;

namespace Cognitive.MatrixReasoning
{
    /// <summary>
    /// Runs the Matrix Reasoning assessment through its tutorial, practice and assessment stages.
    /// </summary>
    public class MatrixReasoningEngine : RALNOFEN.UI.Panels.ModePanel
    {
        /// <summary>
        /// If the user hasn't finished before 10 minutes passes, submit their assessment
        /// </summary>
        int duration = 600;

        /// <summary>
        /// Chosen response index per item, sized to the trial count in Play. A value of -1 means no
        /// response and is counted that way in Submit.
        /// </summary>
        List<int> selectionList = new List<int>();

        [HeaderAttribute("Engine References")]
        [SerializeField]
        private AssessmentTimer assessmentTimer = null;
        [SerializeField]
        private MatrixReasoningStats statsPanel = null;
        [SerializeField]
        private MatrixPanel matrixPanel = null;
        [SerializeField]
        private MatrixPanel responsePanel = null;
        [SerializeField]
        private MatrixReasoningAssets matrixAssets = null;

        [HeaderAttribute("UI Elements")]
        [SerializeField]
        private Button nextButton = null;
        [SerializeField]
        private Button previousButton = null;
        [SerializeField]
        private Text countText = null;
        [SerializeField]
        private Text explanationText = null;

        [HeaderAttribute("Prefabs")]
        [SerializeField]
        private GameObject matrixButtonPrefab = null;

        /// <summary>
        /// current point in the game
        /// </summary>
        private int currentIndex;
        /// <summary>
        /// Set after a wrong practice answer is replaced by the correct one, so clicking that
        /// highlighted answer keeps it selected instead of clearing it. DisplayIndex and any
        /// different click reset it.
        /// </summary>
        private bool incorrectAnswerOverride = false;



        /// <summary>
        /// Errors in the current practice run, reset by Play. More than tutorialAllowedErrors,
        /// meaning two or more, sends the user to one remedial practice run.
        /// </summary>
        int tutorialIncorrectCount = 0;
        const int tutorialAllowedErrors = 1;
        bool remedialTutorial = false;

        /// <summary>
        /// Set A is used for normal practice and set B for the remedial run.
        /// </summary>
        const string tutorialSetA = "TutSet1.txt";
        const string tutorialSetB = "TutSet2.txt";

        /// <summary>
        /// Assessment sets chosen by formNumber 0, 1 and 2.
        /// </summary>
        const string problemSetA = "MSetA.txt";
        const string problemSetB = "MSetB.txt";
        const string problemSetC = "MSetC.txt";

        /// <summary>
        /// Loaded on the first FocusAcquired and kept afterwards. A file that fails to load leaves
        /// a null entry.
        /// </summary>
        Sprite[] tutorialImages = null;

        /// <summary>
        /// Set by Play once items are shown, and passed to the summary log.
        /// </summary>
        double assessmentStartTime = -1d;

        private bool showingExplanation = false;

        /// <summary>
        /// Override to allow scripting
        /// </summary>
        private bool showTutorial = true;
        /// <summary>
        /// When false, Submit shows only the end screen instead of the counts.
        /// </summary>
        private bool showScore = false;
        private int formNumber = 0;

        private RALNOFEN.Scripting.GlobalRuntimeContext scriptContext = null;

        private string problemSet = "";

        private Stage currentStage = Stage.None;

        void Awake()
        {
            nextButton.onClick.AddListener(Next);
            previousButton.onClick.AddListener(Previous);
        }

        void Start()
        {
            // Both panels share one cell size, the smaller of the two that fit. For example, a
            // 600-high panel with spacing 20 allows (600 - 40) / 3 = 186.7 for three rows, and the
            // response panel's four rows are checked the same way.
            float squareSize = Math.Min(matrixPanel.GetRequestedSize(3, 3), responsePanel.GetRequestedSize(4, 2));

            // Prepare each of the panels
            matrixPanel.PreparePanel(3, 3, squareSize, false, matrixButtonPrefab);
            responsePanel.PreparePanel(4, 2, squareSize, true, matrixButtonPrefab);
            // Only the response buttons are wired to MatrixButtonClicked.
            responsePanel.SetUpButtons(this);
        }

        /// <summary>
        /// Each focus resets choices and the remedial flag and restarts from Stage.None, so the
        /// AdvanceStage call below shows Tutorial_1's instructions.
        /// </summary>
        public override void FocusAcquired()
        {
            assessmentTimer.SetTimerVisible(false);

            selectionList.Clear();
            remedialTutorial = false;

            if (tutorialImages == null)
            {
                List<string> assetList = new List<string>() { "MR1", "MR2", "MR3", "MR4" };

                tutorialImages = new Sprite[assetList.Count];
                for (int i = 0; i < assetList.Count; i++)
                {
                    // Tutorial images are read directly from the tutorial folder, separate from
                    // MatrixReasoningAssets. GetExampleImage maps them to Tutorial_3 through
                    // Tutorial_6.
                    Texture2D tex = LoadPNG(PathForDataFile("Modules/MRTutorial", assetList[i] + ".png"));

                    if (tex == null)
                    {
                        Debug.Log("Skipping assetname: " + assetList[i]);
                        continue;
                    }

                    tutorialImages[i] = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(.5f, .5f));
                }            
            }

            currentStage = Stage.None;
            AdvanceStage();
        }

        public override void FocusLost()
        {
            selectionList.Clear();
            scriptContext = null;
        }

        /// <summary>
        /// Prepare the Assessment upon entrance
        /// </summary>
        public void PrepareMRAssessment(Stimuli.MatrixReasoningStageInfo matrixReasoningStageInfo, RALNOFEN.Scripting.GlobalRuntimeContext runtimeContext)
        {
            // Parameters are initialized against the runtime context before the flags below are
            // read from them.
            matrixReasoningStageInfo.InitializeParameters(runtimeContext);
            scriptContext = runtimeContext;

            showTutorial = matrixReasoningStageInfo.ShowTutorial;
            showScore = matrixReasoningStageInfo.ShowEndingScore;
            formNumber = matrixReasoningStageInfo.FormNumber;
           
            LogManager.CreateNewMatrixReasoningLog();
        }

        public void Play()
        {
            // Play acts on the stage already reached. From None it only advances, and at Done it
            // saves player data and moves the battery on.
            if (currentStage == Stage.None)
            {
                AdvanceStage();
                return;
            }

            if (currentStage == Stage.Done)
            {
                PlayerData.Save();

                BatteryManager.AdvanceBatteryStage();
                return;
            }

            // The error count restarts with each practice run, and the item counter is visible
            // only during the assessment.
            tutorialIncorrectCount = 0;
            countText.gameObject.SetActive(currentStage == Stage.Assessment);

            switch (currentStage)
            {
                case Stage.Tutorial_1:
                case Stage.Tutorial_2:
                case Stage.Tutorial_3:
                case Stage.Tutorial_4:
                case Stage.Tutorial_5:
                case Stage.Tutorial_6:
                    // Tutorial stages load no items, so Play simply moves to the next stage.
                    AdvanceStage();
                    return;


                case Stage.Practice:
                    showingExplanation = false;

                    if (remedialTutorial)
                    {
                        problemSet = tutorialSetB;
                    }
                    else
                    {
                        problemSet = tutorialSetA;
                    }

                    // remedialTutorial is true here only for the repeat run, because entering
                    // Practice from Tutorial_6 clears it.
                    matrixAssets.PrepareTestData(problemSet); //use tutorial data

                    break;
                case Stage.Assessment:

                    // Any other form number only logs an error, and problemSet keeps its previous
                    // value.
                    switch (formNumber)
                    {
                        case 0:
                            problemSet = problemSetA;
                            break;
                        case 1:
                            problemSet = problemSetB;
                            break;
                        case 2:
                            problemSet = problemSetC;
                            break;
                        default:
                            Debug.LogError(String.Format("Unsupported condition value: {0}", formNumber));
                            break;
                    }
                    matrixAssets.PrepareTestData(problemSet);

                    // When time runs out the timer calls Submit, which scores whatever answers
                    // exist.
                    assessmentTimer.StartTimer(duration, Submit);
                    break;
                default:
                    Debug.LogError(String.Format("TaskStage Unsupproted: {0}", currentStage));
                    break;
            }

            // Every item starts at -1; for example, twelve items give twelve -1 entries before
            // item 0 is shown.
            selectionList.Clear();
            int length = matrixAssets.GetTrialCount();
            for (int i = 0; i < length; i++)
            {
                selectionList.Add(-1);
            }

            DisplayIndex(0);

            assessmentStartTime = Epoch.Time;
        }

        /// <summary>
        /// Scores each item against its answer: selections [2, -1, 5] with answers [2, 3, 4] give 1
        /// correct, 1 no response and 1 incorrect. Reached from the confirm dialog or the timer, it
        /// logs the current item as a forward step before the summary and then advances from
        /// Assessment to Done.
        /// </summary>
        private void Submit()
        {
            assessmentTimer.KillTimer();

            int correct = 0;
            int incorrect = 0;
            int noResponse = 0;

            for (int i= 0; i < selectionList.Count; ++i)
            {
                if (selectionList[i] == -1)
                {
                    noResponse++;
                }
                else if (matrixAssets.GetAnswerIndex(i) == selectionList[i])
                {
                    correct++;
                }
                else
                {
                    incorrect++;
                }
            }

            LogManager.LogMatrixReasoningAction(currentStage, currentIndex, selectionList[currentIndex], matrixAssets.GetAnswerIndex(currentIndex), 1);
            LogManager.LogMatrixReasoningSummary(problemSet, correct, incorrect, noResponse, assessmentStartTime);

            if (showScore)
            {
                statsPanel.DisplayStats(correct, incorrect, noResponse);
            }
            else
            {
                statsPanel.DisplayEnd();
            }
            AdvanceStage();
        }

        private void Next()
        {
            // Next has no effect in the tutorial, None or Done stages.
            switch (currentStage)
            {
                // Practice takes two presses per item. The first, labelled Submit, shows the
                // explanation and marks the answer; the second, labelled Next, hides it and moves
                // on. The action is logged on both presses.
                case Stage.Practice:

                    LogManager.LogMatrixReasoningAction(currentStage, currentIndex, selectionList[currentIndex], matrixAssets.GetAnswerIndex(currentIndex), 1);

                    if (!showingExplanation)
                    {
                        showingExplanation = true;
                        nextButton.GetComponentInChildren<Text>().text = "Next";

                        explanationText.text = GetExplanationText(currentIndex);
                        explanationText.gameObject.SetActive(true);

                        // A missing response (-1) also counts as an error, and only the correct
                        // choice is marked, since -1 matches no button.
                        if (selectionList[currentIndex] == matrixAssets.GetAnswerIndex(currentIndex))
                        {
                            responsePanel.PracticeHighlight(matrixAssets.GetAnswerIndex(currentIndex), -1);
                        }
                        else
                        {
                            tutorialIncorrectCount++;
                            responsePanel.PracticeHighlight(matrixAssets.GetAnswerIndex(currentIndex), selectionList[currentIndex]);
                            // The correct choice becomes the stored one, so clicking the
                            // highlighted answer keeps it selected.
                            selectionList[currentIndex] = matrixAssets.GetAnswerIndex(currentIndex);
                            incorrectAnswerOverride = true;
                        }
                    }
                    else
                    {
                        explanationText.gameObject.SetActive(false);
                        showingExplanation = false;

                        // After the last item, AdvanceStage either starts the remedial run or
                        // moves on to the assessment.
                        if (currentIndex == selectionList.Count - 1)
                        {
                            AdvanceStage();
                        }
                        else
                        {
                            DisplayIndex(currentIndex + 1);
                        }
                    }
                    break;

                case Stage.Assessment:
                    LogManager.LogMatrixReasoningAction(currentStage, currentIndex, selectionList[currentIndex], matrixAssets.GetAnswerIndex(currentIndex), 1);

                    // On the last item a dialog asks for confirmation: the right button submits,
                    // the left cancels, and any other response throws.
                    if (currentIndex == selectionList.Count - 1)
                    {
                        ModalDialog.ShowCustomSimpleModal("Submit", "Are you sure you want to submit all of your answers?\n\nThis can not be undone.", "Submit", "Cancel", null, response =>
                        {
                            switch (response)
                            {
                                case ModalDialog.Response.Right:
                                    Submit();
                                    break;
                                case ModalDialog.Response.Left:
                                    break;
                                default:
                                    throw new Exception(String.Format("Unexpected Reponse: {0}", response));
                            }
                        });
                    }
                    else
                    {
                        DisplayIndex(currentIndex + 1);
                    }
                    break;
            }
        }

        private void Previous()
        {
            // Logs the move as direction -1. DisplayIndex disables this button at item 0 and
            // throughout practice, which keeps the index from going negative.
            LogManager.LogMatrixReasoningAction(currentStage, currentIndex, selectionList[currentIndex], matrixAssets.GetAnswerIndex(currentIndex), -1);

            DisplayIndex(currentIndex - 1);
        }

        private void DisplayIndex(int index)
        {
            currentIndex = index;

            // Update Navigation Buttons
            previousButton.interactable = (currentIndex != 0) && (currentStage != Stage.Practice);

            // In practice the label is always Submit here, because the second press of Next
            // relabels it itself. In other stages only the last item reads Submit.
            if (currentStage == Stage.Practice)
            {
                nextButton.GetComponentInChildren<Text>().text = "Submit";
            }
            else
            {
                if (currentIndex < selectionList.Count - 1)
                {
                    nextButton.GetComponentInChildren<Text>().text = "Next";
                }
                else
                {
                    nextButton.GetComponentInChildren<Text>().text = "Submit";
                }
            }

            // A new item drops any practice override, so clicking the shown choice toggles it
            // normally again.
            incorrectAnswerOverride = false;

            // Update the Panel with the correct display matrix and button selection
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    // GetSprite takes (column, row), so j and i are swapped to fill row i, column
                    // j.
                    matrixPanel.SetImage(i, j, matrixAssets.GetSprite(currentIndex, j, i));
                }
            }

            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    // Choices are laid out two per row, so row 2, column 1 shows choice 5, which
                    // MatrixReasoningAssets cuts from sheet column 4 in the third row of cells.
                    responsePanel.SetImage(i, j, matrixAssets.GetChoiceSprite(currentIndex, (i * 2) + j));
                }
            }

            // Restores the saved choice for this item and clears any practice marks.
            responsePanel.UpdateSelection(selectionList[currentIndex]);

            // Shows a one-based position, so index 2 of 12 reads 3/12.
            countText.text = String.Format("{0}/{1}", currentIndex + 1, selectionList.Count);
        }

        public void MatrixButtonClicked(int index)
        {
            // Clicking the current choice again clears it to -1 unless the practice override is
            // set. For example, with choice 3 stored, a click on 3 gives -1 and a click on 5 gives
            // 5.
            if (selectionList[currentIndex] == index && !incorrectAnswerOverride)
            {
                selectionList[currentIndex] = -1;
            }
            else
            {
                selectionList[currentIndex] = index;
                incorrectAnswerOverride = false;
            }

            responsePanel.UpdateSelection(selectionList[currentIndex]);

            // Direction 0 marks a click rather than a move.
            LogManager.LogMatrixReasoningAction(currentStage, currentIndex, selectionList[currentIndex], matrixAssets.GetAnswerIndex(currentIndex), 0);
        }

        private void AdvanceStage()
        {
            // This first switch handles leaving a stage. Without the tutorial, leaving Tutorial_1
            // jumps to Tutorial_6 so the increment lands on Practice, which means Tutorial_1's
            // instructions always appear.
            switch (currentStage)
            {
                case Stage.Tutorial_1:
                    if (!showTutorial)
                    {
                        //Skip to practice
                        currentStage = Stage.Tutorial_6;
                    }
                    break;

                case Stage.Practice:
                    // The remedial branch returns without incrementing, so the stage stays
                    // Practice and the next Play loads the second set. It can trigger only once,
                    // because remedialTutorial stays true until Practice is entered again from
                    // Tutorial_6 or focus is reacquired.
                    if ((!remedialTutorial) && (tutorialIncorrectCount > tutorialAllowedErrors))
                    {
                        //Go to remedial
                        remedialTutorial = true;
                        statsPanel.DisplayInstructions(currentStage, remedialTutorial);
                        return;
                    }
                    break;
            }
            // Depends on the Stage enum order, and advancing past Done falls into the default
            // branch below.
            currentStage++;

            switch (currentStage)
            {

                case Stage.Tutorial_1:
                case Stage.Tutorial_2:
                case Stage.Tutorial_3:
                case Stage.Tutorial_4:
                case Stage.Tutorial_5:
                case Stage.Tutorial_6:
                    statsPanel.DisplayInstructions(currentStage, remedialTutorial);
                    break;

                case Stage.Practice:
                    remedialTutorial = false;
                    statsPanel.DisplayInstructions(currentStage, remedialTutorial);
                    break;
                case Stage.Assessment:
                    statsPanel.DisplayInstructions(currentStage, remedialTutorial);
                    break;

                case Stage.Done:break;
                default:
                    Debug.LogError(String.Format("Unsupported Stage: {0}", currentStage));
                    break;
            }
        }

        /// <summary>
        /// Gets the requested example image from the list of loaded tutorial images
        /// </summary>
        /// <param name="stage">Stage to get requested image for</param>
        /// <returns></returns>
        public Sprite GetExampleImage(Stage stage)
        {
            // Tutorial_3 to Tutorial_6 map to the four images in load order. Other stages log and
            // return null.
            switch (stage)
            {
                case Stage.Tutorial_3:
                    return tutorialImages[0];
                case Stage.Tutorial_4:
                    return tutorialImages[1];
                case Stage.Tutorial_5:
                    return tutorialImages[2];
                case Stage.Tutorial_6:
                    return tutorialImages[3];
            }

            Debug.LogError(String.Format("Unsupported Stage: {0}", stage));
            return null;
        }

        /// <summary>
        /// Retrieves the explanation based on the inputted index
        /// </summary>
        /// <param name="index">Trial index</param>
        /// <returns></returns>
        private static string GetExplanationText(int index)
        {
            // Each text belongs to one item position from 0 to 5 in the practice set. Any other
            // index logs and returns "Err".
            switch (index)
            {
                case 0:
                    return "There are 3 different sizes of a shape in each row and column.\nThe correct answer is marked with a green square.";
                case 1:
                    return "Each row consists of 1 type of shape with 3 different shades.  Each column consists of 3 different shapes with 3 different shades.\nThe correct answer is marked with a green square.";
                case 2:
                    return "This problem is different.  The row on the bottom contains all of the shapes from the rows above.  The last column (on the far right) contains all of the shapes from the columns to the left.\nThe correct answer is marked with a green square.";
                case 3:
                    return "Each row contains 3 different shapes of the same color with 3 different orientations.  Each column contains 3 different shapes of 3 different colors that all have the same orientation.\nThe correct answer is marked with a green square.";
                case 4:
                    return "Each row contains a shape of a specific color.  There are 3 different orientations of that shape in each row and column.  The size decreases from left to right and from top to bottom.\nThe correct answer is marked with a green square.";
                case 5:
                    return "There are 3 different shapes with 3 different shades in each row and column.  The shapes are rotated clockwise from left to right.\nThe correct answer is marked with a green square.";
            }

            Debug.LogError(String.Format("Unexpected ExplanationIndex: {0}", index));
            return "Err";
        }

        /// <summary>
        /// Load PNG by raw data
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private static Texture2D LoadPNG(string filePath)
        {
            // Loads the same way as MatrixReasoningAssets.LoadPNG, returning null for a missing or
            // undecodable file.
            if (System.IO.File.Exists(filePath)) // Check if an image on the filepath exists
            {
                // Create a texture. Texture size does not matter since LoadImage will replace with the incoming image size.
                var tex = new Texture2D(2, 2, TextureFormat.ARGB32, false);

                // Read the raw bytes of the image file.
                byte[] bytesDL = System.IO.File.ReadAllBytes(filePath);

                // Finally applies readonly image data to the texture.
                if (tex.LoadImage(bytesDL))
                {
                    return tex;
                }
            }
            return null;
        }        

        /// <summary>
        /// Order matters: AdvanceStage steps with ++, and the log stores stages as integers, so
        /// inserting a member changes both.
        /// </summary>
        public enum Stage
        {
            None,
            Tutorial_1,
            Tutorial_2,
            Tutorial_3,
            Tutorial_4,
            Tutorial_5,
            Tutorial_6,
            Practice,
            Assessment,
            Done,
        }
    }
}
