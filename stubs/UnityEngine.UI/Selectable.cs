// Stand-in for UnityEngine.UI (Unity UI package): Selectable with its navigation, interactable state and selection.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Enabled Selectables sit in one shared list; a move picks a neighbour, explicit or best
    /// scored from that list, and hands it to the event data, and IsInteractable also checks
    /// CanvasGroups up the parent chain.
    /// </summary>
    [Serializable]
    public struct Navigation
    {
        [Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        public Mode mode;
        public Selectable selectOnUp;
        public Selectable selectOnDown;
        public Selectable selectOnLeft;
        public Selectable selectOnRight;

        public static Navigation defaultNavigation
        {
            get { return new Navigation { mode = Mode.Automatic }; }
        }
    }

    [Serializable]
    public class AnimationTriggers
    {
        public string normalTrigger = "Normal";
    }

    /// <summary>
    /// Nothing is drawn: a Selectable keeps its state, takes the EventSystem's selection, and moves it to a neighbour on OnMove.
    /// </summary>
    public class Selectable : UIBehaviour, IMoveHandler
    {
        private static readonly List<Selectable> s_Selectables = new List<Selectable>();

        [SerializeField]
        private Navigation m_Navigation = Navigation.defaultNavigation;

        [SerializeField]
        private bool m_Interactable = true;

        [SerializeField]
        private AnimationTriggers m_AnimationTriggers = new AnimationTriggers();

        public Navigation navigation
        {
            get { return m_Navigation; }
            set { m_Navigation = value; }
        }

        public AnimationTriggers animationTriggers
        {
            get { return m_AnimationTriggers; }
            set { m_AnimationTriggers = value; }
        }

        /// <summary>As Unity: turning it off takes the selection away from it.</summary>
        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                m_Interactable = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
            }
        }

        /// <summary>False when it or an enabled CanvasGroup on it or a parent is not interactable.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
            {
                return false;
            }
            // Every parent is checked, even above a group that ignores parent groups, unlike
            // Unity, which stops at such a group.
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable)
                {
                    return false;
                }
            }
            return true;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Selectables.Add(this);
        }

        protected override void OnDisable()
        {
            s_Selectables.Remove(this);
            base.OnDisable();
        }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting)
            {
                return;
            }
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// As Unity scores it: from the edge of its rect in that direction, the active, interactable,
        /// navigable Selectable whose rect centre lies ahead, by distance along the direction over the
        /// squared distance.
        /// </summary>
        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            Vector3 localDir = Quaternion.Inverse(transform.rotation) * dir;
            Vector3 pos = transform.TransformPoint(GetPointOnRectEdge(transform as RectTransform, localDir));
            float maxScore = float.NegativeInfinity;
            Selectable best = null;
            foreach (Selectable sel in s_Selectables)
            {
                if (sel == this || !sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None)
                {
                    continue;
                }
                var selRect = sel.transform as RectTransform;
                Vector3 selCenter = selRect != null ? (Vector3)selRect.rect.center : Vector3.zero;
                Vector3 v = sel.transform.TransformPoint(selCenter) - pos;
                float dot = Vector3.Dot(dir, v);
                if (dot <= 0)
                {
                    continue;
                }
                float score = dot / v.sqrMagnitude;
                if (score > maxScore)
                {
                    maxScore = score;
                    best = sel;
                }
            }
            return best;
        }

        private static Vector3 GetPointOnRectEdge(RectTransform rect, Vector2 dir)
        {
            if (rect == null)
            {
                return Vector3.zero;
            }
            if (dir != Vector2.zero)
            {
                dir /= Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
            }
            Rect r = rect.rect;
            return r.center + Vector2.Scale(r.size, dir * 0.5f);
        }

        /// <summary>
        /// The direction comes unrotated from the four callers below, so a rotated Selectable
        /// searches along world axes, unlike Unity, which first turns it by transform.rotation.
        /// </summary>
        private Selectable FindSelectableOn(Selectable explicitTarget, Navigation.Mode axis, Vector3 dir)
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit)
            {
                return explicitTarget;
            }
            return (m_Navigation.mode & axis) != 0 ? FindSelectable(dir) : null;
        }

        public virtual Selectable FindSelectableOnLeft()
        {
            return FindSelectableOn(m_Navigation.selectOnLeft, Navigation.Mode.Horizontal, Vector3.left);
        }

        public virtual Selectable FindSelectableOnRight()
        {
            return FindSelectableOn(m_Navigation.selectOnRight, Navigation.Mode.Horizontal, Vector3.right);
        }

        public virtual Selectable FindSelectableOnUp()
        {
            return FindSelectableOn(m_Navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up);
        }

        public virtual Selectable FindSelectableOnDown()
        {
            return FindSelectableOn(m_Navigation.selectOnDown, Navigation.Mode.Vertical, Vector3.down);
        }

        internal Selectable FindSelectableFor(MoveDirection dir)
        {
            switch (dir)
            {
                case MoveDirection.Left:
                    return FindSelectableOnLeft();
                case MoveDirection.Right:
                    return FindSelectableOnRight();
                case MoveDirection.Up:
                    return FindSelectableOnUp();
                case MoveDirection.Down:
                    return FindSelectableOnDown();
                default:
                    return null;
            }
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = FindSelectableFor(eventData.moveDir);
            if (next != null && next.IsActive())
            {
                eventData.selectedObject = next.gameObject;
            }
        }
    }
}
