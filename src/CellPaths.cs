using System.Collections.Generic;
using Lorrevia.Utils;

/// <summary>
/// Paths between the tiles of an animal field, moving one side step at a time and never leaving
/// the field. A path is worked out (breadth first, from its target) the first time it is asked for.
/// </summary>
public class CellPaths
{
    private static readonly Int2[] steps = { Int2.Up, Int2.Right, Int2.Down, Int2.Left };

    private readonly List<FarmTileId> cells;
    private readonly Dictionary<FarmTileId, Dictionary<FarmTileId, int>> distances = new Dictionary<FarmTileId, Dictionary<FarmTileId, int>>(FarmTileIDComparer.Instance);

    /// <summary>
    /// The paths are always worked out here, on demand, so threaded changes nothing.
    /// </summary>
    public CellPaths(List<FarmTileId> cells, bool threaded)
    {
        this.cells = new List<FarmTileId>(cells);
    }

    public bool Calculated => cells.Count > 0;

    /// <summary>
    /// A random other tile of the field to walk to; the tile itself when it is the only one.
    /// </summary>
    public FarmTileId GetPathTarget(FarmTileId current)
    {
        if (cells.Count < 2)
        {
            return current;
        }
        FarmTileId target = cells[GameMath.Random.Next(cells.Count)];
        return target == current ? cells[(cells.IndexOf(target) + 1) % cells.Count] : target;
    }

    /// <summary>
    /// The next tile from current towards target, or target when no path joins them.
    /// </summary>
    public FarmTileId GetNextTile(FarmTileId current, FarmTileId target)
    {
        Dictionary<FarmTileId, int> distance = DistancesTo(target);
        if (!distance.TryGetValue(current, out int here))
        {
            return target;
        }
        foreach (Int2 step in steps)
        {
            if (distance.TryGetValue(current + step, out int next) && next < here)
            {
                return current + step;
            }
        }
        return current;
    }

    private Dictionary<FarmTileId, int> DistancesTo(FarmTileId target)
    {
        if (distances.TryGetValue(target, out Dictionary<FarmTileId, int> distance))
        {
            return distance;
        }
        distance = new Dictionary<FarmTileId, int>(FarmTileIDComparer.Instance);
        distances[target] = distance;
        if (!cells.Contains(target))
        {
            return distance;
        }
        Queue<FarmTileId> open = new Queue<FarmTileId>();
        distance[target] = 0;
        open.Enqueue(target);
        while (open.Count > 0)
        {
            FarmTileId tile = open.Dequeue();
            foreach (Int2 step in steps)
            {
                FarmTileId next = tile + step;
                if (!distance.ContainsKey(next) && cells.Contains(next))
                {
                    distance[next] = distance[tile] + 1;
                    open.Enqueue(next);
                }
            }
        }
        return distance;
    }

    public void Destroy()
    {
        cells.Clear();
        distances.Clear();
    }
}
