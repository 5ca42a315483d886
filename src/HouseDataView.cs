/*
 * Builds the inside of one house under this object: the chunk prefab loaded from the house's chunk
 * resource path, and a Furniture child for furniture views. Initialize makes views for the
 * furniture already in the house, then subscribes to the house's add and remove events so the
 * views follow the furniture; OnDestroy unsubscribes.
 */
using System.Collections.Generic;
using Logic.Farm.House;
using Logic.Farm.House.Furniture;
using UnityEngine;

/// <summary>
/// The shown inside of one house, placed at its house slot: the chunk's view and a view for each
/// piece of furniture, added and removed as the furniture is.
/// </summary>
public class HouseDataView : MonoBehaviour
{
    private HouseData house;
    private int houseSlot;
    private GameObject furnitureRoot;
    /// <summary>
    /// Lets a removal find and destroy the view of its piece; a piece whose view could not be
    /// created has no entry.
    /// </summary>
    private readonly Dictionary<BaseFurniture, BaseFurnitureView> views = new Dictionary<BaseFurniture, BaseFurnitureView>();

    public HouseData House => house;

    public int HouseSlot => houseSlot;

    public GameObject FurnitureRoot => furnitureRoot;

    public void Initialize(HouseData house, int slot)
    {
        this.house = house;
        houseSlot = slot;
        GameObject chunk = Resources.Load<GameObject>(house.ChunkDefinition.ResourcePath);
        // A chunk that fails to load leaves the house without its shell, but furniture is still
        // built.
        if (chunk != null)
        {
            Instantiate(chunk, transform);
        }
        furnitureRoot = new GameObject("Furniture");
        furnitureRoot.transform.SetParent(transform, false);
        // Existing furniture goes through the same handler as later additions.
        foreach (BaseFurniture piece in house.Furniture)
        {
            House_OnFurnitureAdded(piece);
        }
        house.OnFurnitureAdded += House_OnFurnitureAdded;
        house.OnFurnitureRemoved += House_OnFurnitureRemoved;
    }

    private void House_OnFurnitureAdded(BaseFurniture piece)
    {
        BaseFurnitureView view = BaseFurnitureView.Create(this, piece);
        if (view != null)
        {
            views[piece] = view;
        }
    }

    private void House_OnFurnitureRemoved(BaseFurniture piece)
    {
        // Only tracked pieces have a view to destroy; removing an unknown piece does nothing.
        if (views.TryGetValue(piece, out BaseFurnitureView view))
        {
            views.Remove(piece);
            Destroy(view.gameObject);
        }
    }

    private void OnDestroy()
    {
        // house is null when Initialize never ran, so there is nothing to unsubscribe.
        if (house != null)
        {
            house.OnFurnitureAdded -= House_OnFurnitureAdded;
            house.OnFurnitureRemoved -= House_OnFurnitureRemoved;
        }
    }
}
