/*
 * An effort counter capped by GameGlobals.MaxEffort of the linked Experience's level: Earn clamps
 * to that cap, and Spend stops at zero. It is stored as a single uint, under "Value" in JSON and
 * XML or as raw bytes in binary and network form.
 */
using Lorrevia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;

namespace Logic.Farm
{
	public class Effort
	{
		public const string JSON_VALUE = "Value";

		private uint effort;
		private Experience experience;

		public Effort(Experience experience)
		{
			effort = 0;
			this.experience = experience;
		}

		public uint Value => effort;
		/// <summary>
		/// The cap is read from the current level on each call, so a level-up raises it without
		/// touching the stored value.
		/// </summary>
		public bool MaxedOut => effort >= GameGlobals.MaxEffort(experience.Level);

		public void Earn(uint effortIncrease = 1)
		{
			// With cap 10, effort 9 and an increase of 3 the result is 10; a loaded value above
			// the cap is lowered to it here.
			effort = System.Math.Min(effort + effortIncrease, GameGlobals.MaxEffort(experience.Level));
		}

		public void Spend(uint effortDecrease = 1)
		{
			// Floors at zero instead of wrapping the unsigned value: effort 3 minus 5 gives 0.
			if (effortDecrease >= effort)
			{
				effort = 0;
			}
			else
			{
				effort -= effortDecrease;
			}
		}

		public JObject ToJson()
		{
			JObject json = new JObject();
			json.Add(JSON_VALUE, effort);
			return json;
		}

		public void ToBinary(System.IO.BinaryWriter writer)
		{
			writer.Write(effort);
		}

		public void ToBinary(NetworkWriter writer)
		{
			writer.Write(effort);
		}

		public static Effort FromJson(JObject json, Experience experience)
		{
			return new Effort(experience)
			{
				effort = JsonHelper.ParseUIntAttribute(json, JSON_VALUE),
			};
		}
		
		public static Effort FromBinary(System.IO.BinaryReader reader, Experience experience)
		{
			return new Effort(experience)
			{
				effort = reader.ReadUInt32(),
			};
		}

		public static Effort FromBinary(NetworkReader reader, Experience experience)
		{
			return new Effort(experience)
			{
				effort = reader.ReadUInt32(),
			};
		}

		public static Effort FromXml(System.Xml.Linq.XElement xe, Experience experience)
		{
			return new Effort(experience)
			{
				effort = XDocHelper.ParseUIntAttribute(xe, JSON_VALUE),
			};
		}
	}
}
