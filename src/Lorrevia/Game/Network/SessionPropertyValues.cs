/*
 * Holds session property slots in a dictionary that keeps only the set ones, so reading an absent
 * slot gives null and writing null removes the slot.
 */
using System.Collections.Generic;

namespace Lorrevia.Game.Network
{
    public class SessionPropertyValues : ISessionProperties
    {
        private readonly Dictionary<int, int> values = new Dictionary<int, int>();

        public int? this[int index]
        {
            get
            {
                int value;
                return values.TryGetValue(index, out value) ? value : (int?)null;
            }
            set
            {
                if (value.HasValue)
                {
                    values[index] = value.Value;
                }
                else
                {
                    values.Remove(index);
                }
            }
        }

        /// <summary>
        /// Only set slots appear here; SteamSession publishes each of them.
        /// </summary>
        public IEnumerable<int> Indices
        {
            get { return values.Keys; }
        }
    }
}
