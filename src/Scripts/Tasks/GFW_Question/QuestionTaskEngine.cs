/*
 * Runs one question stage of a battery on a reusable panel. BeginTask stores the stage info and
 * script context, resets the per-task flags, hides leftover UI and enables portrait acquisition.
 * PortraitAcquired then builds either a single-question list or a multi-question page or grid from
 * pooled answer objects that are created on demand and reused later. The continue button drives
 * progress: it may first show correct or incorrect feedback, or page to the next question. Update
 * polls the quit and feedback-timeout flags and calls FinishTask, which logs the answers, writes
 * outputs, saves, resets and then advances or aborts the battery.
 */
using ACT.Question;
using ACT.Utility;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using LightJson;
using Stimuli;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Setup happens in two steps: BeginTask prepares state and sets AllowPortraitAcquired, and the
/// PortraitAcquired override builds the stage-specific UI.
/// </summary>
public class QuestionTaskEngine : PortraitModePanel
{
    [Header("Engine References")]
    [SerializeField]
    private RALNOFENClipPlayer clipPlayer;

    [Header("Task Elements")]
    [SerializeField]
    private Text titleText;
    [SerializeField]
    private Text singleQuestionText;
    [SerializeField]
    private RectTransform singleAnswerPanel;
    [SerializeField]
    private RectTransform multiAnswerPanel;
    [SerializeField]
    private RectTransform multiAnswerButtonPanel;
    [SerializeField]
    private RectTransform multiQuestionPanel;
    [SerializeField]
    private Button continueButton;
    [SerializeField]
    private Button quitButton;

    /// <summary>
    /// Both bounce values are passed to the Bouncer once in Awake, so changing them after Awake has
    /// no effect on the arrow.
    /// </summary>
    [Header("Instructions")]
    [SerializeField]
    private float arrowBounceLength = 75;
    [SerializeField]
    private float arrowBounceSpeed = 2;

    [Header("Prefabs")]
    [SerializeField]
    private GameObject answerPanelPrefab;
    [SerializeField]
    private GameObject gridAnswerTextPrefab;
    [SerializeField]
    private GameObject gridAnswerButtonPrefab;
    [SerializeField]
    private GameObject gridQuestionTextPrefab;
    [SerializeField]
    private GameObject arrowPrefab;

    /// <summary>
    /// Created once in Awake and reparented onto a button by AttachArrowGameObject; it is never
    /// destroyed here.
    /// </summary>
    private GameObject arrowGameObject;
    private Bouncer arrowBouncer;
    private MenuManager menuManager;
    private QuestionBaseStageInfo baseStageInfo;
    private GlobalRuntimeContext scriptContext;
    private ConfigurationOptions configurationOptions;
    /// <summary>
    /// Pool indexed by answer position and shared by single mode and list-mode multi. Each entry's
    /// click listener captured its index at creation, so entry i always reports answer i.
    /// </summary>
    private readonly List<GameObject> singleAnswerObjects = new List<GameObject>();
    private double taskStartTime;
    private bool quitting;
    private bool finishTask;
    /// <summary>
    /// Starts at 0 on each task; the continue button only appears after an answer press sets it.
    /// </summary>
    private int selectedAnswerIndex;
    /// <summary>
    /// Set when correct or incorrect feedback is shown; Update finishes the task once Epoch.Time
    /// has moved more than 2000 past correctAnswerDisplayedTime.
    /// </summary>
    private bool correctAnswerDisplayed;
    private double correctAnswerDisplayedTime;

    /// <summary>
    /// id holds the question or answer title and text holds the display text; grid buttons show the
    /// answer id, while headers show the text.
    /// </summary>
    private readonly struct QAInfo
    {
        public readonly string id;
        public readonly string text;

        public QAInfo(string id, string text)
        {
            this.id = id;
            this.text = text;
        }
    }

    private readonly List<QAInfo> multiQuestionStrings = new List<QAInfo>();
    private readonly List<QAInfo> multiAnswerStrings = new List<QAInfo>();
    private readonly List<GameObject> multiAnswerTextObjects = new List<GameObject>();
    /// <summary>
    /// Outer list is one row per question, inner list one button per answer column; both lists grow
    /// as needed and are reused across tasks.
    /// </summary>
    private readonly List<List<GameObject>> multiAnswerButtonObjects = new List<List<GameObject>>();
    private readonly List<GameObject> multiQuestionTextObjects = new List<GameObject>();
    /// <summary>
    /// One slot per question, where -1 means unanswered; grid mode shows continue only when no -1
    /// remains.
    /// </summary>
    private readonly List<int> selectedMultiAnswerIndex = new List<int>();
    /// <summary>
    /// Current page in list-mode multi; reset only in BeginMultiQuestionTask.
    /// </summary>
    private int multiQuestionCurrentIndex;

    //===== UNITY MESSAGE METHODS ==============================================

    private void Awake()
    {
        // Listeners are added once in Awake, so they survive across tasks on this reused panel.
        continueButton.onClick.AddListener(ContinueButtonPressed);
        quitButton.onClick.AddListener(QuitButtonPressed);

        arrowGameObject = Instantiate(arrowPrefab);
        arrowGameObject.transform.localScale = Vector3.one;
        arrowGameObject.SetActive(false);
        arrowBouncer = new Bouncer(arrowGameObject, arrowBounceLength, arrowBounceSpeed);

        quitButton.gameObject.SetActive(false);
    }

    private void Update()
    {
        // Either a confirmed quit or a feedback display older than 2000 ends the task; FinishTask
        // clears finishTask again so it runs once.
        if (quitting || (correctAnswerDisplayed && (Epoch.Time - correctAnswerDisplayedTime) > 2000))
            finishTask = true;

        arrowBouncer.Update();
        if (finishTask) FinishTask();
    }

    //===== PUBLIC METHODS =====================================================

    public void BeginTask(
        QuestionBaseStageInfo baseStageInfo,
        GlobalRuntimeContext scriptContext,
        MenuManager menuManager)
    {
        // The panel is reused between stages, so every per-task flag is reset here before setup.
        this.menuManager = menuManager;
        this.baseStageInfo = baseStageInfo;
        this.scriptContext = scriptContext;
        quitting = false;
        finishTask = false;
        selectedAnswerIndex = 0;
        correctAnswerDisplayed = false;
        correctAnswerDisplayedTime = 0;

        // Setup
        baseStageInfo.InitializeParameters(scriptContext);
        // Must run before AttachArrowGameObject, which reads configurationOptions.TapArrowText.
        ApplyConfiguration();
        taskStartTime = Epoch.Time;
        titleText.text = baseStageInfo.TitleText;

        // Hides pooled objects from any earlier task, so unused extra answers stay hidden when a
        // stage has fewer answers.
        HideAllUI();
        // With no button given, the arrow goes on the continue button only when ShowContinueArrow
        // is set; otherwise it is hidden.
        AttachArrowGameObject();

        AllowPortraitAcquired = true;
    }

    protected override bool WantPortrait
    {
        get
        {
            // Reads the configuration afresh on each access rather than the cached field; portrait
            // is wanted unless Landscape is true.
            ConfigurationOptions configurationOptions =
                BatteryManager.GetConfiguration<ConfigurationOptions>();
            return !configurationOptions.Landscape;
        }
    }

    //===== PRIVATE METHODS ====================================================

    protected override void PortraitAcquired()
    {
        // Stage info of any other type builds no question UI.
        switch (baseStageInfo)
        {
            case QuestionSingleStageInfo questionSingleStageInfo:
                BeginSingleQuestionTask(questionSingleStageInfo);
                break;
            case QuestionMultiStageInfo questionMultiStageInfo:
                BeginMultiQuestionTask(questionMultiStageInfo);
                break;
            default:
                break;
        }
    }

    private void BeginSingleQuestionTask(QuestionSingleStageInfo questionSingleStageInfo)
    {
        singleQuestionText.gameObject.SetActive(true);
        singleQuestionText.text = questionSingleStageInfo.QuestionText;

        singleAnswerPanel.gameObject.SetActive(true);
        for (int i = 0; i < questionSingleStageInfo.Answers.Count; ++i)
        {
            AnswerStageElement answerStageElement = questionSingleStageInfo.Answers[i];
            // Objects are created only when the pool is shorter than the answer list; existing
            // ones are relabelled.
            if (i >= singleAnswerObjects.Count) CreateSingleAnswerObject(i);
            GameObject go = singleAnswerObjects[i];
            go.GetComponentInChildren<Text>().text = answerStageElement.AnswerText;
            go.GetComponentInChildren<Button>().interactable = true;

            // Hides correct and incorrect feedback images, including inactive ones, left on from a
            // previous use.
            foreach (RawImage rawImage in go.GetComponentsInChildren<RawImage>(true))
                rawImage.gameObject.SetActive(false);

            go.SetActive(true);
        }
    }

    private void CreateSingleAnswerObject(int answerIndex)
    {
        GameObject go = Instantiate(answerPanelPrefab);

        RectTransform rectTransform = go.GetComponent<RectTransform>();
        // Stacks answers downward by 1.25 row heights. For example, with a row height of 80,
        // answer 2 sits at y = -200. The offset is set only at creation, so reused objects keep
        // it.
        rectTransform.anchoredPosition = new Vector2(
            rectTransform.anchoredPosition.x,
            -answerIndex * (rectTransform.rect.height * 1.25f));
        rectTransform.localScale = Vector3.one;
        go.SetActive(false);
        // answerIndex is a parameter, so each lambda captures its own value rather than a shared
        // loop variable.
        go.GetComponentInChildren<Button>().onClick.AddListener(() => SingleAnswerPressed(answerIndex));

        singleAnswerObjects.Add(go);
        // worldPositionStays is false so the anchored position and unit scale stay relative to the
        // answer panel.
        rectTransform.SetParent(singleAnswerPanel, false);
    }

    private void CreateMultiAnswerTextObject()
    {
        GameObject go = Instantiate(gridAnswerTextPrefab);

        RectTransform rectTransform = go.GetComponent<RectTransform>();
        rectTransform.localScale = Vector3.one;
        go.SetActive(false);

        multiAnswerTextObjects.Add(go);
        rectTransform.SetParent(multiAnswerPanel, false);
    }

    private void CreateMultiAnswerButtonObject(int questionIndex, int answerIndex)
    {
        GameObject go = Instantiate(gridAnswerButtonPrefab);

        RectTransform rectTransform = go.GetComponent<RectTransform>();
        rectTransform.localScale = Vector3.one;
        go.SetActive(false);

        // Captures both indices, so the button in row i, column j reports (i, j).
        go.GetComponentInChildren<Button>().onClick.AddListener(() => MultiAnswerPressed(questionIndex, answerIndex));

        // The row list must already exist; BeginMultiQuestionTask adds it before creating buttons.
        multiAnswerButtonObjects[questionIndex].Add(go);
        rectTransform.SetParent(multiAnswerButtonPanel, false);
    }

    private void CreateMultiQuestionTextObject()
    {
        GameObject go = Instantiate(gridQuestionTextPrefab);

        RectTransform rectTransform = go.GetComponent<RectTransform>();
        rectTransform.localScale = Vector3.one;
        go.SetActive(false);

        multiQuestionTextObjects.Add(go);
        rectTransform.SetParent(multiQuestionPanel, false);
    }

    /// <summary>
    /// Serves both single mode and list-mode multi; Select gives the pressed button the highlighted
    /// look.
    /// </summary>
    private void SingleAnswerPressed(int answerIndex)
    {
        selectedAnswerIndex = answerIndex;
        singleAnswerObjects[answerIndex].GetComponentInChildren<Button>().Select();
        continueButton.gameObject.SetActive(true);

        // In single mode the list is empty, because BeginMultiQuestionTask and ResetTask clear it,
        // so the guard skips; in list mode it records the answer for the current page.
        if (multiQuestionCurrentIndex < selectedMultiAnswerIndex.Count)
            selectedMultiAnswerIndex[multiQuestionCurrentIndex] = answerIndex;
    }

    private void MultiAnswerPressed(int questionIndex, int answerIndex)
    {
        // Radio behaviour within a row: all circles in the row are cleared, then only the pressed
        // one is shown.
        selectedMultiAnswerIndex[questionIndex] = answerIndex;
        List<GameObject> answerButtonObjects = multiAnswerButtonObjects[questionIndex];
        foreach (GameObject buttonObject in answerButtonObjects)
            SetCircleImageActive(buttonObject, false);
        SetCircleImageActive(answerButtonObjects[answerIndex], true);

        // Continue appears only once every question row has an answer.
        if (!selectedMultiAnswerIndex.Contains(-1))
            continueButton.gameObject.SetActive(true);
    }

    private void SetCircleImageActive(GameObject buttonObject, bool active)
    {
        // Searches inactive children too and stops at the first Image named CircleImage; a button
        // without one is left unchanged.
        foreach (Image image in buttonObject.GetComponentsInChildren<Image>(true))
        {
            if (image.gameObject.name == "CircleImage")
            {
                image.gameObject.SetActive(active);
                break;
            }
        }
    }

    private void BeginMultiQuestionTask(QuestionMultiStageInfo questionMultiStageInfo)
    {
        multiQuestionStrings.Clear();
        multiAnswerStrings.Clear();
        multiQuestionCurrentIndex = 0;

        // Questions and answers arrive mixed in one collection and are split by element type,
        // keeping their order; other types are logged and skipped.
        foreach (CommonPropertyGroup propertyGroup in questionMultiStageInfo.QuestionsAndAnswers)
        {
            switch (propertyGroup)
            {
                case MultiQuestionStageElement questionElement:
                    multiQuestionStrings.Add(new QAInfo(questionElement.QuestionTitle, questionElement.QuestionText));
                    break;
                case MultiAnswerStageElement answerElement:
                    multiAnswerStrings.Add(new QAInfo(answerElement.AnswerTitle, answerElement.AnswerText));
                    break;
                default:
                    Debug.LogError($"Unexpected propertyGroup: {propertyGroup.GetType().Name}");
                    break;
            }
        }

        // Without both questions and answers there is nothing to ask, so the task finishes at once
        // and logs an empty answer array.
        if (multiQuestionStrings.Count == 0 || multiAnswerStrings.Count == 0)
        {
            FinishTask();
            return;
        }

        selectedMultiAnswerIndex.Clear();

        // List mode reuses the single-answer pool, shows the first question, and lets
        // ContinueButtonPressed page through the rest with the same answer set.
        if (!questionMultiStageInfo.GridLayout)
        {
            singleQuestionText.gameObject.SetActive(true);
            singleQuestionText.text = multiQuestionStrings[0].text;

            singleAnswerPanel.gameObject.SetActive(true);
            for (int i = 0; i < multiAnswerStrings.Count; ++i)
            {
                if (i >= singleAnswerObjects.Count) CreateSingleAnswerObject(i);
                GameObject go = singleAnswerObjects[i];
                go.GetComponentInChildren<Text>().text = multiAnswerStrings[i].text;
                go.GetComponentInChildren<Button>().interactable = true;

                foreach (RawImage rawImage in go.GetComponentsInChildren<RawImage>(true))
                    rawImage.gameObject.SetActive(false);

                go.SetActive(true);
            }

            // One unanswered slot per question, filled by SingleAnswerPressed on each page.
            for (int i = 0; i < multiQuestionStrings.Count; ++i)
                selectedMultiAnswerIndex.Add(-1);
        }
        else
        {
            singleQuestionText.gameObject.SetActive(true);
            singleQuestionText.text = questionMultiStageInfo.GridInstructions;

            singleAnswerPanel.gameObject.SetActive(true);
            multiAnswerPanel.gameObject.SetActive(true);
            multiAnswerButtonPanel.gameObject.SetActive(true);
            multiQuestionPanel.gameObject.SetActive(true);

            // Columns divide the width evenly, with each item filling 90% of its column. For
            // example, 4 answers give column j a start at 0.25j and a width of 0.225, leaving a
            // 0.025 gap.
            float answerLeftAnchorRoot = 1.0f / multiAnswerStrings.Count;
            float answerAnchorSpan = 0.9f / multiAnswerStrings.Count;

            for (int i = 0; i < multiAnswerStrings.Count; ++i)
            {
                if (i >= multiAnswerTextObjects.Count) CreateMultiAnswerTextObject();
                GameObject go = multiAnswerTextObjects[i];
                go.GetComponentInChildren<Text>().text = multiAnswerStrings[i].text;
                go.SetActive(true);

                RectTransform rectTransform = go.GetComponent<RectTransform>();
                rectTransform.anchorMin = new Vector2(answerLeftAnchorRoot * i, 0.0f);
                rectTransform.anchorMax = new Vector2(rectTransform.anchorMin.x + answerAnchorSpan, 1.0f);
            }

            for (int i = 0; i < multiQuestionStrings.Count; ++i)
            {
                selectedMultiAnswerIndex.Add(-1);

                // Grows the outer list before CreateMultiAnswerButtonObject indexes into it.
                if (i >= multiAnswerButtonObjects.Count)
                    multiAnswerButtonObjects.Add(new List<GameObject>());

                if (i >= multiQuestionTextObjects.Count) CreateMultiQuestionTextObject();
                GameObject multiQuestionTextGameObject = multiQuestionTextObjects[i];
                multiQuestionTextGameObject.GetComponentInChildren<Text>().text = multiQuestionStrings[i].text;
                multiQuestionTextGameObject.SetActive(true);

                // Row height is 1/questions, capped at 0.2, with 90% used. For example, 3
                // questions give a root of 0.2 and row 1 spans 0.62 to 0.8; 10 questions give 0.1
                // per row.
                float yAnchorRoot = Math.Min(1.0f / multiQuestionStrings.Count, 0.2f);
                float yAnchorSpan = yAnchorRoot * 0.9f;

                RectTransform questionRectTransform = multiQuestionTextGameObject.GetComponent<RectTransform>();
                questionRectTransform.anchorMin = new Vector2(0.0f, 1.0f - (yAnchorRoot * i + yAnchorSpan));
                questionRectTransform.anchorMax = new Vector2(1.0f, 1.0f - (yAnchorRoot * i));

                for (int j = 0; j < multiAnswerStrings.Count; ++j)
                {
                    if (j >= multiAnswerButtonObjects[i].Count)
                        CreateMultiAnswerButtonObject(i, j);
                    GameObject go = multiAnswerButtonObjects[i][j];
                    // Grid buttons show the answer id; the column headers above them show the full
                    // answer text.
                    go.GetComponentInChildren<Text>().text = multiAnswerStrings[j].id;
                    // Clears selection marks left from an earlier task that reused this button.
                    SetCircleImageActive(go, false);
                    go.SetActive(true);

                    RectTransform rectTransform = go.GetComponent<RectTransform>();
                    rectTransform.anchorMin = new Vector2(answerLeftAnchorRoot * j, 1.0f - (yAnchorRoot * i + yAnchorSpan));
                    rectTransform.anchorMax = new Vector2(rectTransform.anchorMin.x + answerAnchorSpan, 1.0f - (yAnchorRoot * i));
                }
            }
        }
    }

    /// <summary>
    /// An explicit button takes priority. Otherwise the arrow goes on the continue button if
    /// ShowContinueArrow is set, or it is hidden and its text reset. baseStageInfo is null-checked
    /// because ResetTask clears it.
    /// </summary>
    private void AttachArrowGameObject(Button button = null)
    {
        RectTransform rectTransform = button != null
            ? button.GetComponent<RectTransform>()
            : baseStageInfo != null && baseStageInfo.ShowContinueArrow
                ? continueButton.GetComponent<RectTransform>()
                : null;
        if (rectTransform != null)
        {
            arrowGameObject.transform.SetParent(rectTransform, false);
            arrowGameObject.GetComponentInChildren<LocalizedText>().SetText(configurationOptions.TapArrowText);
            arrowGameObject.SetActive(true);
        }
        else
        {
            arrowGameObject.GetComponentInChildren<LocalizedText>().ResetText();
            arrowGameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Builds one JSON object per question for the log. Single mode gives one entry, plus IsCorrect
    /// only under CorrectAnswerCheckType. Multi mode gives one entry per question, where an
    /// unanswered question records index -1 and "n/a".
    /// </summary>
    private JsonArray GetAnswers()
    {
        JsonArray answers = new JsonArray();
        if (baseStageInfo is QuestionSingleStageInfo qse)
        {
            JsonObject answer = new JsonObject();
            answer["QuestionIndex"] = 0;
            answer["QuestionText"] = qse.QuestionText;
            answer["AnswerIndex"] = selectedAnswerIndex;
            answer["AnswerTitle"] = qse.Answers[selectedAnswerIndex].AnswerTitle;
            answer["AnswerText"] = qse.Answers[selectedAnswerIndex].AnswerText;

            switch (qse.AnswerCheckType)
            {
                case CorrectAnswerCheckType correctAnswer:
                    bool isCorrect = correctAnswer.CorrectAnswerTitle == qse.Answers[selectedAnswerIndex].AnswerTitle;
                    answer["IsCorrect"] = isCorrect;
                    break;
            }

            answers.Add(answer);
        }
        else if (baseStageInfo is QuestionMultiStageInfo)
        {
            for (int i = 0; i < multiQuestionStrings.Count; i++)
            {
                JsonObject answer = new JsonObject();
                answer["QuestionIndex"] = i;
                answer["QuestionTitle"] = multiQuestionStrings[i].id;
                answer["QuestionText"] = multiQuestionStrings[i].text;
                int selectedIndex = selectedMultiAnswerIndex[i];
                answer["AnswerIndex"] = selectedIndex;
                answer["AnswerTitle"] = selectedIndex >= 0 ? multiAnswerStrings[selectedIndex].id : "n/a";
                answer["AnswerText"] = selectedIndex >= 0 ? multiAnswerStrings[selectedIndex].text : "n/a";
                answers.Add(answer);
            }
        }
        return answers;
    }

    private void FinishTask()
    {
        // Logging and output population must come before ResetTask, which nulls baseStageInfo and
        // clears the lists GetAnswers reads.
        LogManager.LogQuestionnaireTask(taskStartTime, baseStageInfo.Serialize(), GetAnswers());
        baseStageInfo.PopulateScriptContextOutputs(scriptContext);
        PlayerData.Save();
        ResetTask();

        // Stays disabled until FocusAcquired enables it again.
        continueButton.interactable = false;
        if (quitting)
        {
            // Cleared before aborting so the next task does not start in quitting state.
            quitting = false;
            BatteryManager.AbortBattery();
        }
        else BatteryManager.AdvanceBatteryStage();
        // Cleared last so Update does not call FinishTask again next frame.
        finishTask = false;
        correctAnswerDisplayed = false;
    }

    /// <summary>
    /// Pooled UI objects are not destroyed here; the next BeginTask hides them through HideAllUI.
    /// </summary>
    private void ResetTask()
    {
        baseStageInfo = null;
        taskStartTime = 0;
        multiQuestionStrings.Clear();
        multiAnswerStrings.Clear();
        selectedMultiAnswerIndex.Clear();
    }

    private void HideAllUI()
    {
        // Clears the highlight left by a previous Select call on an answer button.
        EventSystem.current.SetSelectedGameObject(null);
        continueButton.gameObject.SetActive(false);
        singleQuestionText.gameObject.SetActive(false);
        singleAnswerPanel.gameObject.SetActive(false);
        multiAnswerPanel.gameObject.SetActive(false);
        multiAnswerButtonPanel.gameObject.SetActive(false);
        multiQuestionPanel.gameObject.SetActive(false);
        foreach (GameObject go in singleAnswerObjects)
            go.SetActive(false);
        foreach (List<GameObject> list in multiAnswerButtonObjects)
            foreach (GameObject go in list)
                go.SetActive(false);
        foreach (GameObject go in multiAnswerTextObjects)
            go.SetActive(false);
        foreach (GameObject go in multiQuestionTextObjects)
            go.SetActive(false);
    }

    private void ContinueButtonPressed()
    {
        // Local flag that shadows the field; it is copied to the field at the end so Update
        // finishes the task on its next frame.
        bool finishTask = true;
        if (baseStageInfo is QuestionSingleStageInfo qse)
        {
            qse.AnswerVariable = qse.Answers[selectedAnswerIndex].AnswerTitle;

            // On the first press under a correct-answer check, this shows the matching feedback
            // image, locks all answers, and defers finishing to the Update timeout. Without such a
            // check the task finishes right away.
            if (!correctAnswerDisplayed)
            {
                if (qse.AnswerCheckType is CorrectAnswerCheckType correctAnswer)
                {
                    if (correctAnswer.CorrectAnswerTitle == qse.Answers[selectedAnswerIndex].AnswerTitle)
                    {
                        RawImage correctImage = singleAnswerObjects[selectedAnswerIndex]
                            .GetComponentsInChildren<RawImage>(true)
                            .FirstOrDefault(image => image.gameObject.name == "CorrectImage");
                        if (correctImage != null) correctImage.gameObject.SetActive(true);
                    }
                    else
                    {
                        RawImage incorrectImage = singleAnswerObjects[selectedAnswerIndex]
                            .GetComponentsInChildren<RawImage>(true)
                            .FirstOrDefault(image => image.gameObject.name == "IncorrectImage");
                        if (incorrectImage != null) incorrectImage.gameObject.SetActive(true);
                    }
                    foreach (GameObject go in singleAnswerObjects)
                        go.GetComponentInChildren<Button>().interactable = false;
                    correctAnswerDisplayed = true;
                    finishTask = false;
                    correctAnswerDisplayedTime = Epoch.Time;
                }
            }
        }
        else if (baseStageInfo is QuestionMultiStageInfo qme && !qme.GridLayout)
        {
            // List mode moves to the next page and swipes the panel, updating the text inside the
            // swipe callback. Continue is hidden until an answer is chosen. After the last page
            // the flow falls through to finish, and grid mode always falls through.
            multiQuestionCurrentIndex++;
            if (multiQuestionCurrentIndex < multiQuestionStrings.Count)
            {
                menuManager.SimulatePanelSwipe(this, () =>
                {
                    singleQuestionText.text = multiQuestionStrings[multiQuestionCurrentIndex].text;
                    EventSystem.current.SetSelectedGameObject(null);
                });
                continueButton.gameObject.SetActive(false);
                return;
            }
        }

        continueButton.interactable = false;
        continueButton.gameObject.SetActive(false);
        this.finishTask = finishTask;
    }

    private void QuitButtonPressed()
    {
        // Only Yes confirms the quit; No leaves the task running, and any other response is
        // logged.
        ModalDialog.ShowSimpleModal(
            mode: ModalDialog.Mode.YesNo,
            title: "Confirm Quit",
            message: $"Are you sure you want to quit the current battery?",
            callback: response =>
            {
                switch (response)
                {
                    case ModalDialog.Response.Yes:
                        ConfirmQuit();
                        break;
                    case ModalDialog.Response.No:
                        break;
                    default:
                        Debug.LogError(string.Format(
                            "Unexpected ModalDialog.Response: {0}",
                            response));
                        break;
                }
            });
    }

    private void ConfirmQuit()
    {
        // Stops audio first; Update then sees quitting, and FinishTask aborts the battery instead
        // of advancing it.
        clipPlayer.Stop(false);
        quitting = true;
    }

    public override void FocusAcquired()
    {
        base.FocusAcquired();
        // Re-enables the continue button that FinishTask and ContinueButtonPressed disable.
        continueButton.interactable = true;
    }

    private void ApplyConfiguration()
    {
        // Cached for AttachArrowGameObject, which reads TapArrowText from it.
        configurationOptions = BatteryManager.GetConfiguration<ConfigurationOptions>();
        continueButton.GetComponent<LocalizedButton>().SetText(configurationOptions.ContinueButtonText);
    }

    public override void FocusLost()
    {
        base.FocusLost();
    }

    /// <summary>
    /// Stage configuration fetched through BatteryManager.GetConfiguration; in this class Landscape
    /// decides WantPortrait, ContinueButtonText labels the continue button and TapArrowText labels
    /// the arrow.
    /// </summary>
    [PropertyChoiceTitle("Question Options", "QuestionOptions")]
    [StringFieldDisplay(nameof(ContinueButtonText), "Continue Button Text", "Continue")]
    [StringFieldDisplay(nameof(TapArrowText), "Tap Arrow Text", "TAP")]
    [StringFieldDisplay(nameof(NextWordButtonText), "Next Word Button Text", "Next Word")]
    [StringFieldDisplay(nameof(YesButtonText), "Yes Button Text", "YES")]
    [StringFieldDisplay(nameof(NoButtonText), "No Button Text", "NO")]
    [StringFieldDisplay(nameof(SayTheWordsText), "Say the Words Text", "Say the Words")]
    [StringFieldDisplay(nameof(TimesUpText), "Time's Up Text", "Time's up")]
    [StringFieldDisplay(nameof(InstructionsTitleText), "Instructions Title Text", "Instructions")]
    [StringFieldDisplay(nameof(ShowWordsTitleText), "Show Words Title Text", "Word List")]
    [StringFieldDisplay(nameof(RecognitionTitleText), "Recognition Title Text", "Word List Recognition")]
    [BoolDisplay(nameof(Landscape), "Landscape Orientation", false)]

    public class ConfigurationOptions : CommonPropertyGroup, IBatteryStageConfiguration
    {
        public string BatteryStageName => "Question";

        [DisplayInputField(nameof(ContinueButtonText))]
        public string ContinueButtonText { get; set; }

        [DisplayInputField(nameof(TapArrowText))]
        public string TapArrowText { get; set; }

        [DisplayInputField(nameof(NextWordButtonText))] public string NextWordButtonText { get; set; }
        [DisplayInputField(nameof(YesButtonText))] public string YesButtonText { get; set; }
        [DisplayInputField(nameof(NoButtonText))] public string NoButtonText { get; set; }
        [DisplayInputField(nameof(SayTheWordsText))] public string SayTheWordsText { get; set; }
        [DisplayInputField(nameof(TimesUpText))] public string TimesUpText { get; set; }
        [DisplayInputField(nameof(InstructionsTitleText))] public string InstructionsTitleText { get; set; }
        [DisplayInputField(nameof(ShowWordsTitleText))] public string ShowWordsTitleText { get; set; }
        [DisplayInputField(nameof(RecognitionTitleText))] public string RecognitionTitleText { get; set; }

        [DisplayInputField(nameof(Landscape))]
        public bool Landscape { get; set; }

    }
}
