/*
 * Holds the EventDefinition assets loaded from Resources/Events. The list starts empty, so Events
 * and GetEvent find nothing until RefreshCollection has run; each refresh replaces the whole list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Logic.Events
{
    /// <summary>
    /// The event definitions shipped under Resources/Events.
    /// </summary>
    public static class EventManager
    {
        public const string EVENTS_PATH = "Events";

        private static readonly List<EventDefinition> events = new List<EventDefinition>();

        public static List<EventDefinition> Events => events;

        public static void RefreshCollection()
        {
            events.Clear();
            events.AddRange(Resources.LoadAll<EventDefinition>(EVENTS_PATH));
        }

        public static EventDefinition GetEvent(SeasonalEvents seasonalEvent)
        {
            // None always gives null; otherwise the first loaded definition for that event, or
            // null.
            return seasonalEvent == SeasonalEvents.None ? null : events.Find(e => e.Event == seasonalEvent);
        }
    }
}
