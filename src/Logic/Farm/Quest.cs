/*
 * Represents a farm quest as a set of required harvest items plus money, experience and lore
 * rewards. GenerateQuest builds one from shop items and game formulas. Harvests feed
 * CheckProgress, which forwards to each QuestItem, and Complete turns true once every item has
 * reached its amount. Quests and their items are written as a JObject, streamed through a
 * JsonTextWriter, or stored in a compact binary layout. FromJson also regenerates lore for older
 * or incomplete saves.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using JetBrains.Annotations;
using Lorrevia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Logic.Farm
{
    public class Quest
    {
        /// <summary>
        /// Key names shared by the JObject writer, the streamed writer and FromJson. The item keys
        /// are also used by the nested QuestItem.
        /// </summary>
        private const string JSON_QUEST_ITEMS = "QuestItems";
        private const string JSON_REWARD_MONEY = "RewardMoney";
        private const string JSON_QUEST_LENGTH = "Length";
        private const string JSON_QUEST_PINNED = "Pinned";
        private const string JSON_REWARD_EXPERIENCE = "RewardExperience";
        private const string JSON_QUEST_ITEM = "QuestItem";
        private const string JSON_QUEST_AMOUNT = "QuestAmount";
        private const string JSON_QUEST_PROGRESS = "QuestProgress";
        private const string JSON_QUEST_LORE = "QuestLore";

        private List<QuestItem> questItems;
        private FarmMoney rewardMoney;
        private uint rewardExperience;
        private QuestLengths length;
        /// <summary>
        /// Marked nullable. FromJson generates lore when none is read.
        /// </summary>
        private QuestLoreData.QuestLore lore;

        private Quest(QuestLengths length, List<QuestItem> items, FarmMoney rewardMoney, uint rewardExperience,
            [CanBeNull] QuestLoreData.QuestLore lore)
        {
            this.questItems = items;
            this.rewardMoney = rewardMoney;
            this.rewardExperience = rewardExperience;
            this.length = length;
            this.lore = lore;
        }

        /// <summary>
        /// Empty constructor for the loaders, which set every field themselves.
        /// </summary>
        private Quest()
        {
        }

        public List<QuestItem> QuestItems
        {
            get { return questItems; }
        }

        public FarmMoney RewardMoney
        {
            get { return rewardMoney; }
        }

        public uint RewardExperience
        {
            get { return rewardExperience; }
        }

        public QuestLengths Length
        {
            get { return length; }
        }

        [CanBeNull]
        public QuestLoreData.QuestLore Lore
        {
            get { return lore; }
        }

        /// <summary>
        /// Offers the harvest to every item without stopping at the first match. It returns true
        /// when any item advanced, not only when one finished. For example, an item needing 10 with
        /// progress 8 given 5 ends at 10 and returns true, and a later call for that item returns
        /// false.
        /// </summary>
        public bool CheckProgress(HarvestItemDefinition item, uint amount)
        {
            bool anyCompleted = false;
            foreach (QuestItem qi in questItems)
            {
                if (qi.CheckProgress(item, amount))
                {
                    anyCompleted = true;
                }
            }

            return anyCompleted;
        }

        public bool Complete
        {
            get
            {
                // True once no item falls short of its amount. A quest with no items counts as
                // complete.
                bool allComplete = true;
                foreach (QuestItem qi in questItems)
                {
                    if (!qi.Complete)
                    {
                        allComplete = false;
                        break;
                    }
                }

                return allComplete;
            }
        }

        [NotNull]
        public static Quest GenerateQuest(QuestLengths length, FastRandom random, FarmData farm, List<Quest> currentQuests = null)
        {
            int itemCount = random.Next(1, 4); 
            List<HarvestItemDefinition> items = ShopManager.GetQuestItems(farm, length);
            // Pick's result is not kept. The loop reads items afterwards, so whatever Pick leaves
            // in items becomes the quest's entries.
            random.Pick(items, itemCount);

            var questItems = new List<QuestItem>(items.Count);

            foreach (HarvestItemDefinition i in items)
            {
                float questItemVariance = random.NextFloat();
                // Each required count depends on the item, quest length, farm level, a random
                // variance and how many items share the quest.
                uint count = GameGlobals.QuestItemCount(i, length, farm.Experience.Level, questItemVariance, items.Count);
                questItems.Add(new QuestItem(i, count));
            }

            FarmMoney rewardMoney;
            uint rewardExperience;
            // Rewards depend only on farm level and quest length, not on which items were picked.
            GameGlobals.QuestReward(farm.Experience.Level, length, out rewardMoney, out rewardExperience);

            // currentQuests defaults to null and is passed to lore generation as given.
            return new Quest(length, questItems, rewardMoney, rewardExperience, QuestLoreData.Instance.GenerateQuestLore(questItems, random, currentQuests));
        }

        /// <summary>
        /// Pinned state belongs to the caller, not to Quest. It is written as the string "true"
        /// only when set, and FromJson defaults it to false.
        /// </summary>
        public JObject ToJson(bool isPinned)
        {
            JObject json = new JObject();

            JArray itemsArray = new JArray();
            foreach (QuestItem qi in questItems)
            {
                itemsArray.Add(qi.ToJson());
            }

            json.Add(JSON_QUEST_ITEMS, itemsArray);
            json.Add(JSON_QUEST_LENGTH, (int) length);
            json.Add(JSON_REWARD_MONEY, rewardMoney.ToJson());
            json.Add(JSON_REWARD_EXPERIENCE, rewardExperience);
            json.Add(JSON_QUEST_LORE, lore.ToJson());

            if (isPinned)
            {
                json.Add(JSON_QUEST_PINNED, "true");
            }

            return json;
        }

        public void ToJson(JsonTextWriter writer, bool isPinned)
        {
            writer.WriteStartObject();
            writer.WritePropertyName(JSON_QUEST_ITEMS);
            writer.WriteStartArray();
            foreach (QuestItem qi in questItems)
            {
                qi.ToJson(writer);
            }

            writer.WriteEndArray();
            JsonHelper.AddProperty(writer, JSON_QUEST_LENGTH, (int) length);
            rewardMoney.ToJson(writer, JSON_REWARD_MONEY);
            JsonHelper.AddProperty(writer, JSON_REWARD_EXPERIENCE, rewardExperience);
            lore.ToJson(writer, JSON_QUEST_LORE);

            if (isPinned)
            {
                JsonHelper.AddProperty(writer, JSON_QUEST_PINNED, "true");
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Order is item count, items, length, money, experience, lore, which FromBinary reads back
        /// in exactly this order. Count and length take one byte each, and pinned state is not
        /// stored.
        /// </summary>
        public void ToBinary(BinaryWriter writer)
        {
            writer.Write((byte) questItems.Count);
            foreach (QuestItem qf in questItems)
            {
                qf.ToBinary(writer);
            }

            writer.Write((byte) length);
            rewardMoney.ToBinary(writer);
            writer.Write(rewardExperience);
            lore.ToBinary(writer);
        }

        [CanBeNull]
        public static Quest FromJson(JObject json, FarmData farmData, out bool pinned)
        {
            pinned = false;

            // Returns null for a missing object and for a quest with no loadable items. Items
            // whose definition is missing are dropped, so a quest can load with fewer items than
            // were saved.
            if (json == null)
            {
                return null;
            }

            Quest quest = new Quest();
            quest.questItems = new List<QuestItem>();
            JArray questItemsArray = json.GetValue(JSON_QUEST_ITEMS) as JArray;
            if (questItemsArray != null)
            {
                for (int i = 0; i < questItemsArray.Count; i++)
                {
                    QuestItem qi = QuestItem.FromJson(questItemsArray[i] as JObject);
                    if (qi != null)
                    {
                        quest.questItems.Add(qi);
                    }
                }
            }

            if (quest.questItems.Count == 0)
            {
                return null;
            }

            // Missing fields read as zero, and a length of 0 is cast to QuestLengths unchanged.
            quest.length = (QuestLengths) json.ParseIntAttribute(JSON_QUEST_LENGTH, 0);
            quest.rewardMoney = FarmMoney.FromJson(json.GetValue(JSON_REWARD_MONEY) as JObject);
            quest.rewardExperience = json.ParseUIntAttribute(JSON_REWARD_EXPERIENCE, 0);
            pinned = json.ParseBoolAttribute(JSON_QUEST_PINNED, false);

            // Saves up to version 18 get lore generated from the items instead of read. Newer
            // saves read it and fall back to generation when none comes back.
            if (farmData.VersionBeingLoaded <= 18)
            {
                UpgradeQuestFromV18(json, quest, farmData.ActiveQuests);
            }
            else
            {
                quest.lore = QuestLoreData.QuestLore.FromJson(json.GetValue(JSON_QUEST_LORE) as JObject);
            }

            if(quest.lore == null)
            {
                quest.lore = QuestLoreData.Instance.GenerateQuestLore(quest.questItems, GameMath.Random, farmData.ActiveQuests);
            }

            return quest;
        }

        public static void UpgradeQuestFromV18(JObject json, Quest quest, List<Quest> currentQuests)
        {
            quest.lore = QuestLoreData.Instance.GenerateQuestLore(quest.QuestItems, GameMath.Random, currentQuests);
        }

        /// <summary>
        /// Mirrors ToBinary. Unlike FromJson, it keeps every item read and does not generate
        /// missing lore.
        /// </summary>
        public static Quest FromBinary(BinaryReader reader)
        {
            Quest quest = new Quest();
            byte itemCount = reader.ReadByte();
            quest.questItems = new List<QuestItem>(itemCount);
            for (int i = 0; i < itemCount; i++)
            {
                QuestItem qi = QuestItem.FromBinary(reader);
                quest.questItems.Add(qi);
            }

            quest.length = (QuestLengths) reader.ReadByte();
            quest.rewardMoney = FarmMoney.FromBinary(reader);
            quest.rewardExperience = reader.ReadUInt32();
            quest.lore = QuestLoreData.QuestLore.FromBinary(reader);

            return quest;
        }
        
        /// <summary>
        /// Tracks one required item. CheckProgress never raises progress past requiredAmount.
        /// </summary>
        public class QuestItem
        {
            private HarvestItemDefinition shopItem;
            private uint requiredAmount;
            private uint progress;

            public QuestItem(HarvestItemDefinition sid, uint requiredAmount)
            {
                shopItem = sid;
                this.requiredAmount = requiredAmount;
                progress = 0;
            }

            public HarvestItemDefinition ShopItem
            {
                get { return shopItem; }
            }

            public uint RequiredAmount
            {
                get { return requiredAmount; }
            }

            public uint Progress
            {
                get { return progress; }
            }

            public bool CheckProgress(HarvestItemDefinition definition, uint amount)
            {
                // Definitions are compared with ==. A completed item ignores further harvests and
                // returns false.
                if (definition == shopItem && !Complete)
                {
                    progress = Math.Min(requiredAmount, progress + amount);
                    return true;
                }

                return false;
            }

            public bool Complete
            {
                get { return progress >= requiredAmount; }
            }

            public JObject ToJson()
            {
                JObject json = new JObject();
                json.Add(JSON_QUEST_ITEM, shopItem.FullId);
                json.Add(JSON_QUEST_AMOUNT, requiredAmount);
                json.Add(JSON_QUEST_PROGRESS, progress);
                return json;
            }

            public void ToJson(JsonTextWriter writer)
            {
                writer.WriteStartObject();
                JsonHelper.AddProperty(writer, JSON_QUEST_ITEM, shopItem.FullId);
                JsonHelper.AddProperty(writer, JSON_QUEST_AMOUNT, requiredAmount);
                JsonHelper.AddProperty(writer, JSON_QUEST_PROGRESS, progress);
                writer.WriteEndObject();
            }

            /// <summary>
            /// Binary stores the definition's id hash while JSON stores its full id. FromBinary
            /// looks the definition up by that hash.
            /// </summary>
            public void ToBinary(BinaryWriter writer)
            {
                writer.Write(shopItem.FullIdHash);
                writer.Write(requiredAmount);
                writer.Write(progress);
            }

            [CanBeNull]
            public static QuestItem FromJson(JObject json)
            {
                if (json == null)
                {
                    return null;
                }

                string fullId = json.GetAttribute(JSON_QUEST_ITEM, string.Empty);
                HarvestItemDefinition item = ShopManager.GetFarmItem<HarvestItemDefinition>(fullId);
                // Unknown ids are logged and give null, which the quest loader drops.
                if (item == null)
                {
                    UnityEngine.Debug.LogError("Could not find quest item " + fullId);
                    return null;
                }

                uint amount = json.ParseUIntAttribute(JSON_QUEST_AMOUNT, 0);
                uint progress = json.ParseUIntAttribute(JSON_QUEST_PROGRESS, 0);
                // Progress is set after construction, because the constructor always starts it at
                // 0.
                return new QuestItem(item, amount) {progress = progress};
            }

            [SuppressMessage("ReSharper", "PossibleLossOfFraction")]
            public static QuestItem FromBinary(BinaryReader reader)
            {
                int itemDefHash = reader.ReadInt32();
                HarvestItemDefinition item = ShopManager.GetFarmItemByHash<HarvestItemDefinition>(itemDefHash);
                uint amount = reader.ReadUInt32();
                uint progress = reader.ReadUInt32();
                return new QuestItem(item, amount) {progress = progress};
            }
        }
    }
}
