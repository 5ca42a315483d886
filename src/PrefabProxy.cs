using UnityEngine;
using System.Collections;
using Lorrevia.Utils;
using System;

/// <summary>
/// At runtime, opens an instance of the Prefab, and completely replaces itself with it.
/// </summary>
[ExecuteInEditMode]
public class PrefabProxy : MonoBehaviour
{
    public GameObject Prefab = null;

    // Used to maintain the coroutine's UI responsiveness 
    private static float lastYield;
    /// <summary>
    /// Opening stops about every 0.1 s of real time so a frame can render.
    /// </summary>
    private const float YieldInterval = .1f;

    /// <summary>
    /// This flag is static and shared by every proxy. While it is false, new proxies do not open in
    /// Awake, and OpenChildren opens them in steps instead.
    /// </summary>
    private static bool OpenOnAwake = true;

    private void Awake()
    {
        if (OpenOnAwake)
            Open();
    }

    /// <summary>
    /// Use programmatically instead of StartCoroutine(YieldingInstantiate(Resource, result)). It takes care of launching
    /// yielding proxy openings inside.
    /// </summary>
    /// <param name="resource">Top level GameObject that contains proxies</param>
    /// <param name="result">Value that this coroutine will fill with the instantiated object's instance.</param>
    public static IEnumerator InstantiateCoroutine(GameObject resource, Future<GameObject> result)
    {
        // The flag is false only while an instance is created, so proxies elsewhere still open
        // themselves in Awake, even if the coroutine is stopped before it finishes.
        OpenOnAwake = false;


        GameObject instance;
        try
        {
            instance = Instantiate(resource) as GameObject;
        }
        finally
        {
            OpenOnAwake = true;
        }

        //assign result as soon as possible
        result.Value = instance;

        //set yield value before yielding the children open proxy
        lastYield = Time.realtimeSinceStartup;

        //open (yielding)
        var childrenIterator = OpenChildren(instance);
        // Each step of the nested iterator becomes one frame of this coroutine.
        while (childrenIterator.MoveNext())
        {
            yield return null;
        }
    }

    private static IEnumerator OpenChildren(GameObject instance)
    {
        // The array is a snapshot. Proxies destroyed since then compare equal to null and are
        // skipped.
        PrefabProxy[] childProxies = instance.GetComponentsInChildren<PrefabProxy>();
        if (childProxies != null)
            for (int i = 0; i < childProxies.Length; ++i)
            {
                if (childProxies[i] == null)
                    continue;
                GameObject newObject;
                OpenOnAwake = false;
                try
                {
                    newObject = childProxies[i].Open();
                }
                finally
                {
                    OpenOnAwake = true;
                }

                // Yields only when the interval has passed. lastYield is reset after resuming, so
                // time spent elsewhere in the frame does not count.
                if (Time.realtimeSinceStartup - lastYield > YieldInterval)
                {
                    lastYield = Time.realtimeSinceStartup;
                    yield return null;
                    lastYield = Time.realtimeSinceStartup;
                }


                //open children yielding
                var childrenIterator = OpenChildren(newObject);
                while (childrenIterator.MoveNext())
                {
                    yield return null;
                }
            }
    }

    /// <summary>
    /// Prefab must be set. The copy takes the proxy's local position, rotation, scale and name.
    /// </summary>
    public GameObject Open()
    {
        Transform self = transform;
        Transform intstiatedTransform = null;
        GameObject intstiatedObject = null;

        intstiatedObject = Instantiate(Prefab, self.position, self.rotation, self.parent) as GameObject;
        intstiatedTransform = intstiatedObject.transform;
        intstiatedTransform.localPosition = self.localPosition;
        intstiatedTransform.localRotation = self.localRotation;
        intstiatedTransform.localScale = self.localScale;
        intstiatedObject.name = gameObject.name;

        // Destroy is deferred to the end of the frame. Detaching now keeps the proxy from sitting
        // beside its replacement until then.
        self.parent = null; //detach self before destructing.
        Destroy(gameObject);

        return intstiatedObject; //return - same as "this" in editor
    }

    /// <summary>
    /// Exceptions are logged against the proxy and null is returned, so OpenProxies moves on to the
    /// others.
    /// </summary>
    private GameObject _Open() //saves parameters locally, so it can be used in coroutine
    {
        try {
            Transform self = transform;
            GameObject go = Instantiate(Prefab, transform.position, transform.rotation) as GameObject;
            Transform t = go.transform;
            t.parent = self.parent;
            t.localPosition = self.localPosition;
            t.localRotation = self.localRotation;
            t.localScale = self.localScale;

            go.name = gameObject.name;

            Destroy(gameObject);

            return go;
        }
        catch (Exception e) {
            Debug.LogException(e, gameObject);
            return null;
        }
    }

    /// <summary>
    /// this will not run as a coroutine, and recursively load sub proxies within
    /// </summary>
    /// <param name="gameObject"></param>
    public static void OpenProxies(GameObject gameObject)
    {
        PrefabProxy[] Proxies = gameObject.GetComponentsInChildren<PrefabProxy>();
        foreach (PrefabProxy Proxy in Proxies)
        {
            // fix for null bug: after resetting transform layer, unity seems to lose a reference to these inner prefab proxies for open, during prefab loading operations
            if (Proxy == null)
            {
                Debug.LogWarning("Prefabproxy is null");
                continue;
            }

            // Each opened object is searched again for proxies that came with its prefab.
            GameObject go = Proxy._Open();
            if (go != null)
                OpenProxies(go);
        }
    }
}
