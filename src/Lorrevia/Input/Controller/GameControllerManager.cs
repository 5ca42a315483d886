/*
 * Builds each player's binds from a fresh default GameController; when a saved file exists, its
 * binds replace the defaults of each action it lists. The result is cached per player, so later
 * calls return the same object that gets edited, and Save writes that cached object back.
 * ClearPlayerController drops both the cache entry and the file, so the next request rebuilds the
 * defaults. Init must run first, since Instance is null until then.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using Action = CharacterInput.InputActions;
using Code = Lorrevia.Input.Controller.GameControllerBind.InputCodeTypes;

namespace Lorrevia.Input.Controller
{
    /// <summary>
    /// The players' binds: the defaults, changed by the input mapping panel and kept per player
    /// in a file under the persistent data path.
    /// </summary>
    public class GameControllerManager
    {
        /// <summary>
        /// Cache of built controllers; an entry lasts until ClearPlayerController removes it.
        /// </summary>
        private readonly Dictionary<PlayerIndex, GameController> controllers = new Dictionary<PlayerIndex, GameController>();

        public static GameControllerManager Instance { get; private set; }

        public static void Init()
        {
            Instance = new GameControllerManager();
        }

        /// <summary>
        /// One JSON file per player, named from the PlayerIndex's text form.
        /// </summary>
        private static string FilePath(PlayerIndex player) => Path.Combine(Application.persistentDataPath, "controls_" + player + ".json");

        public GameController GetDefaultController()
        {
            var c = new GameController();
            // Move and Aim use four keys as a cross on the keyboard and a whole stick on the pad.
            AddDefault(c, Action.Move, InputType.QuadState, Keys(KeyCode.W, KeyCode.S, KeyCode.A, KeyCode.D), Pad(Code.AC, (long)Stick.Left));
            AddDefault(c, Action.Aim, InputType.QuadState, Keys(KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow), Pad(Code.AC, (long)Stick.Right));
            AddDefault(c, Action.Run, InputType.State, Key(KeyCode.LeftShift), Pad(Code.AT, (long)Trigger.Left));
            // Interact and Cancel also get mouse buttons 0 and 1, which GameControllerBind reads
            // as KeyCode.Mouse0 and KeyCode.Mouse1.
            AddDefault(c, Action.Interact, InputType.Binary, Key(KeyCode.Space), Pad(Code.Button, (long)Buttons.A), new GameControllerBind(Controller.Mouse, Code.Button, 0));
            AddDefault(c, Action.Cancel, InputType.Binary, Key(KeyCode.Q), Pad(Code.Button, (long)Buttons.B), new GameControllerBind(Controller.Mouse, Code.Button, 1));
            AddDefault(c, Action.Shop, InputType.Binary, Key(KeyCode.Tab), Pad(Code.Button, (long)Buttons.Y));
            AddDefault(c, Action.Recycle, InputType.Binary, Key(KeyCode.R), Pad(Code.Button, (long)Buttons.X));
            AddDefault(c, Action.MoveContent, InputType.Binary, Key(KeyCode.F), Pad(Code.Button, (long)Buttons.RightShoulder));
            AddDefault(c, Action.Vehicle, InputType.Binary, Key(KeyCode.V), Pad(Code.Button, (long)Buttons.LeftShoulder));
            AddDefault(c, Action.Camera, InputType.Binary, Key(KeyCode.C), Pad(Code.Button, (long)Buttons.RightStick));
            // A null pad bind is skipped by AddDefault, so the chat actions have no gamepad list
            // at all and GetBindList gives null for the pad.
            AddDefault(c, Action.TextChat, InputType.Binary, Key(KeyCode.Return), null);
            AddDefault(c, Action.VoiceChat, InputType.Binary, Key(KeyCode.T), null);
            AddDefault(c, Action.Gesture1, InputType.Binary, Key(KeyCode.Alpha1), Pad(Code.Button, (long)Buttons.DpadUp));
            AddDefault(c, Action.Gesture2, InputType.Binary, Key(KeyCode.Alpha2), Pad(Code.Button, (long)Buttons.DpadRight));
            AddDefault(c, Action.Gesture3, InputType.Binary, Key(KeyCode.Alpha3), Pad(Code.Button, (long)Buttons.DpadDown));
            AddDefault(c, Action.Gesture4, InputType.Binary, Key(KeyCode.Alpha4), Pad(Code.Button, (long)Buttons.DpadLeft));
            AddDefault(c, Action.ShowPlayers, InputType.Binary, Key(KeyCode.LeftAlt), Pad(Code.Button, (long)Buttons.LeftStick));
            AddDefault(c, Action.QuestLog, InputType.Binary, Key(KeyCode.J), Pad(Code.TA, (long)Trigger.Right));
            AddDefault(c, Action.Map, InputType.Binary, Key(KeyCode.M), Pad(Code.Button, (long)Buttons.Back));
            return c;
        }

        private static GameControllerBind Key(KeyCode key) => new GameControllerBind(Controller.Keyboard, Code.Button, (long)key);

        private static GameControllerBind Keys(KeyCode up, KeyCode down, KeyCode left, KeyCode right) => new GameControllerBind(Controller.Keyboard, Code.ButtonArrows, (long)up, (long)down, (long)left, (long)right);

        private static GameControllerBind Pad(Code type, long id) => new GameControllerBind(Controller.Gamepad1, type, id);

        /// <summary>
        /// Id and Order both come from the action's enum value, and Group is always 1, so every
        /// default action shares one conflict bit; Name is the enum's text.
        /// </summary>
        private static void AddDefault(GameController controller, Action action, int type, params GameControllerBind[] binds)
        {
            var gcb = new GameControllerBinds((int)action, action.ToString(), type, (int)action, 1);
            foreach (GameControllerBind bind in binds)
            {
                if (bind != null)
                    gcb.AddBind(bind);
            }
            controller.Add(gcb);
        }

        /// <summary>
        /// The player's binds: the saved ones, or the defaults.
        /// </summary>
        public GameController GetPlayerController(PlayerIndex player)
        {
            GameController controller;
            // A cached controller is returned as it is, so edits made to it are seen by later
            // calls even before Save.
            if (controllers.TryGetValue(player, out controller))
                return controller;
            controller = GetDefaultController();
            string path = FilePath(player);
            if (File.Exists(path))
            {
                // The file maps each action id to that action's full bind list across all
                // controllers.
                var saved = JsonConvert.DeserializeObject<Dictionary<int, List<GameControllerBind>>>(File.ReadAllText(path));
                // Only the default actions are walked, so saved ids of actions that are not among
                // them are ignored.
                foreach (GameControllerBinds binds in controller.GetBindList())
                {
                    List<GameControllerBind> list;
                    // Actions missing from the file keep their defaults; an action in the file
                    // loses all its default binds on every controller, even when its saved list is
                    // empty, so an action saved unbound stays unbound.
                    if (!saved.TryGetValue(binds.Id, out list))
                        continue;
                    // ClearBinds keeps each controller's list, so a controller emptied here gives
                    // an empty list rather than null.
                    foreach (Controller c in new[] { Controller.Keyboard, Controller.Mouse, Controller.Gamepad1 })
                        binds.ClearBinds(c);
                    foreach (GameControllerBind bind in list)
                        binds.AddBind(bind);
                }
            }
            // Cached only after the file is merged, so a later call never sees a half-loaded
            // controller.
            controllers[player] = controller;
            return controller;
        }

        /// <summary>
        /// Back to the defaults: forgets the player's binds, in memory and on disk.
        /// </summary>
        public void ClearPlayerController(PlayerIndex player)
        {
            // Dropping the cache entry makes the next GetPlayerController build fresh defaults;
            // File.Delete does nothing when the file is absent.
            controllers.Remove(player);
            File.Delete(FilePath(player));
        }

        public void Save(PlayerIndex player)
        {
            var saved = new Dictionary<int, List<GameControllerBind>>();
            // GetPlayerController loads or builds the controller first, so saving a player who was
            // never requested writes the defaults or the merged file contents.
            foreach (GameControllerBinds binds in GetPlayerController(player).GetBindList())
                saved[binds.Id] = new List<GameControllerBind>(binds.AllBinds());
            // Makes sure the folder exists before the write; it does nothing when the folder is
            // already there.
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath(player), JsonConvert.SerializeObject(saved));
        }
    }
}
