using System.Collections.Generic;
using Lorrevia.Game.Network;

namespace Lorrevia.WishAPI.Session
{
    /// <summary>
    /// A test on one property slot of a session.
    /// </summary>
    public class FindCondition
    {
        public enum Conditions
        {
            Equals,
            GreaterThanEquals
        }

        private readonly int value;
        private readonly Conditions condition;

        public FindCondition(int value, Conditions condition)
        {
            this.value = value;
            this.condition = condition;
        }

        /// <summary>
        /// An unset slot never matches.
        /// </summary>
        public bool Matches(int? slotValue)
        {
            if (!slotValue.HasValue)
            {
                return false;
            }
            return condition == Conditions.Equals ? slotValue.Value == value : slotValue.Value >= value;
        }
    }

    /// <summary>
    /// The conditions a search puts on property slots; a session must meet them all.
    /// </summary>
    public class SessionFindProperties
    {
        private readonly Dictionary<int, FindCondition> conditions = new Dictionary<int, FindCondition>();

        public FindCondition this[int index]
        {
            set { conditions[index] = value; }
        }

        public bool Matches(ISessionProperties properties)
        {
            foreach (KeyValuePair<int, FindCondition> pair in conditions)
            {
                if (!pair.Value.Matches(properties[pair.Key]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
