// Stand-in for UnityEngine.EventSystems (Unity UI package): the input modules that the EventSystem ticks; the mouse is read from UnityEngine.Input, and nothing is raycast.
namespace UnityEngine.EventSystems
{
    public abstract class BaseInputModule : UIBehaviour
    {
        [System.NonSerialized]
        private EventSystem m_EventSystem;

        [System.NonSerialized]
        private AxisEventData m_AxisEventData;

        [System.NonSerialized]
        private BaseEventData m_BaseEventData;

        protected EventSystem eventSystem
        {
            get
            {
                if (m_EventSystem == null)
                {
                    m_EventSystem = GetComponent<EventSystem>();
                }
                return m_EventSystem;
            }
        }

        public abstract void Process();

        public virtual bool IsModuleSupported()
        {
            return true;
        }

        public virtual bool ShouldActivateModule()
        {
            return enabled && gameObject.activeInHierarchy;
        }

        public virtual void ActivateModule()
        {
        }

        public virtual void DeactivateModule()
        {
        }

        public virtual void UpdateModule()
        {
        }

        protected virtual BaseEventData GetBaseEventData()
        {
            if (m_BaseEventData == null)
            {
                m_BaseEventData = new BaseEventData(eventSystem);
            }
            m_BaseEventData.Reset();
            return m_BaseEventData;
        }

        protected virtual AxisEventData GetAxisEventData(float x, float y, float moveDeadZone)
        {
            if (m_AxisEventData == null)
            {
                m_AxisEventData = new AxisEventData(eventSystem);
            }
            m_AxisEventData.Reset();
            m_AxisEventData.moveVector = new Vector2(x, y);
            m_AxisEventData.moveDir = x * x + y * y < moveDeadZone * moveDeadZone ? MoveDirection.None
                : Mathf.Abs(x) > Mathf.Abs(y) ? (x > 0 ? MoveDirection.Right : MoveDirection.Left)
                : (y > 0 ? MoveDirection.Up : MoveDirection.Down);
            return m_AxisEventData;
        }

        protected static GameObject FindCommonRoot(GameObject g1, GameObject g2)
        {
            if (g1 == null || g2 == null)
            {
                return null;
            }
            for (Transform t1 = g1.transform; t1 != null; t1 = t1.parent)
            {
                for (Transform t2 = g2.transform; t2 != null; t2 = t2.parent)
                {
                    if (t1 == t2)
                    {
                        return t1.gameObject;
                    }
                }
            }
            return null;
        }

        /// <summary>Sends exit below the common root of the old and new targets, then enter from the new target up to it.</summary>
        protected void HandlePointerExitAndEnter(PointerEventData currentPointerData, GameObject newEnterTarget)
        {
            if (currentPointerData.pointerEnter == newEnterTarget && newEnterTarget != null)
            {
                return;
            }
            GameObject commonRoot = FindCommonRoot(currentPointerData.pointerEnter, newEnterTarget);
            if (currentPointerData.pointerEnter != null)
            {
                for (Transform t = currentPointerData.pointerEnter.transform; t != null && t.gameObject != commonRoot; t = t.parent)
                {
                    ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerExitHandler);
                }
            }
            // hovered is never updated in this stub; Unity adds each entered object to it and
            // removes each exited one.
            currentPointerData.pointerEnter = newEnterTarget;
            if (newEnterTarget != null)
            {
                for (Transform t = newEnterTarget.transform; t != null && t.gameObject != commonRoot; t = t.parent)
                {
                    ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerEnterHandler);
                }
            }
        }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        public enum FramePressState
        {
            Pressed,
            Released,
            PressedAndReleased,
            NotChanged
        }

        public class MouseButtonEventData
        {
            public FramePressState buttonState;
            public PointerEventData buttonData;

            public bool PressedThisFrame()
            {
                return buttonState == FramePressState.Pressed || buttonState == FramePressState.PressedAndReleased;
            }

            public bool ReleasedThisFrame()
            {
                return buttonState == FramePressState.Released || buttonState == FramePressState.PressedAndReleased;
            }
        }

        public class ButtonState
        {
            public MouseButtonEventData eventData { get; set; } = new MouseButtonEventData();
        }

        public class MouseState
        {
            private readonly ButtonState[] m_States = { new ButtonState(), new ButtonState(), new ButtonState() };

            public ButtonState GetButtonState(PointerEventData.InputButton button)
            {
                return m_States[(int)button];
            }
        }

        private readonly MouseState m_MouseState = new MouseState();

        /// <summary>The left, right and middle buttons' state this frame; nothing is under the pointer, as nothing is raycast.</summary>
        protected virtual MouseState GetMousePointerEventData(int id)
        {
            Vector2 pos = Input.mousePosition;
            for (int i = 0; i < 3; i++)
            {
                MouseButtonEventData data = m_MouseState.GetButtonState((PointerEventData.InputButton)i).eventData;
                if (data.buttonData == null)
                {
                    data.buttonData = new PointerEventData(eventSystem) { position = pos };
                }
                PointerEventData p = data.buttonData;
                p.Reset();
                p.delta = pos - p.position;
                p.position = pos;
                // Only the left button carries the scroll. Unity copies the left data, scroll
                // included, to the right and middle buttons.
                p.scrollDelta = i == 0 ? Input.mouseScrollDelta : Vector2.zero;
                p.button = (PointerEventData.InputButton)i;
                bool pressed = Input.GetMouseButtonDown(i);
                bool released = Input.GetMouseButtonUp(i);
                data.buttonState = pressed && released ? FramePressState.PressedAndReleased
                    : pressed ? FramePressState.Pressed
                    : released ? FramePressState.Released
                    : FramePressState.NotChanged;
            }
            return m_MouseState;
        }

        protected virtual void ProcessMove(PointerEventData pointerEvent)
        {
            HandlePointerExitAndEnter(pointerEvent, pointerEvent.pointerCurrentRaycast.gameObject);
        }

        protected virtual void ProcessDrag(PointerEventData pointerEvent)
        {
            if (pointerEvent.pointerDrag == null || pointerEvent.delta.sqrMagnitude <= 0f)
            {
                return;
            }
            // Dragging starts on any movement, with no drag threshold and no begin-drag event,
            // unlike Unity.
            pointerEvent.dragging = true;
            pointerEvent.eligibleForClick = false;
            ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.dragHandler);
        }

        protected void ClearSelection()
        {
            BaseEventData baseEventData = GetBaseEventData();
            for (int i = 0; i < 3; i++)
            {
                PointerEventData p = m_MouseState.GetButtonState((PointerEventData.InputButton)i).eventData.buttonData;
                if (p != null)
                {
                    HandlePointerExitAndEnter(p, null);
                }
            }
            eventSystem.SetSelectedGameObject(null, baseEventData);
        }

        protected void DeselectIfSelectionChanged(GameObject currentOverGo, BaseEventData pointerEvent)
        {
            if (ExecuteEvents.GetEventHandler<ISelectHandler>(currentOverGo) != eventSystem.currentSelectedGameObject)
            {
                eventSystem.SetSelectedGameObject(null, pointerEvent);
            }
        }
    }
}
