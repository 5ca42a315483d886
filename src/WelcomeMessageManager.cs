/*
 * A ScriptableObject asset that holds the ordered list of welcome line definitions. Each static
 * accessor loads it lazily from Resources "WelcomeMessages" into a shared static instance. A
 * failed load leaves the instance null, so the next accessor tries again. Static lookups forward
 * to instance methods that search by position or by Id, and a line's Index is its position in the
 * list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WelcomeMessageManager : ScriptableObject
{
	public static int LinesCount
	{
		get
		{
			if (WelcomeMessageManager.instance == null)
			{
				WelcomeMessageManager.instance = Resources.Load<WelcomeMessageManager>("WelcomeMessages");
			}
			return WelcomeMessageManager.instance.Lines.Count;
		}
	}

	public WelcomeMessageManager.LineDefinition _GetLine(int index)
	{
		// Out of range returns null: with 4 lines, index 4 or -1 gives null.
		if (index < 0 || index >= this.Lines.Count)
		{
			return null;
		}
		return this.Lines[index];
	}

	public int _GetLineIndex(WelcomeMessageManager.LineDefinition def)
	{
		// Returns -1 when the definition isn't in the list.
		return this.Lines.IndexOf(def);
	}

	public WelcomeMessageManager.LineDefinition _GetLine(string id)
	{
		// A linear search, so with duplicate Ids the first one wins; no match returns null.
		foreach (WelcomeMessageManager.LineDefinition lineDefinition in this.Lines)
		{
			if (lineDefinition.Id == id)
			{
				return lineDefinition;
			}
		}
		return null;
	}

	public static void Preload()
	{
		// Only forces the load, so the asset is ready before first use.
		if (WelcomeMessageManager.instance == null)
		{
			WelcomeMessageManager.instance = Resources.Load<WelcomeMessageManager>("WelcomeMessages");
		}
	}

	public static List<WelcomeMessageManager.LineDefinition> GetLines()
	{
		if (WelcomeMessageManager.instance == null)
		{
			WelcomeMessageManager.instance = Resources.Load<WelcomeMessageManager>("WelcomeMessages");
		}
		return WelcomeMessageManager.instance.Lines;
	}

	public static WelcomeMessageManager.LineDefinition GetLine(int index)
	{
		if (WelcomeMessageManager.instance == null)
		{
			WelcomeMessageManager.instance = Resources.Load<WelcomeMessageManager>("WelcomeMessages");
		}
		return WelcomeMessageManager.instance._GetLine(index);
	}

	public static WelcomeMessageManager.LineDefinition GetLine(string id)
	{
		if (WelcomeMessageManager.instance == null)
		{
			WelcomeMessageManager.instance = Resources.Load<WelcomeMessageManager>("WelcomeMessages");
		}
		return WelcomeMessageManager.instance._GetLine(id);
	}

	private static int GetLineIndex(WelcomeMessageManager.LineDefinition def)
	{
		if (WelcomeMessageManager.instance == null)
		{
			WelcomeMessageManager.instance = Resources.Load<WelcomeMessageManager>("WelcomeMessages");
		}
		return WelcomeMessageManager.instance._GetLineIndex(def);
	}

	public List<WelcomeMessageManager.LineDefinition> Lines;

	private static WelcomeMessageManager instance;

	[Serializable]
	public class LineDefinition
	{
		public enum LineParameters
		{
			None
		}

		public int Index
		{
			get
			{
				// Recomputed on each access, so reordering Lines changes the indices that binary
				// welcome messages refer to.
				return WelcomeMessageManager.GetLineIndex(this);
			}
		}

		public string GetDefaultText()
		{
			string text = Localization.Get("Welcome_" + this.Id, true);
			return text;
		}

		/// <summary>
		/// Used as the JSON key of a line and in its "Welcome_" localization key.
		/// </summary>
		public string Id;

		public WelcomeMessageManager.LineDefinition.LineParameters ParameterType;
	}
}
