/*
 * Loads Unity asset bundles from StreamingAssets/AssetBundles on demand and caches each one by
 * lowercased id in loadedBundles. The static constructor loads the bundle named Manifest and keeps
 * the AssetBundleManifest inside it. LoadBundle later uses that manifest to load a bundle's
 * dependencies after the bundle itself. LoadAsset and GetBundle lowercase the id and call
 * LoadBundle only on a cache miss.
 */
using System.Collections.Generic;

using UnityEngine;

public static class AssetBundleManager {
    private static AssetBundleManifest assetManifest;

    /// <summary>
    /// Failed loads are also stored here, as null entries, so a missing bundle is read from disk
    /// only once.
    /// </summary>
    private static readonly Dictionary<string, AssetBundle> loadedBundles; 

    static AssetBundleManager() {
        loadedBundles = new Dictionary<string, AssetBundle> ();

        AssetBundle manifest = AssetBundle.LoadFromFile(Application.streamingAssetsPath + "/AssetBundles/Manifest");
        if (manifest != null) {
            var list = manifest.GetAllAssetNames();
            // The manifest is taken to be the first asset in the Manifest bundle. If that bundle
            // is absent, assetManifest stays null and no dependencies are ever loaded.
            assetManifest = manifest.LoadAsset<AssetBundleManifest>(list[0]);
        }
    }

    public static T LoadAsset<T>(string bundleId, string assetName) where T : UnityEngine.Object {
        bundleId = bundleId.ToLower();
        AssetBundle bundle;
        // A cached null entry falls through to LoadBundle. LoadBundle returns that same null, so
        // the "bundle not found" error is logged.
        if (loadedBundles.TryGetValue(bundleId, out bundle) && bundle != null) {
            T ast = bundle.LoadAsset<T>(assetName);
            if (ast == null) {
                Debug.LogError("Could not load asset " + bundleId + "." + assetName + ", asset not found");
            }
            return ast;
        }

        bundle = LoadBundle(bundleId);
        if (bundle == null) {
            Debug.LogError("Could not load asset " + bundleId + "." + assetName + ", bundle not found");
            return null;
        } else {
            T ast = bundle.LoadAsset<T>(assetName);
            if (ast == null) {
                Debug.LogError("Could not load asset " + bundleId + "." + assetName + ", asset not found");
            }
            return ast;
        }
    }

    public static AssetBundle GetBundle(string bundleId) {
        bundleId = bundleId.ToLower();
        AssetBundle bundle;
        if(loadedBundles.TryGetValue(bundleId, out bundle)) {
            return bundle;
        }

        return LoadBundle(bundleId);
    }

    private static AssetBundle LoadBundle(string bundleId) {
        AssetBundle bundle;
        if(loadedBundles.TryGetValue(bundleId, out bundle)) {
            return bundle;
        }

        float startTime = Time.realtimeSinceStartup;
        bundle = AssetBundle.LoadFromFile(Application.streamingAssetsPath + "/AssetBundles/" + bundleId);

        // The entry is added before dependencies are walked. A dependency chain that leads back to
        // this id then finds it in the cache and stops recursing.
        loadedBundles.Add(bundleId, bundle);
        float endTime = Time.realtimeSinceStartup;
        if (bundle != null) {
            Debug.Log("Loaded bundle " + bundleId + ". Load time: " + (endTime - startTime));
        } else {
            Debug.LogError("Could not load bundle " + bundleId);
        }

        if(assetManifest != null) {
            string[] dependencies = assetManifest.GetAllDependencies(bundleId);
            foreach(string d in dependencies) {
                if(!loadedBundles.ContainsKey(d)) {
                    LoadBundle(d);
                }
            }
        }

        return bundle;
    }
}
