using UnityEngine;

/// <summary>
/// PrefabProxy - prefab container that is visible in editor, unlike a PrefabProxy that will be spawned on
/// Awake on runtime without full hierarchy.
/// 
/// This is kind of overkill for what it does, just for a tree prefab preview on a terrain.
/// </summary>
[ExecuteInEditMode]
public class PrefabProxyPreview : MonoBehaviour
{
    /// <summary>
    /// Container for editor-based gameobject hierarchy 
    /// </summary>
    private GameObject proxyObject;

    /// <summary>
    /// Unity does not serialize this private field, so the reference is not saved with the scene.
    /// </summary>
    public GameObject ProxyObject {
        get { return proxyObject; }
        set { proxyObject = value; }
    }
}
