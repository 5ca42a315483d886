/*
 * Defines a recipe asset: cost and timing of each interaction, how many interactions it needs, the
 * money, experience and resources it rewards, and the minimum player and recipe levels it
 * requires. FullId is the plain Id, cached along with its hash on enable.
 */
using System;
using System.Collections.Generic;
using TimeUtils = Lorrevia.TimeUtils;
using UnityEngine;
using Logic.Mode;
using Lorrevia.Utils;

[CreateAssetMenu(fileName = "RecipeDefinition", menuName = "Definitions/Farm/Recipe")]
public class RecipeDefinition : ItemDefinition {

    [Serializable]
    public class RecipeLevelRequirement
    {
        /// <summary>
        /// Requires recipe Item to have reached Level before this recipe is available.
        /// </summary>
        public RecipeDefinition Item;
        public uint Level;
    }
	
    protected string cachedId;
    protected int cachedHash;

    public RecipeTypes RecipeType;
	public FarmMoney InteractionPrice = new FarmMoney(1, 0, 0, 0);
	[TimeUnits] public uint InteractionInterval;
	public uint NumberOfInteractions;
	
	public FarmMoney RewardMoney = new FarmMoney(1, 0, 0, 0);
	public uint RewardXp = 0;
	public uint MinLevel = 1;

	public List<FarmResource> InteractionResources;
	public List<FarmResource> RewardResources;
	
	public List<RecipeLevelRequirement> RecipeLevelRequirements;

	public override string FullId { get { return cachedId; } }
    public override int FullIdHash { get { return cachedHash; } }
	
	public virtual uint ExperienceFunction(uint currentLevel) { return GameGlobals.RecipeExperienceFunction(currentLevel); }
	public virtual uint LevelCap { get { return 200; } }

    protected virtual void OnEnable()
    {
        // Subclasses that override OnEnable must call this base version, or FullId stays null and
        // FullIdHash stays 0.
        cachedId = Id;
        cachedHash = cachedId.GetHashCode();
    }

}
