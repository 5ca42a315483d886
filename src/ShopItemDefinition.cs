/*
 * Abstract base for shop items. It holds price, recycle value, buy experience, minimum level,
 * secrecy and required levels of other items. FullId and FullIdHash read cached fields that each
 * subclass's OnEnable must fill.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Lorrevia;

public abstract class ShopItemDefinition : ItemDefinition
{
    [Serializable]
    public class ItemLevelRequirement
    {
        /// <summary>
        /// The item must have reached this level before this shop item is offered.
        /// </summary>
        public HarvestItemDefinition Item;
        public uint Level;
    }

    protected string cachedId;
    protected int cachedHash;

    public FarmMoney Price = new FarmMoney(1, 0, 0, 0);
    public FarmMoney RecycleMoney = new FarmMoney(0, 0, 0, 0);
    public uint BuyXp;
	public uint MinLevel = 1; 
	public bool IsSecret = false;
    public List<ItemLevelRequirement> ItemLevelRequirements;

    public override string FullId { get { return cachedId; } }
    public override int FullIdHash { get { return cachedHash; } }

    protected abstract void OnEnable();
}
