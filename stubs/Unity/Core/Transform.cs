// Stand-in for the Unity engine: Transform and RectTransform.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World,
        Self
    }

    public class Transform : Component, IEnumerable
    {
        private Transform parentField;
        internal readonly List<Transform> ChildList = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        /// <summary>
        /// A plain flag here that no change of position, rotation, scale or parent sets, unlike
        /// Unity, which sets hasChanged to true whenever the transform changes.
        /// </summary>
        public bool hasChanged { get; set; }

        public Transform parent
        {
            get { return parentField; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get { return parentField == null ? this : parentField.root; }
        }

        public int childCount
        {
            get { return ChildList.Count; }
        }

        public Transform GetChild(int index)
        {
            // An index out of range throws the List's ArgumentOutOfRangeException here, whereas
            // Unity throws a UnityException saying the transform child is out of bounds.
            return ChildList[index];
        }

        public IEnumerator GetEnumerator()
        {
            return ChildList.ToArray().GetEnumerator();
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentField || p == this)
            {
                return;
            }
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            bool before = gameObject.activeInHierarchy;
            DetachFromParent();
            parentField = p;
            if (p != null)
            {
                p.ChildList.Add(this);
                gameObject.MoveToScene(p.gameObject.sceneHandle);
            }
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
            }
            bool after = gameObject.activeInHierarchy;
            if (before != after)
            {
                gameObject.PropagateActive(after);
            }
        }

        private static float Div(float a, float b)
        {
            return b == 0f ? a : a / b;
        }

        internal void AttachSilently(Transform p)
        {
            DetachFromParent();
            parentField = p;
            p.ChildList.Add(this);
            gameObject.MoveToScene(p.gameObject.sceneHandle);
        }

        internal void DetachFromParent()
        {
            if (parentField != null)
            {
                parentField.ChildList.Remove(this);
                parentField = null;
            }
        }

        public void DetachChildren()
        {
            foreach (Transform child in ChildList.ToArray())
            {
                child.SetParent(null);
            }
        }

        public int GetSiblingIndex()
        {
            // A root transform always reports 0 here, unlike Unity, which returns a root object's
            // index among the scene's root objects.
            return parentField == null ? 0 : parentField.ChildList.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            // Reordering a root transform does nothing in this stub, whereas Unity moves a root
            // object among the scene's root objects.
            if (parentField == null)
            {
                return;
            }
            List<Transform> list = parentField.ChildList;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.ChildList)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        internal bool PathEndsWith(string path)
        {
            string[] parts = path.Trim('/').Split('/');
            Transform t = this;
            for (int i = parts.Length - 1; i >= 0; i--)
            {
                if (t == null || t.name != parts[i])
                {
                    return false;
                }
                t = t.parent;
            }
            return !path.StartsWith("/") || t == null;
        }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.parentField)
            {
                if (t == p)
                {
                    return true;
                }
            }
            return false;
        }

        public Vector3 position
        {
            get { return parentField == null ? localPosition : parentField.TransformPoint(localPosition); }
            set { localPosition = parentField == null ? value : parentField.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentField == null ? localRotation : parentField.rotation * localRotation; }
            set { localRotation = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get { return parentField == null ? localScale : Vector3.Scale(parentField.lossyScale, localScale); }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localRotation * Vector3.Scale(localScale, p) + localPosition;
            return parentField == null ? local : parentField.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = parentField == null ? p : parentField.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRotation) * (inParent - localPosition);
            return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
        }

        public Vector3 TransformDirection(Vector3 d)
        {
            return rotation * d;
        }

        public Vector3 InverseTransformDirection(Vector3 d)
        {
            return Quaternion.Inverse(rotation) * d;
        }

        public void Translate(Vector3 translation)
        {
            Translate(translation, Space.Self);
        }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
        }

        public void Rotate(Vector3 eulers)
        {
            Rotate(eulers, Space.Self);
        }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
            {
                localRotation = localRotation * q;
            }
            else
            {
                rotation = q * rotation;
            }
        }

        public void Rotate(float x, float y, float z)
        {
            Rotate(new Vector3(x, y, z));
        }

        public void LookAt(Transform target)
        {
            LookAt(target.position);
        }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 0f)
            {
                rotation = Quaternion.LookRotation(dir);
            }
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public enum Edge
        {
            Left,
            Right,
            Top,
            Bottom
        }

        private Vector2 anchorMinField = new Vector2(0.5f, 0.5f);
        private Vector2 anchorMaxField = new Vector2(0.5f, 0.5f);
        private Vector2 sizeDeltaField = new Vector2(100f, 100f);

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin
        {
            get { return anchorMinField; }
            set { Change(ref anchorMinField, value); }
        }

        public Vector2 anchorMax
        {
            get { return anchorMaxField; }
            set { Change(ref anchorMaxField, value); }
        }

        public Vector2 sizeDelta
        {
            get { return sizeDeltaField; }
            set { Change(ref sizeDeltaField, value); }
        }

        private void Change(ref Vector2 field, Vector2 value)
        {
            if (field.Equals(value))
            {
                return;
            }
            field = value;
            if (owner != null && owner.activeInHierarchy)
            {
                foreach (Component c in owner.components.ToArray())
                {
                    if (c.awoken && !(c is Transform))
                    {
                        c.SendEngineMessage("OnRectTransformDimensionsChange");
                    }
                }
            }
        }

        private Rect ParentRect
        {
            get { return parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f); }
        }

        private Vector2 AnchorReference
        {
            get
            {
                if (!(parent is RectTransform))
                {
                    return Vector2.zero;
                }
                Rect r = ParentRect;
                return new Vector2(r.x + Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x) * r.width,
                    r.y + Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y) * r.height);
            }
        }

        public Vector2 anchoredPosition
        {
            get
            {
                Vector2 reference = AnchorReference;
                return new Vector2(localPosition.x - reference.x, localPosition.y - reference.y);
            }
            set
            {
                Vector2 reference = AnchorReference;
                localPosition = new Vector3(value.x + reference.x, value.y + reference.y, localPosition.z);
            }
        }

        public Vector3 anchoredPosition3D
        {
            get
            {
                Vector2 a = anchoredPosition;
                return new Vector3(a.x, a.y, localPosition.z);
            }
            set
            {
                anchoredPosition = new Vector2(value.x, value.y);
                localPosition = new Vector3(localPosition.x, localPosition.y, value.z);
            }
        }

        public Rect rect
        {
            get
            {
                Rect p = ParentRect;
                float w = sizeDelta.x + (anchorMax.x - anchorMin.x) * p.width;
                float h = sizeDelta.y + (anchorMax.y - anchorMin.y) * p.height;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 s = sizeDelta;
            s[i] = size - (anchorMax[i] - anchorMin[i]) * ParentRect.size[i];
            sizeDelta = s;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = (edge == Edge.Top || edge == Edge.Bottom) ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float anchor = end ? 1f : 0f;
            Vector2 min = anchorMin;
            Vector2 max = anchorMax;
            min[axis] = anchor;
            max[axis] = anchor;
            anchorMin = min;
            anchorMax = max;
            Vector2 s = sizeDelta;
            s[axis] = size;
            sizeDelta = s;
            Vector2 a = anchoredPosition;
            a[axis] = end ? -inset - size * (1f - pivot[axis]) : inset + size * pivot[axis];
            anchoredPosition = a;
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++)
            {
                fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
            }
        }

        /// <summary>
        /// Has an empty body in this stub, whereas Unity recomputes the rect transform's cached
        /// layout data; rect, anchoredPosition and the corners are worked out afresh on every read
        /// here, so nothing is pending.
        /// </summary>
        public void ForceUpdateRectTransforms()
        {
        }
    }
}
