/*
 * Combines meshes under every MilkLODAuto in a level, handling nested LODs before the ones
 * containing them. Each LOD gets a new child named Root, and its game object is passed to
 * SmartCombineByMaterial along with that Root. It runs on Start when BatchOnStart is set, or
 * through the static BatchLOD(GameObject).
 */
using System.Collections.Generic;
using Lorrevia.Utils;
using UnityEngine;

public class MilkStaticCombine : MonoBehaviour
{
    public bool BatchOnStart = false;

    void Start()
    {
        if (BatchOnStart)
        {
            BatchLOD(gameObject);
        }
    }

    public static void BatchLOD(GameObject levelGO)
    {
        var processedLods = new List<MilkLODAuto>();
        var lods = levelGO.GetComponentsInChildren<MilkLODAuto>();
        foreach (var mla in lods)
        {
            BatchLOD(mla, processedLods);
        }
    }

    public static void BatchLOD(MilkLODAuto mla, List<MilkLODAuto> processedLods)
    {
        // The shared processedLods list stops an LOD already handled as another LOD's child from
        // being combined twice.
        if (processedLods.Contains(mla)) return;
        var childLods = mla.GetComponentsInChildren<MilkLODAuto>();
        foreach (var childLod in childLods)
        {
            if (childLod == mla) continue;
            if (processedLods.Contains(childLod)) continue;
            BatchLOD(childLod, processedLods);
        }
        var rootGO = new GameObject("Root");
        rootGO.transform.parent = mla.transform;
        rootGO.transform.Reset();
        mla.gameObject.SmartCombineByMaterial(rootGO);
        processedLods.Add(mla);
    }
}
