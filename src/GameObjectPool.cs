/*
 * Reuses instances of prefabs by keeping a stack of inactive copies per prefab name. Awake builds
 * a preloaded pool for each listed prefab, while Grab given a prefab adds a small on-demand pool
 * the first time its name appears. Grab pops an idle copy, refilling an empty pool, and Release
 * deactivates an object and pushes it back under this transform. Cleanup later drops only the
 * on-demand pools.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Lorrevia/GameObjectPool")]
public class GameObjectPool : MonoBehaviour
{
    [Serializable]
    public class PoolInitInfo
    {
        public GameObject Prefab;
        [Range(1, 100)]
        public int StartSize = 5;
    }

    private Dictionary<string, Pool> poolHash; //stores pool directory
    private static GameObjectPool instance;

    public static GameObjectPool Instance { get { return instance; } }

    public PoolInitInfo[] Prefabs;

    [ContextMenu("Show Debug Info")]
    public void DebugInfo()
    {
        foreach (KeyValuePair<string, Pool> a in poolHash)
        {
            Debug.Log("Pool "+a.Key+"("+a.Value.Count+")");
        }
    }

	// Use this for initialization
    private void Awake()
    {
        // Only the first pool to wake becomes Instance; later ones still build their own pools but
        // are not reachable through it.
        if (instance == null)
        {
            instance = this;
        }

        poolHash = new Dictionary<string, Pool>();
        foreach (PoolInitInfo init in Prefabs)
        {
            // A second entry with the same prefab name is skipped, so its StartSize is ignored.
            if (!poolHash.ContainsKey(init.Prefab.name))
            {
                poolHash.Add(init.Prefab.name, new Pool(init.StartSize, init.Prefab, transform, true));
            }
        }
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    #region Combo Funcs
    public GameObject Grab(GameObject prefab, Vector3 pos, Quaternion rotation)
    {
        // The object is grabbed inactive and placed first, so it becomes active already at its
        // target position and rotation.
        GameObject tempOBJ = Grab(prefab, false);
        tempOBJ.transform.position = pos;
        tempOBJ.transform.rotation = rotation;
        tempOBJ.SetActive(true);
        return tempOBJ;
    }

    public GameObject Grab(GameObject prefab, Vector3 pos)
    {
        GameObject tempOBJ = Grab(prefab, false);
        tempOBJ.transform.position = pos;
        tempOBJ.transform.rotation = Quaternion.identity;
        tempOBJ.SetActive(true);
        return tempOBJ;
    }

    public GameObject Grab(GameObject prefab)
    {
        return Grab(prefab, true);
    }

    public GameObject Grab(GameObject prefab, bool activate)
    {
        // An unlisted prefab gets an on-demand pool of 2 copies, marked not preloaded so Cleanup
        // can remove it.
        if (!poolHash.ContainsKey(prefab.name))
            poolHash.Add(prefab.name, new Pool(2, prefab, transform, false));

        return Grab(prefab.name, activate);
    }

    /// <summary>
    /// Get a spawned GameObject from the pool by its prefab name
    /// </summary>
    /// <param name="prefabName">Name of the object's prefab</param>
    public GameObject Grab(string prefabName)
    {
        return Grab(prefabName, true);
    }

    public GameObject Grab(string prefabName, bool activate)
    {
        GameObject tempOBJ = null;

        // Returns null for a name with no pool; this overload never creates one.
        if (poolHash.ContainsKey(prefabName))
        {
            tempOBJ = poolHash[prefabName].Grab();
        }

        if (tempOBJ != null)
            tempOBJ.SetActive(activate);

        return tempOBJ;
    }
    #endregion

    public bool Release(GameObject poolOBJ)
    {
        // Matching is by object name; fill renames copies to the prefab name so they match. On
        // false the object is left as is for the caller to handle, as PooledObject does by
        // destroying it.
        if (poolHash.ContainsKey(poolOBJ.name))
        {
            poolOBJ.SetActive(false);
            poolOBJ.transform.parent = transform;
            poolHash[poolOBJ.name].Release(poolOBJ);
            return true;
        }
        else
        {
            return false;
        }
    }

    private class Pool
    {
        private Stack<GameObject> data;
        private GameObject prefab;
        private Transform parent;
        private int startSize;
        private bool preloaded;

        public Pool(int startSize, GameObject prefab, Transform parent, bool preloaded)
        {
            // The field keeps the raw size for later refills, while the clamped local sets the
            // initial capacity and fill count.
            this.startSize = startSize;
            if (startSize < 0)
                startSize = 0;
            this.data = new Stack<GameObject>(startSize);
            this.prefab = prefab;
            this.parent = parent;
            this.preloaded = preloaded;

            fill(startSize);
        }

        public int Count { get { return data.Count; } }
        public bool Preloaded { get { return preloaded; } }

        #region core functions

        private void fill(int count)
        {
            if (prefab == null)
            {
                return;
            }

            for (int i = 0; i < count; ++i)
            {
                GameObject tempOBJ = GameObject.Instantiate(prefab) as GameObject;
                if (tempOBJ != null)
                {
                    tempOBJ.name = prefab.name;
                    tempOBJ.SetActive(false);
                    tempOBJ.transform.parent = parent;
                    data.Push(tempOBJ);
                }
            }
        }

        /// <summary>
        /// Grab a GameObject from the pool
        /// </summary>
        public GameObject Grab()
        {
            if (data.Count <= 0)
            {
                // Refill example: startSize 20 adds 5, startSize 5 adds 1, and the on-demand size
                // 2 gives 0, which Math.Max raises to 1.
                fill(Math.Max(1, startSize / 4)); //fill pool up by startSize/4, or at least 1.
            }

            GameObject tempOBJ = data.Peek();
            // A copy destroyed while idle compares equal to null under Unity's overloaded ==, so
            // it is dropped and the next one is tried.
            if (tempOBJ == null)
            {
                data.Pop();
                return Grab();
            }

            tempOBJ.transform.parent = null;
            tempOBJ = data.Pop();

            return tempOBJ;
        }

        /// <summary>
        /// Release a GameObject to the pool
        /// </summary>
        public void Release(GameObject poolOBJ)
        {
            poolOBJ.SetActive(false);
            poolOBJ.transform.parent = parent;
            data.Push(poolOBJ);
        }

        //clears the pool, destroys all gameobjects
        public void Clear()
        {
            // Destroys only idle copies; objects currently grabbed from this pool stay alive.
            foreach (GameObject go in data)
            {
                GameObject.Destroy(go);
            }
            data.Clear();
        }

        #endregion

    }

    /// <summary>
    /// Release every gameObject in every pool - except
    /// the preloaded ones. Clean up completely
    /// </summary>
    public void Cleanup()
    {
        // Keys are gathered first because removing entries while enumerating the dictionary would
        // throw. Afterwards, Release of a leftover copy returns false unless Grab has created a
        // new pool for that name.
        List<string> removeThese = new List<string>();

        var e = poolHash.GetEnumerator();
        while (e.MoveNext())
        {
            if (!e.Current.Value.Preloaded)
                removeThese.Add(e.Current.Key);
        }

        foreach (string key in removeThese)
        {
            poolHash[key].Clear();
            poolHash.Remove(key);
        }
    }
}
