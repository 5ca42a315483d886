using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Lorrevia.Utils
{
    /// <summary>
    /// Finding, adding and removing objects and components in the hierarchy.
    /// </summary>
    public static class SceneUtils
    {
        public static T AddMissingComponent<T>(GameObject go) where T : Component
        {
            T component = go.GetComponent<T>();
            return component != null ? component : go.AddComponent<T>();
        }

        /// <summary>
        /// Destroys the children, at once or at the end of the frame; detached children leave
        /// their parent at once either way.
        /// </summary>
        public static void DestroyChildren(GameObject go, bool immediate = false, bool detach = false)
        {
            var children = new List<Transform>();
            foreach (Transform child in go.transform)
                children.Add(child);
            foreach (Transform child in children)
            {
                if (detach)
                    child.SetParent(null, false);
                if (immediate)
                    Object.DestroyImmediate(child.gameObject);
                else
                    Object.Destroy(child.gameObject);
            }
        }

        private static IEnumerable<Transform> Descendants(Transform root, bool includeInactive)
        {
            foreach (Transform child in root)
            {
                if (!includeInactive && !child.gameObject.activeInHierarchy)
                    continue;
                yield return child;
                foreach (Transform below in Descendants(child, includeInactive))
                    yield return below;
            }
        }

        /// <summary> The first descendant with the name, or null. </summary>
        public static GameObject GetChild(GameObject go, string name, bool includeInactive = true, bool logIfMissing = true)
        {
            foreach (Transform t in Descendants(go.transform, includeInactive))
            {
                if (t.name == name)
                    return t.gameObject;
            }
            if (logIfMissing)
                Debug.LogWarning("Child " + name + " not found in " + GetHierarchy(go));
            return null;
        }

        /// <summary> The first descendant whose name ends with the suffix, or null. </summary>
        public static GameObject GetChildWithSuffix(GameObject go, string suffix, bool includeInactive = true)
        {
            foreach (Transform t in Descendants(go.transform, includeInactive))
            {
                if (t.name.EndsWith(suffix))
                    return t.gameObject;
            }
            return null;
        }

        /// <summary> The component on the first child (direct) whose name ends with the suffix. </summary>
        public static T GetComponentInChildWithSuffix<T>(GameObject go, string suffix, bool includeInactive = true) where T : Component
        {
            foreach (Transform t in go.transform)
            {
                if ((includeInactive || t.gameObject.activeInHierarchy) && t.name.EndsWith(suffix))
                {
                    T component = t.GetComponent<T>();
                    if (component != null)
                        return component;
                }
            }
            return null;
        }

        public static T GetComponentInChildren<T>(GameObject go, bool includeInactive) where T : Component => go.GetComponentInChildren<T>(includeInactive);

        /// <summary> The component on the first descendant whose name ends with the suffix. </summary>
        public static T GetComponentInChildrenWithSuffix<T>(GameObject go, string suffix, bool includeInactive = true) where T : Component
        {
            foreach (Transform t in Descendants(go.transform, includeInactive))
            {
                if (t.name.EndsWith(suffix))
                {
                    T component = t.GetComponent<T>();
                    if (component != null)
                        return component;
                }
            }
            return null;
        }

        public static string GetHierarchy(GameObject go)
        {
            string path = go.name;
            for (Transform t = go.transform.parent; t != null; t = t.parent)
                path = t.name + "/" + path;
            return path;
        }

        public static void Reset(Transform t)
        {
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
        }

        public static void SetLayerRecursive(GameObject go, int layer)
        {
            go.layer = layer;
            foreach (Transform child in go.transform)
                SetLayerRecursive(child.gameObject, layer);
        }

        /// <summary>
        /// Calls the method of that name, with no arguments, on every active behaviour; as Unity's
        /// messages, a private one of a base class counts too.
        /// </summary>
        public static void BroadcastAll(string methodName)
        {
            foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>())
            {
                for (System.Type type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                    if (method != null)
                    {
                        method.Invoke(behaviour, null);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Mesh merging for drawing speed; nothing is drawn here, so the parts stay as they are.
        /// </summary>
        public static void CombineByMaterialAndLayer(IEnumerable<GameObject> parts, GameObject root, int maxVertices, float? lod = null, bool inactive = true)
        {
        }
    }

    /// <summary>
    /// SceneUtils as extension methods (the class itself is also imported with using static,
    /// which brings no extension methods).
    /// </summary>
    public static class SceneExtensions
    {
        public static T AddMissingComponent<T>(this GameObject go) where T : Component => SceneUtils.AddMissingComponent<T>(go);

        public static void DestroyChildren(this GameObject go, bool immediate = false, bool detach = false) => SceneUtils.DestroyChildren(go, immediate, detach);

        public static GameObject GetChild(this GameObject go, string name, bool includeInactive = true, bool logIfMissing = true) => SceneUtils.GetChild(go, name, includeInactive, logIfMissing);

        public static GameObject GetChildWithSuffix(this GameObject go, string suffix, bool includeInactive = true) => SceneUtils.GetChildWithSuffix(go, suffix, includeInactive);

        public static T GetComponentInChildWithSuffix<T>(this GameObject go, string suffix, bool includeInactive = true) where T : Component => SceneUtils.GetComponentInChildWithSuffix<T>(go, suffix, includeInactive);

        public static T GetComponentInChildrenWithSuffix<T>(this GameObject go, string suffix, bool includeInactive = true) where T : Component => SceneUtils.GetComponentInChildrenWithSuffix<T>(go, suffix, includeInactive);

        public static void Reset(this Transform t) => SceneUtils.Reset(t);

        public static void SetLayerRecursive(this GameObject go, int layer) => SceneUtils.SetLayerRecursive(go, layer);

        public static void DestroyImmediateComponent<T>(this GameObject go) where T : Component
        {
            T component = go.GetComponent<T>();
            if (component != null)
                Object.DestroyImmediate(component);
        }

        /// <summary> Mesh merging for drawing speed; nothing is drawn here. </summary>
        public static void SmartCombineByMaterial(this GameObject go, GameObject root)
        {
        }

        /// <summary> Active in the hierarchy (a GameObject) or enabled there too (a Behaviour). </summary>
        public static bool GetActive(this GameObject go) => go.activeInHierarchy;

        public static bool GetActive(this Behaviour behaviour) => behaviour.enabled && behaviour.gameObject.activeInHierarchy;
    }
}
