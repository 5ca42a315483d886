using System.Collections.Generic;

namespace Lorrevia.Input.Controller
{
    /// <summary>
    /// A remappable action: its binds per controller. Id is the action's input list id.
    /// </summary>
    public class GameControllerBinds
    {
        private readonly Dictionary<Controller, List<GameControllerBind>> binds = new Dictionary<Controller, List<GameControllerBind>>();

        public GameControllerBinds(int id, string name, int type, int order, int group)
        {
            Id = id;
            Name = name;
            Type = type;
            Order = order;
            Group = group;
        }

        public int Id { get; }
        public string Name { get; }
        /// <summary> An InputType bind kind. </summary>
        public int Type { get; }
        public int Order { get; }
        /// <summary> Bit mask; binds sharing a bit may not share a control. </summary>
        public int Group { get; }

        /// <summary>
        /// The binds of a controller, or null when it has none.
        /// </summary>
        public List<GameControllerBind> GetBindList(Controller controller)
        {
            List<GameControllerBind> list;
            return binds.TryGetValue(controller, out list) ? list : null;
        }

        /// <summary>
        /// Empties the binds of a controller; the action keeps its (empty) list for it.
        /// </summary>
        public void ClearBinds(Controller controller)
        {
            List<GameControllerBind> list;
            if (binds.TryGetValue(controller, out list))
                list.Clear();
        }

        /// <summary>
        /// Replaces the binds of the bind's controller with it.
        /// </summary>
        public void SetBind(GameControllerBind bind)
        {
            binds[bind.Controller] = new List<GameControllerBind> { bind };
        }

        internal void AddBind(GameControllerBind bind)
        {
            if (!binds.ContainsKey(bind.Controller))
                binds[bind.Controller] = new List<GameControllerBind>();
            binds[bind.Controller].Add(bind);
        }

        internal IEnumerable<GameControllerBind> AllBinds()
        {
            foreach (List<GameControllerBind> list in binds.Values)
            {
                foreach (GameControllerBind bind in list)
                    yield return bind;
            }
        }

        /// <summary>
        /// An input for every bind of every controller.
        /// </summary>
        public List<BaseInput> GetInputs()
        {
            var inputs = new List<BaseInput>();
            foreach (GameControllerBind bind in AllBinds())
            {
                BaseInput input = bind.GetInput();
                if (input != null)
                    inputs.Add(input);
            }
            return inputs;
        }
    }
}
