// Stand-in for the Unity engine: UI layout (layout groups, LayoutElement, fitters, LayoutRebuilder), ScrollRect and masks.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        public TextAnchor childAlignment { get; set; }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        public abstract void SetLayout();

        /// <summary>
        /// Layout runs every frame here, whereas Unity rebuilds layout only when it is marked
        /// dirty.
        /// </summary>
        protected virtual void LateUpdate()
        {
            SetLayout();
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
        public bool childScaleWidth { get; set; }
        public bool childScaleHeight { get; set; }
        public bool reverseArrangement { get; set; }

        protected void Arrange(bool vertical)
        {
            RectTransform self = rectTransform;
            if (self == null)
            {
                return;
            }
            float offset = 0f;
            for (int i = 0; i < self.childCount; i++)
            {
                int index = reverseArrangement ? self.childCount - 1 - i : i;
                RectTransform child = self.GetChild(index) as RectTransform;
                if (child == null || !child.gameObject.activeSelf)
                {
                    continue;
                }
                LayoutElement element = child.GetComponent<LayoutElement>();
                if (element != null && element.ignoreLayout)
                {
                    continue;
                }
                // Size comes from the child's current rect or its preferred width or height;
                // padding, childAlignment, the force-expand, control and scale flags, and min and
                // flexible sizes are all ignored, unlike Unity.
                Vector2 size = child.rect.size;
                if (element != null && vertical && element.preferredHeight >= 0)
                {
                    size.y = element.preferredHeight;
                }
                if (element != null && !vertical && element.preferredWidth >= 0)
                {
                    size.x = element.preferredWidth;
                }
                child.anchorMin = new Vector2(0f, 1f);
                child.anchorMax = new Vector2(0f, 1f);
                child.sizeDelta = size;
                if (vertical)
                {
                    child.anchoredPosition = new Vector2(size.x * child.pivot.x, -offset - size.y * (1f - child.pivot.y));
                    offset += size.y + spacing;
                }
                else
                {
                    child.anchoredPosition = new Vector2(offset + size.x * child.pivot.x, -size.y * (1f - child.pivot.y));
                    offset += size.x + spacing;
                }
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void SetLayout()
        {
            Arrange(false);
        }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void SetLayout()
        {
            Arrange(true);
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint
        {
            Flexible,
            FixedColumnCount,
            FixedRowCount
        }

        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;

        public override void SetLayout()
        {
            RectTransform self = rectTransform;
            if (self == null)
            {
                return;
            }
            int active = 0;
            for (int i = 0; i < self.childCount; i++)
            {
                if (self.GetChild(i).gameObject.activeSelf)
                {
                    active++;
                }
            }
            int columns;
            if (constraint == Constraint.FixedColumnCount)
            {
                columns = Mathf.Max(1, constraintCount);
            }
            else if (constraint == Constraint.FixedRowCount)
            {
                columns = Mathf.Max(1, Mathf.CeilToInt(active / (float)Mathf.Max(1, constraintCount)));
            }
            else
            {
                columns = Mathf.Max(1, Mathf.FloorToInt((self.rect.width + spacing.x) / (cellSize.x + spacing.x)));
            }
            // Padding, startCorner, startAxis and childAlignment are not supported, so cells
            // always fill rows from the upper left.
            int n = 0;
            for (int i = 0; i < self.childCount; i++)
            {
                RectTransform child = self.GetChild(i) as RectTransform;
                if (child == null || !child.gameObject.activeSelf)
                {
                    continue;
                }
                child.anchorMin = new Vector2(0f, 1f);
                child.anchorMax = new Vector2(0f, 1f);
                child.sizeDelta = cellSize;
                child.anchoredPosition = new Vector2((n % columns) * (cellSize.x + spacing.x) + cellSize.x * child.pivot.x,
                    -(n / columns) * (cellSize.y + spacing.y) - cellSize.y * (1f - child.pivot.y));
                n++;
            }
        }
    }

    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }
        public float minWidth { get; set; } = -1f;
        public float minHeight { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
        public float flexibleWidth { get; set; } = -1f;
        public float flexibleHeight { get; set; } = -1f;
        public int layoutPriority { get; set; } = 1;
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode
        {
            Unconstrained,
            MinSize,
            PreferredSize
        }

        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }

    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode
        {
            None,
            WidthControlsHeight,
            HeightControlsWidth,
            FitInParent,
            EnvelopeParent
        }

        public AspectMode aspectMode { get; set; }
        public float aspectRatio { get; set; } = 1f;
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null)
            {
                return;
            }
            for (int i = 0; i < layoutRoot.childCount; i++)
            {
                if (layoutRoot.GetChild(i) is RectTransform child)
                {
                    ForceRebuildLayoutImmediate(child);
                }
            }
            // Only layout groups run; ContentSizeFitter and AspectRatioFitter never resize
            // anything in this stub, unlike Unity's rebuild.
            foreach (LayoutGroup group in layoutRoot.GetComponents<LayoutGroup>())
            {
                if (group.isActiveAndEnabled)
                {
                    group.SetLayout();
                }
            }
        }

        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            // This rebuilds at once, where Unity defers the rebuild to the next canvas update.
            ForceRebuildLayoutImmediate(rect);
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        public enum ScrollbarVisibility
        {
            Permanent,
            AutoHide,
            AutoHideAndExpandViewport
        }

        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        public RectTransform content { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public bool inertia { get; set; } = true;
        public float scrollSensitivity { get; set; } = 1f;
        /// <summary>
        /// This is only stored: nothing drags, scrolls or applies inertia or elasticity here.
        /// </summary>
        public Vector2 velocity { get; set; }
        public Scrollbar horizontalScrollbar { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        private RectTransform viewportField;

        public RectTransform viewport
        {
            get { return viewportField != null ? viewportField : transform as RectTransform; }
            set { viewportField = value; }
        }

        public float horizontalNormalizedPosition
        {
            get { return GetNormalized(0); }
            set { SetNormalized(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalized(1); }
            set { SetNormalized(value, 1); }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                SetNormalized(value.x, 0);
                SetNormalized(value.y, 1);
            }
        }

        private float Hidden(int axis)
        {
            // Sizes come from rects and anchoredPosition alone, so content is treated as pinned
            // top-left, whereas Unity measures content bounds against viewport bounds.
            return content.rect.size[axis] - viewport.rect.size[axis];
        }

        private float GetNormalized(int axis)
        {
            if (content == null)
            {
                return 0f;
            }
            float hidden = Hidden(axis);
            float pos = content.anchoredPosition[axis];
            if (hidden <= 0f)
            {
                return axis == 1 ? 1f : 0f;
            }
            return axis == 1 ? 1f - pos / hidden : -pos / hidden;
        }

        private void SetNormalized(float value, int axis)
        {
            if (content == null)
            {
                return;
            }
            float hidden = Mathf.Max(0f, Hidden(axis));
            Vector2 pos = content.anchoredPosition;
            pos[axis] = axis == 1 ? (1f - value) * hidden : -value * hidden;
            if (pos != content.anchoredPosition)
            {
                // This moves the content and notifies at once, whereas Unity's ScrollRect raises
                // onValueChanged from its LateUpdate.
                content.anchoredPosition = pos;
                onValueChanged.Invoke(normalizedPosition);
            }
        }

        public void StopMovement()
        {
            velocity = Vector2.zero;
        }
    }

    public class Mask : UIBehaviour
    {
        /// <summary>
        /// Neither Mask nor RectMask2D does any clipping in this stub.
        /// </summary>
        public bool showMaskGraphic { get; set; } = true;
    }

    public class RectMask2D : UIBehaviour
    {
    }
}
