/*
 * Menu input module that replaces the standalone module. Each tick it sends an update event to the
 * selected object. If that event is not used and navigation is enabled, it sends one move event
 * from the menu directions, then submit or cancel on button release. Mouse buttons, hover and
 * scroll are processed last. The module activates on a menu button release, menu movement, mouse
 * motion, a new touch or a left click. Hovering a navigable Selectable selects it, so mouse and
 * gamepad share a single selection.
 */
using Lorrevia.Input;
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    [AddComponentMenu("Event/Milk Input Module")]
    public class MilkInputModule : PointerInputModule
    {
		#region Fields
		//replicated from StandaloneInputModule
		private Vector2 m_LastMousePosition;
        /// <summary>
        /// Holds the latest mouse sample. UpdateModule copies it to m_LastMousePosition before
        /// sampling again, so their difference is one tick of motion.
        /// </summary>
        private Vector2 m_MousePosition;

		/// <summary>
		/// When set, a mouse press clears the selection if it lands on anything other than the
		/// current selection's selectable.
		/// </summary>
		[SerializeField]
		private bool deselectIfNothingHovered;

		/// <summary>
		/// Last raycast target seen by ProcessMove. Enter and exit handling runs only when this
		/// changes, so a pointer resting on one object does not reselect it every frame.
		/// </summary>
		private GameObject lastHoveredGO;
		#endregion

		#region BaseInputModule
		protected MilkInputModule()
        { }

        /// <summary>
        /// EventSystem represents the input devices axis / joystick as a D-Pad where only one direction in X and Y is sent at a time.
        /// If a direction is held down a new event will not be sent until it is released or it has been held over a period of time.
        /// This reset controls how long inbetween 'key' events when a direction is held.
        /// </summary>
        [SerializeField]
        private float m_InputActionsPerSecond = 10f;

        /// <summary>
        /// A repeated event is only sent if the action is held for this delay
        /// </summary>
        [SerializeField]
        private float m_RepeatDelay = 0.5f;

        /// <summary>
        /// How fast the input module in actions per second.
        /// </summary>
        public float inputActionsPerSecond
        {
            get { return m_InputActionsPerSecond; }
            set { m_InputActionsPerSecond = value; }
        }

        /// <summary>
        /// Delay in seconds before a repeat action is fired.
        /// </summary>
        public float repeatDelay
        {
            get { return m_RepeatDelay; }
            set { m_RepeatDelay = value; }
        }
		#endregion

		#region Methods
		public override void UpdateModule()
        {
			m_LastMousePosition = m_MousePosition;
            m_MousePosition = Input.mousePosition;
		}
        public override bool IsModuleSupported()
        {
            return true;
        }

        public override bool ShouldActivateModule()
        {
            // The base check, component enabled and object active, must pass before any input is
            // looked at.
            if (!base.ShouldActivateModule())
                return false;

			bool shouldActivate = false;
            // Submit and Cancel are tested on release, the same condition
            // SendSubmitEventToSelectedObject uses.
            shouldActivate |= InputManager.Instance.MenuGroup.IsReleased((int)InputManager.MenuInputCodes.Submit);
            shouldActivate |= InputManager.Instance.MenuGroup.IsReleased((int)InputManager.MenuInputCodes.Cancel);
            shouldActivate |= InputManager.MenuMovement() != Vector2.zero;

            // Any nonzero squared distance between the two mouse samples counts as motion.
            // Comparing the squared length avoids a square root.
            shouldActivate |= (m_MousePosition - m_LastMousePosition).sqrMagnitude > 0.0f;

            // Only a touch in its Began phase counts, so a held finger does not keep requesting
            // activation.
            shouldActivate |= Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began;
			shouldActivate |= Input.GetMouseButtonDown(0);

            return shouldActivate;
        }

        public override void ActivateModule()
        {
            base.ActivateModule();

			// Both samples are set to the current position, so the first tick after activation
			// sees no motion.
			m_MousePosition = Input.mousePosition;
            m_LastMousePosition = Input.mousePosition;

            // Keeps the existing selection, or falls back to the first selected object. That can
            // also be null, which leaves nothing selected.
            GameObject gameObject = eventSystem.currentSelectedGameObject;

            if (gameObject == null)
                gameObject = eventSystem.firstSelectedGameObject;

            eventSystem.SetSelectedGameObject(gameObject, GetBaseEventData());
        }

        public override void DeactivateModule()
        {
            base.DeactivateModule();
            // PointerInputModule's ClearSelection sends exit events for tracked pointers and drops
            // the selection, so a deactivated module leaves nothing highlighted.
            ClearSelection();
		}
        #endregion

        #region Process
        /// <summary>
        /// Process the current tick for the module.
        /// </summary>
        public override void Process()
        {
            // Order matters: if the selected object uses the update event, move and submit are
            // skipped for this tick, but mouse processing still runs.
            bool usedEvent = SendUpdateEventToSelectedObject();

            if (eventSystem.sendNavigationEvents)
            {
                // A move event that is used also suppresses submit and cancel in the same tick.
                if (!usedEvent)
                    usedEvent |= SendMoveEventToSelectedObject();

                if (!usedEvent)
                    SendSubmitEventToSelectedObject();
            }

            ProcessMouseEvent();
        }

        /// <summary>
        /// Process submit keys.
        /// </summary>
        protected bool SendSubmitEventToSelectedObject()
        {
            // Without a selection, neither submit nor cancel is delivered even if pressed.
            if (eventSystem.currentSelectedGameObject == null)
                return false;

            var data = GetBaseEventData();
			// The two checks are independent. Releasing Submit and Cancel in the same tick
			// delivers both, submit first, and they share one event data.
			if (InputManager.Instance.MenuGroup.IsReleased((int)InputManager.MenuInputCodes.Submit))
			{
				ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.submitHandler);
			}

			if (InputManager.Instance.MenuGroup.IsReleased((int)InputManager.MenuInputCodes.Cancel))
			{
                ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.cancelHandler);
            }
            // True if either handler called Use(). Process ignores this result.
            return data.used;
		}

        /// <summary>
        /// Process keyboard events.
        /// </summary>
        protected bool SendMoveEventToSelectedObject()
        {
            Vector2 movement = Vector2.zero;

			// Directions are checked in fixed priority: up, down, right, left. Diagonal input
			// sends only the first match; for example, up plus right sends up.
			if (InputManager.MenuUpRepeat())
			{
				movement = Vector2.up;
			}
			else if (InputManager.MenuDownRepeat())
			{
				movement = Vector2.down;
			}
			else if (InputManager.MenuRightRepeat())
			{
				movement = Vector2.right;
			}
			else if (InputManager.MenuLeftRepeat())
			{
				movement = Vector2.left;
			}

			if (movement == Vector2.zero)
                return false;

            // Each component is exactly 0 or ±1, so its squared length of 1 always exceeds the 0.6
            // dead zone squared (0.36). A move direction is always produced.
            AxisEventData axisEvent = GetAxisEventData(movement.x, movement.y, 0.6f);
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, axisEvent, ExecuteEvents.moveHandler);
            return axisEvent.used;
        }

		#endregion

		#region Mouse
		/// <summary>
        /// Process all mouse events.
        /// </summary>
        protected void ProcessMouseEvent()
        {
            ProcessMouseEvent(0);
        }

        /// <summary>
        /// Process all mouse events.
        /// </summary>
        protected void ProcessMouseEvent(int id)
        {
            // Pointer id 0 is the mouse. The returned data holds left, right and middle button
            // states for this frame.
            var mouseData = GetMousePointerEventData(id);
            var leftButtonData = mouseData.GetButtonState(PointerEventData.InputButton.Left).eventData;
            // While the cursor is hidden, hover-driven selection and dragging are skipped, which
            // keeps a resting mouse from taking the gamepad's selection. Presses and scrolling are
            // still processed.
            bool cursorVisible = Cursor.visible;

            // Left mouse down and drag

            ProcessMousePress(leftButtonData);
            if (cursorVisible)
            {
                ProcessMove(leftButtonData.buttonData);
                ProcessDrag(leftButtonData.buttonData);
            }

            // Right mouse button process

            ProcessMousePress(mouseData.GetButtonState(PointerEventData.InputButton.Right).eventData);
            if(cursorVisible)
                ProcessDrag(mouseData.GetButtonState(PointerEventData.InputButton.Right).eventData.buttonData);

            // Middle mouse button process

            ProcessMousePress(mouseData.GetButtonState(PointerEventData.InputButton.Middle).eventData);
            if(cursorVisible)
                ProcessDrag(mouseData.GetButtonState(PointerEventData.InputButton.Middle).eventData.buttonData);

            // Scroll goes to the nearest IScrollHandler at or above the hovered object.
            if (!Mathf.Approximately(leftButtonData.buttonData.scrollDelta.sqrMagnitude, 0.0f))
            {
                var scrollHandler = ExecuteEvents.GetEventHandler<IScrollHandler>(leftButtonData.buttonData.pointerCurrentRaycast.gameObject);
                ExecuteEvents.ExecuteHierarchy(scrollHandler, leftButtonData.buttonData, ExecuteEvents.scrollHandler);
            }
        }

        protected override void ProcessMove(PointerEventData pointerEvent)
        {
            GameObject targetGameObject = pointerEvent.pointerCurrentRaycast.gameObject;

            // Unlike the base ProcessMove, the enter and exit logic runs only when the raycast
            // target changes.
            if (lastHoveredGO != targetGameObject)
            {
                lastHoveredGO = targetGameObject;
                HandlePointerExitAndEnterSelect(pointerEvent, targetGameObject);
            }
        }

        protected void HandlePointerExitAndEnterSelect(PointerEventData currentPointerData, GameObject newEnterTarget)
        {
            if (currentPointerData.pointerEnter == newEnterTarget)
                return;

            // The nearest shared ancestor. Exit events stop at it and enter events stop before it,
            // so objects containing both the old and new target get neither.
            GameObject commonRoot = FindCommonRoot(currentPointerData.pointerEnter, newEnterTarget);

            if (currentPointerData.pointerEnter != null)
            {
                Transform t = currentPointerData.pointerEnter.transform;

                while (t != null)
                {
                    if (commonRoot != null && commonRoot.transform == t)
                        break;

                    ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerExitHandler);
                    currentPointerData.hovered.Remove(t.gameObject);
                    t = t.parent;
                }
            }

            if (newEnterTarget != null)
            {
                Transform t = newEnterTarget.transform;

                // Example: moving from Panel/ButtonA/Label to Panel/ButtonB sends exit to Label
                // and ButtonA and enter to ButtonB, while Panel gets neither.
                while (t != null && t.gameObject != commonRoot)
                {
                    ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerEnterHandler);
                    currentPointerData.hovered.Add(t.gameObject);

                    // Each entered object with a navigable Selectable is selected in turn. Because
                    // the walk goes upward, the outermost such ancestor is selected last and keeps
                    // the selection.
                    Selectable selectable = t.GetComponent<Selectable>();
                    if (selectable != null)
                    {
                        if (selectable.navigation.mode != Navigation.Mode.None)
                            eventSystem.SetSelectedGameObject(t.gameObject);
                    }

                    t = t.parent;
                }
            }

            // Recorded only after both walks, because the exit walk must start from the previous
            // target.
            currentPointerData.pointerEnter = newEnterTarget;
        }

		#endregion

		#region Update
		protected bool SendUpdateEventToSelectedObject()
		{
			if (eventSystem.currentSelectedGameObject == null)
				return false;

			var data = GetBaseEventData();
			// Lets the selected object act every tick. Whether it calls Use() decides if
			// navigation runs in Process.
			ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.updateSelectedHandler);
			return data.used;
		}
		#endregion

		#region ButtonState
		protected void ProcessMousePress(MouseButtonEventData data)
        {
            var pointerEvent = data.buttonData;
            var currentOverGo = pointerEvent.pointerCurrentRaycast.gameObject;

            // PressedThisFrame - https://fogbugz.unity3d.com/default.asp?1008162_qp9k33tvt21iqbfv
            if (data.PressedThisFrame())
            {
                // Per-press state is reset here. The press becomes eligible for a click, dragging
                // starts unarmed with the threshold on, and the press position and raycast are
                // kept for later click and drag checks.
                pointerEvent.eligibleForClick = true;
                pointerEvent.delta = Vector2.zero;
                pointerEvent.dragging = false;
                pointerEvent.useDragThreshold = true;
                pointerEvent.pressPosition = pointerEvent.position;
                pointerEvent.pointerPressRaycast = pointerEvent.pointerCurrentRaycast;

				if (deselectIfNothingHovered)
					DeselectIfSelectionChanged(currentOverGo, pointerEvent);

				// search for the control that will receive the press
				// if we can't find a press handler set the press
				// handler to be what would receive a click.
				var newPressed = ExecuteEvents.ExecuteHierarchy(currentOverGo, pointerEvent, ExecuteEvents.pointerDownHandler);

				// didnt find a press handler... search for a click handler
				if (newPressed == null)
					newPressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);

				// Unscaled time keeps double-click counting working when the time scale is zero.
				float time = Time.unscaledTime;

				if (newPressed == pointerEvent.lastPress)
                {
					var diffTime = time - pointerEvent.clickTime;
					// Example: two presses on the same handler 0.2 s apart give clickCount 2,
					// while 0.4 s apart restart the count at 1.
					if (diffTime < 0.3f)
						++pointerEvent.clickCount;
                    else
                        pointerEvent.clickCount = 1;

					pointerEvent.clickTime = time;
                }
                else
                {
                    pointerEvent.clickCount = 1;
                }

                pointerEvent.pointerPress = newPressed;
                pointerEvent.rawPointerPress = currentOverGo;
				pointerEvent.clickTime = time;

				// Save the drag handler as well
				pointerEvent.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(currentOverGo);

                // Notifies the drag handler at press time, before the drag threshold is crossed.
                if (pointerEvent.pointerDrag != null)
                    ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.initializePotentialDrag);
            }

            // PointerUp notification
            // ReleasedThisFrame - https://fogbugz.unity3d.com/default.asp?1008162_qp9k33tvt21iqbfv
            if (data.ReleasedThisFrame())
            {
                // Release events don't consume button presses

                ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerUpHandler);

                // A click fires only if the release lands over the same click handler that took
                // the press and the press is still eligible. Otherwise, a release after dragging
                // sends drop up the hierarchy from the hovered object.
                var pointerUpHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);

                if (pointerEvent.pointerPress == pointerUpHandler && pointerEvent.eligibleForClick)
                {
                    ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerClickHandler);
                }
                else if (pointerEvent.pointerDrag != null && pointerEvent.dragging)
                {
                    ExecuteEvents.ExecuteHierarchy(currentOverGo, pointerEvent, ExecuteEvents.dropHandler);
                }

                // Press and drag state are cleared after their handlers run, so each press starts
                // fresh.
                pointerEvent.eligibleForClick = false;
                pointerEvent.pointerPress = null;
                pointerEvent.rawPointerPress = null;

                if (pointerEvent.pointerDrag != null && pointerEvent.dragging)
                    ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.endDragHandler);

                pointerEvent.dragging = false;
                pointerEvent.pointerDrag = null;

                // If the pointer ended over an object other than the entered one, everything is
                // exited and the current object entered. This uses the base
                // HandlePointerExitAndEnter, which does not change the selection.
                if (currentOverGo != pointerEvent.pointerEnter)
                {
                    HandlePointerExitAndEnter(pointerEvent, null);
                    HandlePointerExitAndEnter(pointerEvent, currentOverGo);
                }
            }
        }
		#endregion
	}
}
