/*
 * Holds a farm style: the chunk definitions that build a farm, plus a hard-mode switch that scales
 * money and experience. OnEnable caches a "FarmStyle"-prefixed id and its hash. GetRandomChunks
 * draws a shuffled list of chunks, leaving out chunks that were already used.
 */
using System;
using System.Collections.Generic;
using Lorrevia.Utils;
using UnityEngine;


/// <summary>
/// Style of the Farm featuring diff. building styles
/// </summary>
[CreateAssetMenu( fileName = "BuildingDefinition", menuName = "Definitions/Farm Style" )]
public class FarmStyleDefinition : ItemDefinition
{
	private string cachedId;

	private int cachedHash;

	public ChunkDefinition InitialChunk;
	public List<ChunkDefinition> Chunks;
	public ChunkDefinition OuterChunk;

	public override string FullId { get { return cachedId; } }

	public override int FullIdHash { get { return cachedHash; } }

	public bool HardMode;

	public float MoneyMultiplier => HardMode ? 0.8f : 1f;

	public uint FarmExperienceFunction( uint currentLevel )
	{
		// The cast truncates, so a base of 10 in hard mode becomes 12.5 and then 12.
		return (uint) (GameGlobals.FarmExperienceFunction( currentLevel ) * (HardMode ? 1.25f : 1f));
	}

	public Func<uint, uint> ItemExperienceFunction( Func<uint, uint> experienceFunction )
	{
		return ( uint level ) => (uint) (experienceFunction( level ) * (HardMode ? 1.25f : 1f));
	}



	public List<ChunkDefinition> GetRandomChunks( int count, List<ChunkDefinition> usedChunks = null )
	{
		List<ChunkDefinition> availableTiles = new List<ChunkDefinition>( Chunks );

		// Used chunks are dropped only while fewer than the whole Chunks list were used. Once
		// usedChunks has as many entries as Chunks, every chunk is available again.
		if( usedChunks != null && usedChunks.Count < Chunks.Count )
		{
			foreach( ChunkDefinition usedTile in usedChunks )
			{
				availableTiles.Remove( usedTile );
			}
		}

		List<ChunkDefinition> result = new List<ChunkDefinition>( count );

		// Each whole round adds every available chunk once. For example, 4 available chunks and a
		// count of 10 give 2 rounds (8 entries) and a remainder of 2, which goes to GameMath.Pick;
		// the whole list is then shuffled.
		int rounds = count / availableTiles.Count;
		for( int i = 0; i < rounds; i++ )
		{
			result.AddRange( availableTiles );
		}


		int remainder = count % availableTiles.Count;

		GameMath.Pick( availableTiles, remainder, result );

		GameMath.Shuffle( result );

		return result;
	}

	void OnEnable()
	{
		// cache the id since we compute it often
		cachedId = "FarmStyle" + Id;
		cachedHash = cachedId.GetHashCode();
	}
}
