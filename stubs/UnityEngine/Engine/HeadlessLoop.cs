// Stand-in for the Unity engine: the frame loop and object registry that Unity's player would run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class HeadlessLoop
    {
        public static void Frame(float deltaTime = 1f / 60f) { Engine.Frame(deltaTime); }
        public static void Run(int frames, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < frames; i++) Engine.Frame(deltaTime);
        }
        public static bool RunUntil(Func<bool> done, int maxFrames, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                Engine.Frame(deltaTime);
            }
            return done();
        }
        public static void SetTouches(params Touch[] touches) { Input.current = touches; }
        public static void RegisterScene(string name, Action build) { SceneManagement.SceneManager.scenes[name] = build; }
        public static void Reset()
        {
            AssetBundle.UnloadAllAssetBundles(true); // as a new process: no bundle loaded
            Engine.DestroyAll(true);
            SceneManagement.SceneManager.scenes.Clear();
            SceneManagement.SceneManager.Reset();
            Time.Reset();
            Random.InitState(0);
            Input.current = new Touch[0];
        }
    }

    internal static class Engine
    {
        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<MonoBehaviour> invokers = new List<MonoBehaviour>();
        static readonly List<(Object obj, float due)> pendingDestroy = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly List<Func<bool>> frameEndTasks = new List<Func<bool>>();
        internal static bool quitting;

        internal static void AfterFrame(Func<bool> task) { frameEndTasks.Add(task); }
        static void RunFrameTasks()
        {
            foreach (var task in frameEndTasks.ToArray()) if (task()) frameEndTasks.Remove(task);
        }

        internal class PendingInvoke
        {
            public MonoBehaviour owner;
            public string method;
            public float due, repeat;
        }

        internal static bool IsCoreType(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(GameObject) || t == typeof(ScriptableObject);
        }

        internal static void Register(GameObject go) { gameObjects.Add(go); }
        internal static void Track(Behaviour b) { behaviours.Add(b); }
        internal static void TrackInvoke(MonoBehaviour m) { if (!invokers.Contains(m)) invokers.Add(m); }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            return gameObjects.Where(g => !g.destroyed && g.registered).ToList();
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive = false)
        {
            if (type == typeof(GameObject) || typeof(GameObject).IsAssignableFrom(type))
                return LiveGameObjects().Where(g => g.activeInHierarchy).Cast<Object>().ToList();
            if (typeof(ScriptableObject).IsAssignableFrom(type))
                return ScriptableObject.live.Where(s => !s.destroyed && type.IsInstanceOfType(s)).Cast<Object>().ToList();
            return LiveGameObjects().Where(g => includeInactive || g.activeInHierarchy).OrderBy(g => !g.activeInHierarchy)
                .SelectMany(g => g.components)
                .Where(c => !c.destroyed && type.IsInstanceOfType(c))
                .Cast<Object>().ToList();
        }

        internal static MethodInfo FindMessage(Type type, string name, object arg, bool noArgs = false)
        {
            var key = (type, noArgs ? name : name + "(arg)");
            if (messages.TryGetValue(key, out var m) && (m == null || Accepts(m, arg))) return m;
            m = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && m == null; t = t.BaseType)
                foreach (var c in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (c.Name == name && !c.IsGenericMethodDefinition && (noArgs ? c.GetParameters().Length == 0 : Accepts(c, arg))) { m = c; break; }
            messages[key] = m;
            return m;
        }

        static bool Accepts(MethodInfo m, object arg)
        {
            var ps = m.GetParameters();
            if (ps.Length == 0) return true;
            if (ps.Length != 1) return false;
            return arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg);
        }

        internal static object CallMessage(Behaviour b, string name, object arg = null)
        {
            var m = FindMessage(b.GetType(), name, arg, arg == null);
            if (m == null) return null;
            try { return m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        static bool Running(Behaviour b)
        {
            return !b.destroyed && b.enabledValue && b.onEnableCalled && b.gameObjectValue.activeInHierarchy;
        }

        static void RunStarts()
        {
            for (bool any = true; any;)
            {
                any = false;
                foreach (var b in behaviours.ToArray())
                    if (!b.started && Running(b))
                    {
                        b.started = true;
                        any = true;
                        var r = CallMessage(b, "Start");
                        if (r is System.Collections.IEnumerator e && b is MonoBehaviour mb && !mb.destroyed) mb.StartCoroutine(e);
                    }
            }
        }

        static void Broadcast(string name)
        {
            foreach (var b in behaviours.ToArray())
                if (b.started && Running(b)) CallMessage(b, name);
        }

        internal static void SendApplicationMessage(string name, object arg)
        {
            foreach (var b in behaviours.ToArray())
                if (Running(b)) CallMessage(b, name, arg);
        }

        static void RunCoroutines(Coroutine.Phase phase)
        {
            foreach (var b in behaviours.ToArray())
            {
                if (!(b is MonoBehaviour mb) || mb.coroutines.Count == 0) continue;
                foreach (var c in mb.coroutines.ToArray())
                {
                    if (mb.destroyed) break;
                    if (c.Ready(phase)) c.Step();
                }
            }
        }

        static void RunInvokes()
        {
            foreach (var mb in invokers.ToArray())
            {
                if (mb.destroyed) { invokers.Remove(mb); continue; }
                foreach (var inv in mb.invokes.ToArray())
                {
                    if (Time.time < inv.due || !mb.invokes.Contains(inv)) continue;
                    if (!mb.gameObject.activeInHierarchy) continue;
                    if (inv.repeat > 0) inv.due += inv.repeat; else mb.invokes.Remove(inv);
                    var m = FindMessage(mb.GetType(), inv.method, null, true);
                    if (m == null) { Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + inv.method + " couldn't be called."); continue; }
                    try { m.Invoke(mb, null); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                }
                if (mb.invokes.Count == 0) invokers.Remove(mb);
            }
        }

        internal static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            RunFrameTasks();
            RunStarts();
            if (Time.frameCount == 1)
            {
                SendApplicationMessage("OnApplicationFocus", true);
                SendApplicationMessage("OnApplicationPause", false);
            }
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                Time.BeginFixedStep();
                Broadcast("FixedUpdate");
                RunCoroutines(Coroutine.Phase.Fixed);
                Time.EndFixedStep();
            }
            Broadcast("Update");
            RunInvokes();
            RunCoroutines(Coroutine.Phase.Update);
            Broadcast("LateUpdate");
            RunCoroutines(Coroutine.Phase.EndOfFrame);
            RunDestroys();
            RunFrameTasks();
            behaviours.RemoveAll(b => b.destroyed);
            gameObjects.RemoveAll(g => g.destroyed);
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroy.Add((obj, Time.time + delay));
        }

        static void RunDestroys()
        {
            var due = pendingDestroy.Where(p => p.due <= Time.time).ToList();
            pendingDestroy.RemoveAll(p => p.due <= Time.time);
            foreach (var p in due) DestroyNow(p.obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.destroyed) return;
            if (obj is Transform t) { DestroyNow(t.gameObject); return; }
            obj.OnDestroyObject();
        }

        internal static void DestroyAll(bool includeKept)
        {
            foreach (var g in gameObjects.ToArray())
                if (!g.destroyed && g.transform.parent == null && (includeKept || !g.keepOnLoad)) DestroyNow(g);
            if (includeKept)
            {
                foreach (var s in ScriptableObject.live.ToArray()) DestroyNow(s);
                gameObjects.Clear();
                behaviours.Clear();
                invokers.Clear();
                pendingDestroy.Clear();
                frameEndTasks.Clear();
                quitting = false;
            }
            else
            {
                gameObjects.RemoveAll(g => g.destroyed);
                behaviours.RemoveAll(b => b.destroyed);
            }
        }
    }
}
