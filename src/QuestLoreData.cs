/*
 * Holds the authored list of quest lore entries and turns them into per-quest lore. A QuestLore
 * pairs one entry with a town index and an NPC index, renders localized text from them, and saves
 * itself as JSON or in a compact binary form. The single asset is loaded from Resources under
 * "QuestLore", and OnEnable indexes its entries by id and by id hash so FromJson and FromBinary
 * can resolve saved lore. GenerateQuestLore picks an entry that suits the resource a quest needs
 * most, and tries to avoid reusing an entry or NPC already taken by current quests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Logic.Farm;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = "Other/Quest Lore Data")]
public class QuestLoreData : ScriptableObject
{
    [Serializable]
    public class QuestLoreDescription
    {
        public string Id;
        /// <summary>
        /// As a private field without a serialization attribute this is not stored in the asset;
        /// OnEnable sets it from Id.GetHashCode(), and the binary save uses it as the key.
        /// </summary>
        int hash;
        public QuestLoreType Type;

        public int Hash {
            get {
                return this.hash;
            }
            set {
                this.hash=value;
            }
        }
    }

    public enum QuestLoreType
    {
        Generic,
        Flower,
        Hair,
        Fish,
        Egg,
        Fruit,
        Food,
    }

    public class QuestLore
    {
        public const string JSON_QUESTLORE_ID = "QuestLoreId";
        public const string JSON_QUESTLORE_TOWNINDEX = "QuestTownIndex";
        public const string JSON_QUESTLORE_NPCINDEX = "QuestNpcIndex";

        QuestLoreDescription description;
        uint townNameIndex;
        uint npcNameIndex;

        public QuestLore(QuestLoreDescription description, uint townNameIndex, uint npcNameIndex)
        {
            this.description=description;
            this.townNameIndex=townNameIndex;
            this.npcNameIndex=npcNameIndex;
        }


        public QuestLoreDescription Description { get { return this.description; } }

        public uint TownNameIndex { get { return this.townNameIndex; } }

        /// <summary>
        /// The town index selects a localization key: index 3 reads "QuestTown3". NpcId and NpcName
        /// follow the same pattern with the "QuestNpc" prefix.
        /// </summary>
        public string TownName { get { return Localization.Get("QuestTown"+this.TownNameIndex); } }

        public uint NpcNameIndex { get { return this.npcNameIndex; } }

        public string NpcId { get { return "QuestNpc"+this.NpcNameIndex; } }

        public string NpcName { get { return Localization.Get(this.NpcId); } }

        /// <summary>
        /// The localization key is the entry id with "Title" appended.
        /// </summary>
        public string Title { get { return Localization.Get(this.description.Id + "Title"); } }

        /// <summary>
        /// The localized text for the entry id is used as a format string with the town name as
        /// {0}. A new line then holds "-" and the NPC name inside a right-align rich text tag.
        /// </summary>
        public void FillLore(StringBuilder sb)
        {
            var lore=Localization.Get(this.description.Id);
            lore=string.Format(lore,this.TownName);
            sb.Append(lore);

            sb.AppendLine();
            sb.Append("<align=right>");
            sb.Append('-');
            sb.Append(this.NpcName);
            sb.Append("</align>");
        }

        /// <summary>
        /// Writes the same three keys as the writer overload below, so output from either overload
        /// can be read back by FromJson.
        /// </summary>
        public JObject ToJson()
        {
            JObject jData = new JObject();

            jData.Add(JSON_QUESTLORE_ID, this.description.Id);
            jData.Add(JSON_QUESTLORE_TOWNINDEX, this.townNameIndex);
            jData.Add(JSON_QUESTLORE_NPCINDEX, this.npcNameIndex);

            return jData;
        }

        public void ToJson(Newtonsoft.Json.JsonTextWriter writer, string propertyName)
        {
            writer.WritePropertyName(propertyName);
            writer.WriteStartObject();

            writer.AddProperty(JSON_QUESTLORE_ID, this.description.Id);
            writer.AddProperty(JSON_QUESTLORE_TOWNINDEX, this.townNameIndex);
            writer.AddProperty(JSON_QUESTLORE_NPCINDEX, this.npcNameIndex);

            writer.WriteEndObject();

        }

        /// <summary>
        /// Stores the id hash as four bytes and each index as one byte, so only the low 8 bits of
        /// an index survive: 300 is written as 44. FromBinary reads the values in this same order.
        /// </summary>
        public void ToBinary(BinaryWriter writer)
        {
            writer.Write(this.description.Hash);
            writer.Write((byte)this.townNameIndex);
            writer.Write((byte)this.npcNameIndex);
        }

        public static QuestLore FromJson(JObject json)
        {
            if (json == null) {
                return null;
            }
            string id = JsonHelper.GetAttribute(json, QuestLore.JSON_QUESTLORE_ID, string.Empty);
            // An unknown id gives null, and Quest.FromJson generates new lore.
            QuestLoreDescription description=QuestLoreData.Instance.GetDescription(id);
            if (description == null) {
                return null;
            }
            // Missing index attributes default to 0.
            uint townNameIndex = JsonHelper.ParseUIntAttribute(json, JSON_QUESTLORE_TOWNINDEX, 0);
            uint npcNameIndex = JsonHelper.ParseUIntAttribute(json, JSON_QUESTLORE_NPCINDEX, 0);


            QuestLore lore=new QuestLore(description, townNameIndex, npcNameIndex);

            return lore;
        }

        public static QuestLore FromBinary(BinaryReader reader)
        {
            // An unknown hash falls back to the first entry; with an empty QuestList the
            // description stays null.
            int hash= reader.ReadInt32();
            QuestLoreDescription description = QuestLoreData.Instance.GetDescriptionByHash(hash);
            if (description == null && QuestLoreData.Instance.QuestList.Length > 0) {
                description = QuestLoreData.Instance.QuestList[0];
            }
            uint townNameIndex = reader.ReadByte();
            uint npcNameIndex = reader.ReadByte();


            QuestLore lore = new QuestLore(description, townNameIndex, npcNameIndex);

            return lore;
        }
    }

    /// <summary>
    /// Every Id must be unique and must have a distinct hash code, because OnEnable adds both to
    /// dictionaries with Add, which throws on a duplicate key.
    /// </summary>
    public QuestLoreDescription[] QuestList;

    static QuestLoreData instance;

    Dictionary<string, QuestLoreDescription> quests = new Dictionary<string, QuestLoreDescription>();
    Dictionary<int, QuestLoreDescription> questListHashes=new Dictionary<int, QuestLoreDescription>();

    public uint TownNameCount = 10;
    public uint NpcNameCount = 10;

    /// <summary>
    /// Loads the asset eagerly; otherwise Instance loads it on first access.
    /// </summary>
    static public void Preload()
    {
        instance=Resources.Load<QuestLoreData>("QuestLore");
    }

    static public QuestLoreData Instance {
        get {
            if (instance == null) {
                instance = Resources.Load<QuestLoreData>("QuestLore");
            }
            return instance;
        }
    }


    void OnEnable()
    {
        // Hash is only filled in here, so a description has no hash until the asset has been
        // enabled.
        foreach (var item in this.QuestList) {

            item.Hash = item.Id.GetHashCode();
            this.quests.Add(item.Id, item);
            this.questListHashes.Add(item.Hash, item);
        }
    }

    public QuestLoreDescription GetDescription(string id)
    {
        QuestLoreDescription item;
        this.quests.TryGetValue(id, out item);

        return item;
    }

    public QuestLoreDescription GetDescriptionByHash(int hash)
    {
        QuestLoreDescription item;
        this.questListHashes.TryGetValue(hash, out item);

        return item;
    }

    /// <summary>
    /// Adds RequiredAmount times the resource Amount into one of 17 counters indexed by the
    /// resource type value, then returns the type with the largest total. The strict comparison
    /// keeps the lowest type value on a tie and returns FarmResourceType.Count when the list is
    /// empty or every total is 0. Example: 2 needed of a 3-unit item of type 4 gives 6, and 5
    /// needed of a 1-unit item of type 2 gives 5, so type 4 wins.
    /// </summary>
    public static FarmResourceType getQuestMostUsedResource(List<Quest.QuestItem> itemList)
    {
        uint[] perResource = new uint[17];

        foreach (var item in itemList) {
            perResource[(int)item.ShopItem.Resource.Type]+=item.RequiredAmount*(uint)item.ShopItem.Resource.Amount;
        }

        FarmResourceType type=FarmResourceType.Count;
        uint minimum = 0;

        for (int i = 0; i < perResource.Length; i++) {
            if (perResource[i] > minimum) {
                minimum = perResource[i];
                type = (FarmResourceType)i;
            }
        }

        return type;
    }

    public QuestLore GenerateQuestLore(List<Quest.QuestItem> items, Lorrevia.Utils.FastRandom random, List<Logic.Farm.Quest> currentQuests=null)
    {
        var questResource = getQuestMostUsedResource(items);

        List<QuestLoreDescription> descriptionList=new List<QuestLoreDescription>();

        // Generic entries always qualify. Flower, Hair, Egg and Fish need a matching top resource,
        // and Fruit accepts Fruit or Grape. Food accepts anything except Hair or Flower, including
        // the Count result from an empty item list.
        foreach (var item in this.QuestList) {

            switch (item.Type) {
                case QuestLoreType.Generic:
                    descriptionList.Add(item);
                    break;
                case QuestLoreType.Flower:
                    if (questResource == FarmResourceType.Flower) {
                        descriptionList.Add(item);
                    }
                    break;
                case QuestLoreType.Hair:
                    if (questResource == FarmResourceType.Hair) {
                        descriptionList.Add(item);
                    }
                    break;
                case QuestLoreType.Egg:
                    if (questResource == FarmResourceType.Egg) {
                        descriptionList.Add(item);
                    }
                    break;
                case QuestLoreType.Fish:
                    if (questResource == FarmResourceType.Fish) {
                        descriptionList.Add(item);
                    }
                    break;
                case QuestLoreType.Fruit:
                    if (questResource == FarmResourceType.Fruit|| questResource== FarmResourceType.Grape) {
                        descriptionList.Add(item);
                    }
                    break;
                case QuestLoreType.Food:
                    if (questResource!=FarmResourceType.Hair && questResource != FarmResourceType.Flower) {
                        descriptionList.Add(item);
                    }
                    break;
            }
        }


        bool ok = false;
        int i = random.Next(descriptionList.Count);
        //make sure two  quests do not have the same description 
        if (currentQuests!=null && currentQuests.Count > 0 && currentQuests.Count<descriptionList.Count && descriptionList.Count > 2) {
            // Walks forward cyclically from the random index until it finds an entry no current
            // quest uses, comparing descriptions by reference. The loop ends because there are
            // fewer current quests than candidates, so some candidate is always free. Example:
            // with 4 candidates, if i=3 is used and 0 is free, i becomes 0.
            do {
                var desc=descriptionList[i];
                ok=true;
                foreach (var c in currentQuests) {
                    if (c.Lore.Description==desc) {
                        ok = false;
                        break;
                    }
                }
                if (!ok) {
                    i=(i+1)%descriptionList.Count;
                }
            } while(!ok);
        }

        // Only the NPC is de-duplicated below; town names may repeat across quests.
        uint town=(uint)random.Next((int)this.TownNameCount);

        uint npc=(uint)random.Next((int)this.NpcNameCount);


        ok = false;
        //check to make sure two quests don't have the same npc
        if (currentQuests!=null && currentQuests.Count>0 && currentQuests.Count < NpcNameCount && NpcNameCount>2) {

            // Same cyclic walk over NPC indices, wrapping at NpcNameCount. It ends because there
            // are fewer current quests than names. Example: with 10 names, a draw of 9 that is
            // taken, with 0 free, gives 0.
            do {
                ok = true;
                foreach (var c in currentQuests) {
                    if (npc==c.Lore.NpcNameIndex) {
                        ok = false;
                        break;
                    }
                }
                if (!ok) {
                    npc=(npc+1)%this.NpcNameCount;
                }
            } while(!ok);
        }

        QuestLore lore=new QuestLore(descriptionList[i],town,npc);

        return lore;
    }

}
