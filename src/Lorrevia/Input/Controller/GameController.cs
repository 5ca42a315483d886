/*
 * Holds one player's action binds in the order they were added; the manager fills it through Add.
 */
using System.Collections.Generic;

namespace Lorrevia.Input.Controller
{
    /// <summary>
    /// One player's remappable actions.
    /// </summary>
    public class GameController
    {
        private readonly List<GameControllerBinds> bindList = new List<GameControllerBinds>();

        public List<GameControllerBinds> GetBindList() => bindList;

        /// <summary>
        /// Returns null when no action has this id; if two share an id, the first one added is
        /// returned.
        /// </summary>
        public GameControllerBinds GetBinds(int id) => bindList.Find(b => b.Id == id);

        internal void Add(GameControllerBinds binds)
        {
            bindList.Add(binds);
        }
    }
}
