/*
 * Runs one drawing stage of a battery: an instructions screen, a copy task that shows an example
 * image, or a freehand recall task. BeginTask stores the stage info and download cache, applies
 * configuration and hides the UI; the PortraitAcquired override then builds the stage's screen,
 * opens an event log for copy and freehand stages, and resets per-drawing timing.
 * DrawingImageClient callbacks feed the timing fields, the summary statistics and the event log,
 * and each cleared, submitted or final drawing is saved as a PNG with a matching entry in
 * imagesLog. Update enforces time limits and reveals the continue button after a delay, and
 * FinishTask writes the stage log, closes the event log, then advances or aborts the battery.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALNOFEN.Audio;
using RALNOFEN.Drawing;
using RALNOFEN.IO;
using RALNOFEN.Parameters;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Users;
using RALNOFEN.Utility;
using LightJson;
using UnityEngine;
using UnityEngine.UI;
using ACT.Drawing;
using ACT.Utility;
using Stimuli;

public class DrawingTaskEngine : PortraitModePanel
{
	/// <summary>
	/// Both bounce values are read only once, when Awake builds the Bouncer, so changing them
	/// afterwards has no effect on the arrow.
	/// </summary>
	[Header("Instructions"), SerializeField] private float arrowBounceLength = 75f;
	[SerializeField] private float arrowBounceSpeed = 2f;

	[Header("Engine References"), SerializeField] private RALNOFENClipPlayer clipPlayer;

	[Header("Drawing Task Elements"), SerializeField] private Text titleText;
	[SerializeField] private DrawingImageClient drawingImageClient;
	[SerializeField] private GameObject exampleImagePanel;
	[SerializeField] private RawImage exampleImage;
	[SerializeField] private RectTransform exampleImageSeparator;
	[SerializeField] private Text instructionsText;
	[SerializeField] private Text shortInstructionsText;
	[SerializeField] private Button penButton;
	[SerializeField] private Button eraserButton;
	[SerializeField] private Button clearButton;
	[SerializeField] private Button leftHandButton;
	[SerializeField] private Button rightHandButton;
	[SerializeField] private Button submitButton;
	[SerializeField] private Button quitButton;
	[SerializeField] private Button continueButton;
	[SerializeField] private GameObject previewCanvas;
	[SerializeField] private GameObject previewCanvasBorderImage;

	[Header("Prefabs"), SerializeField] private GameObject arrowPrefab;
	[SerializeField] private GameObject previewImagePrefab;

	[Header("Textures"), SerializeField] private NamedTexture2D[] exampleTextures;

	/// <summary>
	/// Holds the frame rate saved in FocusAcquired so FocusLost can restore it; stays -1 until
	/// focus is first acquired.
	/// </summary>
	private int originalTargetFramerate = -1;

	private GameObject arrowGameObject;
	private Bouncer arrowBouncer;
	/// <summary>
	/// Built in Awake from exampleTextures keyed by Name; with duplicate names the later array
	/// entry wins because the indexer overwrites.
	/// </summary>
	private Dictionary<string, Texture2D> exampleTextureMap;

	private Image penImage, eraserImage;
	private Text penText,   eraserText;
	private Color penTextInitialColor, eraserTextInitialColor;

	private DownloadCache downloadCache;
	private DrawingBaseStageInfo baseStageInfo;
	private ConfigurationOptions configurationOptions;

	/// <summary>
	/// Epoch time of the stage start, compared against seconds times 1000, so it is in
	/// milliseconds; zero means no task is running and disables the time limit.
	/// </summary>
	private double taskStartTime;
	/// <summary>
	/// starting stays true from BeginTask until PortraitAcquired ends, so Update skips stage logic
	/// meanwhile; quitting is set by ConfirmQuit and acted on in the next Update.
	/// </summary>
	private bool starting = true, quitting;
	/// <summary>
	/// Created only in StartFreehand when SubmitMultiple is set, which is also the only case that
	/// shows the submit button that appends to it.
	/// </summary>
	private List<GameObject> previewImages;

	/// <summary>
	/// One JSON entry per logged drawing; its Count before each Add also serves as the file index
	/// passed to LogBinaryFile.
	/// </summary>
	private readonly JsonArray imagesLog = new JsonArray();
	/// <summary>
	/// Zero means unset: this one marks the first stroke of the whole stage and drives the
	/// continue-button delay, and is never cleared by LogDrawing.
	/// </summary>
	private double firstDrawingStartTime;
	/// <summary>
	/// Start of the first stroke since the last logged drawing; LogDrawing resets it to zero so the
	/// next stroke sets it again.
	/// </summary>
	private double drawingStartTime;
	/// <summary>
	/// Overwritten at the end of every stroke, so it holds the end of the most recent stroke when a
	/// drawing is logged.
	/// </summary>
	private double drawingEndTime;
	/// <summary>
	/// Null until PortraitAcquired creates it, so the drag callbacks use null-conditional calls;
	/// LogDrawing swaps in a fresh instance after each logged drawing.
	/// </summary>
	private DrawingTaskSummaryData drawingSummary;

	/// <summary>
	/// Stays null for the instructions stage and is set back to null after FinishTask closes the
	/// file.
	/// </summary>
	private DrawingTaskLog eventLog;

	private void Awake()
	{
		exampleTextureMap = new Dictionary<string, Texture2D>(exampleTextures.Length);
		foreach (var texture in exampleTextures) exampleTextureMap[texture.Name] = texture.Texture;

		continueButton.onClick.AddListener(ContinueButtonPressed);
		penButton    .onClick.AddListener(() => SetDrawMode(DrawingImageClient.DrawModeEnum.Draw));
		eraserButton .onClick.AddListener(() => SetDrawMode(DrawingImageClient.DrawModeEnum.Erase));
		clearButton  .onClick.AddListener(ClearImagePrompt);
		leftHandButton.onClick.AddListener(() => HandButtonPressed(true));
		rightHandButton.onClick.AddListener(() => HandButtonPressed(false));
		submitButton.onClick.AddListener(SubmitImagePressed);
		quitButton.onClick.AddListener(QuitButtonPressed);

		// The arrow is instantiated once here and only reparented, shown or hidden later by
		// AttachArrowGameObject.
		arrowGameObject = Instantiate(arrowPrefab);
		arrowGameObject.transform.localScale = Vector3.one;
		arrowGameObject.SetActive(false);
		arrowBouncer = new Bouncer(arrowGameObject, arrowBounceLength, arrowBounceSpeed);

		// Picks the first child Image that is not on the button itself, i.e. the icon rather than
		// the button background; First throws if the button has no such child.
		penImage    = penButton  .GetComponentsInChildren<Image>().Where(c => c.gameObject != penButton.gameObject).First();
		eraserImage = eraserButton.GetComponentsInChildren<Image>().Where(c => c.gameObject != eraserButton.gameObject).First();

		penText     = penButton  .GetComponentsInChildren<Text> ().Where(c => c.gameObject != penButton.gameObject).First();
		eraserText  = eraserButton.GetComponentsInChildren<Text> ().Where(c => c.gameObject != eraserButton.gameObject).First();

		// Saved so SetDrawMode can restore the label colour of whichever tool is not selected.
		penTextInitialColor    = penText   .color;
		eraserTextInitialColor = eraserText.color;

		drawingImageClient.DrawMode = DrawingImageClient.DrawModeEnum.Draw;
		drawingImageClient.OnDragBegin = OnDragBegin;
		drawingImageClient.OnDrag      = OnDrag;
		drawingImageClient.OnDragEnd   = OnDragEnd;
		drawingImageClient.OnRawDragEvent = OnRawDragEvent;
		quitButton.gameObject.SetActive(false);
	}

	private void Update()
	{
		// Checked before anything else so a confirmed quit runs FinishTask on the next frame,
		// which aborts the battery and clears the flag.
		if (quitting)
		{
			FinishTask();
			return;
		}

		arrowBouncer.Update();

		// The instructions stage matches no case below, so it never gets a time limit or a delayed
		// continue button; StartInstructions shows that button directly.
		if (!starting)
		{
			bool stageSpecificUpdated = false;

			switch(baseStageInfo)
			{
				case DrawingCopyStageInfo copyStageInfo:
					UpdateCopy(copyStageInfo);
					stageSpecificUpdated = true;
					break;
				case DrawingFreehandStageInfo freehandStageInfo:
					UpdateFreehand(freehandStageInfo);
					stageSpecificUpdated = true;
					break;
			}

			// if continue button is being shown because at least 1 stroke is drawn,
			// delay response by configured amount
			if (stageSpecificUpdated &&
				!continueButton.gameObject.activeSelf &&
				firstDrawingStartTime != 0 &&
				Epoch.Time - firstDrawingStartTime >= baseStageInfo.ContinueButtonDelay * 1000.0)
			{
				// Example: with ContinueButtonDelay 5, the button appears once Epoch time is 5000
				// ms past the first stroke of the stage.
				continueButton.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// The two start times differ in lifetime: the first is kept for the whole stage, the second
	/// only until the current drawing is logged.
	/// </summary>
	private bool OnDragBegin(int x, int y)
	{
		// if first time starting a stroke, record start time
		if (firstDrawingStartTime == 0)
			firstDrawingStartTime = Epoch.Time;

		// if not already recording start time for a submitted drawing, record start time
		if (drawingStartTime == 0)
			drawingStartTime = Epoch.Time;

		// A stroke starts a new pause measurement at its first point and is counted as one touch.
		drawingSummary?.InitPause(x, y);
		drawingSummary?.RecordTouch();
		return true;
	}

	private void OnDrag(int x, int y)
	{
		drawingSummary?.RecordPause(x, y);
	}

	private void OnDragEnd(int x, int y)
	{
		// Records the end time before the summary sees the final point, so a drawing logged right
		// after includes this stroke's end.
		drawingEndTime = Epoch.Time;

		drawingSummary?.RecordPause(x, y);
		drawingSummary?.RecordLift();
	}

	private void OnRawDragEvent(DrawingImageClient.RawDragEventType type, UnityEngine.EventSystems.PointerEventData eventData, int x, int y)
	{
		//NOTE: Cannot draw if sizes do not greater than or equal to 1.
		int width = drawingImageClient.ImageWidth;
		// A canvas with zero width or height is ignored entirely, so neither summary nor event log
		// receives the event.
		int height = drawingImageClient.ImageHeight;
		if (width < 1 || height < 1)
			return;

		// supplement missing information if available
		double pressure = 0.0;
		// Pressure is taken from Input.touches only when the pointer id is a valid index; mouse
		// pointer ids are negative in Unity, so mouse input logs pressure 0.
		if (eventData != null &&
			eventData.pointerId >= 0 &&
			eventData.pointerId < Input.touches.Length)
		{
			Touch tmp = Input.touches[eventData.pointerId];
			pressure = tmp.pressure;
		}

		// Each raw phase updates both the summary's raw stats and the event log; both are
		// null-tolerant because the instructions stage has no log.
		switch (type)
		{
			case DrawingImageClient.RawDragEventType.Down:
				drawingSummary?.InitRawStats(x, y);
				eventLog?.LogDown(x, y);
				break;
			case DrawingImageClient.RawDragEventType.Drag:
				drawingSummary?.RecordRawStats(x, y, pressure);
				eventLog?.LogDrag(x, y, pressure);
				break;
			case DrawingImageClient.RawDragEventType.Up:
				drawingSummary?.ResetRawStats();
				eventLog?.LogUp(x, y);
				break;
		}
	}

	/// <summary>
	/// Must be called before PortraitAcquired, which dereferences baseStageInfo and
	/// configurationOptions set here.
	/// </summary>
	public void BeginTask(DrawingBaseStageInfo baseStageInfo, DownloadCache downloadCache)
	{
		starting = true;

		this.downloadCache = downloadCache;
		this.baseStageInfo = baseStageInfo;

		// Has to run before AttachArrowGameObject, which reads TapArrowText from
		// configurationOptions.
		ApplyConfiguration();
		taskStartTime = Epoch.Time;

		HideAllUI();
		AttachArrowGameObject();

		// Stage setup is deferred to the PortraitAcquired override; this only sets the base
		// panel's flag permitting it.
		AllowPortraitAcquired = true;

		firstDrawingStartTime = 0;
		drawingStartTime = 0;
		drawingEndTime = 0;
	}

	//======================================================================
	// Common
	//======================================================================

	protected override bool WantPortrait
	{
		get
		{
			// Read fresh from the battery configuration on every access; Landscape false means
			// portrait is wanted.
			var options = BatteryManager.
				GetConfiguration<ConfigurationOptions>();
			return !options.Landscape;
		}
	}

	private void SetExampleImageLocation()
	{
		// Portrait puts the example in the top half with a 10-unit separator along its bottom
		// edge; landscape puts it in one half, chosen by the stored hand preference.
		var rt = exampleImagePanel.GetComponent<RectTransform>();
		if (WantPortrait)
		{
			rt.anchorMin = new Vector2(0.0f, 0.5f);
			rt.anchorMax = new Vector2(1.0f, 1.0f);
			exampleImageSeparator.anchorMin = new Vector2(0.0f, 0.0f);
			exampleImageSeparator.anchorMax = new Vector2(1.0f, 0.0f);
			exampleImageSeparator.sizeDelta = new Vector2(0.0f, 10.0f);
			exampleImageSeparator.anchoredPosition = new Vector2(0.0f, -20.0f);
		}
		else
		{
			// Without a stored preference the layout defaults to right-handed: example on the left
			// half, separator on its right edge; left-handed mirrors this to the right half.
			if (!PlayerData.GetBool("LeftHanded", false))
			{
				rt.anchorMin = new Vector2(0.0f, 0.0f);
				rt.anchorMax = new Vector2(0.5f, 1.0f);
				exampleImageSeparator.anchorMin = new Vector2(1.0f, 0.0f);
				exampleImageSeparator.anchorMax = new Vector2(1.0f, 1.0f);
				exampleImageSeparator.sizeDelta = new Vector2(10.0f, 0.0f);
				exampleImageSeparator.anchoredPosition = new Vector2(20.0f, 0.0f);
			}
			else
			{
				rt.anchorMin = new Vector2(0.5f, 0.0f);
				rt.anchorMax = new Vector2(1.0f, 1.0f);
				exampleImageSeparator.anchorMin = new Vector2(0.0f, 0.0f);
				exampleImageSeparator.anchorMax = new Vector2(0.0f, 1.0f);
				exampleImageSeparator.sizeDelta = new Vector2(10.0f, 0.0f);
				exampleImageSeparator.anchoredPosition = new Vector2(20.0f, 0.0f);
			}
		}
	}

	private void HandButtonPressed(bool leftHand)
	{
		// Pressing one hand button disables only that button, so the user can still switch;
		// continue then triggers FinishTask, which sees the hand buttons and re-runs
		// PortraitAcquired instead of finishing.
		PlayerData.SetBool("LeftHanded", leftHand);
		SetExampleImageLocation();
		leftHandButton.interactable = !leftHand;
		rightHandButton.interactable = leftHand;
		continueButton.gameObject.SetActive(true);
	}

	protected override void PortraitAcquired()
	{
		// Hand selection is shown only for a copy stage in landscape with no stored LeftHanded
		// key; once a hand is chosen the key exists and this branch is skipped.
		if (baseStageInfo is DrawingCopyStageInfo && !WantPortrait && !PlayerData.HasKey("LeftHanded"))
		{
			StartHandSelection();
		}
		else
		{
			// Matches a non-null, non-empty string; the instructions stage uses the large text
			// box, every other stage the short one.
			if (baseStageInfo.Instructions is String { Length: > 0 })
			{
				if (baseStageInfo is DrawingInstructionsStageInfo)
				{
					instructionsText.gameObject.SetActive(true);
					instructionsText.text = baseStageInfo.Instructions;
				}
				else
				{
					shortInstructionsText.gameObject.SetActive(true);
					shortInstructionsText.text = baseStageInfo.Instructions;
				}
			}

			SetExampleImageLocation();

			switch (baseStageInfo)
			{
				case DrawingInstructionsStageInfo instructionsStageInfo:
					StartInstructions(instructionsStageInfo);
					break;
				case DrawingCopyStageInfo copyStageInfo:
					StartCopy(copyStageInfo);
					break;
				case DrawingFreehandStageInfo freehandStageInfo:
					StartFreehand(freehandStageInfo);
					break;
			}

			// Dry run does not create log files.
			if (!(baseStageInfo is DrawingInstructionsStageInfo))
			{
				eventLog = new DrawingTaskLog();
				eventLog.LogStart(baseStageInfo.Serialize());
			}

			// Reset after the stage-specific setup so every stage begins with the pen tool, a
			// blank canvas, no timings, no logged images and a fresh summary.
			SetDrawMode(DrawingImageClient.DrawModeEnum.Draw);
			drawingImageClient.ClearImage();
			firstDrawingStartTime = 0;
			drawingStartTime = 0;
			drawingEndTime = 0;
			imagesLog.Clear();
			drawingSummary = new DrawingTaskSummaryData();
		}
		// Cleared in both branches, so Update runs during hand selection too; EnforceTimeLimit
		// then returns early while the hand buttons are visible.
		starting = false;
	}

	private void AttachArrowGameObject(Button button = null)
	{
		// An explicit button takes precedence; otherwise the arrow goes on the continue button
		// only when the stage asks for it, and with no target it is hidden and its text reset.
		var rt = button != null
				? button.GetComponent<RectTransform>()
				: baseStageInfo != null && baseStageInfo.ShowContinueArrow
						? continueButton.GetComponent<RectTransform>()
						: null;

		if (rt != null)
		{
			// Passing false keeps the arrow's local position and scale relative to its new parent
			// instead of preserving its world placement.
			arrowGameObject.transform.SetParent(rt, false);
			arrowGameObject.GetComponentInChildren<LocalizedText>().SetText(configurationOptions.TapArrowText);
			arrowGameObject.SetActive(true);
		}
		else
		{
			arrowGameObject.GetComponentInChildren<LocalizedText>().ResetText();
			arrowGameObject.SetActive(false);
		}
	}

	private void SetDrawMode(DrawingImageClient.DrawModeEnum drawMode)
	{
		drawingImageClient.DrawMode = drawMode;

		// The selected tool's icon is green and its label copies that colour; the other tool gets
		// a black icon and its original label colour.
		var selectedColor     = new Color(0.0f, 0.75f, 0.0f);
		penImage   .color     = drawMode == DrawingImageClient.DrawModeEnum.Draw  ? selectedColor : Color.black;
		eraserImage.color     = drawMode == DrawingImageClient.DrawModeEnum.Erase ? selectedColor : Color.black;
		penText    .color     = drawMode == DrawingImageClient.DrawModeEnum.Draw  ? penImage.color : penTextInitialColor;
		eraserText .color     = drawMode == DrawingImageClient.DrawModeEnum.Erase ? eraserImage.color : eraserTextInitialColor;
	}

	private void ClearImagePrompt()
	{
		ModalDialog.ShowCustomSimpleModal(
			configurationOptions.ClearDrawingTitleText,
			configurationOptions.ClearDrawingBodyText,
			configurationOptions.ClearDrawingConfirmText,
			configurationOptions.ClearDrawingCancelText,
			"",
			response =>
			{
				// Button1 is the confirm button: the current drawing is logged as cleared before
				// the canvas is wiped, since LogDrawing reads the canvas through
				// GetCroppedTexture.
				switch (response)
				{
					case ModalDialog.Response.Button1:
						LogDrawing(false);

						drawingImageClient.ClearImage();

						eventLog?.LogClear();
						break;
					case ModalDialog.Response.Button2:
						break;
					default:
						Debug.LogError($"Unexpected {nameof(ModalDialog.Response)}: {response}");
						break;
				}
			});
	}

	private void SubmitImagePressed()
	{
		// When GetCroppedTexture returns null nothing is cleared, logged or previewed.
		var croppedTexture = drawingImageClient.GetCroppedTexture();
		if (croppedTexture == null)
			return;

		// The canvas is cleared only after the cropped texture has been captured, so the texture
		// used for the log and preview holds the drawing.
		drawingImageClient.ClearImage();
		LogDrawing(croppedTexture, true);

		eventLog?.LogSubmit();

		var previewBorderRT = previewCanvasBorderImage.GetComponent<RectTransform>();

		var previewImage = Instantiate(previewImagePrefab);
		var previewImageRT = previewImage.GetComponent<RectTransform>();
		previewImageRT.localScale = Vector3.one;
		previewImageRT.SetParent(previewBorderRT, false);
		previewImage.GetComponent<RawImage>().texture = croppedTexture;
		previewImage.SetActive(true);
		previewImages.Add(previewImage);

		float margin = 10.0f;
		// At least four slots are always reserved, so the first four previews keep the same height
		// and later ones shrink all previews to fit.
		int count = previewImages.Count > 4 ? previewImages.Count : 4;

		// Example: a 400x500 border with margin 10 gives maxWidth 380 and, for up to four images,
		// slot height 480 / 4 = 120.
		float maxWidth = previewBorderRT.rect.width - (2.0f * margin);
		float height = (previewBorderRT.rect.height - (2.0f * margin)) / count;

		for (int i = 0; i < previewImages.Count; ++i)
		{
			var rt = previewImages[i].GetComponent<RectTransform>();
			var texture = (Texture2D)previewImages[i].GetComponent<RawImage>().texture;

			// Width follows the texture's aspect ratio at slot height: a 200x100 texture gets
			// ceil(2 * 120) = 240, which fits within 380.
			float width = Mathf.Ceil(((float)texture.width / (float)texture.height) * height);
			float finalHeight = height;
			float y = margin + (height * i);

			// Too-wide textures are limited to maxWidth and centred vertically: 1000x100 gives
			// width 380, height ceil(0.1 * 380) = 38, and y shifted by (120 - 38) / 2 = 41.
			if (width > maxWidth)
			{
				width = maxWidth;
				finalHeight = Mathf.Ceil(((float)texture.height / (float)texture.width) * maxWidth);
				y += (height - finalHeight) / 2;
			}

			// y grows downward from the border's top, so the anchored position uses its negative.
			rt.anchoredPosition = new Vector2(0, -y);
			rt.sizeDelta = new Vector2(width, finalHeight);
		}
	}

	private void LogDrawing(bool submitted)
	{
		// When the canvas yields no cropped texture, no entry is written and the timing and
		// summary are not reset.
		var croppedTexture = drawingImageClient.GetCroppedTexture();
		if (croppedTexture != null)
			LogDrawing(croppedTexture, submitted);
	}

	private void LogDrawing(Texture2D drawingTexture, bool submitted)
	{
		// Files are indexed by imagesLog.Count before the Add, so successive drawings get indexes
		// 0, 1, 2 and a prefix telling submitted from cleared.
		var filename = LogManager.LogBinaryFile(
				drawingTexture.EncodeToPNG(),
				imagesLog.Count,
				submitted ? "SubmittedDrawing" : "ClearedDrawing",
				".png"
		        );
		// The entry ties the PNG file name to its timing and the summary statistics gathered since
		// the previous logged drawing.
		imagesLog.Add(new JsonObject
		{
			["Type"] = submitted ? "Submit" : "Clear",
			["Time"] = Epoch.Time,
			["DrawStartTime"] = drawingStartTime,
			["DrawEndTime"] = drawingEndTime,
			["Filename"] = Path.GetFileName(filename),
			["Stats"] = drawingSummary.Summary,
		});
		// Resetting here starts timing and statistics afresh for the next drawing on the canvas.
		drawingStartTime = 0;
		drawingEndTime = 0;
		drawingSummary = new();
	}

	private void HideAllUI()
	{
		// Also disables drawing; the title text is left as it is.
		exampleImagePanel.SetActive(false);
		instructionsText.gameObject.SetActive(false);
		shortInstructionsText.gameObject.SetActive(false);
		penButton.gameObject.SetActive(false);
		eraserButton.gameObject.SetActive(false);
		clearButton.gameObject.SetActive(false);
		leftHandButton.gameObject.SetActive(false);
		rightHandButton.gameObject.SetActive(false);
		submitButton.gameObject.SetActive(false);
		continueButton.gameObject.SetActive(false);
		previewCanvas.SetActive(false);
		drawingImageClient.AllowDrawing = false;
	}

	private void FinishTask()
	{
		// Visible hand buttons mean hand selection is still on screen: the UI is rebuilt through
		// PortraitAcquired with a restarted timer instead of finishing. During a quit, quitting
		// stays true, so the next Update calls this again with the buttons now hidden and
		// finishes.
		if(leftHandButton.gameObject.activeSelf)
		{
			HideAllUI();
			taskStartTime = Epoch.Time;
			PortraitAcquired();
			return;
		}

		switch (baseStageInfo)
		{
			case DrawingInstructionsStageInfo instructionsStageInfo:
				LogManager.LogDrawingInstructions(taskStartTime, baseStageInfo.Serialize());
				break;
			case DrawingCopyStageInfo copyStageInfo:
			case DrawingFreehandStageInfo freehandStageInfo:
				// Whatever is still on the canvas is logged as a final submitted drawing before
				// the task log is written with all image entries.
				LogDrawing(true);
				LogManager.LogDrawingTask(taskStartTime, baseStageInfo.Serialize(), imagesLog);
				break;
		}

		eventLog?.LogEnd();
		// The event log is compressed on close and dropped so later raw drag events are not
		// written to it.
		eventLog?.CloseFile(compress_file: true);
		eventLog = null;

		PlayerData.Save();
		// ResetTask zeroes taskStartTime and clears baseStageInfo, so Update stops matching a
		// stage and the time limit cannot fire again.
		ResetTask();
		continueButton.interactable = false;
		drawingImageClient.AllowDrawing = false;
		HideAllUI();

		if (quitting)
		{
			// The flag is cleared before aborting so the next Update does not call FinishTask
			// again.
			quitting = false;
			BatteryManager.AbortBattery();
		}
		else
		{
			BatteryManager.AdvanceBatteryStage();
		}
	}

	private void ContinueButtonPressed()
	{
		FinishTask();
	}

	private void QuitButtonPressed()
	{
		ModalDialog.ShowSimpleModal(
			ModalDialog.Mode.YesCancel,
			"Confirm Quit",
			"Are you sure you want to quit the current battery?",
			response =>
			{
				switch (response)
				{
					case ModalDialog.Response.Button1:
						ConfirmQuit();
						break;
					case ModalDialog.Response.Button2:
						break;
					default:
						Debug.LogError($"Unexpected {nameof(ModalDialog.Response)}: {response}");
						break;
				}
			});
	}

	private void ConfirmQuit()
	{
		// Finishing is deferred to Update, which sees quitting and calls FinishTask.
		clipPlayer.Stop(false);
		quitting = true;
	}

	//======================================================================
	// Instructions
	//======================================================================

	private void StartInstructions(
			DrawingInstructionsStageInfo instructionsStageInfo)
	{
		titleText.text = configurationOptions.InstructionsTitleText;

		// The instructions stage has no drawing, so continue is available at once.
		continueButton.gameObject.SetActive(true);
	}

	//======================================================================
	// Copy
	//======================================================================

	private void StartHandSelection()
	{
		titleText.text = configurationOptions.ChooseHandTitle;
		shortInstructionsText.text = configurationOptions.ChooseHandInstructions;
		shortInstructionsText.gameObject.SetActive(true);

		leftHandButton.gameObject.SetActive(true);
		rightHandButton.gameObject.SetActive(true);
		leftHandButton.interactable = true;
		rightHandButton.interactable = true;

		// Continue stays hidden until a hand button is pressed.
		continueButton.gameObject.SetActive(false);
	}

	private void StartCopy(DrawingCopyStageInfo copyStageInfo)
	{
		titleText.text = configurationOptions.CopyTitleText;

		// A custom URL is fetched asynchronously and drawing stays disabled until a callback
		// arrives; otherwise the name is looked up among the built-in textures, and an unknown
		// name shows an error with continue enabled.
		if (copyStageInfo.IsCustomURL)
		{
			downloadCache.GetURL(copyStageInfo.CustomURL, HandleImageData, HandleImageError);
		}
		else if (exampleTextureMap.TryGetValue(copyStageInfo.ExampleDrawing, out var texture))
		{
			SetTexture(texture);
		}
		else
		{
			shortInstructionsText.gameObject.SetActive(true);
			shortInstructionsText.text = "ERROR: Image for " + copyStageInfo.ExampleDrawing + " not found!";
			continueButton.gameObject.SetActive(true);
		}
	}

	private void SetTexture(Texture2D texture)
	{
		// Returns when the current stage is no longer a copy stage, for example if ResetTask
		// cleared baseStageInfo before a download finished.
		var copyStageInfo = baseStageInfo as DrawingCopyStageInfo;
		if (copyStageInfo == null)
			return;

		exampleImagePanel.SetActive(true);
		exampleImage.texture = texture;
		// Example: an 800x600 texture sets the fitter's aspect ratio to 1.333.
		exampleImage.GetComponent<AspectRatioFitter>().aspectRatio = (float)texture.width / (float)texture.height;

		drawingImageClient.AllowDrawing = true;

		// With a positive delay the button stays hidden until Update shows it after the first
		// stroke plus the delay.
		continueButton.gameObject.SetActive(copyStageInfo.ContinueButtonDelay <= 0);
		penButton.gameObject.SetActive(copyStageInfo.AllowErase);
		eraserButton.gameObject.SetActive(copyStageInfo.AllowErase);
	}

	private void HandleImageData(byte[] data)
	{
		// The 4x4 size is replaced by LoadImage, whose second argument marks the texture
		// non-readable after upload; a false result shows an error and enables continue.
		var texture = new Texture2D(4, 4);
		if (texture.LoadImage(data, true))
		{
			SetTexture(texture);
		}
		else
		{
			shortInstructionsText.gameObject.SetActive(true);
			shortInstructionsText.text = "ERROR: Invalid texture data!";
			continueButton.gameObject.SetActive(true);
		}
	}

	private void HandleImageError(string error)
	{
		shortInstructionsText.gameObject.SetActive(true);
		// Download failures are shown and continue is enabled so the stage can still end.
		shortInstructionsText.text = "Error downloading image: " + error;
		continueButton.gameObject.SetActive(true);
	}

	private void UpdateCopy(DrawingCopyStageInfo copyStageInfo)
	{
		EnforceTimeLimit(copyStageInfo.TimeLimit);
	}

	//======================================================================
	// Freehand
	//======================================================================

	private void StartFreehand(DrawingFreehandStageInfo freehandStageInfo)
	{
		// Freehand stages always get the clear button, unlike copy stages.
		titleText.text = configurationOptions.RecallTitleText;
		drawingImageClient.AllowDrawing = true;

		continueButton.gameObject.SetActive(freehandStageInfo.ContinueButtonDelay <= 0);
		penButton.gameObject.SetActive(freehandStageInfo.AllowErase);
		eraserButton.gameObject.SetActive(freehandStageInfo.AllowErase);
		clearButton.gameObject.SetActive(true);

		// Multiple submission adds the submit button, the preview area and a fresh preview list.
		if (freehandStageInfo.SubmitMultiple)
		{
			submitButton.gameObject.SetActive(true);
			previewCanvas.SetActive(true);
			previewImages = new List<GameObject>();
		}
	}

	private void UpdateFreehand(DrawingFreehandStageInfo freehandStageInfo)
	{
		EnforceTimeLimit(freehandStageInfo.TimeLimit);
	}

	private void EnforceTimeLimit(double timeLimit)
	{
		// Skipped when the limit is zero or negative, when no task is running, or while hand
		// selection is on screen.
		if (timeLimit <= 0.0 || taskStartTime <= 0.0 || leftHandButton.gameObject.activeSelf)
			return;

		// Example: a TimeLimit of 60 ends the stage once more than 60000 ms have passed since
		// taskStartTime.
		if (Epoch.Time - taskStartTime > timeLimit * 1000.0)
		{
			FinishTask();
		}
	}

	public void ResetTask()
	{
		// Clearing both fields stops stage-specific updates and the time limit until the next
		// BeginTask.
		baseStageInfo = null;
		taskStartTime = 0.0;
	}

	private void ApplyConfiguration()
	{
		// Button labels and pen and eraser sizes come from the battery configuration; sizes are
		// given in centimetres and narrowed to float.
		configurationOptions = BatteryManager.GetConfiguration<ConfigurationOptions>();

		continueButton .GetComponent<LocalizedButton>().SetText(configurationOptions.ContinueButtonText);
		clearButton    .GetComponent<LocalizedButton>().SetText(configurationOptions.ClearButtonText);
		eraserButton   .GetComponent<LocalizedButton>().SetText(configurationOptions.EraseButtonText);
		leftHandButton .GetComponent<LocalizedButton>().SetText(configurationOptions.LeftHandButtonText);
		rightHandButton.GetComponent<LocalizedButton>().SetText(configurationOptions.RightHandButtonText);
		penButton      .GetComponent<LocalizedButton>().SetText(configurationOptions.DrawButtonText);
		submitButton   .GetComponent<LocalizedButton>().SetText(configurationOptions.SubmitButtonText);

		drawingImageClient.SetDrawRadius(SizeUnit.Centimeters, (float)configurationOptions.PenSize);
		drawingImageClient.SetEraseRadius(SizeUnit.Centimeters, (float)configurationOptions.EraserSize);
	}

	public override void FocusAcquired()
	{
		base.FocusAcquired();

		// The current target is saved before raising it to the display refresh rate, and FocusLost
		// restores it.
		originalTargetFramerate = Application.targetFrameRate;
		Application.targetFrameRate = Screen.currentResolution.refreshRate;

		continueButton.interactable = true;
		drawingImageClient.SetAsActiveImage();
	}

	public override void FocusLost()
	{
		base.FocusLost();

		Application.targetFrameRate = originalTargetFramerate;

		// Preview objects are destroyed and the list emptied but kept, so a later submit on the
		// same list still works.
		if (previewImages != null)
		{
			foreach (var previewImage in previewImages)
				Destroy(previewImage);

			previewImages.Clear();
		}
	}

	//======================================================================
	// Configuration
	//======================================================================

	[PropertyChoiceTitle("Drawing Options", "DrawingOptions", ChoiceRenderingModifier.None)]
	[StringFieldDisplay("ContinueButtonText", "Continue Button Text", "Continue")]
	[StringFieldDisplay("TapArrowText", "Tap Arrow Text", "TAP")]
	[StringFieldDisplay("ClearButtonText", "Clear Button Text", "Clear")]
	[StringFieldDisplay("EraseButtonText", "Erase Button Text", "Erase")]
	[StringFieldDisplay("DrawButtonText", "Draw Button Text", "Draw")]
	[StringFieldDisplay("ChooseHandTitle", "Choose Hand Title", "Drawing")]
	[StringFieldDisplay("ChooseHandInstructions", "Choose Hand Instructions", "Which hand do you draw with?")]
	[StringFieldDisplay("LeftHandButtonText", "Left Hand Button Text", "Left")]
	[StringFieldDisplay("RightHandButtonText", "Right Hand Button Text", "Right")]
	[StringFieldDisplay("SubmitButtonText", "Submit Button Text", "Submit")]
	[StringFieldDisplay("SubmittedDrawingsText", "Submitted Drawings Text", "Submitted Drawings")]
	[StringFieldDisplay("ClearDrawingTitleText", "Clear Drawing Title Text", "Confirm Clear")]
	[StringFieldDisplay("ClearDrawingConfirmText", "Clear Drawing Confirm Button Text", "Confirm")]
	[StringFieldDisplay("ClearDrawingCancelText", "Clear Drawing Cancel Button Text", "Cancel")]
	[MultiLineStringFieldDisplay("ClearDrawingBodyText", "Clear Drawing Body Text", "Are you sure you want to clear the drawing?")]
	[StringFieldDisplay("InstructionsTitleText", "Instructions Title Text", "Instructions")]
	[StringFieldDisplay("CopyTitleText", "Copy Title Text", "Copy Drawing")]
	[StringFieldDisplay("RecallTitleText", "Recall Title Text", "Recall Drawings")]
	[BoolDisplay("Landscape", "Landscape Orientation", false)]
	[DoubleFieldDisplay("PenSize", "Pen Size", 0.05, 0.0, double.MaxValue, "cm")]
	[DoubleFieldDisplay("EraserSize", "Eraser Size", 0.125, 0.0, double.MaxValue, "cm")]
	public class ConfigurationOptions : CommonPropertyGroup, IBatteryStageConfiguration
	{
		// Filled from the battery configuration; the attributes above give each setting's label
		// and default, such as PenSize 0.05 cm and EraserSize 0.125 cm.
		public string BatteryStageName => "ACT: Drawing";

		[DisplayInputField("ContinueButtonText")]
		public string ContinueButtonText { get; set; }

		[DisplayInputField("TapArrowText")]
		public string TapArrowText { get; set; }

		[DisplayInputField("ClearButtonText")]
		public string ClearButtonText { get; set; }

		[DisplayInputField("EraseButtonText")]
		public string EraseButtonText { get; set; }

		[DisplayInputField("DrawButtonText")]
		public string DrawButtonText { get; set; }

		[DisplayInputField("ChooseHandTitle")]
		public string ChooseHandTitle { get; set; }

		[DisplayInputField("ChooseHandInstructions")]
		public string ChooseHandInstructions { get; set; }

		[DisplayInputField("LeftHandButtonText")]
		public string LeftHandButtonText { get; set; }

		[DisplayInputField("RightHandButtonText")]
		public string RightHandButtonText { get; set; }

		[DisplayInputField("SubmitButtonText")]
		public string SubmitButtonText { get; set; }

		[DisplayInputField("ClearDrawingTitleText")]
		public string ClearDrawingTitleText { get; set; }

		[DisplayInputField("ClearDrawingBodyText")]
		public string ClearDrawingBodyText { get; set; }

		[DisplayInputField("ClearDrawingConfirmText")]
		public string ClearDrawingConfirmText { get; set; }

		[DisplayInputField("ClearDrawingCancelText")]
		public string ClearDrawingCancelText { get; set; }

		[DisplayInputField("InstructionsTitleText")]
		public string InstructionsTitleText { get; set; }

		[DisplayInputField("CopyTitleText")]
		public string CopyTitleText { get; set; }

		[DisplayInputField("RecallTitleText")]
		public string RecallTitleText { get; set; }

		// Read by WantPortrait, so it decides both the orientation and whether the copy stage asks
		// for a drawing hand.
		[DisplayInputField("Landscape")]
		public bool Landscape { get; set; }

		// Converted to float in ApplyConfiguration and applied as the pen radius in centimetres.
		[DisplayInputField("PenSize")]
		public double PenSize { get; set; }

		[DisplayInputField("EraserSize")]
		public double EraserSize { get; set; }
	}
}
