// Stand-in for UnityEngine (Unity engine): Resources and TextAsset, loading the files under the Resources root.
//
// The Resources format (one for all assets). Root: $UNITY_RESOURCES_PATH, else "Resources" beside the program.
// - <path>.txt / .bytes (or a .json without "type") loads as a TextAsset (text, bytes).
// - <path>.json with {"type": "Full.Type.Name", "fields": {...}} is an asset of that type (searched in all loaded
//   assemblies; a short name works when unique): a ScriptableObject, or a Sprite/Texture2D/Material/Mesh/AudioClip...
//   (a blank placeholder). "fields" sets the fields that Unity serializes (public or [SerializeField], private ones
//   of base classes too) by name: numbers, strings, enums by name, lists/arrays, nested [Serializable] classes,
//   Vector3 {"x":0,"y":1,"z":0}, Color {"r":1,"g":1,"b":1,"a":1}, ...
// - {"type": "GameObject", ...node} is a prefab. A node: "name" (default: the file name), "active" (default true),
//   "layer", "tag", "position", "rotation" (Euler degrees), "scale" (local values), "components": [{"type": ...,
//   "enabled": bool, "fields": {...}}] (type "UnityEngine.RectTransform" makes the transform a RectTransform; its
//   anchorMin/anchorMax/sizeDelta/pivot are fields), "children": [nodes].
// - A field (or list element) of an engine object type is a reference: null; {"$ref": "Child/Path"} the GameObject
//   at that path below the prefab's root ("" is the root), or its component of the field's type;
//   {"$ref": "Child/Path", "$component": "TypeName"} that component; {"$asset": "Resources/path"} another resource
//   (a sprite, texture, mesh, material, sound... that has no file is a blank placeholder).
// - A loaded prefab stays inactive at rest (no Awake/Start); Instantiate makes the live copies. Load caches per path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            data = Encoding.UTF8.GetBytes(text);
        }

        internal TextAsset(byte[] data)
        {
            this.data = data;
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(data).TrimStart('\uFEFF'); }
        }

        public byte[] bytes
        {
            get { return data; }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static readonly Dictionary<Type, Func<JToken, Func<JToken, Type, object>, object>> readers = new Dictionary<Type, Func<JToken, Func<JToken, Type, object>, object>>();
        static readonly FieldResolver resolver = new FieldResolver();
        static readonly string[] textExtensions = { ".txt", ".bytes", ".json", ".csv", ".xml" };
        static readonly string[] assetExtensions = { ".json", ".txt", ".bytes", ".csv", ".xml" };

        static string Root
        {
            get
            {
                var env = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
                return string.IsNullOrEmpty(env) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources") : env;
            }
        }

        // Lets a type read its own field values: reader(json, read) where read(json, type) reads a token as a value
        // of that type (references included).
        public static void RegisterFieldReader(Type type, Func<JToken, Func<JToken, Type, object>, object> reader)
        {
            // Unity's Resources class has no such method; registering the same type again replaces
            // the earlier reader.
            readers[type] = reader;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            var asset = LoadFile(path, systemTypeInstance == typeof(TextAsset));
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance))
            {
                return go.GetComponent(systemTypeInstance);
            }
            return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return Array.ConvertAll(LoadAll(path, typeof(T)), o => (T)o);
        }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var found = new List<Object>();
            // Only a folder is searched here, so a path that names a single file gives an empty
            // array, while Unity returns that file's asset.
            var dir = FindPath(path, "", false);
            if (dir != null)
            {
                var files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
                Array.Sort(files, StringComparer.Ordinal);
                foreach (var f in files)
                {
                    var rel = f.Substring(dir.Length).TrimStart('/', '\\');
                    rel = Path.Combine(Path.GetDirectoryName(rel), Path.GetFileNameWithoutExtension(rel));
                    var o = Load(path.TrimEnd('/') + "/" + rel.Replace('\\', '/'), systemTypeInstance);
                    if (o != null && !found.Contains(o))
                    {
                        found.Add(o);
                    }
                }
            }
            return found.ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is released here and the load cache is kept, and the operation comes back
            // already finished, while Unity unloads the assets that nothing references.
            return new AsyncOperation { isDone = true, progress = 1f };
        }

        internal static void ClearCache()
        {
            cache.Clear();
        }

        // The file for a Resources path, matching names without regard to case as Unity's asset paths do.
        static string FindPath(string path, string extension, bool file)
        {
            var current = Root;
            var parts = path.Replace('\\', '/').Trim('/').Split('/');
            for (int i = 0; i < parts.Length; i++)
            {
                bool last = i == parts.Length - 1;
                var name = last ? parts[i] + extension : parts[i];
                var exact = Path.Combine(current, name);
                if (last && file ? File.Exists(exact) : Directory.Exists(exact))
                {
                    current = exact;
                    continue;
                }
                if (!Directory.Exists(current))
                {
                    return null;
                }
                var entries = last && file ? Directory.GetFiles(current) : Directory.GetDirectories(current);
                current = Array.Find(entries, e => string.Equals(Path.GetFileName(e), name, StringComparison.OrdinalIgnoreCase));
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        static Object LoadFile(string path, bool asText)
        {
            var key = (asText ? "text:" : "") + Root + "|" + path;
            if (cache.TryGetValue(key, out var cached) && cached != null)
            {
                return cached;
            }
            foreach (var ext in asText ? textExtensions : assetExtensions)
            {
                var file = FindPath(path, ext, true);
                if (file == null)
                {
                    continue;
                }
                var name = Path.GetFileNameWithoutExtension(file);
                if (ext == ".json" && !asText)
                {
                    var json = JObject.Parse(File.ReadAllText(file));
                    if (json["type"] != null)
                    {
                        return ReadAsset(json, name, key);
                    }
                }
                return cache[key] = new TextAsset(File.ReadAllBytes(file)) { name = name };
            }
            return null;
        }

        static Object ReadAsset(JObject json, string name, string key)
        {
            var type = FindType((string)json["type"]);
            if (type == null || !typeof(Object).IsAssignableFrom(type))
            {
                Debug.LogError("Resources: unknown asset type '" + json["type"] + "' in " + name);
                return null;
            }
            var reading = new Reading();
            if (type == typeof(GameObject))
            {
                Engine.BeginAsset();
                try
                {
                    var fields = new List<KeyValuePair<JToken, Component>>();
                    reading.root = BuildNode(json, name, fields, reading);
                    cache[key] = reading.root;
                    foreach (var pair in fields)
                    {
                        reading.Populate(pair.Key, pair.Value);
                    }
                    return reading.root;
                }
                finally
                {
                    Engine.EndAsset();
                }
            }
            var asset = (Object)Cloner.CreateBlank(type);
            asset.name = name;
            cache[key] = asset;
            reading.Populate(json["fields"], asset);
            Cloner.FillDefaults(asset);
            if (asset is ScriptableObject)
            {
                Engine.Call(asset, "Awake");
                Engine.Call(asset, "OnEnable");
            }
            return asset;
        }

        static GameObject BuildNode(JToken node, string name, List<KeyValuePair<JToken, Component>> fields, Reading reading)
        {
            var go = new GameObject((string)node["name"] ?? name);
            go.SetActive((bool?)node["active"] ?? true);
            go.layer = (int?)node["layer"] ?? 0;
            go.tag = (string)node["tag"] ?? go.tag;
            var t = go.transform;
            t.localPosition = reading.Read<Vector3?>(node["position"]) ?? t.localPosition;
            t.localEulerAngles = reading.Read<Vector3?>(node["rotation"]) ?? t.localEulerAngles;
            t.localScale = reading.Read<Vector3?>(node["scale"]) ?? t.localScale;
            foreach (var c in node["components"] ?? new JArray())
            {
                var type = FindType((string)c["type"]);
                if (type == null || !typeof(Component).IsAssignableFrom(type))
                {
                    Debug.LogError("Resources: unknown component type '" + c["type"] + "' in " + name);
                    continue;
                }
                var component = go.AddComponent(type);
                if (component is Behaviour b)
                {
                    b.enabled = (bool?)c["enabled"] ?? true;
                }
                fields.Add(new KeyValuePair<JToken, Component>(c["fields"], component));
            }
            foreach (var child in node["children"] ?? new JArray())
            {
                BuildNode(child, "GameObject", fields, reading).transform.SetParent(t, false);
            }
            return go;
        }

        internal static Type FindType(string name)
        {
            if (name == null)
            {
                return null;
            }
            lock (types)
            {
                if (types.TryGetValue(name, out var found))
                {
                    return found;
                }
                var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                foreach (var a in assemblies)
                {
                    found = found ?? a.GetType(name);
                }
                foreach (var a in assemblies)
                {
                    if (found != null)
                    {
                        break;
                    }
                    Type[] all;
                    try
                    {
                        all = a.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        all = Array.FindAll(e.Types, x => x != null);
                    }
                    found = Array.Find(all, x => x.Name == name && typeof(Object).IsAssignableFrom(x));
                }
                return types[name] = found;
            }
        }

        // Fields as Unity serializes them; engine objects are always object contracts (Transform is IEnumerable).
        sealed class FieldResolver : DefaultContractResolver
        {
            static bool Unityish(Type t)
            {
                return typeof(Object).IsAssignableFrom(t) || t.Assembly == typeof(Object).Assembly
                    || (t.IsSerializable && t.Assembly != typeof(object).Assembly && t.Assembly != typeof(Uri).Assembly);
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                return typeof(Object).IsAssignableFrom(objectType) ? CreateObjectContract(objectType) : base.CreateContract(objectType);
            }

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                if (!Unityish(objectType) || (objectType.IsValueType && objectType.Assembly == typeof(Object).Assembly))
                {
                    return base.GetSerializableMembers(objectType);
                }
                var names = new HashSet<string>();
                var members = new List<MemberInfo>();
                foreach (var f in Cloner.SerializedFields(objectType))
                {
                    if (names.Add(f.Name))
                    {
                        members.Add(f);
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                if (member is FieldInfo)
                {
                    p.Readable = p.Writable = true;
                    p.Ignored = false;
                }
                return p;
            }
        }

        // One load: the serializer, and the prefab root that {"$ref": ...} paths start from.
        sealed class Reading
        {
            public GameObject root;
            readonly JsonSerializer serializer;

            public Reading()
            {
                serializer = JsonSerializer.Create(new JsonSerializerSettings
                {
                    ContractResolver = resolver,
                    MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
                    ObjectCreationHandling = ObjectCreationHandling.Replace,
                    Error = (sender, e) =>
                    {
                        if (e.CurrentObject == e.ErrorContext.OriginalObject)
                        {
                            Debug.LogWarning("Resources: " + e.ErrorContext.Error.Message);
                        }
                        e.ErrorContext.Handled = true;
                    }
                });
                serializer.Converters.Add(new ReaderConverter(this));
                serializer.Converters.Add(new ReferenceConverter(this));
                serializer.Converters.Add(new StringEnumConverter());
            }

            public T Read<T>(JToken token)
            {
                return token == null ? default(T) : token.ToObject<T>(serializer);
            }

            public object Read(JToken token, Type type)
            {
                return token.ToObject(type, serializer);
            }

            public void Populate(JToken fields, object target)
            {
                if (fields != null)
                {
                    using (var reader = fields.CreateReader())
                    {
                        serializer.Populate(reader, target);
                    }
                }
            }

            public object Reference(JToken token, Type type)
            {
                var o = token as JObject;
                if (o?["$asset"] != null)
                {
                    var path = (string)o["$asset"];
                    var asset = Load(path, type);
                    if (asset == null && typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Object) && type != typeof(GameObject)
                        && !typeof(Component).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type) && type != typeof(TextAsset))
                    {
                        asset = (Object)Cloner.CreateBlank(type);
                        asset.name = Path.GetFileName(path);
                    }
                    if (asset == null)
                    {
                        Debug.LogWarning("Resources: no asset '" + path + "' of type " + type.Name);
                    }
                    return asset;
                }
                if (o?["$ref"] != null && root != null)
                {
                    var path = (string)o["$ref"];
                    var t = path.Length == 0 ? root.transform : root.transform.Find(path);
                    var comp = (string)o["$component"];
                    object found = t == null ? null
                        : comp != null ? t.gameObject.components.Find(c => c.GetType().Name == comp || c.GetType().FullName == comp)
                        : type.IsInstanceOfType(t.gameObject) ? t.gameObject
                        : (object)t.gameObject.GetComponent(type);
                    if (found == null || !type.IsInstanceOfType(found))
                    {
                        Debug.LogWarning("Resources: no " + (comp ?? type.Name) + " at '" + path + "' in " + root.name);
                        return null;
                    }
                    return found;
                }
                if (token.Type != JTokenType.Null)
                {
                    Debug.LogWarning("Resources: a reference must be {\"$ref\": ...} or {\"$asset\": ...}: " + token);
                }
                return null;
            }
        }

        sealed class ReferenceConverter : JsonConverter
        {
            readonly Reading reading;

            public ReferenceConverter(Reading reading)
            {
                this.reading = reading;
            }

            public override bool CanWrite
            {
                get { return false; }
            }

            public override bool CanConvert(Type objectType)
            {
                return typeof(Object).IsAssignableFrom(objectType);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                return reading.Reference(JToken.Load(reader), objectType);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }

        sealed class ReaderConverter : JsonConverter
        {
            readonly Reading reading;

            public ReaderConverter(Reading reading)
            {
                this.reading = reading;
            }

            public override bool CanWrite
            {
                get { return false; }
            }

            static Func<JToken, Func<JToken, Type, object>, object> ReaderFor(Type type)
            {
                for (var t = type; t != null; t = t.BaseType)
                {
                    if (readers.TryGetValue(t, out var r))
                    {
                        return r;
                    }
                }
                return null;
            }

            public override bool CanConvert(Type objectType)
            {
                return readers.Count > 0 && ReaderFor(objectType) != null;
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                return ReaderFor(objectType)(JToken.Load(reader), reading.Read);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
