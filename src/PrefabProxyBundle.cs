using UnityEngine;

/// <summary>
/// At runtime, opens an instance of the Prefab (inside an asset bundle), and completely replaces itself with it.
/// </summary>
[ExecuteInEditMode]
public class PrefabProxyBundle : MonoBehaviour
{
    [AssetBundleId]
    public string AssetBundleId;

    public string AssetId;

    /// <summary>
    /// Nothing here changes this flag, so every instance opens in Awake.
    /// </summary>
    private static bool OpenOnAwake = true;

    private void Awake()
    {
        if (OpenOnAwake)
            Open();
    }

    public GameObject Open()
    {
        Transform self = transform;
        Transform intstiatedTransform = null;
        GameObject intstiatedObject = null;

        // The asset is looked up by bundle id and asset id. A missing asset logs an error naming
        // both.
        var obj = AssetBundleManager.LoadAsset<GameObject>(AssetBundleId, AssetId);
        if (obj == null)
        {
            Debug.LogError("PrefabProxyBundle - Asset not found: " + AssetBundleId + "." + AssetId);
        }

        // The copy takes the proxy's local position, rotation, scale and name.
        intstiatedObject = Instantiate(obj, self.position, self.rotation, self.parent) as GameObject;
        intstiatedTransform = intstiatedObject.transform;
        intstiatedTransform.localPosition = self.localPosition;
        intstiatedTransform.localRotation = self.localRotation;
        intstiatedTransform.localScale = self.localScale;
        intstiatedObject.name = gameObject.name;

        // Destroy is deferred, so the proxy is detached at once and does not stay beside its
        // replacement until the frame ends.
        self.parent = null; //detach self before destructing.
        Destroy(gameObject);

        return intstiatedObject; //return - same as "this" in editor
    }
}
