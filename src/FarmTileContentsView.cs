using System.Collections;
using System.Collections.Generic;
using Logic.Farm;
using UnityEngine;

/// <summary>
/// Base view of a farm tile's contents (a tree, a pond square, ...): made from the item's prefab
/// by Create, it pops in with a wobble when the contents are placed during play. Also holds the
/// wobble and harvest effects that the building, furniture and fence views share.
/// </summary>
public class FarmTileContentsView : MonoBehaviour
{
    private const float WobbleTime = 0.35f;

    private FarmTileView tileView;
    private FarmTileContents contents;

    protected Vector3 baseScale = Vector3.one;
    /// <summary>The prefab scale of the animals a view spawns (fish in a pond).</summary>
    protected Vector3 baseAnimalScale = Vector3.one;
    protected IEnumerator wobbleCoroutine;
    protected List<KeyValuePair<Transform, Vector3>> transforms = new List<KeyValuePair<Transform, Vector3>>(1);

    public FarmTileView TileView => tileView;
    public FarmTileContents Contents => contents;

    protected virtual void Awake()
    {
        baseScale = transform.localScale;
    }

    protected virtual void OnEnable()
    {
        transform.localScale = baseScale;
    }

    protected virtual void OnDestroy()
    {
    }

    public virtual void Init(FarmTileView tileView, FarmTileContents contents)
    {
        this.tileView = tileView;
        this.contents = contents;

        // Contents placed while playing pop in; those of a farm being loaded just appear.
        if (BaseStageScript.HasInstance && BaseStageScript.Instance.IsPlaying && gameObject.activeInHierarchy)
        {
            DoWobbles(true);
        }
    }

    protected virtual void DoWobbles(bool value)
    {
        if (wobbleCoroutine != null)
        {
            StopCoroutine(wobbleCoroutine);
        }

        transform.localScale = baseScale;
        transforms.Clear();
        transforms.Add(new KeyValuePair<Transform, Vector3>(transform, baseScale));
        wobbleCoroutine = Wobble(transforms, value, gameObject);
        StartCoroutine(wobbleCoroutine);
    }

    /// <summary>
    /// Instantiates the item's prefab under the tile view and initialises its view; a prefab
    /// without a view gets a plain one. Null when the item has no prefab, and for a building's
    /// tiles: the farm's view makes one view for the whole building (BaseBuildingView.Create).
    /// </summary>
    public static FarmTileContentsView Create(FarmTileView tileView, FarmTileContents contents)
    {
        if (contents is Logic.Farm.Contents.BaseBuildingTileContents)
        {
            return null;
        }

        GameObject prefab = ShopManager.GetPrefab(contents.ShopItemDefinition);
        if (prefab == null)
        {
            return null;
        }

        GameObject instance = Instantiate(prefab, tileView.transform);
        instance.transform.localPosition = Vector3.zero;

        var view = instance.GetComponent<FarmTileContentsView>();
        if (view == null)
        {
            view = instance.AddComponent<FarmTileContentsView>();
        }
        view.Init(tileView, contents);
        return view;
    }

    /// <summary>
    /// True scales the object up from nothing to its current scale with a little overshoot; false
    /// shrinks it away and then deactivates the game object.
    /// </summary>
    public static IEnumerator Wobble(Transform target, bool value, GameObject gameObject)
    {
        var list = new List<KeyValuePair<Transform, Vector3>> { new KeyValuePair<Transform, Vector3>(target, target.localScale) };
        return WobbleScales(list, value, gameObject, false);
    }

    public static IEnumerator Wobble(List<KeyValuePair<Transform, Vector3>> targets, bool value, GameObject gameObject)
    {
        return WobbleScales(new List<KeyValuePair<Transform, Vector3>>(targets), value, gameObject, false);
    }

    /// <summary>
    /// Like Wobble, but only the height changes (fences).
    /// </summary>
    public static IEnumerator Wobble_Vertical(Transform target, bool value, GameObject gameObject)
    {
        var list = new List<KeyValuePair<Transform, Vector3>> { new KeyValuePair<Transform, Vector3>(target, target.localScale) };
        return WobbleScales(list, value, gameObject, true);
    }

    private static IEnumerator WobbleScales(List<KeyValuePair<Transform, Vector3>> targets, bool value, GameObject gameObject, bool verticalOnly)
    {
        for (float time = 0f; time < WobbleTime; time += Time.deltaTime)
        {
            float k = time / WobbleTime;
            float scale = value ? Mathf.Sin(k * Mathf.PI * 0.5f) * (1f + 0.25f * Mathf.Sin(k * Mathf.PI)) : 1f - k;
            SetScales(targets, scale, verticalOnly);
            yield return null;
        }

        SetScales(targets, value ? 1f : 0f, verticalOnly);
        if (!value && gameObject != null)
        {
            gameObject.SetActive(false);
        }
    }

    private static void SetScales(List<KeyValuePair<Transform, Vector3>> targets, float scale, bool verticalOnly)
    {
        foreach (var pair in targets)
        {
            if (pair.Key != null)
            {
                Vector3 s = pair.Value;
                pair.Key.localScale = verticalOnly ? new Vector3(s.x, s.y * scale, s.z) : s * scale;
            }
        }
    }

    /// <summary>
    /// Plays the item's harvest effect (or its super-harvest one) where the item stands.
    /// </summary>
    public static void InstantiateHarvestFX(ShopItemDefinition definition, Transform transform, bool isSuperHarvest = false)
    {
        var resources = ShopManager.GetResources<ShopResourceDefinition>(definition);
        if (resources == null)
        {
            return;
        }

        GameObject prefab = isSuperHarvest && resources.SuperHarvestFxPrefab != null ? resources.SuperHarvestFxPrefab : resources.HarvestFxPrefab;
        if (prefab != null)
        {
            Instantiate(prefab, transform.position, transform.rotation);
        }
    }
}
