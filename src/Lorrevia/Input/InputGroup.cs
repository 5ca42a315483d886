/*
 * Keeps input lists by integer id, each pairing one InputState with the device controls that feed
 * it. Update runs once a frame. It reads every control of each list on each source device, keeps
 * the single strongest vector and hands it to the list's state. The state turns that vector into
 * held, pressed, released and repeat flags, and the getters only read those flags.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Lorrevia.Input
{
    /// <summary>
    /// A set of input lists by id, read together once a frame from one pad (with its index set)
    /// or from the devices of InputManager.PlayerIndices.
    /// </summary>
    public class InputGroup
    {
        private class InputList
        {
            public readonly InputState State;
            public readonly List<BaseInput> Inputs = new List<BaseInput>();

            public InputList(InputState state)
            {
                State = state;
            }
        }

        private readonly Dictionary<int, InputList> lists = new Dictionary<int, InputList>();
        private GamepadIndex? gamepadIndex;

        internal InputGroup(GamepadIndex? gamepadIndex = null)
        {
            this.gamepadIndex = gamepadIndex;
        }

        public bool Enabled { get; set; } = true;

        public void SetGamepadIndex(GamepadIndex index)
        {
            gamepadIndex = index;
        }

        public void ClearGamepadIndex()
        {
            gamepadIndex = null;
        }

        /// <summary>
        /// Replaces any list already under this id and drops its inputs. Value picks a two-axis
        /// state, Axis picks a one-axis state, and any other type picks a button state.
        /// </summary>
        public void CreateInputList(int id, int inputType)
        {
            InputState state;
            if (inputType == InputType.Value)
                state = new Axis2InputState();
            else if (inputType == InputType.Axis)
                state = new AxisInputState();
            else
                state = new ButtonInputState();
            lists[id] = new InputList(state);
        }

        public void CreateInputList<T>(int id, BaseInput input) where T : InputState, new()
        {
            lists[id] = new InputList(new T());
            lists[id].Inputs.Add(input);
        }

        /// <summary>
        /// When the id already exists, T is ignored and the input joins the existing state,
        /// whatever that state's type is.
        /// </summary>
        public void AddInput<T>(int id, BaseInput input) where T : InputState, new()
        {
            if (!lists.ContainsKey(id))
                lists[id] = new InputList(new T());
            lists[id].Inputs.Add(input);
        }

        public void AddInput(int id, BaseInput input)
        {
            AddInput<ButtonInputState>(id, input);
        }

        /// <summary>
        /// Null when the id is unknown or its state is not a T.
        /// </summary>
        public T GetInputState<T>(int id) where T : InputState
        {
            InputList list;
            return lists.TryGetValue(id, out list) ? list.State as T : null;
        }

        private InputState State(int id)
        {
            InputList list;
            return lists.TryGetValue(id, out list) ? list.State : null;
        }

        /// <summary>
        /// Unknown ids read as not held, zero or the zero vector rather than throwing.
        /// </summary>
        public bool GetButtonValue(int id) => State(id)?.Status ?? false;

        public bool IsPressed(int id) => State(id)?.Pressed ?? false;

        public bool IsReleased(int id) => State(id)?.Released ?? false;

        public float GetAxisValue(int id) => State(id)?.Value.x ?? 0f;

        /// <summary>
        /// Triggers and single axes both carry their value on x, so these two read the same thing.
        /// </summary>
        public float GetTriggerValue(int id) => State(id)?.Value.x ?? 0f;

        public Vector2 GetAxis2Value(int id) => State(id)?.Value ?? Vector2.zero;

        /// <summary>
        /// Forgets what is held, so nothing reads as pressed or released until the next change.
        /// </summary>
        public void Reset()
        {
            foreach (InputList list in lists.Values)
                list.State.Reset();
        }

        public void Update()
        {
            // When the group or the manager is disabled, every list is fed zero, so anything held
            // reads as released instead of staying held.
            bool active = Enabled && (InputManager.Instance == null || InputManager.Instance.Enabled);
            // A group given its own index reads only that device; otherwise it follows the player
            // indices, fetched as a fresh copy each frame.
            List<GamepadIndex> sources = gamepadIndex.HasValue ? new List<GamepadIndex> { gamepadIndex.Value } : InputManager.PlayerIndices;
            foreach (InputList list in lists.Values)
            {
                // Strict greater-than keeps the first control found on a tie, and a list with
                // nothing above zero stays at zero with a default source. Example: a stick at
                // (0.3, 0.4) has squared length 0.25 and D-pad right (1, 0) has 1, so the D-pad
                // value is kept.
                Vector2 best = Vector2.zero;
                InputSource who = default(InputSource);
                if (active)
                {
                    foreach (GamepadIndex source in sources)
                    {
                        Gamepad pad = Gamepad.Instance(source);
                        foreach (BaseInput input in list.Inputs)
                        {
                            // A keyboard control is read only for a source with no Gamepad
                            // instance, and a pad control only for a source whose instance is
                            // connected.
                            if (input.IsKeyboard != (pad == null) || pad != null && !pad.Connected)
                                continue;
                            Vector2 value = input.Read(pad);
                            if (value.sqrMagnitude > best.sqrMagnitude)
                            {
                                best = value;
                                who = new InputSource(source);
                            }
                        }
                    }
                }
                // Unscaled time keeps the repeat timers running while the game's time scale is
                // zero.
                list.State.Set(best, who, Time.unscaledDeltaTime);
            }
        }
    }
}
