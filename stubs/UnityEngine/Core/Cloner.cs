// Stand-in for UnityEngine (Unity engine): Instantiate's copy of an object tree and its serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace UnityEngine
{
    internal static class Cloner
    {
        sealed class RefEq : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b)
            {
                return ReferenceEquals(a, b);
            }

            public int GetHashCode(object o)
            {
                return RuntimeHelpers.GetHashCode(o);
            }
        }

        static readonly object Skip = new object();
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly stubs = typeof(Object).Assembly;

        // The fields Unity would serialize: public or [SerializeField], not [NonSerialized] nor readonly; every
        // field for the stand-ins' own types (engine and library components keep their state in them).
        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out var cached))
                {
                    return cached;
                }
                var list = new List<FieldInfo>();
                for (var k = type; k != null && k != typeof(object) && k != typeof(Object) && k != typeof(Component)
                    && k != typeof(Behaviour) && k != typeof(MonoBehaviour) && k != typeof(Transform) && k != typeof(ScriptableObject); k = k.BaseType)
                {
                    foreach (var f in k.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType))
                        {
                            continue;
                        }
                        if (k.Assembly == stubs || f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                        {
                            list.Add(f);
                        }
                    }
                }
                return fieldCache[type] = list.ToArray();
            }
        }

        // As Unity's serializer leaves them: a serialized field of a game class that holds a string, an array, a
        // List or a [Serializable] class is never null (down to Unity's depth of 7).
        internal static void FillDefaults(object o, int depth = 0)
        {
            foreach (var f in SerializedFields(o.GetType()))
            {
                var t = f.FieldType;
                if (depth > 7 || f.DeclaringType.Assembly == stubs || f.GetValue(o) != null)
                {
                    continue;
                }
                object v = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0)
                    : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? Activator.CreateInstance(t)
                    : t.IsClass && !t.IsAbstract && !t.IsGenericType && t.Assembly != typeof(object).Assembly && !typeof(Object).IsAssignableFrom(t)
                        && t.IsDefined(typeof(SerializableAttribute), false) ? CreateBlank(t) : null;
                if (v != null)
                {
                    f.SetValue(o, v);
                    if (!(v is string) && !(v is IList))
                    {
                        FillDefaults(v, depth + 1);
                    }
                }
            }
        }

        internal static object CreateBlank(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return FormatterServices.GetUninitializedObject(type);
            }
        }

        public static Object Instantiate(Object original, Transform parent, bool world, Vector3 position, Quaternion rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var map = new Dictionary<object, object>(new RefEq());
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (Object)CreateBlank(original.GetType());
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject)
                {
                    Engine.Call(copy, "Awake");
                    Engine.Call(copy, "OnEnable");
                }
                return copy;
            }
            Engine.BeginDefer();
            try
            {
                var root = CopyTree(source, map);
                root.name = source.name + "(Clone)";
                foreach (var pair in new List<KeyValuePair<object, object>>(map))
                {
                    if (pair.Key is Component c && !(c is Transform))
                    {
                        CopyFields(c, pair.Value, map);
                    }
                }
                if (parent != null)
                {
                    root.transform.SetParent(parent, false);
                }
                if (world)
                {
                    root.transform.position = position;
                    root.transform.rotation = rotation;
                }
                return (Object)map[original];
            }
            finally
            {
                Engine.EndDefer();
            }
        }

        static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name);
            go.SetActive(source.activeSelf);
            go.layer = source.layer;
            go.tag = source.tag;
            map[source] = go;
            var st = source.transform;
            if (st is RectTransform)
            {
                go.AddComponent<RectTransform>();
                CopyFields(st, go.transform, map);
            }
            go.transform.localPosition = st.localPosition;
            go.transform.localRotation = st.localRotation;
            go.transform.localScale = st.localScale;
            map[st] = go.transform;
            foreach (var c in source.components.ToArray())
            {
                if (!(c is Transform) && !c.destroyed)
                {
                    var copy = go.AddComponent(c.GetType());
                    if (c is Behaviour b)
                    {
                        ((Behaviour)copy).enabled = b.enabled;
                    }
                    map[c] = copy;
                }
            }
            foreach (var child in st.children.ToArray())
            {
                CopyTree(child.gameObject, map).transform.SetParent(go.transform, false);
            }
            return go;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (var f in SerializedFields(from.GetType()))
            {
                var v = Clone(f.GetValue(from), map);
                if (v != Skip)
                {
                    f.SetValue(to, v);
                }
            }
        }

        static object Clone(object v, Dictionary<object, object> map)
        {
            if (v == null || v is Delegate)
            {
                return v == null ? null : Skip;
            }
            var t = v.GetType();
            // A struct is kept as the same boxed value, so a List or class inside a [Serializable]
            // struct stays shared with the original, whereas Unity's serializer copies the
            // struct's serialized fields deeply.
            if (v is Object || t.IsValueType || v is string || map.ContainsKey(v))
            {
                return map.TryGetValue(v, out var mapped) ? mapped : v;
            }
            if (v is Array a)
            {
                var copy = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = copy;
                for (int i = 0; i < a.Length; i++)
                {
                    var e = Clone(a.GetValue(i), map);
                    copy.SetValue(e == Skip ? null : e, i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                map[v] = list;
                foreach (var item in (IList)v)
                {
                    var e = Clone(item, map);
                    if (e != Skip)
                    {
                        list.Add(e);
                    }
                }
                return list;
            }
            // The test goes by the value's runtime type, so a field declared as object or as an
            // interface that holds a [Serializable] instance is copied here, which Unity's
            // serializer does not do without [SerializeReference].
            if (t.Assembly == stubs || (t.IsSerializable && t.Assembly != typeof(object).Assembly && t.Assembly != typeof(Uri).Assembly))
            {
                var copy = CreateBlank(t);
                // Through the map, an object that two fields refer to becomes one shared copy, and
                // a cycle ends here; Unity's serializer, without [SerializeReference], copies each
                // such reference as its own value.
                map[v] = copy;
                CopyFields(v, copy, map);
                return copy;
            }
            return Skip;
        }
    }
}
