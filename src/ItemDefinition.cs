/*
 * Base data for item assets. Id and the default FullId come from the asset name, alongside sort
 * order, family, sprite and bundle ids, and DLC and event flags.
 */
using Lorrevia.Utils;
using UnityEngine;


public class ItemDefinition : ScriptableObject
{
    public string Id => name;

    public int SortIndex;

	public string Family;

    [SpriteId]
	public string SpriteId = string.Empty;

	[AssetBundleId]
	public string AssetBundleId = string.Empty;

	public virtual string FullId { get { return name; } }

	public virtual int FullIdHash { get { return name.GetHashCode(); } }

	public GameDLCs RequiredDLC;

	public bool IsEventItem;
	public bool IsEventReward;
	public SeasonalEvents SeasonalEvent;

	public bool IsEnabled => Enabled;

	/// <summary>
	/// IsEnabled mirrors the Enabled field. RequiresDLC is true for any DLC other than None.
	/// </summary>
	public bool RequiresDLC => RequiredDLC != GameDLCs.None;

	public bool Enabled = true;
}
