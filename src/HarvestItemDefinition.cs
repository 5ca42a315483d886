/*
 * Base for harvestable farm items: it adds a produced resource, a per-level experience curve, a
 * level cap and a quest flag.
 */
using UnityEngine;

public abstract class HarvestItemDefinition : FarmItemDefinition
{
    public FarmResource Resource;

	public abstract uint ExperienceFunction( uint currentLevel );
	public abstract uint LevelCap { get; }

	public bool CanAppearOnQuests = true;
}
