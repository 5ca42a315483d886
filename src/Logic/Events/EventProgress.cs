/*
 * Tracks one counter per tier of an EventDefinition, created in the order of the definition's
 * tiers. AddItems raises the counters of matching unfinished tiers, and ToJson and FromJson save
 * and restore the counters as an array matched by position, so a saved array lines up only with
 * tiers in the same order.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Logic.Events
{
    /// <summary>
    /// How far the player has come in one running event, tier by tier.
    /// </summary>
    public class EventProgress
    {
        public class EventTierProgress
        {
            public EventTierProgress(EventDefinition.EventTier tier)
            {
                Tier = tier;
            }

            public EventDefinition.EventTier Tier { get; }

            public uint CurrentAmount { get; set; }

            /// <summary>
            /// A tier requiring zero items counts as complete from the start.
            /// </summary>
            public bool Complete => CurrentAmount >= Tier.RequiredItemCount;
        }

        private readonly EventDefinition definition;
        private readonly List<EventTierProgress> tiers = new List<EventTierProgress>();

        public EventProgress(EventDefinition definition)
        {
            this.definition = definition;
            definition.Tiers.ForEach(t => tiers.Add(new EventTierProgress(t)));
        }

        public EventDefinition Event => definition;

        public List<EventTierProgress> Tiers => tiers;

        /// <summary>
        /// Adds the amount to every unfinished tier of this item, up to its requirement, and
        /// returns the tiers that changed.
        /// </summary>
        public List<EventTierProgress> AddItems(FarmItemDefinition item, uint amount)
        {
            List<EventTierProgress> updated = new List<EventTierProgress>();
            foreach (EventTierProgress tier in tiers)
            {
                if (tier.Tier.Item != item || tier.Complete)
                {
                    continue;
                }
                // Capped at the requirement: with 8 of 10 and 5 more, the tier ends at 10.
                // Complete tiers were skipped above, so they never appear in the result.
                tier.CurrentAmount = System.Math.Min(tier.CurrentAmount + amount, (uint)tier.Tier.RequiredItemCount);
                updated.Add(tier);
            }
            return updated;
        }

        public JObject ToJson()
        {
            JObject json = new JObject();
            // FromJson ignores this id; the definition comes from the constructor.
            json.Add("event", (int)definition.Event);
            JArray amounts = new JArray();
            tiers.ForEach(t => amounts.Add(t.CurrentAmount));
            json.Add("tiers", amounts);
            return json;
        }

        public void FromJson(JObject json)
        {
            JArray amounts = json.GetValue("tiers") as JArray;
            // A missing or short array leaves the remaining tiers at their current amounts; saved
            // entries beyond the tier count are ignored.
            for (int i = 0; amounts != null && i < amounts.Count && i < tiers.Count; i++)
            {
                tiers[i].CurrentAmount = (uint)amounts[i];
            }
        }
    }
}
