/*
 * Keeps a Unity object in step with one logical farm tile. SetTile subscribes to the tile's
 * events, rebuilds the contents view when the tile's contents change, and recomputes the floor
 * whenever the tile or a neighbour changes state. The floor step works in four parts. GetViewState
 * turns the tile into a FarmTileViewState and an id. Each cached neighbour is then tested for
 * compatibility and fences. The results are packed into a TileGroup, and FarmTileViewManager is
 * asked for a prefab only when the state or group differs from the last one. SetTile must run
 * before UpdateFloor, because the floor code reads the tile and chunk view it stores.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Lorrevia.Utils;
using Logic.Farm;
using Logic.Farm.Buildings;
using Logic.Farm.Contents;

public class FarmTileView : MonoBehaviour
{
    private Logic.Farm.FarmTile tile = null;
    public Logic.Farm.FarmTile Tile
    {
        get { return tile; }
    }
    /// <summary>
    /// Holds the GameObject of each FloorTile found under the current floor prefab. It is cleared
    /// when the floor is destroyed and refilled after the new prefab is instantiated.
    /// </summary>
    private List<GameObject> floorMeshes = new List<GameObject>(2);

    public List<GameObject> FloorMeshes
    {
        get { return floorMeshes; }
    }

    private GameObject floorGO = null;
    private FarmTileContentsView contents = null;
    public FarmTileContentsView Contents
    {
        get { return contents;  }
    }

    private FarmChunkView chunkView = null;
    public FarmChunkView ChunkView
    {
        get { return chunkView;  }
    }

    /// <summary>
    /// Starts at -1 cast to the enum, so the first updateFloor call normally sees a changed state
    /// and builds a floor.
    /// </summary>
    private FarmTileViewState lastViewState = (FarmTileViewState)(-1);
    /// <summary>
    /// Only meaningful while hadTileGroup is true. updateFloor compares these three fields with
    /// fresh values and skips the rebuild when all match.
    /// </summary>
    private TileGroup lastTileGroup;
    private bool hadTileGroup;

    /// <summary>
    /// Does not build the floor itself; UpdateFloor or a later state event does that. The neighbour
    /// event shares the state handler, so a change next door also re-evaluates this tile's borders.
    /// </summary>
    public void SetTile(FarmTile tile, FarmChunkView chunkView)
    {
        this.tile = tile;
        this.chunkView = chunkView;

        tile.OnChangeContents += Tile_OnChangeContents;
        tile.OnChangeState += Tile_OnChangeState;
        tile.OnNeighbourChangedState += Tile_OnChangeState;
        // Runs the contents handler once by hand so contents already on the tile get a view, not
        // only contents set later.
        Tile_OnChangeContents(tile, tile.Contents);
    }

    public void UpdateFloor()
    {
        updateFloor();
    }

    /// <summary>
    /// Destroys the old contents view before creating the new one, so at most one exists. Null
    /// contents leave this tile with no contents view.
    /// </summary>
    void Tile_OnChangeContents(FarmTile arg1, FarmTileContents contents)
    {
        if (this.contents != null)
        {
            GameObject.Destroy(this.contents.gameObject);
            this.contents = null;
        }

        if (contents != null)
        {
            this.contents = FarmTileContentsView.Create(this, contents);
        }
    }

    /// <summary>
    /// The floor is rebuilt first, and only then is the chunk view told this tile needs merging.
    /// </summary>
    void Tile_OnChangeState(FarmTile arg1)
    {
        updateFloor();
        chunkView.SetRequiresMerge(this);
    }

    /// <summary>
    /// Decides whether the neighbour nt joins this tile's group. Both view states must match
    /// (PlanterWet counts as Planter), and nonzero ids must agree. For a diagonal neighbour, the
    /// two orthogonal tiles between them must also exist and agree. Example: adjacent Dirt tiles
    /// from animal fields with ids 3 and 5 pass the state check but fail the id check, so no
    /// connection is made.
    /// </summary>
    bool ViewStateCompatible(FarmTileViewState viewState, uint id, ref NeighbourTile nt)
    {
        uint otherId;
        FarmTileViewState otherViewState = GetViewState(nt.tile, out otherId);

        if (!ViewStateCompatible(viewState, otherViewState))
        {
            return false;
        }

        // Pond diagonals skip this direct id check. They are still limited by the id checks
        // against the flanking tiles below.
        if (viewState != FarmTileViewState.Pond || nt.offset.SumAbsCoords == 1)
        {
            if (otherId != 0 && id != 0 && otherId != id)
            {
                return false;
            }
        }

        // SumAbsCoords is 2 only for the four diagonal offsets.
        if (nt.offset.SumAbsCoords == 2)
        {
            // These are the two orthogonal tiles beside the diagonal. Offset (1,-1) gives the tile
            // at (+1,0) as "left" and the one at (0,-1) as "top", whatever the signs.
            FarmTile left = Tile.FarmData.GetTile(Tile.TileId + new Int2(nt.offset.x, 0));
            if (left == null)
            {
                return false;
            }

            FarmTile top = Tile.FarmData.GetTile(Tile.TileId + new Int2(0, nt.offset.y));
            if (top == null)
            {
                return false;
            }

            uint leftId;
            FarmTileViewState leftViewState = GetViewState(left, out leftId);
            // Each flanking tile must carry the diagonal tile's id when both ids are nonzero.
            if (leftId != 0 && otherId != 0 && leftId != otherId)
            {
                return false;
            }

            uint topId;
            FarmTileViewState topViewState = GetViewState(top, out topId);
            if (topId != 0 && otherId != 0 && topId != otherId)
            {
                return false;
            }

            // The flanking tiles are compared with each other, not with this tile's state.
            if (!ViewStateCompatible(leftViewState, topViewState))
            {
                return false;
            }

            // For ponds, the two flanking tiles may belong to different ids.
            if (viewState != FarmTileViewState.Pond)
            {
                if (leftId != 0 && topId != 0 && leftId != topId)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Builds a TileGroup only for the states listed in the switch. Any other state (Plow, Gravel,
    /// the wet variants and so on) gets the plain, ungrouped prefab with hadTileGroup false.
    /// </summary>
    void updateFloor()
    {
        uint fenceId;
        FarmTileViewState viewState = GetViewState(tile, out fenceId);

        TileGroup tileGroup = new TileGroup();
        bool hasTileGroup = false;

        switch (viewState)
        {
            case FarmTileViewState.Grass:
            case FarmTileViewState.LowGrass:
            case FarmTileViewState.Dirt:
            case FarmTileViewState.Pond:
            case FarmTileViewState.Planter:
            case FarmTileViewState.PlanterWet:
            case FarmTileViewState.PlanterDeco:
            case FarmTileViewState.Sand:
            case FarmTileViewState.Moon:
                // Fills the neighbour cache on first use. Positions missing from the cache keep
                // their TileGroup flag false.
                checkNeighbourTiles();
                for (int neighbourTileId = 0; neighbourTileId < neighbourTiles.Length; neighbourTileId++)
                {
                    NeighbourTile nt = neighbourTiles[neighbourTileId];

                    bool hasTile = ViewStateCompatible(viewState, fenceId, ref nt);
                    if (hasTile)
                    {
                        Border? first = null;
                        Border? second = null;

                        // Picks the neighbour-side border(s) to test for fences. Orthogonal
                        // neighbours give one border; diagonal neighbours give two, e.g.
                        // BottomLeft tests the neighbour's Right and Top borders.
                        switch (nt.position)
                        {
                            case NeighbourTilePosition.Bottom: first = Border.Top; break;
                            case NeighbourTilePosition.Top: first = Border.Bottom; break;
                            case NeighbourTilePosition.Left: first = Border.Right; break;
                            case NeighbourTilePosition.Right: first = Border.Left; break;
                            case NeighbourTilePosition.BottomLeft:
                                first = Border.Right;
                                second = Border.Top;
                                break;
                            case NeighbourTilePosition.BottomRight:
                                first = Border.Left;
                                second = Border.Top;
                                break;
                            case NeighbourTilePosition.TopLeft:
                                first = Border.Right;
                                second = Border.Bottom;
                                break;
                            case NeighbourTilePosition.TopRight:
                                first = Border.Left;
                                second = Border.Bottom;
                                break;
                        }

                        // A fence on a tested border cuts the connection in two cases. For Planter
                        // or PlanterWet, the fence must have SeparateRoads and not be irrigation.
                        // For a pond, any fence at all cuts it.
                        bool hasSeparateRoads = viewState == FarmTileViewState.Planter || viewState == FarmTileViewState.PlanterWet;
                        bool isPond = viewState == FarmTileViewState.Pond;

                        FarmFence otherFence;
                        if (first != null)
                        {
                            if ((otherFence = tile.FarmData.GetFence(nt.tile.TileId, (Border)first)) != null)
                            {
                                if (hasSeparateRoads && otherFence.Definition.SeparateRoads && !otherFence.Definition.IsIrrigation)
                                {
                                    hasTile = false;
                                }
                                else if (isPond)
                                {
                                    hasTile = false;
                                }
                            }
                        }
                        if (second != null)
                        {
                            if ((otherFence = tile.FarmData.GetFence(nt.tile.TileId, (Border)second)) != null)
                            {
                                if (hasSeparateRoads && otherFence.Definition.SeparateRoads && !otherFence.Definition.IsIrrigation)
                                {
                                    hasTile = false;
                                }
                                else if (isPond)
                                {
                                    hasTile = false;
                                }
                            }
                        }
                    }

                    // The result, possibly cleared by a fence, is written into the group flag for
                    // this neighbour's position.
                    switch (nt.position)
                    {
                        case NeighbourTilePosition.Top: tileGroup.top = hasTile; break;
                        case NeighbourTilePosition.TopRight: tileGroup.topRight = hasTile; break;
                        case NeighbourTilePosition.Right: tileGroup.right = hasTile; break;
                        case NeighbourTilePosition.BottomRight: tileGroup.bottomRight = hasTile; break;
                        case NeighbourTilePosition.Bottom: tileGroup.bottom = hasTile; break;
                        case NeighbourTilePosition.BottomLeft: tileGroup.bottomLeft = hasTile; break;
                        case NeighbourTilePosition.Left: tileGroup.left = hasTile; break;
                        case NeighbourTilePosition.TopLeft: tileGroup.topLeft = hasTile; break;
                    }
                }
                hasTileGroup = true;
                break;
            default: break;
        }

        // Rebuilds only when the state, the has-group flag or any of the eight group flags
        // changed. This avoids destroying and re-instantiating an identical floor on every
        // neighbour event.
        if (lastViewState != viewState || this.hadTileGroup != hasTileGroup || this.lastTileGroup.Equals(ref tileGroup) == false)
        {
            this.lastViewState = viewState;
            this.hadTileGroup = hasTileGroup;
            this.lastTileGroup = tileGroup;

            if (floorGO != null)
            {
                // Searches inactive children too when unregistering the old grass tile from the
                // auto disabler. Registration below uses the default active-only search.
                GrassTile grassTile = floorGO.GetComponentInChildren<GrassTile>(true);
                if (grassTile != null)
                {
                    chunkView.FarmDataView.AutoDisabler.RemoveItem(transform.position, grassTile);
                }
                GameObject.Destroy(floorGO);
                floorGO = null;

                floorMeshes.Clear();
            }

            if (hasTileGroup)
            {
                // The manager may still fall back to the plain prefab when no orthogonal neighbour
                // is connected.
                floorGO = FarmTileViewManager.Instance.GetTile(viewState, tileGroup, transform);
            }
            else
            {
                floorGO = FarmTileViewManager.Instance.GetTile(viewState, transform);
            }

            // tempFloorTileList is a shared static buffer, cleared before each fill. Only the
            // GameObjects are kept, in floorMeshes.
            tempFloorTileList.Clear();
            floorGO.GetComponentsInChildren<FloorTile>(tempFloorTileList);
            for (int i = tempFloorTileList.Count, a = 0; a < i; a++)
            {
                floorMeshes.Add(tempFloorTileList[a].gameObject);
            }

            GrassTile gt = floorGO.GetComponentInChildren<GrassTile>();
            if (gt != null)
            {
                chunkView.FarmDataView.AutoDisabler.AddItem(transform.position, gt);
            }
        }
    }

    /// <summary>
    /// Treats PlanterWet as Planter so wet and dry planters connect; every other state must be
    /// equal.
    /// </summary>
    public static bool ViewStateCompatible(FarmTileViewState s1, FarmTileViewState s2)
    {
        if (s1 == FarmTileViewState.PlanterWet)
        {
            s1 = FarmTileViewState.Planter;
        }
        if (s2 == FarmTileViewState.PlanterWet)
        {
            s2 = FarmTileViewState.Planter;
        }

        return s1 == s2;
    }

    /// <summary>
    /// Maps a tile to its floor view state and sets id to a group id (animal field or pond) or 0. A
    /// nonzero id keeps tiles of different fields or ponds from joining.
    /// </summary>
    public static FarmTileViewState GetViewState(FarmTile ft, out uint id)
    {
        id = 0;
        // Only Gravel, Plow and Flower have wet variants. Other irrigated floors fall through to
        // the normal mapping.
        if (ft.Irrigated)
        {
            switch (ft.Floor)
            {
                case FarmTileState.Gravel: return FarmTileViewState.GravelWet;
                case FarmTileState.Plow: return FarmTileViewState.PlowWet;
                case FarmTileState.Flower: return FarmTileViewState.PlanterWet;
            }
        }

        switch (ft.Floor)
        {
            // Building floors take their look from the contents: a feeder building, else the
            // building's FloorType, else a tree's or road's FloorType, else LowGrass.
            case FarmTileState.Building:

                BaseBuildingTileContents baseBuildingTileContents = ft.Contents as BaseBuildingTileContents;
                if (baseBuildingTileContents != null)
                {
                    Building building = baseBuildingTileContents.BaseBuilding as Building;
                    // A feeder whose animal field has at least one race takes the field's id. It
                    // uses Dirt or Grass from the first race's definition, so it can join that
                    // field's tiles. Otherwise it uses the building's FloorType.
                    if (building != null && building.Definition.Interaction == BuildingDefinition.BuildingInteractions.Feeder)
                    {
                        AnimalField animalField = building.Feeder_AnimalField;
                        if (animalField != null)
                        {
                            if (animalField.Races.Count > 0)
                            {
                                id = animalField.Id;
                                AnimalField.FieldRaceData data = building.Feeder_AnimalField.Races[0];
                                return data.Definition.UseDirtTile ? FarmTileViewState.Dirt : FarmTileViewState.Grass;
                            }
                        }
                    }

                    return baseBuildingTileContents.BaseBuilding.Definition.FloorType;
                }
                FarmTree tree = ft.Contents as FarmTree;
                if (tree != null)
                {
                    return tree.Definition.FloorType;
                }
                FarmRoad road = ft.Contents as FarmRoad;
                if (road != null)
                {
                    return road.Definition.FloorType;
                }
                return FarmTileViewState.LowGrass;

            case FarmTileState.Plow: return FarmTileViewState.Plow;
            case FarmTileState.Flower: return FarmTileViewState.Planter;

            // Takes the id of the pond held in the tile's PondContents.
            case FarmTileState.Pond:
                PondContents pc = ft.Contents as PondContents;
                id = pc.Pond.Id;
                return FarmTileViewState.Pond;

            case FarmTileState.Gravel: return FarmTileViewState.Gravel;
            case FarmTileState.Grass: return FarmTileViewState.Grass;

            // Animal tiles with field contents take the field id and Dirt or Grass from the
            // contents' definition. Without such contents they show Dirt with id 0.
            case FarmTileState.Animal:
                AnimalFieldContents ac = ft.Contents as AnimalFieldContents;
                if (ac != null)
                {
                    id = ac.Field.Id;
                    return ac.Definition.UseDirtTile ? FarmTileViewState.Dirt : FarmTileViewState.Grass;
                }
                return FarmTileViewState.Dirt;
        }

        return FarmTileViewState.Grass;
    }

    /// <summary>
    /// One existing neighbour: the tile, its position label, and its offset from this tile (used
    /// for the orthogonal/diagonal test).
    /// </summary>
    private struct NeighbourTile
    {
        public FarmTile tile;
        public NeighbourTilePosition position;
        public Int2 offset;

        public NeighbourTile(FarmTile _tile, NeighbourTilePosition _position, Int2 _offset)
        {
            tile = _tile;
            position = _position;
            offset = _offset;
        }
    }

    /// <summary>
    /// Scratch buffer shared by all views, sized for the eight possible neighbours.
    /// checkNeighbourTiles copies out of it right away.
    /// </summary>
    static NeighbourTile[] temp = new NeighbourTile[8];

    /// <summary>
    /// Appends the tile at tile + offset to temp and bumps tileCount only when that tile exists.
    /// The return value tells the caller whether it did.
    /// </summary>
    private bool neighbour_check(FarmData farmData, FarmTileId tile, Int2 offset, NeighbourTilePosition position, ref int tileCount)
    {
        FarmTile ft = farmData.GetTile(tile + offset);
        if (ft != null)
        {
            temp[tileCount++] = new NeighbourTile(ft, position, offset);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Per-view neighbour list, computed once and reused by every later updateFloor.
    /// </summary>
    FarmTileView.NeighbourTile[] neighbourTiles = null;

    /// <summary>
    /// Orthogonal neighbours are collected first. A diagonal is checked only if at least one of its
    /// two adjoining orthogonal tiles exists. Example: a tile with only Right and Bottom neighbours
    /// also checks TopRight, BottomRight and BottomLeft, but not TopLeft.
    /// </summary>
    private void checkNeighbourTiles()
    {
        if (neighbourTiles != null)
        {
            return;
        }

        FarmTileId start = this.tile.TileId;
        FarmData farmData = this.tile.FarmData;
        int tileCount = 0;
        bool hasTop = neighbour_check(farmData, start, Int2.Up, NeighbourTilePosition.Top, ref tileCount);
        bool hasRight = neighbour_check(farmData, start, Int2.Right, NeighbourTilePosition.Right, ref tileCount);
        bool hasBottom = neighbour_check(farmData, start, Int2.Down, NeighbourTilePosition.Bottom, ref tileCount);
        bool hasLeft = neighbour_check(farmData, start, Int2.Left, NeighbourTilePosition.Left, ref tileCount);
        if (hasTop || hasRight)
        {
            neighbour_check(farmData, start, Int2.Up + Int2.Right, NeighbourTilePosition.TopRight, ref tileCount);
        }
        if (hasBottom || hasRight)
        {
            neighbour_check(farmData, start, Int2.Down + Int2.Right, NeighbourTilePosition.BottomRight, ref tileCount);
        }
        if (hasBottom || hasLeft)
        {
            neighbour_check(farmData, start, Int2.Down + Int2.Left, NeighbourTilePosition.BottomLeft, ref tileCount);
        }
        if (hasTop || hasLeft)
        {
            neighbour_check(farmData, start, Int2.Up + Int2.Left, NeighbourTilePosition.TopLeft, ref tileCount);
        }

        // Copies exactly tileCount entries, so the loop in updateFloor visits only neighbours that
        // exist.
        neighbourTiles = new NeighbourTile[tileCount];
        Array.Copy(temp, 0, neighbourTiles, 0, tileCount);
    }

    static List<FloorTile> tempFloorTileList = new List<FloorTile>(4);
}

/// <summary>
/// Eight connection flags, one per neighbour position. updateFloor fills them and
/// FarmTileViewManager turns them into a prefab index and rotation.
/// </summary>
public struct TileGroup
{
    public bool topLeft;
    public bool top;
    public bool topRight;
    public bool left;
    public bool right;
    public bool bottomLeft;
    public bool bottom;
    public bool bottomRight;

    public TileGroup(bool _topLeft, bool _top, bool _topRight, bool _left, bool _right, bool _bottomLeft, bool _bottom, bool _bottomRight)
    {
        topLeft = _topLeft;
        top = _top;
        topRight = _topRight;
        left = _left;
        right = _right;
        bottomLeft = _bottomLeft;
        bottom = _bottom;
        bottomRight = _bottomRight;
    }

    /// <summary>
    /// Field-by-field comparison of all eight flags, taken by ref to avoid copying the struct.
    /// </summary>
    public bool Equals(ref TileGroup tg2)
    {
        return topLeft == tg2.topLeft
            && top == tg2.top
            && topRight == tg2.topRight
            && left == tg2.left
            && right == tg2.right
            && bottomLeft == tg2.bottomLeft
            && bottom == tg2.bottom
            && bottomRight == tg2.bottomRight;
    }
}
