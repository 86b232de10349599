// Stand-in for the Unity engine: UI graphics (Graphic, MaskableGraphic, Text, Image, RawImage) and text enums.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }

    public enum HorizontalWrapMode
    {
        Wrap,
        Overflow
    }

    public enum VerticalWrapMode
    {
        Truncate,
        Overflow
    }

    public struct TextGenerationSettings
    {
        public Vector2 generationExtents;
        public float scaleFactor;
        public int fontSize;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize;
        public int resizeTextMaxSize;
    }

    public class TextGenerator
    {
        public int fontSizeUsedForBestFit { get; internal set; }

        public void Invalidate()
        {
            fontSizeUsedForBestFit = 0;
        }

        //Best fit: the largest size whose line (about half a size per character) fits the extents
        public bool Populate(string text, TextGenerationSettings settings)
        {
            float width = settings.generationExtents.x * settings.scaleFactor;
            float height = settings.generationExtents.y * settings.scaleFactor;
            int fit = (int)Mathf.Min(height, width / (0.55f * Mathf.Max(1, text?.Length ?? 0)));
            fontSizeUsedForBestFit = settings.resizeTextForBestFit
                ? Mathf.Clamp(fit, settings.resizeTextMinSize, settings.resizeTextMaxSize)
                : settings.fontSize;
            // This always succeeds and produces no characters, lines or vertices, unlike Unity's
            // generator.
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        private Color colorField = Color.white;

        public virtual Color color
        {
            get { return colorField; }
            set
            {
                if (colorField != value)
                {
                    colorField = value;
                    SetVerticesDirty();
                }
            }
        }

        public Color crossFadeColor { get; private set; } = Color.white;

        public virtual Material material { get; set; }

        public virtual Texture mainTexture
        {
            get { return null; }
        }

        public bool raycastTarget { get; set; } = true;

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        public Canvas canvas
        {
            get { return GetComponentInParent<Canvas>(); }
        }

        public int depth
        {
            // This is the sibling index here, not Unity's render depth, which is -1 for a graphic
            // the canvas has not processed.
            get { return transform.GetSiblingIndex(); }
        }

        public virtual void SetAllDirty()
        {
            // Only vertices are marked here, whereas Unity's SetAllDirty also marks layout and
            // material dirty.
            SetVerticesDirty();
        }

        /// <summary>
        /// The dirty setters are empty here, whereas in Unity they queue the graphic for a canvas
        /// rebuild.
        /// </summary>
        public virtual void SetVerticesDirty()
        {
        }

        public virtual void SetMaterialDirty()
        {
        }

        public virtual void SetLayoutDirty()
        {
        }

        public virtual void SetNativeSize()
        {
        }

        public Rect GetPixelAdjustedRect()
        {
            return rectTransform != null ? rectTransform.rect : new Rect();
        }

        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            // Duration and ignoreTimeScale are ignored: the target is stored at once instead of
            // being tweened as in Unity.
            Color c = crossFadeColor;
            if (useRGB)
            {
                c = new Color(targetColor.r, targetColor.g, targetColor.b, c.a);
            }
            if (useAlpha)
            {
                c.a = targetColor.a;
            }
            crossFadeColor = c;
        }

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            Color c = crossFadeColor;
            c.a = alpha;
            crossFadeColor = c;
        }

        protected override void OnEnable()
        {
            SetAllDirty();
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }

    public class Text : MaskableGraphic
    {
        private string textField = "";
        private readonly TextGenerator generator = new TextGenerator();

        public virtual string text
        {
            get { return textField; }
            set
            {
                value = value ?? "";
                if (textField != value)
                {
                    textField = value;
                    SetVerticesDirty();
                }
            }
        }

        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool alignByGeometry { get; set; }
        public bool supportRichText { get; set; } = true;
        public float lineSpacing { get; set; } = 1f;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;

        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            return new TextGenerationSettings
            {
                generationExtents = extents,
                scaleFactor = 1f,
                fontSize = fontSize,
                resizeTextForBestFit = resizeTextForBestFit,
                resizeTextMinSize = resizeTextMinSize,
                resizeTextMaxSize = resizeTextMaxSize
            };
        }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }

        public TextGenerator cachedTextGenerator
        {
            get
            {
                // This overwrites the size from any earlier Populate with resizeTextMaxSize or
                // fontSize, whereas Unity reports the size used by the last generation.
                generator.fontSizeUsedForBestFit = resizeTextForBestFit ? resizeTextMaxSize : fontSize;
                return generator;
            }
        }
    }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        public enum FillMethod
        {
            Horizontal,
            Vertical,
            Radial90,
            Radial180,
            Radial360
        }

        private float fillAmountField = 1f;
        private Sprite overrideSpriteField;

        public Sprite sprite { get; set; }

        public Sprite overrideSprite
        {
            get { return overrideSpriteField != null ? overrideSpriteField : sprite; }
            set { overrideSpriteField = value; }
        }

        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public bool fillCenter { get; set; } = true;
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public int fillOrigin { get; set; }
        public bool fillClockwise { get; set; } = true;

        public float fillAmount
        {
            get { return fillAmountField; }
            set { fillAmountField = Mathf.Clamp01(value); }
        }

        public override Texture mainTexture
        {
            // This is null without a sprite, where Unity falls back to a white texture.
            get { return overrideSprite != null ? overrideSprite.texture : null; }
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public override Texture mainTexture
        {
            // This is null when no texture is set, where Unity returns a white texture.
            get { return texture; }
        }
    }
}
