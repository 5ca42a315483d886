using System;
using System.Collections.Generic;
using UnityEngine;

namespace Logic.Events
{
    /// <summary>
    /// A seasonal event: the days of the year it runs, and the tiers of harvests that unlock its
    /// rewards.
    /// </summary>
    public class EventDefinition : ScriptableObject
    {
        [Serializable]
        public class EventTier
        {
            public FarmItemDefinition Item;
            public int RequiredItemCount;
            public ItemDefinition Reward;
        }

        public SeasonalEvents Event;
        public int StartMonth = 1;
        public int StartDay = 1;
        public int EndMonth = 12;
        public int EndDay = 31;
        public List<EventTier> Tiers = new List<EventTier>();

        /// <summary>
        /// Runs from the start day to the end day inclusive, every year; an end before the start
        /// runs over the new year.
        /// </summary>
        public bool IsActive(DateTime now)
        {
            int today = now.Month * 100 + now.Day;
            int start = StartMonth * 100 + StartDay;
            int end = EndMonth * 100 + EndDay;
            return start <= end ? today >= start && today <= end : today >= start || today <= end;
        }
    }
}
