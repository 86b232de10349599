/*
 * Turns pointer input on a RawImage into pixel coordinates and passes stamps to a shared
 * DrawingImageHost, which renders them into a texture. Several clients can share one host, but
 * only the client whose RawImage is the host's TargetRawImage draws. SetAsActiveImage pushes this
 * client's radius, size override and background colour to the host before claiming it. A stroke
 * starts in OnPointerDown, which records the pointer id. Update then polls that pointer each frame
 * and plots a line from its previous position, and OnPointerUp releases it. The Fake* methods
 * replay strokes from pixel coordinates and skip the active-image, AllowDrawing and pointer-id
 * checks.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
using RALNOFEN.Mathematics;
using RALNOFEN.Drawing;
using Vector2Int = UnityEngine.Vector2Int;

[RequireComponent(typeof(RawImage))]
public class DrawingImageClient : UIBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
	/// <summary>
	/// Draw 모드일 때는 그림을 그릴 수 있고, Erase 모드일 때는 그림을 지울 수 있습니다.
	/// </summary>
	public enum DrawModeEnum
	{
		Draw,
		Erase
	}

	#region Inspector

	[HeaderAttribute("Scene")]
	[SerializeField] private DrawingImageHost drawingImageHost;

	[HeaderAttribute("Colors")]
	[SerializeField] private Color32 backgroundColor = new Color32(255, 255, 255, 255);
	[SerializeField] private Color32 defaultDrawColor = new Color32(0, 0, 0, 255);
	/// <summary>
	/// Radius and unit for each mode, set through SetDrawRadius and SetEraseRadius.
	/// UpdateDrawPixelRadius converts the pair for the current mode into DrawPixelRadius.
	/// </summary>
	private SizeUnit drawRadiusUnit = SizeUnit.Pixels;
	private float drawRadius = 2f;
	private SizeUnit eraseRadiusUnit = SizeUnit.Pixels;
	private float eraseRadius = 5f;
	#endregion

	#region Properties

	/// <summary>
	/// Marks "no pointer is dragging". The code treats any negative id as the mouse, so a small
	/// negative value could not serve as this marker.
	/// </summary>
	private const int invalidPointerId = int.MinValue;

	private DrawModeEnum _drawMode;
	public DrawModeEnum DrawMode
	{
		get => _drawMode;
		// Draw and erase have separate radii, so changing the mode recomputes the pixel radius.
		set
		{
			_drawMode = value;
			UpdateDrawPixelRadius();
		}
	}

	/// <summary>
	/// OverrideColor wins. Otherwise Draw mode uses defaultDrawColor, and Erase paints with
	/// backgroundColor, which GetCroppedTexture then treats as empty.
	/// </summary>
	private Color CurrentColor => OverrideColor ?? (DrawMode == DrawModeEnum.Draw ? (Color)defaultDrawColor : (Color)backgroundColor);

	/// <summary>
	/// 설정되면, <see cref="DrawMode" />에 따른 색 대신 이 색을 사용합니다.
	/// </summary>
	public Color? OverrideColor { get; set; } = null;

	public int ImageWidth => drawingImageHost.ImageWidth;
	public int ImageHeight => drawingImageHost.ImageHeight;
	private int drawPixelRadius = 1;
	/// <summary>
	/// The value goes to the host only while this client is active. An inactive client keeps it
	/// until SetAsActiveImage copies it over.
	/// </summary>
	public int DrawPixelRadius
	{
		get => drawPixelRadius;
		private set
		{
			drawPixelRadius = value;
			if (IsActiveImage)
			{
				drawingImageHost.DrawPixelRadius = value;
			}
		}
	}

	/// <summary>
	/// 그림을 그릴 수 있는지. false일 경우 <see cref="OnDrag"/>가 호출되지 않습니다.
	/// </summary>
	public bool AllowDrawing { get; set; } = true;

	/// <summary>
	/// Returning false vetoes a stroke. OnPointerDown then draws nothing and records no dragging
	/// pointer.
	/// </summary>
	public delegate bool OnDragBeginHandler(int x, int y);
	public OnDragBeginHandler OnDragBegin { get; set; }

	public delegate void OnDragHandler(int x, int y);
	public OnDragHandler OnDrag { get; set; }

	public OnDragHandler OnDragEnd { get; set; }

	public enum RawDragEventType
	{
		Down,
		Drag,
		Up
	}
	/// <summary>
	/// x and y are already converted to pixels. eventData is null when the event comes from one of
	/// the Fake* methods.
	/// </summary>
	public delegate void OnRawDragEventHandler(RawDragEventType type, PointerEventData eventData, int x, int y);
	public OnRawDragEventHandler OnRawDragEvent { get; set; }

	/// <summary>
	/// Zero (or any non-positive component) makes the host size the texture from the RawImage's
	/// rect instead.
	/// </summary>
	private Vector2Int overrideDrawingTextureSize = Vector2Int.zero;
	public Vector2Int OverrideDrawingTextureSize
	{
		get => overrideDrawingTextureSize;
		set
		{
			overrideDrawingTextureSize = value;
			if (IsActiveImage)
			{
				drawingImageHost.OverrideDrawingTextureSize = value;
			}
		}
	}

	#endregion

	#region Monobehaviour Events

	protected override void Awake()
	{
		// Setting DrawMode through the property also derives drawPixelRadius from the default draw
		// radius.
		DrawMode = DrawModeEnum.Draw;
		AllowDrawing = true;
		rt = GetComponent<RectTransform>();
		rawImage = GetComponent<RawImage>();
	}

	/// <summary>
	/// Movement during a drag is polled here rather than taken from drag callbacks. GetTouchEvent
	/// returns null unless the tracked pointer has moved far enough.
	/// </summary>
	protected void Update()
	{
		PointerEventData pointerMovedEvent = GetTouchEvent();
		if (pointerMovedEvent != null)
		{
			OnPointerMoved(pointerMovedEvent);
		}
	}

	protected override void OnRectTransformDimensionsChange()
	{
		if (IsActiveImage)
		{
			// The host reallocates only when the computed size differs from the current texture.
			drawingImageHost.RecreateDrawingTexture();
		}
	}
	#endregion

	#region Public & internal Functions

	public bool IsActiveImage => drawingImageHost.TargetRawImage == rawImage;

	/// <summary>
	/// Radius, size override and background colour are set before TargetRawImage, because assigning
	/// the target rebuilds the texture and clears a new one with BackgroundColor. The final
	/// ClearImage also wipes a texture that was reused unchanged.
	/// </summary>
	public void SetAsActiveImage()
	{
		drawingImageHost.DrawPixelRadius = DrawPixelRadius;
		drawingImageHost.OverrideDrawingTextureSize = OverrideDrawingTextureSize;
		drawingImageHost.BackgroundColor = backgroundColor;
		drawingImageHost.TargetRawImage = rawImage;
		drawingImageHost.ClearImage(backgroundColor);
	}

	private PointerEventData GetTouchEvent()
	{
		if (draggingPointerId == invalidPointerId || !TryGetPointerPosition(draggingPointerId, out Vector2 pointerPosition))
		{
			return null;
		}
		// A squared screen distance is compared with the pixel radius. With radius 2, moves
		// shorter than about 1.41 screen pixels are skipped. prevPointerPos is not updated then,
		// so small moves add up until they pass the threshold.
		if ((pointerPosition - prevPointerPos).sqrMagnitude < DrawPixelRadius)
		{
			return null;
		}
		PointerEventData eventData = new PointerEventData(null)
		{
			pointerId = draggingPointerId
		};

		eventData.position = pointerPosition;
		// The delta is measured from the last emitted position, so OnPointerMoved can recover the
		// segment start as position minus delta.
		eventData.delta = eventData.position - prevPointerPos;
		prevPointerPos = eventData.position;
		return eventData;
	}

	/// <summary>
	/// A negative id reads the mouse position. Otherwise the method looks for a touch with a
	/// matching fingerId and returns false once that finger is gone, so Update emits nothing.
	/// </summary>
	private bool TryGetPointerPosition(int pointerId, out Vector2 position)
	{
		if (pointerId < 0)
		{
			position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			return true;
		}
		for (int i = 0; i < Input.touchCount; i++)
		{
			Touch touch = Input.GetTouch(i);
			if (touch.fingerId == pointerId)
			{
				position = touch.position;
				return true;
			}
		}
		position = Vector2.zero;
		return false;
	}

	private void OnPointerMoved(PointerEventData eventData)
	{
		// Only the pointer that started the drag may continue it.
		if (!IsActiveImage || !AllowDrawing || draggingPointerId != eventData.pointerId)
		{
			return;
		}
		Vector2 posFrom = eventData.position - eventData.delta;
		DrawBetween(posFrom, eventData.position);
		if (OnRawDragEvent != null)
		{
			var (rawX, rawY) = ConvertToPixelLocation(eventData.position);
			OnRawDragEvent(RawDragEventType.Drag, eventData, rawX, rawY);
		}
	}

	/// <summary>
	/// Takes texture pixel coordinates directly and truncates them, with no screen-to-rect
	/// conversion. Points outside the texture are still dropped by DrawOnImage.
	/// </summary>
	public void FakePointerDrag(Vector2 prevPosition, Vector2 position)
	{
		int fromX = (int)prevPosition.x;
		int fromY = (int)prevPosition.y;
		int toX = (int)position.x;
		int toY = (int)position.y;

		BezierCurves.PlotLine(fromX, fromY, toX, toY, DrawOnImage);

		if (OnRawDragEvent != null)
		{
			OnRawDragEvent(RawDragEventType.Drag, null, toX, toY);
		}
	}

	#endregion

	#region Unity Event Functions

	void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
	{

	}

	void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
	{
		if (!IsActiveImage || !AllowDrawing)
		{
			return;
		}
		// A second pointer is ignored while another one drags. The same pointer may start again.
		if (draggingPointerId != invalidPointerId && eventData.pointerId != draggingPointerId)
		{
			return;
		}
		prevPointerPos = eventData.position;
		var (x, y) = ConvertToPixelLocation(eventData.position);
		if (OnDragBegin != null && OnDragBegin(x, y) == false)
		{
			return;
		}

		OnRawDragEvent?.Invoke(RawDragEventType.Down, eventData, x, y);
		DrawOnImage(eventData.position);
		// The id is recorded last, so a vetoed or rejected press leaves no active drag.
		draggingPointerId = eventData.pointerId;
	}

	/// <summary>
	/// No pointer id is recorded, so Update never continues a faked stroke. Callers continue it
	/// with FakePointerDrag.
	/// </summary>
	public void FakePointerDown(Vector2 position)
	{
		int x = (int)position.x;
		int y = (int)position.y;
		if (OnDragBegin != null && OnDragBegin(x, y) == false)
		{
			return;
		}
		OnRawDragEvent?.Invoke(RawDragEventType.Down, null, x, y);
		DrawOnImage(x, y);
	}

	void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
	{
		if (!IsActiveImage || !AllowDrawing || draggingPointerId != eventData.pointerId)
		{
			return;
		}

		var (x, y) = ConvertToPixelLocation(eventData.position);
		OnDragEnd?.Invoke(x, y);
		OnRawDragEvent?.Invoke(RawDragEventType.Up, eventData, x, y);

		// Ends the drag, so Update stops polling this pointer.
		draggingPointerId = invalidPointerId;
	}

	public void FakePointerUp(Vector2 position)
	{
		int x = (int)position.x;
		int y = (int)position.y;
		OnDragEnd?.Invoke(x, y);
		OnRawDragEvent?.Invoke(RawDragEventType.Up, null, x, y);
	}
	#endregion

	#region Private Area

	private Vector2 prevPointerPos;

	private void DrawBetween(Vector2 v0, Vector2 v1)
	{
		var (x0, y0) = ConvertToPixelLocation(v0);
		var (x1, y1) = ConvertToPixelLocation(v1);
		BezierCurves.PlotLine(x0, y0, x1, y1, DrawOnImage);
	}

	/// <summary>
	/// Returns rect-space units offset by half the rect size. With a centred pivot and a 200-wide
	/// rect, local x -100 maps to 0 and 99.5 maps to 199. The null camera is what Unity expects for
	/// Screen Space Overlay canvases. On failure the method returns (-1, -1), which DrawOnImage
	/// rejects.
	/// </summary>
	private (int x, int y) ConvertToPixelLocation(Vector2 position)
	{
		if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, position, null, out Vector2 localPoint))
		{
			return (-1, -1);
		}
		int x = (int)(localPoint.x + rt.rect.width * 0.5f);
		int y = (int)(localPoint.y + rt.rect.height * 0.5f);
		return (x, y);
	}

	private void DrawOnImage(Vector2 position)
	{
		var (x, y) = ConvertToPixelLocation(position);
		DrawOnImage(x, y);
	}

	/// <summary>
	/// Bounds come from the host texture, and ImageWidth is 0 while no texture exists, so every
	/// point is rejected then. OnDrag fires only for points that were actually queued.
	/// </summary>
	public void DrawOnImage(int x, int y)
	{
		int imgWidth = ImageWidth;
		int imgHeight = ImageHeight;
		if (x < 0 || x >= imgWidth || y < 0 || y >= imgHeight)
		{
			return;
		}
		drawingImageHost.DrawOnImage(x, y, CurrentColor);
		OnDrag?.Invoke(x, y);
	}

	public void DrawPathOnImage(IEnumerable<Vector2Int> path, Color32 color)
	{
		drawingImageHost.DrawPathOnImage(path, color);
	}

	public void DrawDottedLine(Vector2Int start, Vector2Int end, Color color, float lineLength, float spaceLength)
	{
		int imgWidth = ImageWidth;
		int imgHeight = ImageHeight;
		// Each stamp reaches drawPixelRadius beyond its centre, so dashes shrink and gaps grow by
		// one diameter. With radius 2, lineLength 10 and spaceLength 5, the dash is 6, the gap 9
		// and the period 15.
		lineLength = Math.Max(1, lineLength - (2 * drawPixelRadius));
		spaceLength += (2 * drawPixelRadius);
		float totalLength = lineLength + spaceLength;
		float totalDist = (end - start).magnitude;
		// Writes straight to the host with the given colour, with no bounds check and no OnDrag
		// callback.
		BezierCurves.PlotLine(start.x, start.y, end.x, end.y, (x, y) =>
		{
			float dist = (new Vector2Int(x, y) - start).magnitude;
			dist %= totalLength;
			if (dist <= lineLength || totalDist - dist < lineLength * 0.5f)
			{
				drawingImageHost.DrawOnImage(x, y, color);
			}
		});
	}

	public void ClearImage()
	{
		if (IsActiveImage)
		{
			drawingImageHost.ClearImage(backgroundColor);
		}
	}

	public void SetDrawRadius(SizeUnit unit, float radius)
	{
		drawRadiusUnit = unit;
		drawRadius = radius;
		// In Erase mode the new draw radius is only stored and takes effect when the mode switches
		// back.
		if (DrawMode == DrawModeEnum.Draw)
		{
			UpdateDrawPixelRadius();
		}
	}

	public void SetEraseRadius(SizeUnit unit, float radius)
	{
		eraseRadiusUnit = unit;
		eraseRadius = radius;
		if (DrawMode == DrawModeEnum.Erase)
		{
			UpdateDrawPixelRadius();
		}
	}

	/// <summary>
	/// Drops the tracked pointer without calling OnDragEnd or the Up raw event.
	/// </summary>
	public void EndCurrentDrag()
	{
		draggingPointerId = invalidPointerId;
	}

	public Texture2D GetCroppedTexture()
	{
		if (!IsActiveImage)
		{
			return null;
		}
		return drawingImageHost.GetCroppedTexture();
	}

	private void UpdateDrawPixelRadius()
	{
		SizeUnit unit = DrawMode == DrawModeEnum.Draw ? drawRadiusUnit : eraseRadiusUnit;
		float radius = DrawMode == DrawModeEnum.Draw ? drawRadius : eraseRadius;
		DrawPixelRadius = DrawingMath.ConvertToPixels(unit, radius, 0f);
	}

	#endregion

	/// <summary>
	/// Set in OnPointerDown and reset in OnPointerUp and EndCurrentDrag. GetTouchEvent polls only
	/// this pointer.
	/// </summary>
	private int draggingPointerId = invalidPointerId;
	private RectTransform rt;
	private RawImage rawImage;
}
