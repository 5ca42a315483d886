// Stand-in for UnityEngine.UI (Unity UI package): Button, Slider and ScrollRect as events and values.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Button raises onClick on a left click or a submit while it is active and interactable;
    /// Slider clamps its value to min..max, rounds it when wholeNumbers is set, raises
    /// onValueChanged on a change and steps it on a move; ScrollRect only keeps its settings.
    /// </summary>
    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField]
        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }

        private void Press()
        {
            if (IsActive() && IsInteractable())
            {
                m_OnClick.Invoke();
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                Press();
            }
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Press();
        }
    }

    public class Slider : Selectable
    {
        public enum Direction
        {
            LeftToRight,
            RightToLeft,
            BottomToTop,
            TopToBottom
        }

        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField]
        private RectTransform m_FillRect;

        [SerializeField]
        private Direction m_Direction;

        [SerializeField]
        private float m_MinValue;

        [SerializeField]
        private float m_MaxValue = 1f;

        [SerializeField]
        private bool m_WholeNumbers;

        [SerializeField]
        private float m_Value;

        [SerializeField]
        private SliderEvent m_OnValueChanged = new SliderEvent();

        /// <summary>
        /// Only stored here: the fill rect is never resized, unlike Unity, which moves its anchors
        /// to match the value.
        /// </summary>
        public RectTransform fillRect
        {
            get { return m_FillRect; }
            set { m_FillRect = value; }
        }

        public Direction direction
        {
            get { return m_Direction; }
            set { m_Direction = value; }
        }

        public float minValue
        {
            get { return m_MinValue; }
            set
            {
                m_MinValue = value;
                Set(m_Value);
            }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set
            {
                m_MaxValue = value;
                Set(m_Value);
            }
        }

        public bool wholeNumbers
        {
            get { return m_WholeNumbers; }
            set
            {
                m_WholeNumbers = value;
                Set(m_Value);
            }
        }

        /// <summary>Clamped to min..max, rounded when wholeNumbers; a change raises onValueChanged.</summary>
        public float value
        {
            get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
            set { Set(value); }
        }

        public SliderEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        private void Set(float input)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers)
            {
                v = Mathf.Round(v);
            }
            if (m_Value == v)
            {
                return;
            }
            m_Value = v;
            m_OnValueChanged.Invoke(v);
        }

        /// <summary>As Unity: a move along the slider's axis changes the value by a step (1, or a tenth of the range), unless explicit navigation leads elsewhere.</summary>
        public override void OnMove(AxisEventData eventData)
        {
            bool horizontal = m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft;
            int sign = eventData.moveDir == (horizontal ? MoveDirection.Right : MoveDirection.Up) ? 1
                : eventData.moveDir == (horizontal ? MoveDirection.Left : MoveDirection.Down) ? -1
                : 0;
            if (sign == 0 || !IsActive() || !IsInteractable()
                || navigation.mode != Navigation.Mode.Automatic && FindSelectableFor(eventData.moveDir) != null)
            {
                base.OnMove(eventData);
                return;
            }
            if (m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom)
            {
                sign = -sign;
            }
            Set(value + sign * (m_WholeNumbers ? 1f : (m_MaxValue - m_MinValue) * 0.1f));
        }
    }

    public class ScrollRect : UIBehaviour
    {
        [SerializeField]
        private RectTransform m_Viewport;

        [SerializeField]
        private bool m_Horizontal = true;

        [SerializeField]
        private bool m_Vertical = true;

        /// <summary>
        /// Only stored here: no content moves, unlike Unity, which places its content by this value
        /// and reads the value back from the content's bounds.
        /// </summary>
        private float m_VerticalNormalizedPosition;

        public RectTransform viewport
        {
            get { return m_Viewport; }
            set { m_Viewport = value; }
        }

        public bool horizontal
        {
            get { return m_Horizontal; }
            set { m_Horizontal = value; }
        }

        public bool vertical
        {
            get { return m_Vertical; }
            set { m_Vertical = value; }
        }

        /// <summary>0 at the bottom to 1 at the top; kept within that range, as a clamped scroll view.</summary>
        public float verticalNormalizedPosition
        {
            get { return m_VerticalNormalizedPosition; }
            set { m_VerticalNormalizedPosition = Mathf.Clamp01(value); }
        }
    }
}
