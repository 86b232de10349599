// Stand-in for the Unity engine: Canvas, CanvasGroup, CanvasScaler and GraphicRaycaster.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public bool pixelPerfect { get; set; }
        public Camera worldCamera { get; set; }

        public bool isRootCanvas
        {
            get { return transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; }
        }

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null)
                    {
                        root = c;
                    }
                }
                return root;
            }
        }

        public Rect pixelRect
        {
            // This is always the full screen here, whatever the render mode or camera, unlike
            // Unity.
            get { return new Rect(0f, 0f, Screen.width, Screen.height); }
        }

        /// <summary>
        /// This is empty in this stub, whereas in Unity it forces a layout and graphics update on
        /// all canvases.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        private float alphaField = 1f;

        public float alpha
        {
            get { return alphaField; }
            set { alphaField = Mathf.Clamp01(value); }
        }

        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize,
            ConstantPhysicalSize
        }

        public enum ScreenMatchMode
        {
            MatchWidthOrHeight,
            Expand,
            Shrink
        }

        public ScaleMode uiScaleMode { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public ScreenMatchMode screenMatchMode { get; set; }
        public float matchWidthOrHeight { get; set; }
        public float referencePixelsPerUnit { get; set; } = 100f;

        protected virtual void Update()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null)
            {
                return;
            }
            // ConstantPhysicalSize also takes this path and applies scaleFactor directly, where
            // Unity derives the scale from screen DPI; the canvas's referencePixelsPerUnit is
            // never updated here, unlike Unity.
            if (uiScaleMode != ScaleMode.ScaleWithScreenSize)
            {
                canvas.scaleFactor = scaleFactor;
                return;
            }
            float w = Screen.width / referenceResolution.x;
            float h = Screen.height / referenceResolution.y;
            float scale;
            switch (screenMatchMode)
            {
                case ScreenMatchMode.Expand:
                    scale = Mathf.Min(w, h);
                    break;
                case ScreenMatchMode.Shrink:
                    scale = Mathf.Max(w, h);
                    break;
                default:
                    scale = Mathf.Pow(2f, Mathf.Lerp(Mathf.Log(w, 2f), Mathf.Log(h, 2f), matchWidthOrHeight));
                    break;
            }
            canvas.scaleFactor = scale;
        }
    }

    public class GraphicRaycaster : UIBehaviour
    {
        public bool ignoreReversedGraphics { get; set; } = true;
    }
}
