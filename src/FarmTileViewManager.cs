/*
 * Loads the floor prefabs once and picks which one to instantiate for a tile. The Instance getter
 * triggers the static load on first access, which fills a plain prefab table and nine group
 * tables, each of fourteen children. GetTile(state, group, parent) reduces the four orthogonal
 * flags of a TileGroup, plus the diagonal flags that sit between two connected sides, to a child
 * index and a number of quarter turns. GetTileIndex does that reduction; an index of -1 sends the
 * caller to the plain prefab. RequireCorners reports which diagonal flags can affect that choice
 * for a given set of orthogonal sides.
 */
using UnityEngine;
using Logic.Farm;

public class FarmTileViewManager
{
    /// <summary>
    /// Set only after load returns. If load throws, the next Instance access tries again.
    /// </summary>
    static bool loaded = false;
    const string tilesPath = "Tiles/";
    private static GameObject[] floors = null;
    private static GameObject[] grassGroup = null;
    private static GameObject[] animalGroup = null;
    private static GameObject[] pondGroup = null;
    private static GameObject[] buildingGroup = null;
    private static GameObject[] planterGroup = null;
    private static GameObject[] planterWetGroup = null;
    private static GameObject[] planterDecoGroup = null;
    private static GameObject[] sandGroup = null;
    private static GameObject[] moonGroup = null;

    static FarmTileViewManager instance = null;
    public static FarmTileViewManager Instance
    {
        get
        {
            if (!loaded)
            {
                load();
                loaded = true;
                instance = new FarmTileViewManager();
            }
            return instance;
        }
    }

    private static void load()
    {
        // Slots are indexed by the FarmTileViewState integer value, which GetTile uses directly as
        // the array index.
        floors = new GameObject[14];
        floors[0] = LoadTile("Grass");
        floors[1] = LoadTile("Plow");
        floors[2] = LoadTile("Gravel");
        floors[3] = LoadTile("Decoration");
        floors[4] = LoadTile("Animal");
        floors[6] = LoadTile("Pond");
        floors[7] = LoadTile("PlowWet");
        floors[8] = LoadTile("GravelWet");
        floors[9] = LoadTile("Planter");
        floors[10] = LoadTile("PlanterWet");
        floors[11] = LoadTile("PlanterDeco");
        floors[12] = LoadTile("Sand");
        floors[13] = LoadTile("Moon");

        grassGroup = new GameObject[14];
        animalGroup = new GameObject[14];
        pondGroup = new GameObject[14];
        buildingGroup = new GameObject[14];
        planterGroup = new GameObject[14];
        planterWetGroup = new GameObject[14];
        planterDecoGroup = new GameObject[14];
        sandGroup = new GameObject[14];
        moonGroup = new GameObject[14];

        GameObject g = LoadTile("Grass_Group");
        GameObject an = LoadTile("Animal_Group");
        GameObject p = LoadTile("Pond_Group");
        GameObject b = LoadTile("Building_Group");
        GameObject pl = LoadTile("Planter_Group");
        GameObject plwet = LoadTile("PlanterWet_Group");
        GameObject plde = LoadTile("PlanterDeco_Group");
        GameObject s = LoadTile("Sand_Group");
        GameObject mn = LoadTile("Moon_Group");
        // Every group prefab must contain children named Group0 through Group13. A missing child
        // makes Find return null, and the .gameObject access then throws.
        for (int i = 0; i < 14; i++)
        {
            string name = "Group" + i;
            grassGroup[i] = g.transform.Find(name).gameObject;
            animalGroup[i] = an.transform.Find(name).gameObject;
            pondGroup[i] = p.transform.Find(name).gameObject;
            buildingGroup[i] = b.transform.Find(name).gameObject;
            planterGroup[i] = pl.transform.Find(name).gameObject;
            planterWetGroup[i] = plwet.transform.Find(name).gameObject;
            planterDecoGroup[i] = plde.transform.Find(name).gameObject;
            sandGroup[i] = s.transform.Find(name).gameObject;
            moonGroup[i] = mn.transform.Find(name).gameObject;
        }
    }

    /// <summary>
    /// All tiles come from the "base" resource set under the Tiles/ path.
    /// </summary>
    static GameObject LoadTile(string tile)
    {
        return ShopManager.LoadResourceGameObject("base", tile, tilesPath);
    }

    /// <summary>
    /// Plain prefab for a state, with no neighbour shaping, parented to the given transform.
    /// </summary>
    public GameObject GetTile(FarmTileViewState state, Transform parent)
    {
        return GameObject.Instantiate<GameObject>(floors[(int)state], parent);
    }

    /// <summary>
    /// Returns null for states without a group table, such as Plow or Gravel. updateFloor only
    /// passes grouped states here.
    /// </summary>
    private GameObject[] getGroupTiles(FarmTileViewState state)
    {
        switch (state)
        {
            case FarmTileViewState.Dirt: return animalGroup;
            case FarmTileViewState.Grass: return grassGroup;
            case FarmTileViewState.Pond: return pondGroup;
            case FarmTileViewState.LowGrass: return buildingGroup;
            case FarmTileViewState.Planter: return planterGroup;
            case FarmTileViewState.PlanterWet: return planterWetGroup;
            case FarmTileViewState.PlanterDeco: return planterDecoGroup;
            case FarmTileViewState.Sand: return sandGroup;
            case FarmTileViewState.Moon: return moonGroup;
        }
        return null;
    }

    /// <summary>
    /// Instantiates the grouped child chosen by GetTileIndex and turns it about Y by 90 degrees per
    /// rotation step. Example: rotation 3 adds 270 degrees to the prefab's own Y angle.
    /// </summary>
    public GameObject GetTile(FarmTileViewState state, TileGroup tileGroup, Transform parent)
    {
        OrthogonalTileGrouping orthogonalTileGrouping = OrthogonalTileGrouping.None;
        GameObject tile = null;
        Vector3 eulerAngles = Vector3.zero;
        if (tileGroup.bottom)
        {
            orthogonalTileGrouping = OrthogonalTileGrouping.B;
        }
        if (tileGroup.left)
        {
            orthogonalTileGrouping |= OrthogonalTileGrouping.L;
        }
        if (tileGroup.right)
        {
            orthogonalTileGrouping |= OrthogonalTileGrouping.R;
        }
        if (tileGroup.top)
        {
            orthogonalTileGrouping |= OrthogonalTileGrouping.T;
        }

        int extraRotations;
        // -1 means no orthogonal side is connected, so the plain prefab is used instead.
        int tileIndex = GetTileIndex(tileGroup, out extraRotations);
        if (tileIndex == -1)
        {
            return GetTile(state, parent);
        }
        else
        {
            tile = GameObject.Instantiate<GameObject>(getGroupTiles(state)[tileIndex], parent);
            if (extraRotations > 0)
            {
                Vector3 eu = tile.transform.eulerAngles;
                eu.y += 90 * extraRotations;
                tile.transform.eulerAngles = eu;
            }
        }

        return tile;
    }

    /// <summary>
    /// Sets a corner output to true only when both orthogonal sides beside that corner are
    /// connected. Example: bottom and left connected, right and top not, gives only bottomLeft.
    /// These are the only cases where GetTileIndex reads a diagonal flag.
    /// </summary>
    public static void RequireCorners(TileGroup tileGroup, out bool bottomLeft, out bool bottomRight, out bool topLeft, out bool topRight)
    {
        OrthogonalTileGrouping orthogonalTileGrouping = OrthogonalTileGrouping.None;

        topLeft = false;
        topRight = false;
        bottomLeft = false;
        bottomRight = false;

        if (tileGroup.bottom)
        {
            orthogonalTileGrouping = OrthogonalTileGrouping.B;
        }
        if (tileGroup.left)
        {
            orthogonalTileGrouping |= OrthogonalTileGrouping.L;
        }
        if (tileGroup.right)
        {
            orthogonalTileGrouping |= OrthogonalTileGrouping.R;
        }
        if (tileGroup.top)
        {
            orthogonalTileGrouping |= OrthogonalTileGrouping.T;
        }

        // Single sides and opposite pairs fall to no case, leaving all four outputs false.
        switch (orthogonalTileGrouping)
        {
            case OrthogonalTileGrouping.LB: bottomLeft = true; break;
            case OrthogonalTileGrouping.RB: bottomRight = true; break;
            case OrthogonalTileGrouping.TL: topLeft = true; break;
            case OrthogonalTileGrouping.TR: topRight = true; break;
            case OrthogonalTileGrouping.TLB: topLeft = true; bottomLeft = true; break;
            case OrthogonalTileGrouping.RLB: bottomLeft = true; bottomRight = true; break;
            case OrthogonalTileGrouping.TRB: topRight = true; bottomRight = true; break;
            case OrthogonalTileGrouping.TRL: topRight = true; topLeft = true; break;
            case OrthogonalTileGrouping.All:
                topLeft = true;
                topRight = true;
                bottomLeft = true;
                bottomRight = true;
                break;
        }
    }

    /// <summary>
    /// Maps a TileGroup to a child index (0 to 13) and a rotation in quarter turns. The four
    /// orthogonal flags choose the family. A single side gives index 2 and a straight pair gives 1.
    /// An L pair gives 3 or 5, three sides give 4, 6, 7 or 8, and all four sides give 0 or 9 to 13.
    /// The diagonal flags only refine the L, three-side and four-side cases.
    /// </summary>
    public static int GetTileIndex(TileGroup tileGroup, out int rotation)
    {
        OrthogonalTileGrouping orthogonalTileGrouping = OrthogonalTileGrouping.None;

        // Builds a bit set of connected orthogonal sides. Diagonal flags are ignored until a case
        // needs them.
        if (tileGroup.bottom)
        {
            orthogonalTileGrouping = OrthogonalTileGrouping.B;
        }
        if (tileGroup.left)
        {
            orthogonalTileGrouping |= OrthogonalTileGrouping.L;
        }
        if (tileGroup.right)
        {
            orthogonalTileGrouping |= OrthogonalTileGrouping.R;
        }
        if (tileGroup.top)
        {
            orthogonalTileGrouping |= OrthogonalTileGrouping.T;
        }

        switch (orthogonalTileGrouping)
        {
            case OrthogonalTileGrouping.None:
                rotation = 0;
                return -1;
            // The same child (index 2) serves all four single sides and is rotated to face the
            // connected one.
            case OrthogonalTileGrouping.B:
                rotation = 1;
                return 2;
            case OrthogonalTileGrouping.L:
                rotation = 2;
                return 2;
            case OrthogonalTileGrouping.R:
                rotation = 0;
                return 2;
            case OrthogonalTileGrouping.T:
                rotation = 3;
                return 2;
            // Both straight pairs share index 1; the vertical pair adds three quarter turns.
            case OrthogonalTileGrouping.RL:
                rotation = 0;
                return 1;
            case OrthogonalTileGrouping.TB:
                rotation = 3;
                return 1;
            // For an L pair, index 3 is used when the diagonal between the two sides is also
            // connected, and index 5 when it is not.
            case OrthogonalTileGrouping.LB:
                rotation = 0;
                if (tileGroup.bottomLeft)
                {
                    return 3;
                }
                return 5;
            case OrthogonalTileGrouping.RB:
                rotation = 3;
                if (tileGroup.bottomRight)
                {
                    return 3;
                }
                return 5;
            case OrthogonalTileGrouping.TL:
                rotation = 1;
                if (tileGroup.topLeft)
                {
                    return 3;
                }
                return 5;
            case OrthogonalTileGrouping.TR:
                rotation = 2;
                if (tileGroup.topRight)
                {
                    return 3;
                }
                return 5;
            // With three sides, the two diagonals between them decide the index. Both give 4,
            // neither gives 6, and one alone gives 7 or 8 depending on which. Example: left, top
            // and bottom connected with only bottomLeft gives 7 at rotation 0.
            case OrthogonalTileGrouping.TLB:
                {
                    DiagonalTileGrouping diagonalTileGrouping = DiagonalTileGrouping.None;
                    if (tileGroup.bottomLeft)
                    {
                        diagonalTileGrouping = DiagonalTileGrouping.BL;
                    }
                    if (tileGroup.topLeft)
                    {
                        diagonalTileGrouping |= DiagonalTileGrouping.TL;
                    }

                    rotation = 0;
                    switch (diagonalTileGrouping)
                    {
                        case DiagonalTileGrouping.BL: return 7;
                        case DiagonalTileGrouping.TL: return 8;
                        case DiagonalTileGrouping.TL_BL:
                            return 4;
                    }
                    return 6;
                }
            case OrthogonalTileGrouping.RLB:
                {
                    DiagonalTileGrouping diagonalTileGrouping = DiagonalTileGrouping.None;
                    if (tileGroup.bottomLeft)
                    {
                        diagonalTileGrouping = DiagonalTileGrouping.BL;
                    }
                    if (tileGroup.bottomRight)
                    {
                        diagonalTileGrouping |= DiagonalTileGrouping.BR;
                    }

                    rotation = 3;
                    switch (diagonalTileGrouping)
                    {
                        case DiagonalTileGrouping.BR: return 7;
                        case DiagonalTileGrouping.BL: return 8;
                        case DiagonalTileGrouping.BR_BL:
                            return 4;
                    }
                    return 6;
                }
            case OrthogonalTileGrouping.TRB:
                {
                    DiagonalTileGrouping diagonalTileGrouping = DiagonalTileGrouping.None;
                    if (tileGroup.bottomRight)
                    {
                        diagonalTileGrouping = DiagonalTileGrouping.BR;
                    }
                    if (tileGroup.topRight)
                    {
                        diagonalTileGrouping |= DiagonalTileGrouping.TR;
                    }

                    rotation = 2;
                    switch (diagonalTileGrouping)
                    {
                        case DiagonalTileGrouping.TR: return 7;
                        case DiagonalTileGrouping.BR: return 8;
                        case DiagonalTileGrouping.TR_BR:
                            return 4;
                    }
                    return 6;
                }
            case OrthogonalTileGrouping.TRL:
                {
                    DiagonalTileGrouping diagonalTileGrouping = DiagonalTileGrouping.None;
                    if (tileGroup.topLeft)
                    {
                        diagonalTileGrouping = DiagonalTileGrouping.TL;
                    }
                    if (tileGroup.topRight)
                    {
                        diagonalTileGrouping |= DiagonalTileGrouping.TR;
                    }

                    rotation = 1;
                    switch (diagonalTileGrouping)
                    {
                        case DiagonalTileGrouping.TL: return 7;
                        case DiagonalTileGrouping.TR: return 8;
                        case DiagonalTileGrouping.TR_TL:
                            return 4;
                    }
                    return 6;
                }
            // With all four sides connected, all four diagonals are read. None gives 12 and one
            // gives 11. Two on the same side give 10, while two opposite (TL_BR or TR_BL) give 13.
            // Three give 9, and all four reach the fallthrough below and give 0.
            case OrthogonalTileGrouping.All:
                {
                    DiagonalTileGrouping diagonalTileGrouping = DiagonalTileGrouping.None;
                    if (tileGroup.bottomLeft)
                    {
                        diagonalTileGrouping = DiagonalTileGrouping.BL;
                    }
                    if (tileGroup.bottomRight)
                    {
                        diagonalTileGrouping |= DiagonalTileGrouping.BR;
                    }
                    if (tileGroup.topLeft)
                    {
                        diagonalTileGrouping |= DiagonalTileGrouping.TL;
                    }
                    if (tileGroup.topRight)
                    {
                        diagonalTileGrouping |= DiagonalTileGrouping.TR;
                    }

                    switch (diagonalTileGrouping)
                    {
                        case DiagonalTileGrouping.None:
                            rotation = 0;
                            return 12;
                        case DiagonalTileGrouping.BL:
                            rotation = 0;
                            return 11;
                        case DiagonalTileGrouping.BR:
                            rotation = 3;
                            return 11;
                        case DiagonalTileGrouping.TL:
                            rotation = 1;
                            return 11;
                        case DiagonalTileGrouping.TR:
                            rotation = 2;
                            return 11;
                        case DiagonalTileGrouping.BR_BL:
                            rotation = 0;
                            return 10;
                        case DiagonalTileGrouping.TL_BL:
                            rotation = 1;
                            return 10;
                        case DiagonalTileGrouping.TL_BR:
                            rotation = 1;
                            return 13;
                        case DiagonalTileGrouping.TR_BL:
                            rotation = 0;
                            return 13;
                        case DiagonalTileGrouping.TR_BR:
                            rotation = 3;
                            return 10;
                        case DiagonalTileGrouping.TR_TL:
                            rotation = 2;
                            return 10;
                        case DiagonalTileGrouping.TL_BR_BL:
                            rotation = 1;
                            return 9;
                        case DiagonalTileGrouping.TR_BR_BL:
                            rotation = 0;
                            return 9;
                        case DiagonalTileGrouping.TR_TL_BL:
                            rotation = 2;
                            return 9;
                        case DiagonalTileGrouping.TR_TL_BR:
                            rotation = 3;
                            return 9;
                    }

                    // Reached only when all four diagonal flags are set.
                    rotation = 0;
                    return 0;
                }
        }

        // Unreachable for the sixteen possible side combinations, which all have cases above. It
        // returns -1 so the caller would use the plain prefab.
        rotation = 0;
        return -1;
    }
}
