// Stand-in for the Unity engine's player loop: the host API (scenes, prefabs, resources, frames, input) that example
// programs and tests drive, plus object lifetime, messages, coroutines and Instantiate cloning for the other stand-ins.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    // Engine components (Animator, ParticleSystem ...) advanced once per frame after coroutines.
    internal interface IEngineTick
    {
        void EngineTick(float deltaTime);
    }

    public static class EngineHost
    {
        sealed class Scene
        {
            public string Name;
            public Action Build;
        }

        struct PendingDestroy
        {
            public Object Target;
            public double Time;
        }

        const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<Component> allComponents = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        static readonly List<PendingDestroy> pendingDestroys = new List<PendingDestroy>();
        static readonly Dictionary<int, Scene> scenes = new Dictionary<int, Scene>();
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        static readonly HashSet<Type> engineBases = new HashSet<Type>
        {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform)
        };

        internal static bool loading;
        internal static int loadedLevel;
        internal static string loadedLevelName = string.Empty;
        internal static int pendingLevel = -1;
        static int frameCount;

        public static float DeltaTime { get; set; } = 1f / 30f;
        public static int FrameCount
        {
            get { return frameCount; }
        }

        public static List<string> OpenedUrls { get; } = new List<string>();
        public static Action<string> Log { get; set; } = Console.WriteLine;

        // Exceptions thrown by game code inside messages and coroutines (logged and swallowed, as Unity does).
        public static List<Exception> Exceptions { get; } = new List<Exception>();

        public static void Reset(string prefsPath = null, int seed = 1)
        {
            // Like quitting the player: every live object gets OnDestroy, so listeners of the old world let go.
            foreach (Transform root in roots.ToArray())
            {
                DestroyGameObject(root.gameObjectRef);
            }
            foreach (Coroutine co in coroutines)
            {
                co.done = true;
            }
            roots.Clear();
            allComponents.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            scenes.Clear();
            resources.Clear();
            OpenedUrls.Clear();
            Exceptions.Clear();
            loading = false;
            loadedLevel = 0;
            loadedLevelName = string.Empty;
            pendingLevel = -1;
            frameCount = 0;
            DeltaTime = 1f / 30f;
            Time.now = 0;
            Time.levelLoadTime = 0;
            Time.timeScale = 1f;
            Input.Clear();
            Random.seed = seed;
            PlayerPrefs.Reset(prefsPath);
        }

        public static void RegisterScene(int buildIndex, string name, Action build)
        {
            scenes[buildIndex] = new Scene { Name = name, Build = build };
        }

        public static void RegisterResource(string path, Object asset)
        {
            resources[path] = asset;
        }

        public static GameObject CreatePrefab(string name)
        {
            GameObject go = new GameObject(name);
            go.isPrefabRoot = true;
            return go;
        }

        /// <summary>
        /// Loads at once, inside the caller: old scene objects get OnDisable and OnDestroy, and new
        /// ones get Awake and OnEnable, before this returns. Unity's SceneManager.LoadScene instead
        /// finishes the load on the next frame.
        /// </summary>
        public static void LoadScene(int buildIndex)
        {
            pendingLevel = -1;
            Scene scene;
            if (!scenes.TryGetValue(buildIndex, out scene))
            {
                Debug.LogError("Scene with build index " + buildIndex + " is not registered");
                return;
            }
            foreach (Transform root in roots.ToArray())
            {
                GameObject go = root.gameObjectRef;
                if (!go.isPrefabRoot && !go.dontDestroy)
                {
                    DestroyGameObject(go);
                }
            }
            loadedLevel = buildIndex;
            loadedLevelName = scene.Name;
            Time.levelLoadTime = Time.now;
            loading = true;
            try
            {
                if (scene.Build != null)
                {
                    scene.Build();
                }
            }
            finally
            {
                loading = false;
            }
            foreach (Transform root in roots.ToArray())
            {
                ActivateTree(root.gameObjectRef);
            }
        }

        public static void Step()
        {
            frameCount++;
            Time.now += DeltaTime * Time.timeScale;
            Input.BeginFrame();

            RunStarts();
            // Only Update and LateUpdate are sent each frame. No FixedUpdate message or physics
            // step runs, unlike Unity's player loop.
            SendToAll("Update");
            SendToAll("LateUpdate");
            // Coroutines waiting on yield null or WaitForSeconds resume here, after LateUpdate.
            // Unity resumes them between Update and LateUpdate.
            ResumeCoroutines();
            foreach (Component c in allComponents.ToArray())
            {
                IEngineTick tick = c as IEngineTick;
                if (tick == null || c.destroyed || !IsLive(c.gameObjectRef) || !c.gameObjectRef.activeInHierarchy)
                {
                    continue;
                }
                Behaviour b = c as Behaviour;
                if (b != null && !b.enabledFlag)
                {
                    continue;
                }
                try
                {
                    tick.EngineTick(Time.deltaTime);
                }
                catch (Exception e)
                {
                    Report(e);
                }
            }
            // WaitForEndOfFrame coroutines resume before this frame's due Destroy calls are
            // carried out, so objects destroyed this frame still look live to them. Unity carries
            // out destruction before rendering, which is before such coroutines resume.
            ResumeEndOfFrame();
            ProcessDestroys();
            Input.EndFrame();
            if (pendingLevel >= 0)
            {
                LoadScene(pendingLevel);
            }
            allComponents.RemoveAll(c => c.destroyed);
            coroutines.RemoveAll(co => co.done);
        }

        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                {
                    return true;
                }
                Step();
            }
            return condition();
        }

        public static void RunFrames(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Step();
            }
        }

        public static void SetTouches(params Touch[] touches)
        {
            Input.pending = touches == null ? new Touch[0] : (Touch[])touches.Clone();
        }

        public static void SetMouse(Vector3 position, bool held)
        {
            Input.mouse = position;
            Input.mouseHeld = held;
        }

        // ---- helpers for the other stand-ins ----

        // Enabled components of type T on active, live scene objects.
        internal static IEnumerable<T> ActiveComponents<T>()
        {
            foreach (Component c in allComponents.ToArray())
            {
                if (!(c is T) || c.destroyed || !IsLive(c.gameObjectRef) || !c.gameObjectRef.activeInHierarchy)
                {
                    continue;
                }
                Behaviour b = c as Behaviour;
                if (b == null || b.enabledFlag)
                {
                    yield return (T)(object)c;
                }
            }
        }

        // Scene objects (not prefabs) in hierarchy order.
        internal static IEnumerable<GameObject> SceneObjects(bool includeInactive)
        {
            List<GameObject> result = new List<GameObject>();
            foreach (Transform root in roots)
            {
                if (!root.gameObjectRef.isPrefabRoot && !root.destroyed)
                {
                    CollectActive(root, result, includeInactive);
                }
            }
            return result;
        }

        static void CollectActive(Transform t, List<GameObject> result, bool includeInactive)
        {
            if (!includeInactive && !t.gameObjectRef.activeSelfFlag)
            {
                return;
            }
            result.Add(t.gameObjectRef);
            foreach (Transform child in t.children)
            {
                CollectActive(child, result, includeInactive);
            }
        }

        internal static bool IsPrefabPart(GameObject go)
        {
            return go.transformRef.root.gameObjectRef.isPrefabRoot;
        }

        internal static bool IsLive(GameObject go)
        {
            return go != null && !go.destroyed && !IsPrefabPart(go);
        }

        static bool MessagesAllowed(GameObject go)
        {
            return !loading && IsLive(go);
        }

        internal static List<Transform> SiblingList(Transform t)
        {
            return t.parentRef != null ? t.parentRef.children : roots;
        }

        internal static void AttachTransform(GameObject go, Transform t, Transform parent)
        {
            t.gameObjectRef = go;
            go.transformRef = t;
            go.components.Insert(0, t);
            allComponents.Add(t);
            t.parentRef = parent;
            SiblingList(t).Add(t);
        }

        static object CreateInstance(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                Object o = (Object)RuntimeHelpers.GetUninitializedObject(type);
                o.NewInstanceId();
                return o;
            }
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent: " + type + " is not a component type");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return type.IsInstanceOfType(go.transformRef) ? go.transformRef : ReplaceTransform(go, type);
            }
            Component c = (Component)CreateInstance(type);
            c.gameObjectRef = go;
            go.components.Add(c);
            allComponents.Add(c);
            if (go.activeInHierarchy && MessagesAllowed(go))
            {
                AwakeAndEnable(c);
            }
            return c;
        }

        // AddComponent<RectTransform>(): the new transform takes over parent, children, sibling index and pose.
        static Transform ReplaceTransform(GameObject go, Type type)
        {
            Transform old = go.transformRef;
            Transform nt = (Transform)CreateInstance(type);
            nt.localPos = old.localPos;
            nt.localRot = old.localRot;
            nt.localScl = old.localScl;
            nt.parentRef = old.parentRef;
            nt.children = old.children;
            old.children = new List<Transform>();
            foreach (Transform child in nt.children)
            {
                child.parentRef = nt;
            }
            List<Transform> siblings = SiblingList(old);
            int index = siblings.IndexOf(old);
            if (index >= 0)
            {
                siblings[index] = nt;
            }
            nt.gameObjectRef = go;
            nt.awoken = old.awoken;
            go.transformRef = nt;
            go.components[go.components.IndexOf(old)] = nt;
            int k = allComponents.IndexOf(old);
            if (k >= 0)
            {
                allComponents[k] = nt;
            }
            old.destroyed = true;
            return nt;
        }

        internal static void Reparent(Transform t, Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, t.parentRef))
            {
                return;
            }
            if (p != null && p.IsChildOf(t))
            {
                Debug.LogError("SetParent: cannot parent " + t.name + " under its own child");
                return;
            }
            GameObject go = t.gameObjectRef;
            bool wasActive = go.activeInHierarchy;
            Vector3 wp = t.position;
            Quaternion wr = t.rotation;
            Vector3 ws = t.lossyScale;
            SiblingList(t).Remove(t);
            t.parentRef = p;
            SiblingList(t).Add(t);
            if (worldPositionStays)
            {
                t.position = wp;
                t.rotation = wr;
                if (p != null)
                {
                    Vector3 ps = p.lossyScale;
                    ws = new Vector3(ps.x == 0f ? 0f : ws.x / ps.x, ps.y == 0f ? 0f : ws.y / ps.y, ps.z == 0f ? 0f : ws.z / ps.z);
                }
                t.localScl = ws;
            }
            bool isActive = go.activeInHierarchy;
            if (wasActive && !isActive)
            {
                DeactivateTree(go);
            }
            else if (!wasActive && isActive)
            {
                ActivateTree(go);
            }
        }

        internal static GameObject FindGameObject(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            bool fromRoot = path[0] == '/';
            string[] parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return null;
            }
            foreach (GameObject go in SceneObjects(false))
            {
                if (go.name != parts[parts.Length - 1])
                {
                    continue;
                }
                Transform t = go.transformRef;
                bool match = true;
                for (int i = parts.Length - 1; i >= 0; i--)
                {
                    if (t == null || t.name != parts[i])
                    {
                        match = false;
                        break;
                    }
                    t = t.parentRef;
                }
                if (match && (!fromRoot || t == null))
                {
                    return go;
                }
            }
            return null;
        }

        // ---- activation and messages ----

        internal static void ActiveChanged(GameObject go, bool active)
        {
            if (active)
            {
                ActivateTree(go);
            }
            else
            {
                DeactivateTree(go);
            }
        }

        static void ActivateTree(GameObject go)
        {
            if (!MessagesAllowed(go) || !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy)
                {
                    return;
                }
                if (!c.destroyed && c.gameObjectRef == go)
                {
                    AwakeAndEnable(c);
                }
            }
            Transform t = go.transformRef;
            foreach (Transform child in t.children.ToArray())
            {
                if (ReferenceEquals(child.parentRef, go.transformRef) && !child.destroyed)
                {
                    ActivateTree(child.gameObjectRef);
                }
            }
        }

        static void AwakeAndEnable(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                if (c is MonoBehaviour)
                {
                    Send(c, "Awake");
                }
                else
                {
                    try
                    {
                        c.EngineAwake();
                    }
                    catch (Exception e)
                    {
                        Report(e);
                    }
                }
            }
            Behaviour b = c as Behaviour;
            if (b == null || c.destroyed || !c.gameObjectRef.activeInHierarchy || !b.enabledFlag || c.enableCalled)
            {
                return;
            }
            c.enableCalled = true;
            if (c is MonoBehaviour)
            {
                Send(c, "OnEnable");
            }
        }

        static List<GameObject> DeactivateTree(GameObject go)
        {
            List<GameObject> tree = new List<GameObject>();
            CollectTree(go, tree);
            StopCoroutinesOf(tree);
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.components.ToArray())
                {
                    Disable(c);
                }
            }
            return tree;
        }

        static void Disable(Component c)
        {
            if (c.enableCalled)
            {
                c.enableCalled = false;
                if (c is MonoBehaviour)
                {
                    Send(c, "OnDisable");
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            GameObject go = b.gameObjectRef;
            if (go == null || b.destroyed || !b.awoken)
            {
                return;
            }
            if (!b.enabledFlag)
            {
                Disable(b);
            }
            else if (go.activeInHierarchy && MessagesAllowed(go))
            {
                AwakeAndEnable(b);
            }
        }

        static void CollectTree(GameObject go, List<GameObject> tree)
        {
            tree.Add(go);
            foreach (Transform child in go.transformRef.children.ToArray())
            {
                CollectTree(child.gameObjectRef, tree);
            }
        }

        static void RunStarts()
        {
            // Start is retried for at most 10 passes per frame. Components enabled from one
            // another's Start in a chain deeper than that get their Start on a later frame and
            // miss this frame's Update. Unity has no such cap.
            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (Component c in allComponents.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && !mb.started && mb.enableCalled && !mb.destroyed)
                    {
                        mb.started = true;
                        any = true;
                        Send(mb, "Start");
                    }
                }
                if (!any)
                {
                    break;
                }
            }
        }

        static void SendToAll(string message)
        {
            foreach (Component c in allComponents.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && mb.started && mb.enableCalled && !mb.destroyed)
                {
                    Send(mb, message);
                }
            }
        }

        static MethodInfo FindMessage(Type type, string name)
        {
            (Type, string) key = (type, name);
            MethodInfo found;
            if (messageCache.TryGetValue(key, out found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(name, AllInstance, null, Type.EmptyTypes, null);
                if (found != null)
                {
                    break;
                }
            }
            messageCache[key] = found;
            return found;
        }

        static void Send(Component c, string message)
        {
            MethodInfo m = FindMessage(c.GetType(), message);
            if (m == null)
            {
                return;
            }
            try
            {
                object result = m.Invoke(c, null);
                // Any message whose method returns an IEnumerator is run as a coroutine here,
                // Awake, OnEnable, Update and LateUpdate included. Unity allows this for Start but
                // reports a script error for Awake, Update and LateUpdate.
                IEnumerator routine = result as IEnumerator;
                if (routine != null)
                {
                    StartCoroutine((MonoBehaviour)c, routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException ?? e);
            }
        }

        // SendMessage: a method with no parameter or one parameter, declared anywhere in the class hierarchy.
        internal static bool InvokeByName(Component c, string name, object value)
        {
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(AllInstance))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition)
                    {
                        continue;
                    }
                    ParameterInfo[] ps = m.GetParameters();
                    object[] args;
                    if (ps.Length == 0)
                    {
                        args = null;
                    }
                    else if (ps.Length == 1 && TryConvert(value, ps[0].ParameterType, out object arg))
                    {
                        args = new[] { arg };
                    }
                    else
                    {
                        continue;
                    }
                    try
                    {
                        m.Invoke(c, args);
                    }
                    catch (TargetInvocationException e)
                    {
                        Report(e.InnerException ?? e);
                    }
                    return true;
                }
            }
            return false;
        }

        static bool TryConvert(object value, Type type, out object result)
        {
            result = null;
            if (value == null)
            {
                result = type.IsValueType ? Activator.CreateInstance(type) : null;
                return true;
            }
            if (type.IsInstanceOfType(value))
            {
                result = value;
                return true;
            }
            if (value is IConvertible && (type.IsPrimitive || type == typeof(string)))
            {
                try
                {
                    result = Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }

        static void Report(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroys.Add(new PendingDestroy { Target = obj, Time = Time.now + Math.Max(0f, delay) });
        }

        static void ProcessDestroys()
        {
            List<PendingDestroy> due = pendingDestroys.FindAll(p => p.Time <= Time.now + 1e-6);
            pendingDestroys.RemoveAll(p => p.Time <= Time.now + 1e-6);
            foreach (PendingDestroy p in due)
            {
                DestroyNow(p.Target);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject)
            {
                DestroyGameObject((GameObject)obj);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'; destroy the GameObject instead.");
            }
            else if (obj is Component)
            {
                Component c = (Component)obj;
                if (c is MonoBehaviour)
                {
                    StopCoroutinesOf(new[] { c.gameObjectRef }, (MonoBehaviour)c);
                }
                Disable(c);
                if (c.awoken && c is MonoBehaviour)
                {
                    Send(c, "OnDestroy");
                }
                if (c.gameObjectRef != null)
                {
                    c.gameObjectRef.components.Remove(c);
                }
                c.destroyed = true;
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            List<GameObject> tree = DeactivateTree(go);
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.components.ToArray())
                {
                    if (c.awoken && c is MonoBehaviour && !c.destroyed)
                    {
                        Send(c, "OnDestroy");
                    }
                }
            }
            SiblingList(go.transformRef).Remove(go.transformRef);
            foreach (GameObject g in tree)
            {
                g.destroyed = true;
                foreach (Component c in g.components)
                {
                    c.destroyed = true;
                }
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                return null;
            }
            GameObject go = owner.gameObjectRef;
            if (owner.destroyed || go == null || !go.activeInHierarchy || !IsLive(go))
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine();
            co.owner = owner;
            co.routine = routine;
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine routine, IEnumerator enumerator)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (!co.done && co.owner == owner && ((routine != null && co == routine) || (enumerator != null && co.routine == enumerator)))
                {
                    co.done = true;
                    ResumeWaiters(co);
                }
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            StopCoroutinesOf(new[] { owner.gameObjectRef }, owner);
        }

        // Stops the coroutines of every MonoBehaviour on the objects (or only of `only`), then releases waiting coroutines elsewhere.
        static void StopCoroutinesOf(IList<GameObject> objects, MonoBehaviour only = null)
        {
            HashSet<GameObject> set = new HashSet<GameObject>(objects);
            List<Coroutine> stopped = new List<Coroutine>();
            foreach (Coroutine co in coroutines)
            {
                if (!co.done && (only != null ? ReferenceEquals(co.owner, only) : set.Contains(co.owner.gameObjectRef)))
                {
                    co.done = true;
                    stopped.Add(co);
                }
            }
            foreach (Coroutine co in stopped)
            {
                ResumeWaiters(co);
            }
        }

        static bool OwnerValid(Coroutine co)
        {
            MonoBehaviour owner = co.owner;
            return !owner.destroyed && owner.gameObjectRef != null && !owner.gameObjectRef.destroyed && owner.gameObjectRef.activeInHierarchy;
        }

        static void ResumeWaiters(Coroutine co)
        {
            Coroutine[] waiters = co.waiters.ToArray();
            co.waiters.Clear();
            foreach (Coroutine w in waiters)
            {
                if (w.done || w.wait != Coroutine.Wait.Child)
                {
                    continue;
                }
                if (OwnerValid(w))
                {
                    Advance(w);
                }
                else
                {
                    w.done = true;
                    ResumeWaiters(w);
                }
            }
        }

        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Report(e);
                    co.done = true;
                    ResumeWaiters(co);
                    return;
                }
                if (co.done)
                {
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        co.done = true;
                        ResumeWaiters(co);
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                co.yieldFrame = frameCount;
                IEnumerator nested = current as IEnumerator;
                if (nested != null)
                {
                    co.stack.Push(nested);
                    continue;
                }
                Coroutine child = current as Coroutine;
                WaitForSeconds seconds = current as WaitForSeconds;
                if (child != null && !child.done)
                {
                    co.wait = Coroutine.Wait.Child;
                    child.waiters.Add(co);
                }
                else if (seconds != null)
                {
                    co.wait = Coroutine.Wait.Seconds;
                    co.resumeTime = Time.now + seconds.seconds;
                }
                else if (current is WaitForEndOfFrame)
                {
                    co.wait = Coroutine.Wait.EndOfFrame;
                }
                else
                {
                    co.wait = Coroutine.Wait.Frame;
                }
                return;
            }
        }

        static void ResumeCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done)
                {
                    continue;
                }
                if (!OwnerValid(co))
                {
                    co.done = true;
                    ResumeWaiters(co);
                    continue;
                }
                if (co.yieldFrame >= frameCount)
                {
                    continue;
                }
                if (co.wait == Coroutine.Wait.Frame || (co.wait == Coroutine.Wait.Seconds && Time.now + 1e-6 >= co.resumeTime))
                {
                    Advance(co);
                }
            }
        }

        static void ResumeEndOfFrame()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (!co.done && co.wait == Coroutine.Wait.EndOfFrame)
                {
                    if (OwnerValid(co))
                    {
                        Advance(co);
                    }
                    else
                    {
                        co.done = true;
                        ResumeWaiters(co);
                    }
                }
            }
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, bool hasPose, Vector3 position, Quaternion rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject;
            if (source == null && original is Component)
            {
                source = ((Component)original).gameObjectRef;
            }
            // Objects that are neither GameObjects nor components are copied shallowly here, so
            // their reference-type fields stay shared with the original. Unity's Instantiate
            // copies their serialized data instead.
            if (source == null)
            {
                Object copy = original.ShallowCopy();
                copy.NewInstanceId();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject clone = CloneTree(source, null, map, pairs);
            foreach (KeyValuePair<Component, Component> pair in pairs)
            {
                CopyFields(pair.Key, pair.Value, map, true);
            }
            clone.objectName = source.name + "(Clone)";
            Transform t = clone.transformRef;
            t.localPos = hasPose ? position : source.transformRef.position;
            t.localRot = hasPose ? Quaternion.Normalize(rotation) : source.transformRef.rotation;
            foreach (KeyValuePair<Component, Component> pair in pairs)
            {
                try
                {
                    pair.Value.EngineCloned();
                }
                catch (Exception e)
                {
                    Report(e);
                }
            }
            ActivateTree(clone);
            return original is GameObject ? clone : (Object)map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject go = new GameObject(true);
            go.objectName = source.objectName;
            go.activeSelfFlag = source.activeSelfFlag;
            go.tag = source.tag;
            go.hideFlags = source.hideFlags;
            Transform st = source.transformRef;
            Transform t = (Transform)CreateInstance(st.GetType());
            t.localPos = st.localPos;
            t.localRot = st.localRot;
            t.localScl = st.localScl;
            t.hideFlags = st.hideFlags;
            AttachTransform(go, t, parent);
            map[source] = go;
            map[st] = t;
            pairs.Add(new KeyValuePair<Component, Component>(st, t));
            foreach (Component c in source.components)
            {
                if (c == st || c.destroyed)
                {
                    continue;
                }
                Component cc = (Component)CreateInstance(c.GetType());
                cc.gameObjectRef = go;
                cc.hideFlags = c.hideFlags;
                Behaviour b = c as Behaviour;
                if (b != null)
                {
                    ((Behaviour)cc).enabledFlag = b.enabledFlag;
                }
                go.components.Add(cc);
                allComponents.Add(cc);
                map[c] = cc;
                pairs.Add(new KeyValuePair<Component, Component>(c, cc));
            }
            foreach (Transform child in st.children)
            {
                if (!child.destroyed)
                {
                    CloneTree(child.gameObjectRef, t, map, pairs);
                }
            }
            return go;
        }

        // Copies instance fields declared below the engine base classes (or all, for plain classes), remapping references.
        static void CopyFields(object source, object target, Dictionary<object, object> map, bool component)
        {
            for (Type type = source.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                if (component && engineBases.Contains(type))
                {
                    continue;
                }
                // Every field is copied, private and non-serialized ones included. Unity's
                // Instantiate copies only serialized fields and leaves the others at the values
                // the clone got when it was created.
                foreach (FieldInfo f in type.GetFields(AllInstance))
                {
                    object value = f.GetValue(source);
                    object fresh = f.GetValue(target);
                    f.SetValue(target, Translate(value, fresh, map));
                }
            }
        }

        static bool IsUserType(Type t)
        {
            string ns = t.Namespace ?? string.Empty;
            return !ns.StartsWith("System") && !ns.StartsWith("Microsoft");
        }

        static object Translate(object value, object fresh, Dictionary<object, object> map)
        {
            if (value == null)
            {
                return null;
            }
            object mapped;
            if (value is Object)
            {
                return map.TryGetValue(value, out mapped) ? mapped : value;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is decimal)
            {
                return value;
            }
            if (t.IsValueType)
            {
                if (IsUserType(t) && t.Assembly != typeof(Object).Assembly)
                {
                    CopyFields(value, value, map, false);
                }
                return value;
            }
            if (map.TryGetValue(value, out mapped))
            {
                return mapped;
            }
            Delegate d = value as Delegate;
            if (d != null)
            {
                if (d.Target != null && map.TryGetValue(d.Target, out mapped) && d.GetInvocationList().Length == 1)
                {
                    return Delegate.CreateDelegate(d.GetType(), mapped, d.Method);
                }
                return value;
            }
            Array array = value as Array;
            if (array != null)
            {
                Array copy = (Array)array.Clone();
                map[value] = copy;
                Type element = t.GetElementType();
                if (!element.IsPrimitive && !element.IsEnum && element != typeof(string) && array.Rank == 1)
                {
                    for (int i = 0; i < copy.Length; i++)
                    {
                        copy.SetValue(Translate(array.GetValue(i), null, map), i);
                    }
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList source = (IList)value;
                IList copy = (IList)Activator.CreateInstance(t, source.Count);
                map[value] = copy;
                foreach (object item in source)
                {
                    copy.Add(Translate(item, null, map));
                }
                return copy;
            }
            if (IsUserType(t) && t.IsDefined(typeof(SerializableAttribute), false))
            {
                object copy = RuntimeHelpers.GetUninitializedObject(t);
                map[value] = copy;
                CopyFields(value, copy, map, false);
                return copy;
            }
            // A reference to any other class keeps the clone's own initializer value. When that
            // value is null, the clone shares the original's object, whereas in Unity such an
            // unserialized field would stay at the clone's initial value.
            return fresh ?? value;
        }
    }
}
