// Working replacement of the RALNOFEN tools library: UI panels, their focus and their sliding moves.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace RALNOFEN.UI.Panels
{
    public enum ShowPanelMode
    {
        CONTROL,
        SHOW,
        PUSH,
        POP,
        HIDE,
        CANCEL
    }

    // ASCENDING moves a panel away from its place, DESCENDING brings it onto its place.
    public enum Direction
    {
        ASCENDING,
        DESCENDING
    }

    // The side of the axis a panel leaves to or enters from.
    public enum Orientation
    {
        ASCENDING,
        DESCENDING
    }

    public enum Axis
    {
        Horizontal,
        Vertical
    }

    public abstract class Panel : MonoBehaviour
    {
        public RectTransform RectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    public abstract class ModePanel : Panel
    {
        private LerpHandler lerpHandler;

        public LerpHandler LerpHandler
        {
            get
            {
                if (lerpHandler == null)
                {
                    lerpHandler = new LerpHandler(this);
                }
                return lerpHandler;
            }
        }

        public virtual void FocusAcquired()
        {
        }

        public virtual void FocusLost()
        {
        }
    }

    // Moves a panel along an axis for a progress from 0 to 1.
    public class ModePanelTranslator
    {
        public ModePanelTranslator(Direction direction, Axis axis, Orientation orientation)
        {
            Direction = direction;
            Axis = axis;
            Orientation = orientation;
        }

        public Direction Direction { get; }
        public Axis Axis { get; }
        public Orientation Orientation { get; }
        public ModePanel Target { get; set; }

        public Vector2 OffsetAt(float progress)
        {
            Rect rect = Target.RectTransform.rect;
            float size = Axis == Axis.Horizontal ? rect.width : rect.height;
            float sign = Orientation == Orientation.ASCENDING ? 1f : -1f;
            float amount = Direction == Direction.ASCENDING ? progress : 1f - progress;
            float offset = sign * size * amount;
            return Axis == Axis.Horizontal ? new Vector2(offset, 0f) : new Vector2(0f, offset);
        }

        public void CallAction(float progress)
        {
            if (Target != null)
            {
                Target.RectTransform.localPosition = OffsetAt(progress);
            }
        }
    }

    // Runs a translator over a duration on the engine's frames, then calls back with the panel. A new activation
    // replaces one still running (whose callback is dropped); on an inactive panel the move completes at once.
    public class LerpHandler
    {
        private readonly ModePanel panel;
        private Coroutine running;

        public LerpHandler(ModePanel panel)
        {
            this.panel = panel;
        }

        public void Activate(float duration, ModePanelTranslator translator, Func<float, float> easing, Action<ModePanel> callback = null)
        {
            if (running != null)
            {
                panel.StopCoroutine(running);
                running = null;
            }

            translator.Target = panel;
            easing = easing ?? (t => t);
            if (duration > 0f && panel.gameObject.activeInHierarchy)
            {
                running = panel.StartCoroutine(Run(duration, translator, easing, callback));
            }
            else
            {
                translator.CallAction(easing(1f));
                callback?.Invoke(panel);
            }
        }

        private IEnumerator Run(float duration, ModePanelTranslator translator, Func<float, float> easing, Action<ModePanel> callback)
        {
            float elapsed = 0f;
            while (elapsed < duration)
            {
                translator.CallAction(easing(elapsed / duration));
                yield return null;
                elapsed += Time.deltaTime;
            }
            translator.CallAction(easing(1f));
            running = null;
            callback?.Invoke(panel);
        }
    }

    // A panel that shows a still copy of the screen while the real panels change under it.
    public class CopyPanel : ModePanel
    {
        [SerializeField] private RawImage snapshotImage = null;

        public Texture2D Snapshot { get; private set; }

        // Hidden until a window switch shows it.
        private void Awake()
        {
            gameObject.SetActive(false);
        }

        public void TakeSnapshot()
        {
            Snapshot = new Texture2D(Math.Max(1, Screen.width), Math.Max(1, Screen.height));
            if (snapshotImage != null)
            {
                snapshotImage.texture = Snapshot;
            }
        }

        public override void FocusAcquired()
        {
            gameObject.SetActive(true);
            transform.SetAsLastSibling();
        }

        public override void FocusLost()
        {
            gameObject.SetActive(false);
        }
    }

    // A small panel with a title and a status line, shown while background work runs.
    public class StatusPanel : MonoBehaviour
    {
        [SerializeField] private Text titleText = null;
        [SerializeField] private Text statusText = null;

        private string title = "";
        private string status = "";

        public string Title
        {
            get { return title; }
            set
            {
                title = value ?? "";
                if (titleText != null)
                {
                    titleText.text = title;
                }
            }
        }

        public string Status
        {
            get { return status; }
            set
            {
                status = value ?? "";
                if (statusText != null)
                {
                    statusText.text = status;
                }
            }
        }
    }
}
