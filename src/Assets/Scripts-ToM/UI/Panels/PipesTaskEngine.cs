/*
 * Runs a listening task over a 4-by-8 grid of pipe buttons, one per color and number pair, whose
 * presses turn pipe cells toward a hidden path. BeginTask sets up the assessment, adaptive
 * algorithm and log file, then StartNewRound builds the labels, grid and buttons and SetNextTrial
 * picks a target cell and two masker cells for the stimulus renderer. Update polls the renderer
 * and clip player to move listenState from loading to ready, playing and finished; ListenPressed
 * and PipeButtonClicked drive the remaining steps. listenState is the shared gate: SetState
 * enables the matching controls, and each handler ignores input outside its states. After enough
 * hint presses, Solve gives a limited press budget to finish the path, and each finished round
 * either starts another or ends the task once the algorithm is done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Audio;
using RALNOFEN.IO;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using LightJson;

using Stimuli;
using Stimuli.Pipes;
using PipeGrid = Stimuli.Pipes.SpaceRacePipeGrid;
using PipeType = Stimuli.Pipes.SpaceRacePipeType;
using PipeState = Stimuli.Pipes.SpaceRacePipeState;
using Stimuli.PreBuiltNoise;
using Stimuli.SpatialRelease;

using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

// ReSharper disable RedundantStringFormatCall
// ReSharper disable RedundantUsingDirective

public class PipesTaskEngine : RALNOFEN.UI.Panels.ModePanel
{
	/// <summary>
	/// Pairs a row's display name with the text color of its label; its place in colorInfo is the
	/// row's color index.
	/// </summary>
	private class ColorInfo
	{
		public string Name { get; private set; }
		public Color Color { get; private set; }

		public ColorInfo(string name, Color color)
		{
			Name = name;
			Color = color;
		}
	}

	/// <summary>
	/// Stages of one trial and round; SetState decides which controls each stage enables.
	/// </summary>
	private enum ListenState
	{
		Initializing = 0,
		PlayAfterInitializing,
		ReadyToPlay,
		Playing,
		FinishedPlaying,
		Solving,
		ShowingFailedState,
		ShowingSolvedState,
		Complete
	}

	// Public References
	[Header("Engine References")]
	[SerializeField] RALNOFENClipPlayer clipPlayer;

	// Public Handles
	[Header("Task Elements")]
	[SerializeField] GameObject gridPanel;
	[SerializeField] Text scoreText;
	[SerializeField] Button listenButton;
	[SerializeField] Button solveButton;
	[SerializeField] Button quitButton;

	[Header("Prefabs")]
	[SerializeField] GameObject ukPipe;
	[SerializeField] GameObject lrPipe;
	[SerializeField] GameObject tbPipe;
	[SerializeField] GameObject ltPipe;
	[SerializeField] GameObject lbPipe;
	[SerializeField] GameObject rtPipe;
	[SerializeField] GameObject rbPipe;
	[SerializeField] GameObject colorLabel;

	[Header("Textures")]
	[SerializeField] Sprite filledHPipe;
	[SerializeField] Sprite filledLPipe;

	//--

	const int NUM_COLORS = 4;
	const int NUM_VALUES = 8;
	
	/// <summary>
	/// 32 cells, one per value and color pair; pipeGrid.SeparateIndex splits a cell index into the
	/// value (Item1) and color (Item2) used for rows and columns.
	/// </summary>
	const int NUM_BUTTONS = NUM_COLORS * NUM_VALUES;

	/// <summary>
	/// Order matters: entry i styles color row i, with row 0 drawn at the top.
	/// </summary>
	readonly ColorInfo[] colorInfo =
		{
			new ColorInfo("Blue", new Color(0.0f, 0.0f, 0.8f, 1.0f)),
			new ColorInfo("Red", new Color(0.8f, 0.0f, 0.0f, 1.0f)),
			new ColorInfo("White", new Color(0.7f, 0.7f, 0.7f, 1.0f)),
			new ColorInfo("Green", new Color(0.0f, 0.8f, 0.0f, 1.0f)),
		};

	/// <summary>
	/// Indexed by (int)PipeType so a cell's current pipe type selects the prefab used to rebuild
	/// its button.
	/// </summary>
	readonly GameObject[] pipeTypePrefabs = new GameObject[6];

	readonly bool[] trialSet = { true };

	// Debug Info
	int trialNum = 0;
	int gridNum = 0;
	int gridTrialNum = 0;
	double taskStartTime = -1;
	double presentationTime = -1;
	AssessmentInfo assessment;
	string assessmentName = "";

	// Scripting Context
	GlobalRuntimeContext scriptContext;
	bool quitting = false;

	// Scoring
	int numClues = 0;
	int numErrors = 0;
	int currentScore = 0;
	int previousRoundsScore = 0;

	// Trial Data
	int correctButton = -1;
	int incorrectButton0 = -1;
	int incorrectButton1 = -1;
	/// <summary>
	/// Hint presses still needed before Solve becomes available; set per round from the starting
	/// score.
	/// </summary>
	int requiredHintsRemaining = -1;

	// Current Task State
	ListenState listenState = ListenState.Initializing;
	/// <summary>
	/// Press budget for the solve phase; reaching zero before the path is complete fails the round.
	/// </summary>
	int solvePressesRemaining = -1;
	int solvePressCount = 0;

	// Task-Related Variables
	bool algorithmDone = false;
	float gridPanelWidth;
	float gridPanelHeight;
	float buttonSize;
	PipeGrid pipeGrid;
	ICRMPipesTask crmPipesTask;
	IBinaryOutcomeAlgorithm algorithm;

	readonly List<Text> labelTexts = new List<Text>();
	readonly Button[] pipeButtons = new Button[NUM_BUTTONS];
	/// <summary>
	/// Base tint per button, kept so SetGridInteractable can restore it after a red failure
	/// override.
	/// </summary>
	readonly Color[] pipeButtonEnabledColor = new Color[NUM_BUTTONS];


	/// <summary>
	/// Maps each pipe type to its prefab and wires the three control buttons; Quit starts hidden.
	/// </summary>
	void Awake()
	{
		// Prefab setup
		pipeTypePrefabs[(int)PipeType.LR] = lrPipe;
		pipeTypePrefabs[(int)PipeType.LT] = ltPipe;
		pipeTypePrefabs[(int)PipeType.LB] = lbPipe;
		pipeTypePrefabs[(int)PipeType.RT] = rtPipe;
		pipeTypePrefabs[(int)PipeType.RB] = rbPipe;
		pipeTypePrefabs[(int)PipeType.TB] = tbPipe;

		// Register button behavior
		listenButton.onClick.AddListener(ListenPressed);
		solveButton.onClick.AddListener(SolvePressed);
		quitButton.onClick.AddListener(QuitPressed);
		quitButton.gameObject.SetActive(false);
	}


	void Update()
	{
		// stim is null before BeginTask and after FocusLost, so nothing is polled then.
		if (stim == null)
		{
			return;
		}

		// Set by ConfirmQuit; FinishTask clears the flag, so the task is finished only once.
		if (quitting)
		{
			FinishTask();
			return;
		}

		switch (listenState)
		{
		case ListenState.Initializing:
		case ListenState.PlayAfterInitializing:
			// Loading is polled each frame until every sound is ready.
			if (stim != null && stim.AllSoundsReady)
			{
				if (!string.IsNullOrEmpty(stim.errorReport))
				{
					ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok, "Stimulus Error", stim.errorReport);
					stim.errorReport = null;
					ConfirmQuit();
					return;
				}
				else if (stim.cachedExceptions.Count == 0)
				{
					// Read before SetState, which overwrites listenState, so a Listen press made
					// during loading still plays once ready.
					bool playAfterInitializing = listenState == ListenState.PlayAfterInitializing;
					SetState(ListenState.ReadyToPlay);
					if (playAfterInitializing)
					{
						ListenPressed();
					}
				}
			}
			break;
		case ListenState.Playing:
			if (!string.IsNullOrEmpty(stim.errorReport))
			{
				ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok, "Stimulus Error", stim.errorReport);
				stim.errorReport = null;
				ConfirmQuit();
				return;
			}
			else if (stim.cachedExceptions.Count == 0)
			{
				// Stays in Playing until the clip player stops, then opens the grid for a press.
				if (clipPlayer.IsPlaying)
				{
					break;
				}
				SetState(ListenState.FinishedPlaying);
			}
			break;
		case ListenState.Complete:
			if (!string.IsNullOrEmpty(stim.errorReport))
			{
				ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok, "Stimulus Error", stim.errorReport);
				stim.errorReport = null;
				ConfirmQuit();
			}
			else if (stim.cachedExceptions.Count == 0 && stim.AllSoundsReady && !clipPlayer.IsPlaying)
			{
				if (algorithmDone)
				{
					FinishTask();
				}
				else
				{
					StartNewRound();
				}
			}
			break;
		}
	}


	/// <summary>
	/// Picks the trial for the current grid: a target cell on the path that is not yet Correct,
	/// plus up to two distinct masker cells, and hands them to the renderer.
	/// </summary>
	void SetNextTrial()
	{
		correctButton = -1;
		incorrectButton0 = -1;
		incorrectButton1 = -1;

		SelectionNumber targetNumber = SelectionNumber.MAX;
		SelectionColor targetColor = SelectionColor.MAX;
		SelectionNumber masker0Number = SelectionNumber.MAX;
		SelectionColor masker0Color = SelectionColor.MAX;
		SelectionNumber masker1Number = SelectionNumber.MAX;
		SelectionColor masker1Color = SelectionColor.MAX;

		// Path cells already turned Correct count as incorrect choices, so they can serve as
		// maskers but never as targets.
		List<int> correctButtons = Enumerable.Range(0, pipeGrid.CellCorrect.Length).Where(i => pipeGrid.CellCorrect[i] && pipeGrid.CellState[i] != PipeState.Correct).ToList();
		List<int> incorrectButtons = Enumerable.Range(0, pipeGrid.CellCorrect.Length).Where(i => !pipeGrid.CellCorrect[i] || pipeGrid.CellState[i] == PipeState.Correct).ToList();
		if (correctButtons.Count > 0)
		{
			int cbIndex = UnityEngine.Random.Range(0, correctButtons.Count);
			correctButton = correctButtons[cbIndex];
			var t = pipeGrid.SeparateIndex(correctButton);
			targetNumber = (SelectionNumber)t.Item1;
			targetColor = (SelectionColor)t.Item2;
		}

		if (incorrectButtons.Count > 0)
		{
			int ibIndex = UnityEngine.Random.Range(0, incorrectButtons.Count);
			incorrectButton0 = incorrectButtons[ibIndex];
			// Removing the first masker keeps the second one distinct from it.
			incorrectButtons.RemoveAt(ibIndex);
			var t = pipeGrid.SeparateIndex(incorrectButton0);
			masker0Number = (SelectionNumber)t.Item1;
			masker0Color = (SelectionColor)t.Item2;
		}

		if (incorrectButtons.Count > 0)
		{
			int ibIndex = UnityEngine.Random.Range(0, incorrectButtons.Count);
			incorrectButton1 = incorrectButtons[ibIndex];
			var t = pipeGrid.SeparateIndex(incorrectButton1);
			masker1Number = (SelectionNumber)t.Item1;
			masker1Color = (SelectionColor)t.Item2;
		}

		Debug.Log(string.Format("Correct: {0}, {1}", targetNumber, targetColor));
		Debug.Log(string.Format("Incorrect 0: {0}, {1}", masker0Number, masker0Color));
		Debug.Log(string.Format("Incorrect 1: {0}, {1}", masker1Number, masker1Color));

		// set task information based on correct / incorrect buttons
		spatialReleaseStim.SetTrialInfo(targetNumber, targetColor, masker0Number, masker0Color, masker1Number, masker1Color);

		stim.BuildSet(trialSet);
		// Update moves this to ReadyToPlay once the new set's sounds are ready.
		SetState(ListenState.Initializing);
	}


	/// <summary>
	/// Plays the trial's stimulus; a press during loading is remembered and replayed by Update, and
	/// presses in other states are ignored.
	/// </summary>
	void ListenPressed()
	{
		switch(listenState)
		{
		case ListenState.Initializing:
			SetState(ListenState.PlayAfterInitializing);
			break;
		case ListenState.ReadyToPlay:
			{
				presentationTime = Epoch.Time;
				stimulus = stim.GetClips().First();

				clipPlayer.PlayStream(stimulus, false);
				// Each listen costs one point through UpdateScore.
				numClues++;

				UpdateScore();
				SetState(ListenState.Playing);
			}
			break;
		}
	}


	/// <summary>
	/// From ReadyToPlay, enters the solve phase with a press budget; from a shown result, it acts
	/// as Next Level.
	/// </summary>
	void SolvePressed()
	{
        switch (listenState)
        {
            case ListenState.ReadyToPlay:
                {
                    // Determine how many presses we have to make

					int numRotations = 0;
					for (int i = 0; i < pipeGrid.CellCorrect.Length; ++i)
					{
						if (pipeGrid.CellCorrect[i])
						{
							switch (pipeGrid.CellState[i])
							{
								case PipeState.Unrevealed:
									numRotations += 2;
									break;
								case PipeState.Rotated90:
									numRotations += 1;
									break;
								case PipeState.Rotated180:
									numRotations += 2;
									break;
								case PipeState.Rotated270:
									numRotations += 3;
									break;
							}
						}
					}

					// Four spare presses over the exact count, so the example above allows 13.
					solvePressesRemaining = numRotations + 4;
                    solvePressCount = 0;
                    LogManager.LogPipesSolvePressed(solvePressesRemaining);
                    SetState(ListenState.Solving);
                }
                break;
            case ListenState.ShowingFailedState:
            case ListenState.ShowingSolvedState:
                {
                    SetState(ListenState.Complete);
                }
                break;
        }
	}


	/// <summary>
	/// Asks for confirmation; only Yes quits, and other responses are logged as unexpected.
	/// </summary>
	void QuitPressed()
	{
		ModalDialog.ShowSimpleModal(
			ModalDialog.Mode.YesNo, 
			"Confirm Quit",
			"Are you sure you want to quit?",
			(response) =>
			{
				switch (response)
				{
					case ModalDialog.Response.Yes:
						ConfirmQuit();
						break;
					case ModalDialog.Response.No:
						break;
					default:
						Debug.LogError(string.Format("Unexpected ModalDialog.Response: {0}", response));
						break;
				}
			}
		);
	}


	/// <summary>
	/// Stops playback and lets the next Update call FinishTask, which aborts the battery.
	/// </summary>
	void ConfirmQuit()
	{
		clipPlayer.Stop(false);
		quitting = true;
	}


	/// <summary>
	/// Resets all counters, prepares the assessment, stimulus, algorithm and log file, sizes the
	/// grid and builds the first round.
	/// </summary>
	public void BeginTask(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
	{
		this.scriptContext = scriptContext;
		quitting = false;

		numClues = 0;
		numErrors = 0;
		currentScore = 0;
		previousRoundsScore = 0;

		// Set directly, so the first SetState(Initializing) returns early; that is why the listen
		// and solve buttons are disabled explicitly below.
		listenState = ListenState.Initializing;

		incorrectButton0 = -1;
		incorrectButton1 = -1;
		requiredHintsRemaining = -1;
		solvePressesRemaining = -1;

		algorithmDone = false;
		trialNum = 0;
		gridNum = 0;
		gridTrialNum = 0;

		SetButtonInteractable(listenButton, false);
		SetButtonInteractable(solveButton, false);

		assessment = assessmentInfo.Clone();
		assessment.InitializeParameters(scriptContext);
		crmPipesTask = assessment.TaskConfiguration as ICRMPipesTask;
		// With the wrong task type the method returns before stim is set, so Update stays idle and
		// closing the dialog advances the battery.
		if (crmPipesTask == null)
		{
			ModalDialog.ShowSimpleModal(ModalDialog.Mode.Ok, "Unknown Failure", "PipesTaskEngine received inappropriate Stimulus type.  Report to developer.", (_) => BatteryManager.AdvanceBatteryStage());
			return;
		}

		stim = assessment.StimulusCollection.ConstructSound(1);
		spatialReleaseStim = stim.GetSRPipesRenderer();
		assessment.InitializeScripts(scriptContext);

		algorithm = crmPipesTask.GetAlgorithm();
		algorithm.Initialize(0.5 / 16.0);
		assessment.InitializeAssessment();

		// Forces layout so the panel rect read below has its current size.
		Canvas.ForceUpdateCanvases();

		RectTransform panelRect = gridPanel.GetComponent<RectTransform>();
		gridPanelWidth = panelRect.rect.width;
		gridPanelHeight = panelRect.rect.height;

		// Eight columns and five rows (four colors plus the number row); e.g. an 800 by 400 panel
		// gives min(100, 80) = 80.
		buttonSize = Mathf.Min(gridPanelWidth / (float)NUM_VALUES, gridPanelHeight / (float)(NUM_COLORS + 1));

		taskStartTime = Epoch.Time;
		assessmentName = assessment.Name;
		// Unnamed assessments take a name built from their stimulus titles, then sanitized for use
		// as a file name.
		if (string.IsNullOrEmpty(assessmentName))
			assessmentName = "CustomPipes_" + string.Join("_", assessment.StimulusCollection.Stimuli.Select(x => x.ItemTitle));
		assessmentName = FilePath.SanitizeForFilename(assessmentName, ' ', "CustomPipesAssessment");

		LogManager.CreateNewAssessmentLogFile(assessmentName, TaskType.CRMPipes, assessment, scriptContext.Serialize());

		StartNewRound();
		SetNextTrial();
	}


	IBGCStream stimulus;
	SpatialReleasePipesRenderer spatialReleaseStim;
	StimulusCollectionRenderer stim;

	/// <summary>
	/// Banks the previous round's score, rebuilds labels and a fresh grid of unrevealed buttons,
	/// and sets up the round's first trial.
	/// </summary>
	void StartNewRound()
	{
		solveButton.GetComponentInChildren<Text>().text = "Solve";

		// A failed round has currentScore set to 0, so it adds nothing here.
		previousRoundsScore += currentScore;
		currentScore = 0;
		numClues = 0;
		numErrors = 0;

		// Must run first so labelTexts indices 0 to 3 are this round's color labels.
		CleanupButtons();

		int minTextSize = 256;
		for (int i = 0; i < NUM_COLORS; ++i)
		{
			CreateLabel(-1, i, colorLabel);
			// All color labels share the smallest best-fit size, capped at 256, so they render at
			// one size.
			minTextSize = Math.Min(minTextSize, labelTexts[i].resizeTextMaxSize);
		}
		for (int i = 0; i < NUM_COLORS; i++)
		{
			labelTexts[i].resizeTextMaxSize = minTextSize;
		}
        for (int i = 0; i < NUM_VALUES; ++i)
        {
            CreateLabel(i, NUM_COLORS, colorLabel);
        }

        // The grid must exist before CreateButton and UpdateScore, which both read it.
        pipeGrid = new PipeGrid(NUM_VALUES, NUM_COLORS);

		for (int i = 0; i < NUM_BUTTONS; ++i)
		{
			CreateButton(i, ukPipe);
		}

		UpdateScore();

		// With no clues or errors yet, this equals the path length, e.g. a 10-cell path gives 20 /
		// 2 = 10 required hints.
		requiredHintsRemaining = currentScore / 2;
		LogManager.LogPipesNewGrid(pipeGrid.CorrectGridJson, pipeGrid.CellCorrectJson);
		gridNum++;
		gridTrialNum = 0;

		SetNextTrial();
	}


	/// <summary>
	/// Logs outputs, saves player data, then aborts the battery if quitting or advances it
	/// otherwise.
	/// </summary>
	void FinishTask()
	{
		JsonArray outputs = assessment.PopulateOutputs(scriptContext);
		LogManager.LogAssessment(assessmentName, taskStartTime, outputs, scriptContext.Serialize());

		PlayerData.Save();

		if (quitting)
		{
			quitting = false;
			BatteryManager.AbortBattery();
		}
		else
		{
			BatteryManager.AdvanceBatteryStage();
		}
	}


    /// <summary>
    /// Adds a label to labelTexts: a color name in the left column, or with colorIndex NUM_COLORS a
    /// number under value column valueIndex.
    /// </summary>
    void CreateLabel(int valueIndex, int colorIndex, GameObject prefab)
    {
        GameObject newLabel = Instantiate(prefab, gridPanel.transform, false);
        var newLabelText = newLabel.GetComponent<Text>();
        labelTexts.Add(newLabelText);
        SetRectTransform(newLabel, colorIndex, valueIndex);

		if (colorIndex >= 0 && colorIndex < NUM_COLORS)
		{
			newLabelText.color = colorInfo[colorIndex].Color;
			newLabelText.text = colorInfo[colorIndex].Name.ToUpperInvariant();
			newLabelText.alignment = TextAnchor.MiddleLeft;
			newLabelText.fontSize = 55;

			// Measures the best-fit size at scale 1 for the label's rect and stores it as the
			// maximum, so StartNewRound can compare the color labels' sizes.
			newLabelText.cachedTextGenerator.Invalidate();
			Vector2 extents = newLabelText.GetComponent<RectTransform>().rect.size;
			TextGenerationSettings settings = newLabelText.GetGenerationSettings(extents);
			settings.scaleFactor = 1.0f;
			newLabelText.cachedTextGenerator.Populate(newLabelText.text, settings);
			newLabelText.resizeTextMaxSize = newLabelText.cachedTextGenerator.fontSizeUsedForBestFit;
		}
		else
		{
			newLabelText.color = Color.white;
			newLabelText.text = (valueIndex + 1).ToString();
			newLabelText.alignment = TextAnchor.UpperCenter;
			newLabelText.fontSize = 128;
		}

    }


	/// <summary>
	/// Instantiates a cell button from the given prefab at its grid position and stores it in
	/// pipeButtons at buttonIndex.
	/// </summary>
	void CreateButton(int buttonIndex, GameObject prefab)
	{
		var pipeType = pipeGrid.SeparateIndex(buttonIndex);
        int valueIndex = pipeType.Item1;
        int colorIndex = pipeType.Item2;

		GameObject newButtonObj = Instantiate(prefab, gridPanel.transform, false);
		Button newButton = newButtonObj.GetComponent<Button>();
		pipeButtons[buttonIndex] = newButton;

		SetRectTransform(newButtonObj, colorIndex, valueIndex);

		Image buttonImage = newButtonObj.GetComponent<Image>();
		// Unrevealed cells are grey and revealed pipes white; this tint becomes the enabled color.
		buttonImage.color = prefab == ukPipe ? new Color(0.7f, 0.7f, 0.7f, 1.0f) : Color.white;
		pipeButtonEnabledColor[buttonIndex] = buttonImage.color;

		ColorBlock colorBlock = newButton.colors;
		colorBlock.disabledColor = new Color(0.8f, 0.8f, 0.8f, 1.0f);
		newButton.colors = colorBlock;

		Text newButtonText = newButtonObj.GetComponentInChildren<Text>();
		newButtonText.color = Color.white;
		newButtonText.text = (valueIndex + 1).ToString();
		newButtonText.enabled = false;

		// buttonIndex is a parameter, so each listener keeps its own cell index.
		newButton.onClick.AddListener(() => { PipeButtonClicked(buttonIndex); });
	}


	/// <summary>
	/// Places an object by cell, with row y = buttonSize * (NUM_COLORS - color + 0.5); e.g. size
	/// 80, value 2, color 1 gives (200, 280). value -1 gives a double-wide label centered one cell
	/// left of the grid.
	/// </summary>
	void SetRectTransform(GameObject obj, int color, int value)
	{
		var rect = obj.GetComponent<RectTransform>();

		if (value == -1)
		{
			rect.sizeDelta = new Vector2(2 * buttonSize, buttonSize);
			rect.anchoredPosition = new Vector2(-buttonSize, buttonSize * (NUM_COLORS - color + 0.5f));
		}
		else
		{
			rect.sizeDelta = new Vector2(buttonSize, buttonSize);
			rect.anchoredPosition = new Vector2(buttonSize * (value + 0.5f), buttonSize * (NUM_COLORS - color + 0.5f));
		}
	}


	/// <summary>
	/// Destroys every label and button and clears the references so the arrays can be rebuilt.
	/// </summary>
	void CleanupButtons()
    {
        foreach (var text in labelTexts)
        {
            Destroy(text.gameObject);
        }
        labelTexts.Clear();
        
		for (int i = 0; i < NUM_BUTTONS; ++i)
		{
			if (pipeButtons[i] != null)
			{
				Destroy(pipeButtons[i].gameObject);
				pipeButtons[i] = null;
			}
		}
	}


	/// <summary>
	/// Handles a cell press: in hint mode it scores and logs the trial, in solve mode it spends
	/// budget; either way it turns the cell, rebuilds its button and checks whether the round has
	/// ended.
	/// </summary>
	void PipeButtonClicked(int buttonIndex)
	{
        if (listenState != ListenState.FinishedPlaying && listenState != ListenState.Solving)
        {
            return;
        }

        bool isSolve = listenState == ListenState.Solving;
        if (isSolve)
        {
            --solvePressesRemaining;
        }
        else if (requiredHintsRemaining > 0)
        {
            --requiredHintsRemaining;
        }
		
		// The button is rebuilt below with the prefab for its new pipe type; it must exist again
		// before SetNextTrial or SetState, since SetGridInteractable touches every entry.
		Destroy(pipeButtons[buttonIndex].gameObject);
		pipeButtons[buttonIndex] = null;

		var t = pipeGrid.SeparateIndex(buttonIndex);
        SelectionNumber oldPressedColor = (SelectionNumber)t.Item1;
        SelectionColor oldPressedValue = (SelectionColor)t.Item2;
		bool pressIsCorrect = false;

        if (!isSolve)
        {
            if (correctButton != -1)
            {
                bool wasCorrect = buttonIndex == correctButton;
                LogManager.LogPipesTrial(
                    trialNum,
					gridNum,
                    gridTrialNum,
                    spatialReleaseStim.GetTargetTrackInfo(),
                    spatialReleaseStim.GetTargetMaskerAInfo(),
                    spatialReleaseStim.GetTargetMaskerBInfo(),
                    oldPressedValue,
                    oldPressedColor,
                    wasCorrect,
                    presentationTime,
                    Epoch.Time,
                    assessment.GetLoggedParameters(),
					algorithm.GetTrialMetaData()
                );
                pressIsCorrect = wasCorrect;

                // Feed the result back to the algorithm.
                algorithm.SubmitTrialResult(wasCorrect);

                trialNum++;
                gridTrialNum++;

                // The algorithm's completion is logged once; the task ends only after the current
                // round reaches Complete.
                if (!algorithmDone && algorithm.IsDone())
                {
                    Debug.Log("Algorithm done!");
                    LogManager.LogPipesAlgorithmComplete(assessment.PopulateOutputs(scriptContext));
                    algorithmDone = true;
                }

                if (!wasCorrect)
                {
                    ++numErrors;
                    UpdateScore();
                }
                correctButton = -1;
            }

            incorrectButton0 = -1;
            incorrectButton1 = -1;
        }
        else
        {
            LogManager.LogPipesSolveInput(solvePressCount, oldPressedValue, oldPressedColor);
        }

		// Straight pipes look the same after a half turn, so their transitions skip states.
		bool isStraight = pipeGrid.CorrectGrid[buttonIndex] == PipeType.LR
			|| pipeGrid.CorrectGrid[buttonIndex] == PipeType.TB;

		// Each press steps a cell toward Correct; a correct hint press jumps straight to Correct,
		// and pressing a Correct cell turns it away again.
		switch (pipeGrid.CellState[buttonIndex])
		{
		case PipeState.Unrevealed:
			pipeGrid.CellState[buttonIndex] = PipeState.Rotated90;
			break;
		case PipeState.Rotated90:
			pipeGrid.CellState[buttonIndex] = PipeState.Correct;
			break;
		case PipeState.Rotated180:
			pipeGrid.CellState[buttonIndex] = pressIsCorrect ? PipeState.Correct : PipeState.Rotated90;
			break;
		case PipeState.Rotated270:
			pipeGrid.CellState[buttonIndex] = pressIsCorrect || isStraight ? PipeState.Correct : PipeState.Rotated180;
			break;
		case PipeState.Correct:
			if (pressIsCorrect)
				Debug.LogError("Hint was to press an already correct button!");
			pipeGrid.CellState[buttonIndex] = isStraight ? PipeState.Rotated90 : PipeState.Rotated270;
			break;
		}

        PipeType currentPipeType = PipeGrid.RotatePipe(pipeGrid.CorrectGrid[buttonIndex], pipeGrid.CellState[buttonIndex]);
		pipeGrid.CurrentGrid[buttonIndex] = currentPipeType;
		CreateButton(buttonIndex, pipeTypePrefabs[(int)currentPipeType]);

		List<int> buttonsToFlip;
		bool gridComplete = pipeGrid.IsGridComplete(out buttonsToFlip);
		bool roundOver = false;
        bool failed = false;
		// A finished path gets filled sprites on the cells the grid reports, curved or straight to
		// match their types.
		if (gridComplete && buttonsToFlip != null)
		{
			foreach (int i in buttonsToFlip)
			{
				PipeType pipeType = pipeGrid.CurrentGrid[i];
				if ((pipeType == PipeType.LT) || (pipeType == PipeType.RT) || (pipeType == PipeType.RB) || (pipeType == PipeType.LB))
				{
					pipeButtons[i].GetComponentInChildren<Image>().sprite = filledLPipe;
				}
				else if ((pipeType == PipeType.LR) || (pipeType == PipeType.TB))
				{
					pipeButtons[i].GetComponentInChildren<Image>().sprite = filledHPipe;
				}
			}

			roundOver = true;
		}
        else if (isSolve && solvePressesRemaining <= 0)
        {
            roundOver = true;
            failed = true;
            currentScore = 0;
        }
        else if (!isSolve)
        {
            // In hint mode an unfinished grid moves straight on to the next trial.
            SetNextTrial();
        }

		if (roundOver)
		{
		    LogManager.LogPipesGridComplete(!failed);
			SetState(failed ? ListenState.ShowingFailedState : ListenState.ShowingSolvedState);
			solveButton.GetComponentInChildren<Text>().text = "Next Level";
		}
	}


	/// <summary>
	/// Score is twice the path length minus listens and errors, floored at 0; e.g. length 10, 3
	/// listens, 2 errors gives 15, shown after the banked total.
	/// </summary>
	void UpdateScore()
	{
		currentScore = Math.Max(0, pipeGrid.CorrectPathLength * 2 - numClues - numErrors);
		if (scoreText != null)
		{
			scoreText.text = string.Format("{0:00}", previousRoundsScore + currentScore);
		}
	}


	/// <summary>
	/// Enables controls for the new state; every flag starts false, so states not listed disable
	/// listen, solve and grid. Repeated states return early.
	/// </summary>
	void SetState(ListenState newState)
	{
		if (listenState == newState)
		{
			return;
		}

		bool listenInteractable = false;
		bool solveInteractable = false;
		bool gridInteractable = false;
		Color? overrideColor = null;

		switch(newState)
		{
		case ListenState.ReadyToPlay:
			listenInteractable = true;
			// Solve stays disabled until the round's required hints are used up.
			solveInteractable = requiredHintsRemaining <= 0;
			break;
        case ListenState.FinishedPlaying:
        case ListenState.Solving:
            {
                gridInteractable = true;
            }
            break;
		case ListenState.ShowingFailedState:
			solveInteractable = true;
            // A failed round tints every cell red; other states restore each button's own tint.
            overrideColor = Color.red;
			break;
        case ListenState.ShowingSolvedState:
            solveInteractable = true;
            break;
		}

		SetButtonInteractable(listenButton, listenInteractable);
		SetButtonInteractable(solveButton, solveInteractable);
		SetGridInteractable(gridInteractable, overrideColor);

		listenState = newState;
	}


	/// <summary>
	/// Greys the button's label while it is disabled.
	/// </summary>
	void SetButtonInteractable(Button button, bool interactable)
	{
		if (button.interactable != interactable)
		{
			button.interactable = interactable;
			button.GetComponentInChildren<Text>().color = interactable ? Color.white : Color.grey;
		}
	}


	/// <summary>
	/// Expects every pipeButtons entry to be present.
	/// </summary>
	void SetGridInteractable(bool interactable, Color? overrideColor)
	{
		for (int i = 0; i < pipeButtons.Length; ++i)
		{
			Button button = pipeButtons[i];
			button.interactable = interactable;
			button.GetComponent<Image>().color = overrideColor ?? pipeButtonEnabledColor[i];
		}
	}


	public override void FocusAcquired()
	{
	}


	/// <summary>
	/// Clearing stim also stops Update from polling until the next BeginTask.
	/// </summary>
	public override void FocusLost()
	{
		CleanupButtons();
		clipPlayer.Clear();
		ContinuousClipPlayer.Clear();
		assessment.Cleanup();

		this.stimulus = null;
		this.stim = null;
		assessment = null;
		algorithm = null;
		crmPipesTask = null;
	}
}
