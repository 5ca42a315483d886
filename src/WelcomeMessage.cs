/*
 * Holds a welcome message as an ordered list of line definitions from WelcomeMessageManager. The
 * text joins each line's localized string with newlines. Binary form is a count byte followed by
 * one index byte per line, and JSON form is a "Lines" array of objects that each carry an Id. Both
 * readers resolve lines through the manager and drop any that fail, so unknown ids or indices
 * shorten the message instead of failing. Binary indices are list positions, so writer and reader
 * need the same line list order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lorrevia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class WelcomeMessage
{
	public WelcomeMessage(WelcomeMessage.WelcomeMessageLineData[] lines)
	{
		foreach (WelcomeMessage.WelcomeMessageLineData welcomeMessageLineData in lines)
		{
			// Null entries are skipped; a null array throws in the foreach.
			if (welcomeMessageLineData != null)
			{
				this.lines.Add(welcomeMessageLineData);
			}
		}
	}

	public WelcomeMessage()
	{
	}

	public List<WelcomeMessage.WelcomeMessageLineData> Lines
	{
		get
		{
			return this.lines;
		}
	}

	public bool IsValid
	{
		get
		{
			// A message whose lines all failed to resolve is invalid.
			return this.lines.Count > 0;
		}
	}

	public string GetText()
	{
		string text = string.Empty;
		// Newlines only go between lines: "A" and "B" give "A\nB", and no lines give an empty
		// string.
		for (int i = 0; i < this.lines.Count; i++)
		{
			text += this.lines[i].GetText();
			if (i < this.lines.Count - 1)
			{
				text += "\n";
			}
		}
		return text;
	}

	public void ToBinary(BinaryWriter writer)
	{
		// The count is stored as a single byte.
		writer.Write((byte)this.lines.Count);
		for (int i = 0; i < this.lines.Count; i++)
		{
			this.lines[i].ToBinary(writer);
		}
	}

	public static WelcomeMessage FromBinary(BinaryReader reader)
	{
		WelcomeMessage welcomeMessage = new WelcomeMessage();
		int num = (int)reader.ReadByte();
		for (int i = 0; i < num; i++)
		{
			WelcomeMessage.WelcomeMessageLineData welcomeMessageLineData = WelcomeMessage.WelcomeMessageLineData.FromBinary(reader);
			if (welcomeMessageLineData != null)
			{
				// A dropped line has already had its byte read, so the stream stays aligned for
				// later data.
				welcomeMessage.lines.Add(welcomeMessageLineData);
			}
		}
		return welcomeMessage;
	}

	public JObject ToJson()
	{
		JObject jobject = new JObject();
		JArray jarray = new JArray();
		foreach (WelcomeMessage.WelcomeMessageLineData welcomeMessageLineData in this.lines)
		{
			jarray.Add(welcomeMessageLineData.ToJson());
		}
		jobject.Add(WelcomeMessage.JSON_LINES, jarray);
		return jobject;
	}

	public void ToJson(JsonTextWriter writer, string propertyName)
	{
		// Writes the same shape as the JObject version, wrapped in the named property.
		writer.WritePropertyName(propertyName);
		writer.WriteStartObject();
		writer.WritePropertyName(WelcomeMessage.JSON_LINES);
		writer.WriteStartArray();
		foreach (WelcomeMessage.WelcomeMessageLineData welcomeMessageLineData in this.lines)
		{
			welcomeMessageLineData.ToJson(writer);
		}
		writer.WriteEndArray();
		writer.WriteEndObject();
	}

	public static WelcomeMessage FromJson(JObject json)
	{
		WelcomeMessage welcomeMessage = new WelcomeMessage();
		// A null object, a missing "Lines" or a non-array "Lines" all give an empty, invalid
		// message.
		if (json == null)
		{
			return welcomeMessage;
		}
		JArray jarray = json.GetValue(WelcomeMessage.JSON_LINES) as JArray;
		if (jarray != null)
		{
			for (int i = 0; i < jarray.Count; i++)
			{
				WelcomeMessage.WelcomeMessageLineData welcomeMessageLineData = WelcomeMessage.WelcomeMessageLineData.FromJson(jarray[i] as JObject);
				if (welcomeMessageLineData != null)
				{
					welcomeMessage.lines.Add(welcomeMessageLineData);
				}
			}
		}
		return welcomeMessage;
	}

	public const int MaxLinesCount = 4;

	public const string JSON_LINES = "Lines";

	private List<WelcomeMessage.WelcomeMessageLineData> lines = new List<WelcomeMessage.WelcomeMessageLineData>();

	public class WelcomeMessageLineData
	{
		public WelcomeMessageLineData(WelcomeMessageManager.LineDefinition definition)
		{
			this.definition = definition;
		}

		/// <summary>
		/// Used only by the readers' object initializers, which set the definition after resolving
		/// it.
		/// </summary>
		private WelcomeMessageLineData()
		{
		}

		public string GetText()
		{
			// The key is "Welcome_" plus the Id, the same key LineDefinition.GetDefaultText uses.
			string text = Localization.Get("Welcome_" + this.definition.Id, true);
			return text;
		}

		public JObject ToJson()
		{
			JObject jobject = new JObject();
			jobject.Add(WelcomeMessage.WelcomeMessageLineData.JSON_ID, this.definition.Id);
			return jobject;
		}

		public void ToJson(JsonTextWriter writer)
		{
			writer.WriteStartObject();
			JsonHelper.AddProperty(writer, WelcomeMessage.WelcomeMessageLineData.JSON_ID, this.definition.Id);
			writer.WriteEndObject();
		}

		public static WelcomeMessage.WelcomeMessageLineData FromJson(JObject json)
		{
			string attribute = JsonHelper.GetAttribute(json, WelcomeMessage.WelcomeMessageLineData.JSON_ID, string.Empty);
			WelcomeMessageManager.LineDefinition line = WelcomeMessageManager.GetLine(attribute);
			// An Id with no matching definition yields null, which the message reader drops.
			if (line == null)
			{
				return null;
			}
			return new WelcomeMessage.WelcomeMessageLineData
			{
				definition = line
			};
		}

		public void ToBinary(BinaryWriter writer)
		{
			// Index is the definition's current position in the manager's list, found by a search
			// on each call.
			writer.Write((byte)this.definition.Index);
		}

		public static WelcomeMessage.WelcomeMessageLineData FromBinary(BinaryReader reader)
		{
			int num = (int)reader.ReadByte();
			// The manager returns null for an index past the end of its list.
			WelcomeMessageManager.LineDefinition line = WelcomeMessageManager.GetLine(num);
			if (line == null)
			{
				return null;
			}
			return new WelcomeMessage.WelcomeMessageLineData
			{
				definition = line
			};
		}

		public const string JSON_ID = "Id";

		private WelcomeMessageManager.LineDefinition definition;
	}
}
