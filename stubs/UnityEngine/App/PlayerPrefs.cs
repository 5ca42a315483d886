// Stand-in for UnityEngine (Unity engine): PlayerPrefs, kept in PlayerPrefs.json under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private class Store
        {
            public Dictionary<string, int> Ints = new Dictionary<string, int>();
            public Dictionary<string, float> Floats = new Dictionary<string, float>();
            public Dictionary<string, string> Strings = new Dictionary<string, string>();
        }

        private static readonly object sync = new object();
        private static Store store;
        private static string storePath;

        private static Store Current
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (store == null || path != storePath)
                {
                    storePath = path;
                    store = File.Exists(path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) ?? new Store() : new Store();
                }
                return store;
            }
        }

        private static void Change(System.Action<Store> change)
        {
            lock (sync)
            {
                change(Current);
                // Every Set, DeleteKey and DeleteAll rewrites the whole file at once, whereas
                // Unity keeps changes in memory and writes them to disk only on Save or when the
                // application quits.
                File.WriteAllText(storePath, JsonConvert.SerializeObject(store, Formatting.Indented));
            }
        }

        private static T Get<T>(System.Func<Store, Dictionary<string, T>> map, string key, T defaultValue)
        {
            lock (sync)
            {
                T value;
                return map(Current).TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        private static void Set<T>(System.Func<Store, Dictionary<string, T>> map, string key, T value)
        {
            Change(s =>
            {
                s.Ints.Remove(key);
                s.Floats.Remove(key);
                s.Strings.Remove(key);
                map(s)[key] = value;
            });
        }

        public static void SetInt(string key, int value) { Set(s => s.Ints, key, value); }
        public static void SetFloat(string key, float value) { Set(s => s.Floats, key, value); }
        public static void SetString(string key, string value) { Set(s => s.Strings, key, value); }
        public static int GetInt(string key, int defaultValue = 0) { return Get(s => s.Ints, key, defaultValue); }
        public static float GetFloat(string key, float defaultValue = 0f) { return Get(s => s.Floats, key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return Get(s => s.Strings, key, defaultValue); }

        public static bool HasKey(string key)
        {
            lock (sync)
            {
                Store s = Current;
                return s.Ints.ContainsKey(key) || s.Floats.ContainsKey(key) || s.Strings.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            Change(s =>
            {
                s.Ints.Remove(key);
                s.Floats.Remove(key);
                s.Strings.Remove(key);
            });
        }

        public static void DeleteAll()
        {
            Change(s =>
            {
                s.Ints.Clear();
                s.Floats.Clear();
                s.Strings.Clear();
            });
        }

        public static void Save()
        {
            // Save only rewrites the file here, which every change has already done.
            Change(s => { });
        }
    }
}
