/*
 * Owns a RenderTexture shown on one target RawImage and draws into it through a Camera added at
 * Awake. DrawOnImage and DrawPathOnImage only queue points. OnPostRender turns the queue into one
 * mesh with a quad per point, sized by DrawPixelRadius and shaded by circleMaterial, draws it into
 * the camera's target texture, then empties the queue. The texture is rebuilt when the target, the
 * size override or the rect size changes, and is cleared to BackgroundColor whenever it is newly
 * created. GetCroppedTexture reads the texture back and crops it to the bounding box of
 * non-background pixels.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using RALNOFEN.Drawing;

/// <summary>
/// 간단한 그림판 기능을 제공하는 MonoBehaviour입니다.
/// </summary>
public class DrawingImageHost : UIBehaviour
{
	#region Inspector

	[HeaderAttribute("Materials")]
	[SerializeField] private Material circleMaterial;

	#endregion

	#region Properties

	/// <summary>
	/// Reports 0 until a texture exists, which makes a client's bounds check reject every point.
	/// </summary>
	public int ImageWidth => drawingTexture != null ? drawingTexture.width : 0;
	public int ImageHeight => drawingTexture != null ? drawingTexture.height : 0;
	public int DrawPixelRadius { get; set; } = 1;
	private Vector2Int overrideDrawingTextureSize = Vector2Int.zero;
	public Vector2Int OverrideDrawingTextureSize
	{
		get => overrideDrawingTextureSize;
		set
		{
			overrideDrawingTextureSize = value;
			RecreateDrawingTexture();
		}
	}
	public Color32 BackgroundColor { get; set; } = new Color32(255, 255, 255, 255);
	public RawImage TargetRawImage
	{ 
		get => rawImage;
		set
		{
			// Switching targets detaches the texture from the old image. Setting null keeps the
			// current texture alive.
			if (rawImage != value)
			{
				if (rawImage != null)
				{
					rawImage.texture = null;
				}
				rawImage = value;
				if (rawImage != null)
				{
					RecreateDrawingTexture();
				}
			}
		}
	}

	#endregion

	#region Monobehaviour Events

	protected override void Awake()
	{
		drawingCamera = gameObject.AddComponent<Camera>();
		drawingCamera.orthographic = true;
		drawingCamera.orthographicSize = 1;
		// With a culling mask of 0 the camera renders no scene objects, and Nothing as its clear
		// flag keeps earlier strokes in the target. Unity calls OnPostRender on scripts sharing
		// the camera's GameObject in the built-in pipeline.
		drawingCamera.cullingMask = 0;
		drawingCamera.clearFlags = CameraClearFlags.Nothing;
		drawingCamera.nearClipPlane = 0;
		drawingCamera.farClipPlane = 1;
		drawingCamera.useOcclusionCulling = false;
		drawingCamera.useJitteredProjectionMatrixForTransparentRendering = false;
		drawingCamera.allowHDR = false;
		drawingCamera.allowMSAA = false;
		drawingCamera.transform.localPosition = Vector3.zero;
		drawingCamera.transform.localRotation = Quaternion.identity;

		drawingMesh = new Mesh();

		RecreateDrawingTexture();
	}

	public void OnPostRender()
	{
		// Frames with nothing queued skip mesh building. Points queued while no texture exists are
		// discarded.
		if (drawingPoints.Count == 0 || drawingMesh == null)
		{
			return;
		}
		if (drawingTexture == null)
		{
			drawingPoints.Clear();
			return;
		}

		System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
		drawingMesh.Clear();
		int vertCount = drawingPoints.Count * 4;
		Vector3[] verts = new Vector3[vertCount];
		Vector2[] uvs = new Vector2[vertCount];
		Color32[] colors = new Color32[vertCount];

		float pixelRadius = DrawPixelRadius;
		// The orthographic view spans -aspect..aspect horizontally and -1..1 vertically. For a
		// 200x100 texture (aspect 2), widthQuad is 0.02, so pixel x 0 maps to -2 and 200 maps to
		// 2, while y 0..100 maps to -1..1.
		float widthQuad = 2.0f / drawingTexture.width;
		float xd = -1;
		float heightQuad = 2.0f / drawingTexture.height;
		float yd = -1;
		float aspectScale = drawingCamera.aspect;
		widthQuad *= aspectScale;
		xd *= aspectScale;

		for (int i = 0; i < drawingPoints.Count; i++)
		{
			DrawPointData pointData = drawingPoints[i];
			int vi = i * 4;
			// Each point becomes a square 2*radius pixels wide around its centre. The z value of
			// 0.5 sits between the near plane (0) and the far plane (1).
			verts[vi] = new Vector3((pointData.pixelPos.x - pixelRadius) * widthQuad + xd, (pointData.pixelPos.y + pixelRadius) * heightQuad + yd, 0.5f);
			verts[vi + 1] = new Vector3((pointData.pixelPos.x - pixelRadius) * widthQuad + xd, (pointData.pixelPos.y - pixelRadius) * heightQuad + yd, 0.5f);
			verts[vi + 2] = new Vector3((pointData.pixelPos.x + pixelRadius) * widthQuad + xd, (pointData.pixelPos.y + pixelRadius) * heightQuad + yd, 0.5f);
			verts[vi + 3] = new Vector3((pointData.pixelPos.x + pixelRadius) * widthQuad + xd, (pointData.pixelPos.y - pixelRadius) * heightQuad + yd, 0.5f);

			uvs[vi] = new Vector2(0, 0);
			uvs[vi + 1] = new Vector2(0, 1);
			uvs[vi + 2] = new Vector2(1, 0);
			uvs[vi + 3] = new Vector2(1, 1);

			for (int j = 0; j < 4; j++)
			{
				colors[vi + j] = pointData.color;
			}
		}

		int[] triangles = new int[drawingPoints.Count * 6];
		for (int i = 0; i < drawingPoints.Count; i++)
		{
			int ti = i * 6;
			int vi = i * 4;
			// Two triangles per quad, (0,2,1) and (1,3,2), share the edge between vertices 1 and
			// 2.
			triangles[ti] = vi;
			triangles[ti + 1] = vi + 2;
			triangles[ti + 2] = vi + 1;
			triangles[ti + 3] = vi + 1;
			triangles[ti + 4] = vi + 3;
			triangles[ti + 5] = vi + 2;
		}

		drawingMesh.vertices = verts;
		drawingMesh.uv = uvs;
		drawingMesh.colors32 = colors;
		drawingMesh.triangles = triangles;
		// During post-render the camera's target texture is the current render target, so
		// DrawMeshNow paints into it immediately.
		circleMaterial.SetPass(0);
		Graphics.DrawMeshNow(drawingMesh, Vector3.zero, Quaternion.identity);
		drawingPoints.Clear();
	}

	#endregion

	#region Public functions

	public void RecreateDrawingTexture()
	{
		if (rawImage == null || drawingCamera == null)
		{
			return;
		}
		// The size defaults to the RawImage's pixel-adjusted rect. An override is used only when
		// both components are positive, so (256, 0) is ignored.
		Rect screenRect = rawImage.GetPixelAdjustedRect();
		int texWidth = (int)screenRect.width;
		int texHeight = (int)screenRect.height;
		if (OverrideDrawingTextureSize.x > 0)
		{
			if (OverrideDrawingTextureSize.y > 0)
			{
				texWidth = OverrideDrawingTextureSize.x;
				texHeight = OverrideDrawingTextureSize.y;
			}
		}
		// A zero-sized rect leaves the existing texture in place.
		if (texWidth <= 0 || texHeight <= 0)
		{
			return;
		}
		if (drawingTexture == null || drawingTexture.width != texWidth || drawingTexture.height != texHeight)
		{
			if (drawingTexture != null)
			{
				Destroy(drawingTexture);
			}
			// A new texture has no depth buffer and is cleared to BackgroundColor. Strokes on the
			// old texture are lost.
			drawingTexture = new RenderTexture(texWidth, texHeight, 0);
			drawingCamera.targetTexture = drawingTexture;
			ClearImage(BackgroundColor);
		}
		rawImage.texture = drawingTexture;
	}

	/// <summary>
	/// Nothing is rendered until the camera's next post-render, and there is no bounds check here.
	/// </summary>
	public void DrawOnImage(int x, int y, Color32 color)
	{
		drawingPoints.Add(new DrawPointData(x, y, color));
	}

	public void DrawPathOnImage(IEnumerable<Vector2Int> path, Color32 color)
	{
		foreach (Vector2Int pt in path)
		{
			drawingPoints.Add(new DrawPointData(pt.x, pt.y, color));
		}
	}

	public void ClearImage(Color color)
	{
		if (drawingTexture == null)
		{
			return;
		}
		// GL.Clear affects the active render texture, so the previous one is restored afterwards.
		RenderTexture prevActive = RenderTexture.active;
		RenderTexture.active = drawingTexture;
		GL.Clear(false, true, color);
		RenderTexture.active = prevActive;
	}

	public Texture2D GetCroppedTexture()
	{
		if (drawingTexture == null || drawingTexture.width <= 0 || drawingTexture.height <= 0)
		{
			return null;
		}

		// Reads the whole render texture into a temporary CPU texture, row by row from the bottom.
		Texture2D tempTexture2D = new Texture2D(drawingTexture.width, drawingTexture.height, TextureFormat.RGBA32, false);
		RenderTexture prev = RenderTexture.active;
		RenderTexture.active = drawingTexture;
		tempTexture2D.ReadPixels(new Rect(0, 0, drawingTexture.width, drawingTexture.height), 0, 0);
		tempTexture2D.Apply();
		RenderTexture.active = prev;
		Color32[] pixels = tempTexture2D.GetPixels32();

		//0,0이 좌하단임
		int width = drawingTexture.width;
		int height = drawingTexture.height;

		int minX = width;
		int maxX = 0;
		int minY = height;
		int maxY = 0;

		//가로로 읽어옴
		for (int y = 0; y < height; y++)
		{
			int _y = y * width;
			for (int x = 0; x < width; x++)
			{
				Color32 pixel = pixels[_y + x];
				// The comparison is exact, so any pixel that differs slightly from
				// BackgroundColor, such as a blended edge, widens the box.
				if(pixel.r != BackgroundColor.r || pixel.g != BackgroundColor.g || pixel.b != BackgroundColor.b || pixel.a != BackgroundColor.a)
				{
					minX = Math.Min(minX, x);
					maxX = Math.Max(maxX, x);
					minY = Math.Min(minY, y);
					maxY = Math.Max(maxY, y);
				}
			}
		}

		// No non-background pixel leaves min above max, and null is returned. Otherwise the caller
		// owns the returned texture.
		if (minX > maxX || minY > maxY)
		{
			Destroy(tempTexture2D);
			return null;
		}
		int resultWidth = maxX - minX + 1;
		int resultHeight = maxY - minY + 1;

		Texture2D resultTexture = new Texture2D(resultWidth, resultHeight, TextureFormat.RGBA32, false);
		Unity.Collections.NativeArray<Color32> rawData = resultTexture.GetRawTextureData<Color32>();
		int k = 0;
		for (int y = minY; y <= maxY; y++)
		{
			int _y = y * width;
			for (int x = minX; x <= maxX; x++)
			{
				// Rows are copied bottom-first, matching the RGBA32 raw layout of the result
				// texture.
				rawData[k++] = pixels[_y + x];
			}
		}

		resultTexture.Apply();

		Destroy(tempTexture2D);
		return resultTexture;
	}

	#endregion
	#region private part
	private readonly struct DrawPointData
	{
		public readonly Vector2Int pixelPos;
		public readonly Color32 color;

		public DrawPointData(int x, int y, Color32 color)
		{
			pixelPos = new Vector2Int(x, y);
			this.color = color;
		}
	}

	/// <summary>
	/// Filled by the DrawOnImage and DrawPathOnImage calls and emptied in OnPostRender.
	/// </summary>
	private List<DrawPointData> drawingPoints = new List<DrawPointData>();
	private Camera drawingCamera;
	private RenderTexture drawingTexture;
	private Mesh drawingMesh;
	private RawImage rawImage;

	#endregion
}
