// Stand-in for UnityEngine (Unity engine): the player loop that drives the objects (stub-only; used by the host and tests).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly List<MonoBehaviour> deferred = new List<MonoBehaviour>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        internal static readonly List<string> sceneNames = new List<string>();
        internal static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        static int deferDepth, assetDepth, phase;
        static bool quitDone;

        // Set by Application.Quit; the step that sees it calls OnApplicationQuit, and Run stops.
        public static bool QuitRequested { get; set; }

        internal static bool BuildingAsset
        {
            get { return assetDepth > 0; }
        }

        public static void RegisterScene(string name, Action build)
        {
            if (!sceneBuilders.ContainsKey(name))
            {
                sceneNames.Add(name);
            }
            sceneBuilders[name] = build;
        }

        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            int frames = (int)Math.Ceiling(seconds / deltaTime - 0.001f);
            for (int i = 0; i < frames && !QuitRequested; i++)
            {
                Step(deltaTime);
            }
        }

        public static void Step(float deltaTime = 1f / 60f)
        {
            Input.NewFrame();
            SceneManager.ProcessPending();
            Time.Advance(deltaTime);
            // Unity leaves the order of one frame's Start calls open; here a child's scripts start before
            // their parents', so that a Start using the widgets below it finds them started.
            foreach (var mb in behaviours.FindAll(b => !b.started).OrderByDescending(b => Depth(b.owner.transform)))
            {
                if (!mb.started && mb.awoken && !mb.destroyed && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
            }
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                try
                {
                    CallAll("FixedUpdate");
                    Resume(typeof(WaitForFixedUpdate));
                }
                finally
                {
                    Time.inFixedStep = false;
                }
            }
            CallAll("Update");
            Resume(null);
            CallAll("LateUpdate");
            Resume(typeof(WaitForEndOfFrame));
            // Pending destroys run after the end-of-frame coroutines, so those coroutines still
            // find the objects; Unity carries out delayed destruction before rendering, ahead of
            // WaitForEndOfFrame.
            ProcessDestroyQueue();
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            // After OnApplicationQuit the objects stay alive and get no OnDisable or OnDestroy,
            // whereas Unity sends those as it unloads the scene on quitting.
            if (QuitRequested && !quitDone)
            {
                quitDone = true;
                foreach (var mb in behaviours.ToArray())
                {
                    if (mb.awoken && mb.owner.activeInHierarchy)
                    {
                        Call(mb, "OnApplicationQuit");
                    }
                }
            }
        }

        // Destroys every object (with OnDisable/OnDestroy) and resets time, scenes, loaded resources and the quit flag.
        public static void Reset()
        {
            foreach (var go in objects.ToArray())
            {
                if (go.transform.parent == null)
                {
                    DestroyNow(go, true);
                }
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            deferred.Clear();
            deferDepth = assetDepth = 0;
            Time.Reset();
            SceneManager.Reset();
            Resources.ClearCache();
            QuitRequested = quitDone = false;
        }

        static void CallAll(string name)
        {
            foreach (var mb in behaviours.ToArray())
            {
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled)
                {
                    Call(mb, name);
                }
            }
        }

        static int Depth(Transform t)
        {
            int depth = 0;
            for (; t.parent != null; t = t.parent)
            {
                depth++;
            }
            return depth;
        }

        static MethodInfo Method(Type type, string name)
        {
            if (!methods.TryGetValue(type, out var byName))
            {
                methods[type] = byName = new Dictionary<string, MethodInfo>();
            }
            if (!byName.TryGetValue(name, out var m))
            {
                for (var k = type; m == null && k != typeof(MonoBehaviour) && k != typeof(ScriptableObject) && k != typeof(object); k = k.BaseType)
                {
                    m = k.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                }
                byName[name] = m;
            }
            return m;
        }

        // Calls a message method (private too) if the object's class has one; an exception is logged.
        internal static void Call(Object target, string name)
        {
            var m = Method(target.GetType(), name);
            if (m == null)
            {
                return;
            }
            try
            {
                // Any message method that returns an IEnumerator, Awake and Update among them, is
                // run as a coroutine here; Unity does that for Start but not for Awake or Update.
                if (m.Invoke(target, null) is IEnumerator routine && target is MonoBehaviour mb)
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException ?? e);
            }
        }

        // Logs an exception of the game's code; a failing log handler doesn't stop the loop either.
        internal static void LogException(Exception e)
        {
            try
            {
                Debug.LogException(e);
            }
            catch (Exception)
            {
                Console.Error.WriteLine(e);
            }
        }

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        internal static void Register(MonoBehaviour mb)
        {
            behaviours.Add(mb);
        }

        internal static List<GameObject> LiveObjects()
        {
            return objects.FindAll(o => !o.destroyed && o.transform.root.gameObject.sceneData != null);
        }

        internal static void BeginAsset()
        {
            assetDepth++;
        }

        internal static void EndAsset()
        {
            assetDepth--;
        }

        // While deferred (a scene build, an Instantiate), Awake and OnEnable wait until the whole tree is made.
        internal static void BeginDefer()
        {
            deferDepth++;
        }

        internal static void EndDefer()
        {
            if (--deferDepth > 0)
            {
                return;
            }
            while (deferred.Count > 0)
            {
                var list = deferred.ToArray();
                deferred.Clear();
                foreach (var mb in list)
                {
                    Awaken(mb);
                }
            }
        }

        internal static void Awaken(MonoBehaviour mb)
        {
            if (deferDepth > 0)
            {
                deferred.Add(mb);
                return;
            }
            if (mb.destroyed || !mb.owner.activeInHierarchy)
            {
                return;
            }
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            if (mb.enabled && !mb.onEnabled && !mb.destroyed && mb.owner.activeInHierarchy)
            {
                mb.onEnabled = true;
                Call(mb, "OnEnable");
            }
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (mb.onEnabled)
            {
                mb.onEnabled = false;
                Call(mb, "OnDisable");
            }
        }

        static List<GameObject> Tree(GameObject go)
        {
            var list = new List<GameObject> { go };
            for (int i = 0; i < list.Count; i++)
            {
                foreach (var t in list[i].transform.children)
                {
                    list.Add(t.gameObject);
                }
            }
            return list;
        }

        static List<MonoBehaviour> Scripts(GameObject go)
        {
            return go.components.FindAll(c => c is MonoBehaviour).ConvertAll(c => (MonoBehaviour)c);
        }

        // Called after a change of activeSelf or parent: runs Awake/OnEnable or OnDisable down the tree.
        internal static void ActiveChanged(GameObject go, bool before)
        {
            bool after = go.activeInHierarchy;
            if (before == after)
            {
                return;
            }
            foreach (var g in Tree(go))
            {
                if (after && !g.activeInHierarchy)
                {
                    continue;
                }
                foreach (var mb in Scripts(g))
                {
                    if (after)
                    {
                        Awaken(mb);
                    }
                    else
                    {
                        Disable(mb);
                        StopCoroutines(mb, null);
                    }
                }
            }
        }

        internal static void ChildrenChanged(Transform t)
        {
            if (t != null && t.gameObject.activeInHierarchy)
            {
                foreach (var mb in Scripts(t.gameObject))
                {
                    if (mb.awoken)
                    {
                        Call(mb, "OnTransformChildrenChanged");
                    }
                }
            }
        }

        internal static void QueueDestroy(Object obj, float time)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, time));
        }

        static void ProcessDestroyQueue()
        {
            for (bool found = true; found;)
            {
                found = false;
                foreach (var entry in destroyQueue.ToArray())
                {
                    if (entry.Value <= Time.time)
                    {
                        destroyQueue.Remove(entry);
                        DestroyNow(entry.Key, false);
                        found = true;
                    }
                }
            }
        }

        internal static void DestroyNow(Object obj, bool immediate)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                var tree = Tree(go);
                foreach (var g in tree)
                {
                    foreach (var mb in Scripts(g))
                    {
                        Disable(mb);
                        StopCoroutines(mb, null);
                    }
                }
                foreach (var g in tree)
                {
                    foreach (var mb in Scripts(g))
                    {
                        if (mb.awoken)
                        {
                            Call(mb, "OnDestroy");
                        }
                    }
                }
                foreach (var g in tree)
                {
                    g.destroyed = true;
                    g.components.ForEach(c => c.destroyed = true);
                }
                var parent = go.transform.parent;
                if (parent != null)
                {
                    parent.children.Remove(go.transform);
                    ChildrenChanged(parent);
                }
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the Transform component is not allowed.");
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    Disable(mb);
                    StopCoroutines(mb, null);
                    if (mb.awoken)
                    {
                        Call(mb, "OnDestroy");
                    }
                }
                c.destroyed = true;
                c.owner.components.Remove(c);
            }
            else
            {
                if (obj is ScriptableObject)
                {
                    Call(obj, "OnDisable");
                    Call(obj, "OnDestroy");
                }
                obj.destroyed = true;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in coroutines)
            {
                if (co.owner == owner && (routine == null || co.routine == routine))
                {
                    co.done = true;
                }
            }
        }

        // Runs a coroutine until it yields something to wait for, or ends.
        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    LogException(e);
                    co.done = true;
                    break;
                }
                if (co.done)
                {
                    break;
                }
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        // As in Unity, a coroutine waiting for this one goes on at once.
                        co.done = true;
                        coroutines.FindAll(c => c.wait == co && !c.done).ForEach(Advance);
                    }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.wait = y;
                co.frame = Time.frameCount;
                co.phase = phase;
                co.resumeAt = y is WaitForSeconds w ? Time.time + w.seconds : 0f;
                break;
            }
        }

        // Resumes the coroutines waiting for this point of the frame (null: after Update).
        static void Resume(Type point)
        {
            phase++;
            foreach (var co in coroutines.ToArray())
            {
                if (co.done || co.owner.destroyed || !co.owner.owner.activeInHierarchy)
                {
                    co.done = true;
                    continue;
                }
                var y = co.wait;
                bool ready;
                if (y is WaitForEndOfFrame || y is WaitForFixedUpdate)
                {
                    ready = y.GetType() == point && co.phase < phase;
                }
                else
                {
                    ready = point == null && co.frame < Time.frameCount
                        && (!(y is WaitForSeconds) || Time.time >= co.resumeAt)
                        && (!(y is Coroutine inner) || inner.done)
                        && (!(y is AsyncOperation op) || op.isDone);
                }
                if (ready)
                {
                    Advance(co);
                }
            }
            coroutines.RemoveAll(c => c.done);
        }
    }
}
