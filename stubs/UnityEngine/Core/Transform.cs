// Stand-in for UnityEngine (Unity engine): the Transform hierarchy and RectTransform.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        public Vector3 localPosition
        {
            get { return localPos; }
            set { localPos = value; }
        }

        public Quaternion localRotation
        {
            get { return localRot; }
            set { localRot = value; }
        }

        public Vector3 localScale
        {
            get { return localScl; }
            set { localScl = value; }
        }

        public Vector3 position
        {
            get { return parentTransform != null ? parentTransform.TransformPoint(localPos) : localPos; }
            set { localPos = parentTransform != null ? parentTransform.InverseTransformPoint(value) : value; }
        }

        public Quaternion rotation
        {
            get { return parentTransform != null ? parentTransform.rotation * localRot : localRot; }
            set { localRot = parentTransform != null ? Quaternion.Inverse(parentTransform.rotation) * value : value; }
        }

        /// <summary>
        /// Multiplies the scales component by component and ignores rotation between levels, so a
        /// rotated child under a parent with non-uniform scale can read differently here than in
        /// Unity, which derives the value from the full world matrix.
        /// </summary>
        public Vector3 lossyScale
        {
            get { return parentTransform != null ? Vector3.Scale(parentTransform.lossyScale, localScl) : localScl; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRot.eulerAngles; }
            set { localRot = Quaternion.Euler(value); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            var p = localRot * Vector3.Scale(localScl, point) + localPos;
            return parentTransform != null ? parentTransform.TransformPoint(p) : p;
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var p = parentTransform != null ? parentTransform.InverseTransformPoint(point) : point;
            p = Quaternion.Inverse(localRot) * (p - localPos);
            return new Vector3(Div(p.x, localScl.x), Div(p.y, localScl.y), Div(p.z, localScl.z));
        }

        static float Div(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }

        public void LookAt(Vector3 worldPosition)
        {
            var dir = worldPosition - position;
            if (dir != Vector3.zero)
            {
                rotation = Quaternion.LookRotation(dir, Vector3.up);
            }
        }

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get { return parentTransform != null ? parentTransform.root : this; }
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentTransform))
            {
                return;
            }
            for (var t = p; t != null; t = t.parentTransform)
            {
                if (t == this)
                {
                    Debug.LogError("SetParent: a transform can't be its own ancestor.");
                    return;
                }
            }
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            var go = gameObject;
            bool before = go.activeInHierarchy;
            var old = parentTransform;
            if (old != null)
            {
                old.children.Remove(this);
                if (p == null)
                {
                    go.sceneData = old.root.gameObject.sceneData;
                }
            }
            parentTransform = p;
            if (p != null)
            {
                p.children.Add(this);
            }
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                var ps = p != null ? p.lossyScale : Vector3.one;
                localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            Engine.ActiveChanged(go, before);
            Engine.ChildrenChanged(old);
            Engine.ChildrenChanged(p);
        }

        // Swaps this Transform for another (a RectTransform) on the same GameObject, keeping place and values.
        internal void ReplaceWith(Transform t)
        {
            t.parentTransform = parentTransform;
            if (parentTransform != null)
            {
                parentTransform.children[parentTransform.children.IndexOf(this)] = t;
            }
            t.children = children;
            foreach (var c in children)
            {
                c.parentTransform = t;
            }
            t.localPos = localPos;
            t.localRot = localRot;
            t.localScl = localScl;
            owner.ReplaceTransform(t);
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                t = t.children.Find(c => c.name == part);
                if (t == null)
                {
                    return null;
                }
            }
            return t;
        }

        /// <summary>
        /// A transform with no parent gives 0 in this stub, unlike Unity, where a root object gives
        /// its index among the scene's root objects.
        /// </summary>
        public int GetSiblingIndex()
        {
            return parentTransform != null ? parentTransform.children.IndexOf(this) : 0;
        }

        /// <summary>
        /// For a transform with no parent this does nothing here, unlike Unity, where it reorders
        /// the object among the scene's root objects.
        /// </summary>
        public void SetSiblingIndex(int index)
        {
            if (parentTransform != null)
            {
                var list = parentTransform.children;
                list.Remove(this);
                list.Insert(Mathf.Clamp(index, 0, list.Count), this);
            }
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        /// <summary>
        /// Here the anchors, pivot and sizeDelta are plain fields and localPosition is what is
        /// stored, with anchoredPosition worked out from it on each read. So changing the anchors,
        /// the pivot or the parent's size leaves the transform in place and changes
        /// anchoredPosition instead. In Unity, anchoredPosition is kept and the transform moves.
        /// </summary>
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// As Unity: the pivot's position from the anchors' reference point in the parent's rect, so
        /// setting it moves the transform.
        /// </summary>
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
                localPosition = new Vector3(reference.x + value.x, reference.y + value.y, localPosition.z);
            }
        }

        Vector2 AnchorReference
        {
            get
            {
                var p = parent as RectTransform;
                if (p == null)
                {
                    return Vector2.zero;
                }
                Rect r = p.rect;
                Vector2 anchor = anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot);
                return new Vector2(r.x + anchor.x * r.width, r.y + anchor.y * r.height);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                var d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                var d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += Vector2.Scale(d, pivot);
            }
        }

        Vector2 Size
        {
            get
            {
                var p = parent as RectTransform;
                return p == null ? sizeDelta : sizeDelta + Vector2.Scale(anchorMax - anchorMin, p.Size);
            }
        }

        public Rect rect
        {
            get
            {
                var s = Size;
                return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            var p = parent as RectTransform;
            float parentSize = p == null ? 0f : p.Size[i];
            var sd = sizeDelta;
            sd[i] = size - parentSize * (anchorMax[i] - anchorMin[i]);
            sizeDelta = sd;
        }

        /// <summary>
        /// An array shorter than four elements throws IndexOutOfRangeException here, where Unity
        /// logs an error instead.
        /// </summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }
    }
}
