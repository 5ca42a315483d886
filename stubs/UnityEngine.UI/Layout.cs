// Stand-in for UnityEngine.UI (Unity UI package): layout components. The grid places its active RectTransform children as Unity does (nothing is drawn); the canvas scaler scales its canvas to the screen; the others keep their settings.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>
    /// As Unity: lays its children out when enabled, when its children change and each frame
    /// before drawing (here after LateUpdate's scripts), and on LayoutRebuilder's request.
    /// </summary>
    public abstract class LayoutGroup : EventSystems.UIBehaviour
    {
        [SerializeField]
        private RectOffset m_Padding = new RectOffset();

        public RectOffset padding
        {
            get { return m_Padding; }
            set { m_Padding = value; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetLayout();
        }

        protected virtual void OnTransformChildrenChanged()
        {
            SetLayout();
        }

        protected virtual void LateUpdate()
        {
            SetLayout();
        }

        /// <summary>Its active RectTransform children, in sibling order, placed in its own rect.</summary>
        internal void SetLayout()
        {
            var rt = transform as RectTransform;
            if (rt == null)
            {
                return;
            }
            var children = new List<RectTransform>();
            foreach (Transform t in rt)
            {
                var child = t as RectTransform;
                if (child != null && child.gameObject.activeInHierarchy)
                {
                    children.Add(child);
                }
            }
            Place(rt.rect, children);
        }

        protected abstract void Place(Rect rect, List<RectTransform> children);

        /// <summary>As RectTransform.SetInsetAndSizeFromParentEdge from the left (axis 0) or top (axis 1) edge.</summary>
        protected static void SetChildAlongAxis(Rect parentRect, RectTransform child, int axis, float pos, float size)
        {
            float anchor = axis == 0 ? 0f : 1f;
            Vector2 min = child.anchorMin, max = child.anchorMax, sizeDelta = child.sizeDelta, anchored = child.anchoredPosition;
            min[axis] = max[axis] = anchor;
            sizeDelta[axis] = size;
            anchored[axis] = axis == 0 ? pos + size * child.pivot.x : -pos - size * (1f - child.pivot.y);
            child.anchorMin = min;
            child.anchorMax = max;
            child.sizeDelta = sizeDelta;
            child.anchoredPosition = anchored;
            Vector3 local = child.localPosition;
            if (axis == 0)
            {
                local.x = parentRect.xMin + anchored.x;
            }
            else
            {
                local.y = parentRect.yMax + anchored.y;
            }
            child.localPosition = local;
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public enum Constraint
        {
            Flexible,
            FixedColumnCount,
            FixedRowCount
        }

        [SerializeField]
        private Axis m_StartAxis;

        [SerializeField]
        private Vector2 m_CellSize = new Vector2(100, 100);

        [SerializeField]
        private Vector2 m_Spacing = Vector2.zero;

        [SerializeField]
        private Constraint m_Constraint;

        [SerializeField]
        private int m_ConstraintCount = 2;

        public Axis startAxis
        {
            get { return m_StartAxis; }
            set { m_StartAxis = value; }
        }

        public Vector2 cellSize
        {
            get { return m_CellSize; }
            set { m_CellSize = value; }
        }

        public int constraintCount
        {
            get { return m_ConstraintCount; }
            set { m_ConstraintCount = Mathf.Max(1, value); }
        }

        /// <summary>
        /// As Unity's grid from its upper left corner: cells of cellSize apart by spacing, filled
        /// along startAxis; a fixed column or row count, or as many as fit the rect (flexible).
        /// </summary>
        protected override void Place(Rect rect, List<RectTransform> children)
        {
            int count = children.Count;
            int cellsX, cellsY;
            if (m_Constraint == Constraint.FixedColumnCount)
            {
                cellsX = m_ConstraintCount;
                cellsY = Mathf.Max(1, Mathf.CeilToInt(count / (float)cellsX));
            }
            else if (m_Constraint == Constraint.FixedRowCount)
            {
                cellsY = m_ConstraintCount;
                cellsX = Mathf.Max(1, Mathf.CeilToInt(count / (float)cellsY));
            }
            else
            {
                cellsX = m_CellSize.x + m_Spacing.x <= 0 ? int.MaxValue : Mathf.Max(1, Mathf.FloorToInt((rect.width - padding.left - padding.right + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
                cellsY = m_CellSize.y + m_Spacing.y <= 0 ? int.MaxValue : Mathf.Max(1, Mathf.FloorToInt((rect.height - padding.top - padding.bottom + m_Spacing.y + 0.001f) / (m_CellSize.y + m_Spacing.y)));
            }
            int perLine = m_StartAxis == Axis.Horizontal ? cellsX : cellsY;
            for (int i = 0; i < count; i++)
            {
                int x = m_StartAxis == Axis.Horizontal ? i % perLine : i / perLine;
                int y = m_StartAxis == Axis.Horizontal ? i / perLine : i % perLine;
                SetChildAlongAxis(rect, children[i], 0, padding.left + (m_CellSize.x + m_Spacing.x) * x, m_CellSize.x);
                SetChildAlongAxis(rect, children[i], 1, padding.top + (m_CellSize.y + m_Spacing.y) * y, m_CellSize.y);
            }
        }
    }

    public class CanvasScaler : EventSystems.UIBehaviour
    {
        [SerializeField]
        private Vector2 m_ReferenceResolution = new Vector2(800, 600);

        public Vector2 referenceResolution
        {
            get { return m_ReferenceResolution; }
            set { m_ReferenceResolution = value; }
        }

        /// <summary>
        /// As Unity's Scale With Screen Size mode matching the width (its default): the canvas is
        /// scaled by the screen's width over the reference width, and a screen-space canvas spans
        /// the screen in its own units.
        /// </summary>
        protected virtual void Update()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null)
                return;
            canvas.scaleFactor = Screen.width / m_ReferenceResolution.x;
            var rect = transform as RectTransform;
            if (rect != null && canvas.renderMode != RenderMode.WorldSpace)
                rect.sizeDelta = new Vector2(Screen.width, Screen.height) / canvas.scaleFactor;
        }
    }

    public class AspectRatioFitter : EventSystems.UIBehaviour
    {
        [SerializeField]
        private float m_AspectRatio = 1f;

        public float aspectRatio
        {
            get { return m_AspectRatio; }
            set { m_AspectRatio = value; }
        }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            foreach (LayoutGroup group in layoutRoot.GetComponentsInChildren<LayoutGroup>())
            {
                group.SetLayout();
            }
        }
    }
}
