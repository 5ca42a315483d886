/*
 * Abstract base for vehicle parts. On enable it caches the plain Id, a FullId of category name
 * plus Id, and that FullId's hash. The hash is what VehicleSelection writes to the network.
 */
using UnityEngine;

public abstract class VehicleItemDefinition : CustomizationItemDefinition {
    private string cachedFullId;
    private string cachedId;
    private int cachedHash;

    public abstract VehicleCustomizationCategory Category { get; }

    public override string FullId { get { return cachedFullId; } }
    public string CachedId { get { return cachedId; } }
    public override int FullIdHash { get { return cachedHash; } }

    void OnEnable()
    {
        cachedId = Id;
        // The enum name is the prefix, so a Body item with Id "A" gets FullId "BodyA". Parts in
        // different categories can therefore share a plain Id.
        cachedFullId = Category.ToString() + Id;
        cachedHash = cachedFullId.GetHashCode();
    }
}
