using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Lorrevia.Input.Controller
{
    /// <summary>
    /// One device control bound to an action. A single control is in Id; a pair is IdDown
    /// (negative, or the stick) and IdUp (positive, or the axis or direction); four are IdUp,
    /// IdDown, IdLeft and IdRight. Keyboard ids are KeyCodes, mouse ids button numbers, pad ids
    /// Buttons, Trigger or Stick values.
    /// </summary>
    public class GameControllerBind
    {
        public enum InputCodeTypes
        {
            /// <summary> A button or key. </summary>
            Button,
            /// <summary> A trigger read as a button. </summary>
            Trigger,
            /// <summary> Four buttons or keys as a cross. </summary>
            ButtonArrows,
            /// <summary> One axis of a stick. </summary>
            AN,
            /// <summary> A whole stick. </summary>
            AC,
            /// <summary> Two buttons or keys as an axis. </summary>
            BN,
            /// <summary> An analog trigger. </summary>
            AT,
            /// <summary> A trigger as a binary action. </summary>
            TA,
            /// <summary> One direction of a stick, or of the mouse wheel, as an analog value. </summary>
            AD,
            /// <summary> One direction of a stick, or of the mouse wheel, as a binary action. </summary>
            DA,
            AnalogButton = Button,
            AnalogTrigger = AT,
            ButtonButton = BN,
            Buttons = ButtonArrows,
            DigitalStick = AC,
            Stick = AD,
            StickAxis = AN,
            StickDirection = DA,
        }

        [JsonConstructor]
        private GameControllerBind()
        {
        }

        public GameControllerBind(Controller controller, InputCodeTypes type, long id)
        {
            Controller = controller;
            InputCodeType = type;
            Id = id;
        }

        public GameControllerBind(Controller controller, InputCodeTypes type, long idDown, long idUp)
        {
            Controller = controller;
            InputCodeType = type;
            IdDown = idDown;
            IdUp = idUp;
        }

        public GameControllerBind(Controller controller, InputCodeTypes type, long idUp, long idDown, long idLeft, long idRight)
        {
            Controller = controller;
            InputCodeType = type;
            IdUp = idUp;
            IdDown = idDown;
            IdLeft = idLeft;
            IdRight = idRight;
        }

        [JsonProperty]
        public Controller Controller { get; private set; }
        [JsonProperty]
        public InputCodeTypes InputCodeType { get; private set; }
        [JsonProperty]
        public long Id { get; private set; } = -1;
        [JsonProperty]
        public long IdUp { get; private set; } = -1;
        [JsonProperty]
        public long IdDown { get; private set; } = -1;
        [JsonProperty]
        public long IdLeft { get; private set; } = -1;
        [JsonProperty]
        public long IdRight { get; private set; } = -1;

        public static InputCodeTypes GetKeyboardEquivalent(int inputType)
        {
            if (inputType == InputType.Axis)
                return InputCodeTypes.BN;
            return inputType == InputType.QuadState ? InputCodeTypes.ButtonArrows : InputCodeTypes.Button;
        }

        public static InputCodeTypes GetMouseEquivalent(int inputType) => GetKeyboardEquivalent(inputType);

        public static InputCodeTypes GetMouseWheelEquivalent(int inputType) => inputType == InputType.State ? InputCodeTypes.AD : InputCodeTypes.DA;

        /// <summary>
        /// The controls this bind uses, each tagged with its kind (button, trigger or stick), so
        /// a stick and a button of the same number don't meet.
        /// </summary>
        private IEnumerable<long> Controls()
        {
            if (Controller == Controller.Gamepad1)
            {
                switch (InputCodeType)
                {
                    case InputCodeTypes.Trigger:
                    case InputCodeTypes.AT:
                    case InputCodeTypes.TA:
                        yield return 1000 + Id;
                        yield break;
                    case InputCodeTypes.AC:
                        yield return 2000 + Id;
                        yield break;
                    case InputCodeTypes.AN:
                    case InputCodeTypes.AD:
                    case InputCodeTypes.DA:
                        yield return 2000 + IdDown;
                        yield break;
                }
            }
            else if (InputCodeType == InputCodeTypes.AD || InputCodeType == InputCodeTypes.DA)
            {
                yield return 3000 + System.Math.Sign(Id);
                yield break;
            }
            foreach (long id in new[] { Id, IdUp, IdDown, IdLeft, IdRight })
            {
                if (id >= 0)
                    yield return id;
            }
        }

        public bool CheckConflict(GameControllerBind other)
        {
            if (other == null || other.Controller != Controller)
                return false;
            var mine = new HashSet<long>(Controls());
            foreach (long control in other.Controls())
            {
                if (mine.Contains(control))
                    return true;
            }
            return false;
        }

        public BaseInput GetInput()
        {
            if (Controller != Controller.Gamepad1)
            {
                switch (InputCodeType)
                {
                    case InputCodeTypes.Button:
                        return new KeyboardButtonInput(Key(Id));
                    case InputCodeTypes.BN:
                        return new KeyboardAxisInput(Key(IdDown), Key(IdUp));
                    case InputCodeTypes.ButtonArrows:
                        return new KeyboardAxis2Input(Key(IdLeft), Key(IdRight), Key(IdDown), Key(IdUp));
                }
                return null;
            }
            switch (InputCodeType)
            {
                case InputCodeTypes.Button:
                    return new GamepadButtonInput((Buttons)Id);
                case InputCodeTypes.Trigger:
                case InputCodeTypes.AT:
                case InputCodeTypes.TA:
                    return new GamepadTriggerInput((Trigger)Id);
                case InputCodeTypes.BN:
                    return new GamepadButtonAxisInput((Buttons)IdDown, (Buttons)IdUp);
                case InputCodeTypes.ButtonArrows:
                    return new GamepadButtonAxis2Input((Buttons)IdLeft, (Buttons)IdRight, (Buttons)IdDown, (Buttons)IdUp);
                case InputCodeTypes.AN:
                    return new GamepadAxisInput((Stick)IdDown, (Axis)IdUp);
                case InputCodeTypes.AC:
                    return new GamepadAxis2Input((Stick)Id);
                default:
                    return new GamepadStickDirectionInput((Stick)IdDown, (StickDirection)IdUp);
            }
        }

        /// <summary>
        /// A keyboard id is a KeyCode; a mouse id is a button number, read as its KeyCode.
        /// </summary>
        private KeyCode Key(long id) => Controller == Controller.Mouse ? KeyCode.Mouse0 + (int)id : (KeyCode)id;
    }
}
