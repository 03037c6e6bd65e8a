// Stand-in for Unity's message dispatch, coroutines, Time, Screen, scenes, Resources and Profiler, written from
// DemigodPanel's callers; renders nothing. The host drives frames through StandIn (StandIn.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    // Finds the lifecycle messages (Awake, OnEnable, Update ...) by name, private ones too, and keeps each
    // component's Awake/OnEnable state in step with activation.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> s_cache = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo Find(Type type, string message)
        {
            if (s_cache.TryGetValue((type, message), out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null && t != typeof(MonoBehaviour); t = t.BaseType)
                found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
            return s_cache[(type, message)] = found;
        }

        internal static void Send(Object target, string message)
        {
            MethodInfo m = Find(target.GetType(), message);
            if (m == null) return;
            try { m.Invoke(target, null); }
            catch (TargetInvocationException e) { StandIn.Report(e.InnerException ?? e); }
        }

        // Depth-first, self first; inactive objects and their subtrees are left out unless asked for.
        internal static List<GameObject> Tree(GameObject root, bool includeInactive)
        {
            var list = new List<GameObject>();
            void Walk(GameObject go)
            {
                if (!includeInactive && !go.activeInHierarchy) return;
                list.Add(go);
                for (int i = 0; i < go.transform.childCount; i++) Walk(go.transform.GetChild(i).gameObject);
            }
            Walk(root);
            return list;
        }

        // Snapshots the subtree first: an OnDisable may switch siblings on or off again.
        internal static void Sync(GameObject root)
        {
            foreach (Component c in Tree(root, true).SelectMany(go => go._components).ToArray()) SyncComponent(c);
        }

        internal static void SyncComponent(Component c)
        {
            if (c._destroyed || c.gameObject == null) return;
            bool active = c.gameObject.activeInHierarchy;
            if (!active && c is MonoBehaviour mb) Coroutine.StopAll(mb);
            if (active && !c._awoken) { c._awoken = true; Send(c, "Awake"); }
            if (!(c is Behaviour b)) return;
            bool want = b.isActiveAndEnabled;
            if (want && !c._enableCalled) { c._enableCalled = true; Send(c, "OnEnable"); }
            else if (!want && c._enableCalled) { c._enableCalled = false; Send(c, "OnDisable"); }
        }

        internal static void Teardown(Component c)
        {
            if (c._destroyed) return;
            if (c._enableCalled) { c._enableCalled = false; Send(c, "OnDisable"); }
            if (c is MonoBehaviour mb) Coroutine.StopAll(mb);
            if (c._awoken) Send(c, "OnDestroy");
            c.MarkDestroyed();
        }

        internal static Component Clone(Component c)
        {
            var copy = (Component)c.ShallowCopy();
            copy._awoken = copy._enableCalled = copy._started = false;
            return copy;
        }

        // Points fields that referred into the original hierarchy at the matching objects of the copy.
        internal static void Rebind(Component c, Dictionary<Object, Object> map)
        {
            for (Type t = c.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.Name != "<gameObject>k__BackingField" && f.GetValue(c) is Object o && map.TryGetValue(o, out Object n))
                        f.SetValue(c, n);
        }

        internal static List<MonoBehaviour> Running() =>
            GameObject.Roots.ToArray().SelectMany(r => Tree(r, false)).SelectMany(go => go._components)
                .OfType<MonoBehaviour>().ToList();
    }

    public class YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float _until;
        public WaitForSecondsRealtime(float time) { _until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < _until;
    }

    public sealed class Coroutine : YieldInstruction
    {
        static readonly List<Coroutine> s_running = new List<Coroutine>();
        internal MonoBehaviour Owner;
        IEnumerator _routine;
        object _wait;
        int _frame;
        internal bool Done;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { Owner = owner, _routine = routine ?? throw new NullReferenceException("routine is null") };
            s_running.Add(c);
            c.Resume();
            return c;
        }

        void Resume()
        {
            _frame = Time.frameCount;
            try { if (!_routine.MoveNext()) { Done = true; return; } }
            catch (Exception e) { Done = true; StandIn.Report(e); return; }
            _wait = _routine.Current;
            if (_wait is IEnumerator nested && !(_wait is CustomYieldInstruction)) _wait = Owner.StartCoroutine(nested);
        }

        bool Ready() => _wait switch
        {
            Coroutine c => c.Done,
            CustomYieldInstruction y => !y.keepWaiting,
            _ => Time.frameCount > _frame,
        };

        internal void Stop() => Done = true;

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_running) if (c.Owner == (object)owner) c.Done = true;
        }

        internal static void Step()
        {
            foreach (Coroutine c in s_running.ToArray())
            {
                if (!c.Done && (c.Owner._destroyed || !c.Owner.gameObject.activeInHierarchy)) c.Done = true;
                if (!c.Done && c.Ready()) c.Resume();
            }
            s_running.RemoveAll(c => c.Done);
        }

        internal static void Clear() => s_running.Clear();
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        /// <summary>
        /// Changes only when the host sets it in this stub, unlike Unity, where it reads the real
        /// clock on every access.
        /// </summary>
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 unless the host sets them, unlike Unity, which reports the game
        /// window's actual size.
        /// </summary>
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().Where(o => !o._destroyed).ToArray();
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Returns the position unchanged in this stub, unlike Unity, which projects the world
        /// point through the camera into pixel coordinates.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position) => position;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        internal static Scene Active;
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => Active;
        internal static void Load(string name) { Active = new Scene { name = name }; sceneLoaded?.Invoke(Active, LoadSceneMode.Single); }
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long GetMonoUsedSizeLong() => GC.GetTotalMemory(false);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        readonly List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void Invoke() { foreach (UnityAction a in _listeners.ToArray()) a(); }
    }
}
