// Stand-in for UnityEngine (Unity engine): GameObject, its components and active state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneManagement.SceneData sceneData;
        internal Transform transformComponent;
        bool active = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            sceneData = Engine.BuildingAsset ? null : SceneManagement.SceneManager.TargetScene;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            transformComponent = rect ? new RectTransform() : new Transform();
            Attach(transformComponent);
            Engine.Register(this);
            foreach (var t in components)
            {
                AddComponent(t);
            }
        }

        public Transform transform
        {
            get { return transformComponent; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any int is stored here, while Unity accepts only layers 0 to 31 and logs an error for
        /// other values.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted here, while in Unity setting a tag that is not defined in the tag
        /// list throws.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public SceneManagement.Scene scene
        {
            get { return new SceneManagement.Scene(transform.root.gameObject.sceneData); }
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get
            {
                var p = transform.parent;
                return active && !destroyed && (p != null ? p.gameObject.activeInHierarchy : sceneData != null);
            }
        }

        // Active along the parent chain, ignoring whether the tree is a live one or an asset.
        internal bool ActiveInTree
        {
            get
            {
                var p = transform.parent;
                return active && (p == null || p.gameObject.ActiveInTree);
            }
        }

        public void SetActive(bool value)
        {
            if (value == active)
            {
                return;
            }
            bool before = activeInHierarchy;
            active = value;
            Engine.ActiveChanged(this, before);
        }

        void Attach(Component c)
        {
            c.owner = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform))
            {
                return transform;
            }
            if (componentType == typeof(RectTransform))
            {
                if (!(transform is RectTransform))
                {
                    transformComponent.ReplaceWith(new RectTransform());
                }
                return transform;
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            Cloner.FillDefaults(c);
            Attach(c);
            if (c is MonoBehaviour mb)
            {
                Engine.Register(mb);
                if (activeInHierarchy)
                {
                    Engine.Awaken(mb);
                }
            }
            return c;
        }

        internal void ReplaceTransform(Transform t)
        {
            components[components.IndexOf(transformComponent)] = t;
            transformComponent = t;
            t.owner = this;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
            {
                if (c is T found && !c.destroyed)
                {
                    return found;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            Collect(list, false, true);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(list, true, includeInactive);
            return list.Count > 0 ? list[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(list, true, includeInactive);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            results.Clear();
            Collect(results, true, false);
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (t.gameObject.ActiveInTree)
                {
                    var c = t.gameObject.GetComponent<T>();
                    if (c != null)
                    {
                        return c;
                    }
                }
            }
            return default(T);
        }

        internal void Collect<T>(List<T> list, bool children, bool includeInactive)
        {
            if (!includeInactive && children && !ActiveInTree)
            {
                return;
            }
            foreach (var c in components)
            {
                if (c is T found && !c.destroyed)
                {
                    list.Add(found);
                }
            }
            if (children)
            {
                foreach (var child in transform.children)
                {
                    child.gameObject.Collect(list, true, includeInactive);
                }
            }
        }

        public static GameObject Find(string name)
        {
            string first = name.TrimStart('/');
            string rest = null;
            int slash = first.IndexOf('/');
            if (slash >= 0)
            {
                rest = first.Substring(slash + 1);
                first = first.Substring(0, slash);
            }
            foreach (var go in Engine.LiveObjects())
            {
                if (go.activeInHierarchy && go.name == first && (slash < 0 || go.transform.parent == null))
                {
                    var t = rest == null ? go.transform : go.transform.Find(rest);
                    if (t != null && t.gameObject.activeInHierarchy)
                    {
                        return t.gameObject;
                    }
                }
            }
            return null;
        }
    }
}
