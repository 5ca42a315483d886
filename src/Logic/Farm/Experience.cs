/*
 * Tracks a level and the progress within it. experienceFunction gives the experience needed to
 * leave a level, and a levelCap of 0 means no cap. Earn adds experience and may climb several
 * levels at once; at the cap, progress still grows while Progress reports 1 and
 * ExperienceToNextLevel reports 0. Saved as level and progress, with loaders for JSON, binary,
 * network and XML; one JSON loader replays the total under a new function.
 */
using System;
using Lorrevia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;

namespace Logic.Farm
{
    public class Experience
    {
        public const string JSON_LEVEL = "Level";
        public const string JSON_PROGRESS = "Progress";

        private uint level = 1;
        private uint levelProgress;
        private uint levelCap;
        private Func<uint, uint> experienceFunction;

        public Experience(Func<uint, uint> experienceFunction, uint levelCap = 0u)
        {
            levelProgress = 0;
            level = 1;
            this.levelCap = levelCap;
            this.experienceFunction = experienceFunction;
        }

        public uint Level => level;
        /// <summary>
        /// Example: a requirement of 200 at the current level and 50 progress give 0.25.
        /// </summary>
        public float Progress => levelCap == 0 || level < levelCap ? (float)levelProgress / experienceFunction.Invoke(level) : 1.0f;
        public uint ExperienceToNextLevel
		{
			get
            {
                if (levelCap == 0 || level < levelCap)
                {
					uint levelExperience = experienceFunction.Invoke(level);
					// Min stops the unsigned subtraction from wrapping when stored progress
					// already exceeds the requirement.
					return levelExperience - System.Math.Min(levelExperience, levelProgress);
                }

                return 0;
            }
        }

        public bool Earn(uint experienceIncrease)
        {
            // Added before the cap test, so progress keeps growing at the cap.
            levelProgress += experienceIncrease;
            bool leveled = false;

            // Levels rise only while under levelCap; a cap of 0 means no cap.
            if (levelCap == 0 || level < levelCap)
            {
                uint experienceRequirement = experienceFunction.Invoke(level);
                // With 100 needed at level 1, 150 at level 2, more than 50 at level 3 and a gain
                // of 300 from zero: 200 is left at level 2, then 50 at level 3. On reaching the
                // cap the requirement is not fetched again, and the rest stays as progress.
                while ((levelCap == 0 || level < levelCap) && levelProgress >= experienceRequirement)
                {
                    levelProgress -= experienceRequirement;
                    level++;
                    if (levelCap == 0 || level < levelCap)
                        experienceRequirement = experienceFunction.Invoke(level);
                    leveled = true;
                }
            }

            return leveled;
        }

        /// <summary>
        /// Keeps the function and cap; the given level is not clamped to the cap.
        /// </summary>
        public void Reset(uint level = 1)
        {
            this.level = level;
            levelProgress = 0;
        }

        public JObject ToJson()
        {
            JObject json = new JObject();
            json.Add(JSON_LEVEL, level);
            json.Add(JSON_PROGRESS, levelProgress);
            return json;
        }

        public void ToJson(JsonTextWriter writer, string propertyName)
        {
			writer.WritePropertyName(propertyName);
			writer.WriteStartObject();

			JsonHelper.AddProperty(writer, JSON_LEVEL, level);
			JsonHelper.AddProperty(writer, JSON_PROGRESS, levelProgress);
			
			writer.WriteEndObject();
        }

        public void ToBinary(System.IO.BinaryWriter writer)
        {
            writer.Write(level);
            writer.Write(levelProgress);
        }

        public void ToBinary(NetworkWriter writer)
        {
            writer.Write(level);
            writer.Write(levelProgress);
        }

        public static Experience FromJson(JObject json, Func<uint, uint> experienceFunction, uint levelCap = 0u)
        {
            Experience experience = new Experience(experienceFunction, levelCap)
            {
                level = JsonHelper.ParseUIntAttribute(json, JSON_LEVEL, 1u),
                levelProgress = JsonHelper.ParseUIntAttribute(json, JSON_PROGRESS),
                
            };

            // Only the level is clamped; progress is kept as saved.
            if (levelCap != 0)
                experience.level = System.Math.Min(experience.level, levelCap);

            return experience;
        }
        
        public static Experience FromJson_ReadaptLevelCap(JObject json, Func<uint, uint> oldExperienceFunction, Func<uint, uint> experienceFunction, uint levelCap = 0u)
        {
            Experience experience = new Experience(experienceFunction, levelCap)
            {
                level = JsonHelper.ParseUIntAttribute(json, JSON_LEVEL, 1u),
                levelProgress = JsonHelper.ParseUIntAttribute(json, JSON_PROGRESS),
                
            };

            // Total experience is the saved progress plus the old function for every level from
            // level-1 down to 0; saved level 2 with progress 30 adds old(1) and old(0) to 30.
            long totalExperience = experience.levelProgress;
            for (int level = (int)experience.level - 1; level >= 0; level--)
                totalExperience += oldExperienceFunction.Invoke((uint)level);

            // Starting from level 0, the replay asks the new function for level 0 too.
            experience.level = 0;
            experience.levelProgress = 0;
            // Earn walks the total up through the new function's requirements, so the level can
            // come out different from the saved one.
            experience.Earn((uint)totalExperience);
            
            if (levelCap != 0)
                experience.level = System.Math.Min(experience.level, levelCap);

            return experience;
        }

        /// <summary>
        /// Unlike FromJson, binary loads keep the saved level even when it is above the cap.
        /// </summary>
        public static Experience FromBinary(System.IO.BinaryReader reader, Func<uint, uint> experienceFunction, uint levelCap = 0u)
        {
            Experience experience = new Experience(experienceFunction, levelCap)
            {
                level = reader.ReadUInt32(),
                levelProgress = reader.ReadUInt32(),
            };

            return experience;
        }
        
        /// <summary>
        /// Same layout as the BinaryReader version, and likewise not clamped.
        /// </summary>
        public static Experience FromBinary(NetworkReader reader, Func<uint, uint> experienceFunction, uint levelCap = 0u)
        {
            Experience experience = new Experience(experienceFunction, levelCap)
            {
                level = reader.ReadUInt32(),
                levelProgress = reader.ReadUInt32(),
            };

            return experience;
        }

        public static Experience FromXml(System.Xml.Linq.XElement xe, Func<uint, uint> experienceFunction, uint levelCap)
        {
            Experience experience = new Experience(experienceFunction, levelCap)
            {
                level = XDocHelper.ParseUIntAttribute(xe, JSON_LEVEL),
                levelProgress = XDocHelper.ParseUIntAttribute(xe, JSON_PROGRESS),
            };

            // The XML load clamps to a nonzero cap.
            if (levelCap != 0 && experience.level > levelCap)
				experience.level = levelCap;

            return experience;
        }
    }
}
