// Stand-in for UnityEngine.SceneManagement (Unity engine): scenes built by the builders given to Engine.RegisterScene.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    internal sealed class SceneData
    {
        public string name;
        public int buildIndex;
        public bool loaded;
    }

    public struct Scene
    {
        readonly SceneData data;

        internal Scene(SceneData data)
        {
            this.data = data;
        }

        public string name
        {
            get { return data?.name; }
        }

        public int buildIndex
        {
            get { return data != null ? data.buildIndex : -1; }
        }

        public bool isLoaded
        {
            get { return data != null && data.loaded; }
        }

        public bool IsValid()
        {
            return data != null;
        }

        public GameObject[] GetRootGameObjects()
        {
            var d = data;
            return Engine.LiveObjects().FindAll(o => o.transform.parent == null && o.sceneData == d).ToArray();
        }

        public static bool operator ==(Scene a, Scene b)
        {
            return a.data == b.data;
        }

        public static bool operator !=(Scene a, Scene b)
        {
            return a.data != b.data;
        }

        public override bool Equals(object other)
        {
            return other is Scene s && s.data == data;
        }

        public override int GetHashCode()
        {
            return data != null ? data.GetHashCode() : 0;
        }
    }

    public static class SceneManager
    {
        static readonly List<SceneData> scenes = new List<SceneData>();
        static readonly List<AsyncOperation> pending = new List<AsyncOperation>();
        static SceneData active, building;
        internal static readonly SceneData DontDestroyScene = new SceneData { name = "DontDestroyOnLoad", buildIndex = -1, loaded = true };

        static SceneManager()
        {
            Reset();
        }

        // Where new GameObjects go: the scene being built, else the active one.
        internal static SceneData TargetScene
        {
            get { return building ?? active; }
        }

        public static int sceneCount
        {
            get { return scenes.Count; }
        }

        public static Scene GetActiveScene()
        {
            return new Scene(active);
        }

        public static bool SetActiveScene(Scene scene)
        {
            var d = scenes.Find(s => s.loaded && new Scene(s) == scene);
            if (d != null)
            {
                active = d;
            }
            return d != null;
        }

        public static Scene GetSceneAt(int index)
        {
            return new Scene(scenes[index]);
        }

        // As in Unity, the load happens at the start of the next frame; until then the scene is listed, not loaded.
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            LoadSceneAsync(sceneName, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // A name missing from Engine.sceneNames is still listed and queued, with build index
            // -1, unlike Unity, which logs an error and returns null for a scene not in the build
            // settings.
            var scene = new SceneData { name = sceneName, buildIndex = Engine.sceneNames.IndexOf(sceneName) };
            scenes.Add(scene);
            return Queue(() => Load(scene, mode));
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            return Queue(() =>
            {
                var d = scenes.Find(s => new Scene(s) == scene);
                if (d != null && scenes.Count > 1)
                {
                    Unload(d);
                }
            });
        }

        static AsyncOperation Queue(System.Action run)
        {
            var op = new AsyncOperation { run = run };
            pending.Add(op);
            return op;
        }

        internal static void ProcessPending()
        {
            foreach (var op in pending.ToArray())
            {
                if (!op.allowSceneActivation)
                {
                    op.progress = 0.9f;
                    continue;
                }
                pending.Remove(op);
                op.run();
                op.progress = 1f;
                op.isDone = true;
            }
        }

        static void Load(SceneData scene, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var s in scenes.FindAll(x => x.loaded))
                {
                    Unload(s);
                }
            }
            var name = scene.name;
            scene.loaded = true;
            if (mode == LoadSceneMode.Single)
            {
                active = scene;
                Time.LevelLoaded();
            }
            Engine.sceneBuilders.TryGetValue(name, out var build);
            if (build == null)
            {
                Debug.LogWarning("Scene '" + name + "' is not registered; it loads empty.");
                return;
            }
            building = scene;
            Engine.BeginDefer();
            try
            {
                build();
            }
            catch (System.Exception e)
            {
                Engine.LogException(e);
            }
            finally
            {
                building = null;
                Engine.EndDefer();
            }
        }

        static void Unload(SceneData scene)
        {
            foreach (var go in new Scene(scene).GetRootGameObjects())
            {
                Engine.DestroyNow(go, true);
            }
            scene.loaded = false;
            scenes.Remove(scene);
            if (active == scene)
            {
                active = scenes.Find(x => x.loaded);
            }
        }

        internal static void Reset()
        {
            scenes.Clear();
            pending.Clear();
            building = null;
            active = new SceneData { name = "Untitled", buildIndex = -1, loaded = true };
            scenes.Add(active);
        }
    }
}
