/*
 * On each lifecycle event whose flag is set, instantiates one prefab chosen by PickOne at this
 * object's position, with the prefab's own rotation and no parent. Destroy events during
 * application quit spawn nothing.
 */
using Lorrevia.Utils;
using UnityEngine;
public class SpawnOnEvent : MonoBehaviour
{
    public GameObject[] Prefabs;

    public bool AwakeEvent;
    public bool StartEvent;
    public bool EnableEvent;
    public bool DisableEvent;
    public bool DestroyEvent;
    private bool quitting = false;
    private void Awake()
    {
        if (AwakeEvent)
        {
            spawnPrefab();
        }   
    }

    private void OnEnable()
    {
        if (EnableEvent)
        {
            spawnPrefab();
        }   
    }
    
    private void OnDisable()
    {
        if (DisableEvent)
        {
            spawnPrefab();
        }
    }
    
    private void OnDestroy()
    {
        if (DestroyEvent && !quitting)
        {
            spawnPrefab();
        }
    }

    private void Start()
    {
        if (StartEvent)
        {
            spawnPrefab();
        }
    }

    void OnApplicationQuit()
    {
        // Unity sends OnApplicationQuit before destroying objects at shutdown, so this flag
        // suppresses spawns during teardown.
        quitting = true;
    }

    private void spawnPrefab()
    {
        // An empty list, or a null pick, quietly spawns nothing.
        if (Prefabs == null || Prefabs.Length <= 0)
        {
            return;
        }
        GameObject go = Prefabs.PickOne();

        if (go == null)
        {
            return;
        }

        GameObject spawnObj = GameObject.Instantiate(go);
        spawnObj.transform.position = transform.position;
    }
}
