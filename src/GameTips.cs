/*
 * Tip list asset loaded once from Resources as "GameTips". GetTip hands out tips from a shuffled
 * copy, so each tip appears once before the copy is reshuffled.
 */
using System;
using System.Collections.Generic;
using Lorrevia.Utils;
using UnityEngine;


[CreateAssetMenu(menuName = "Other/Game Tips")]
public class GameTips : ScriptableObject
{
	[Serializable]
	public class Tip
	{
		public string Message;
		public Sprite Texture;
	}

	public List<Tip> Tips;

	private List<Tip> shuffleTips;
	private int nextTip;



	private Tip _GetTip()
	{
		// The first call builds the copy; once every tip has been used, the same copy is
		// reshuffled and restarted.
		if (shuffleTips == null || shuffleTips.Count == 0) {
			shuffleTips = new List<Tip>(Tips);
			shuffleTips.Shuffle();
			nextTip = 0;
		} else if (nextTip >= shuffleTips.Count) {
			shuffleTips.Shuffle();
			nextTip = 0;
		}
		return shuffleTips[nextTip++];
	}

	static private GameTips instance;

	public static Tip GetTip()
	{
		if (instance == null) {
			instance = Resources.Load<GameTips>("GameTips");
		}
		return instance._GetTip();
	}
}
