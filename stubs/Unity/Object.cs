// Stand-in for Unity's UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour and ScriptableObject,
// written from DemigodPanel's callers; renders nothing. Objects live in one registry; destruction is immediate.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;
        internal static readonly HashSet<Object> Live = new HashSet<Object>(ReferenceEqualityComparer.Instance);
        int _id;
        string _name = "";
        internal bool _destroyed;

        public Object() { Register(); }

        internal void Register() { _id = ++s_nextId; _destroyed = false; Live.Add(this); }

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => _name;
        internal virtual void SetName(string value) => _name = value ?? "";

        public int GetInstanceID() => _id;

        static bool IsNull(Object o) => o is null || o._destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && _destroyed;
        public override int GetHashCode() => _id;
        public override string ToString() => $"{name} ({GetType().FullName})";

        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c) c.gameObject?.RemoveComponent(c);
            else obj.MarkDestroyed();
        }


        internal Object ShallowCopy() { var copy = (Object)MemberwiseClone(); copy.Register(); return copy; }

        internal void MarkDestroyed() { _destroyed = true; Live.Remove(this); }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return (T)(Object)go.CloneTree(parent);
            // With two components of the same type on the object, this stub returns the clone's
            // first one of that type, while Unity returns the copy of the exact component passed
            // in.
            if (original is Component c) return (T)(Object)c.gameObject.CloneTree(parent).GetComponent(c.GetType());
            Object copy = original.ShallowCopy();
            copy.name = original.name + "(Clone)";
            return (T)copy;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Messages.Send(so, "Awake");
            Messages.Send(so, "OnEnable");
            return so;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal static readonly List<GameObject> Roots = new List<GameObject>();
        bool _activeSelf = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            Attach(rect ? new RectTransform() : new Transform());
            Roots.Add(this);
            foreach (Type t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform { get; private set; }
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => !_destroyed && _activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value || _destroyed) return;
            _activeSelf = value;
            Messages.Sync(this);
        }

        void Attach(Component c)
        {
            c.gameObject = this;
            if (c is Transform t) transform = t;
            _components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(transform)) return transform;
                if (type != typeof(RectTransform)) throw new InvalidOperationException("A GameObject has one Transform.");
                Transform old = transform, parent = old.parent;
                var rect = new RectTransform();
                _components[_components.IndexOf(old)] = rect;
                rect.gameObject = this;
                transform = rect;
                foreach (Transform child in old) child.SetParent(rect, false);
                if (parent != null) { int at = old.GetSiblingIndex(); old.DetachFromParent(); rect.SetParent(parent, false); rect.SetSiblingIndex(at); }
                old.MarkDestroyed();
                return rect;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (activeInHierarchy) Messages.SyncComponent(c);
            return c;
        }

        internal void RemoveComponent(Component c)
        {
            // Destroying a Transform throws here, while Unity logs an error and leaves the
            // component in place.
            if (c is Transform) throw new InvalidOperationException("Can't destroy Transform component.");
            Messages.Teardown(c);
            _components.Remove(c);
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => _components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c._destroyed);
        public T[] GetComponents<T>() => _components.Where(c => c is T && !c._destroyed).Cast<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            foreach (GameObject go in Messages.Tree(this, includeInactive)) found.AddRange(go.GetComponents<T>());
            return found.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent(typeof(T)) is T found) return found;
            return default;
        }

        internal void DestroyTree()
        {
            List<GameObject> tree = Messages.Tree(this, true);
            _activeSelf = false;
            foreach (GameObject go in tree) foreach (Component c in go._components.ToArray()) Messages.SyncComponent(c);
            foreach (GameObject go in tree) foreach (Component c in go._components.ToArray()) Messages.Teardown(c);
            transform.DetachFromParent();
            Roots.Remove(this);
            foreach (GameObject go in tree) go.MarkDestroyed();
        }

        internal GameObject CloneTree(Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneInto(map, parent);
            copy.name = name + "(Clone)";
            foreach (Object o in map.Values)
                if (o is Component c && !(c is Transform)) Messages.Rebind(c, map);
            Messages.Sync(copy);
            return copy;
        }

        GameObject CloneInto(Dictionary<Object, Object> map, Transform parent)
        {
            var copy = new GameObject(name, transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            copy._activeSelf = false;
            map[this] = copy;
            copy.transform.CopyLocal(transform);
            map[transform] = copy.transform;
            copy.transform.SetParent(parent, false);
            foreach (Component c in _components)
            {
                if (c is Transform || c._destroyed) continue;
                var cc = Messages.Clone(c);
                copy.Attach(cc);
                map[c] = cc;
            }
            for (int i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.CloneInto(map, copy.transform);
            copy._activeSelf = _activeSelf;
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        internal bool _awoken, _enableCalled, _started;
        public Transform transform => gameObject?.transform;
        internal override string GetName() => gameObject != null ? gameObject.name : base.GetName();
        internal override void SetName(string value) { if (gameObject != null) gameObject.name = value; else base.SetName(value); }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set { if (_enabled == value) return; _enabled = value; if (gameObject != null) Messages.SyncComponent(this); }
        }
        public bool isActiveAndEnabled => _enabled && !_destroyed && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
        {
            if (gameObject.activeInHierarchy) return Coroutine.Start(this, routine);
            StandIn.Report(new InvalidOperationException($"Coroutine couldn't be started because the game object '{name}' is inactive!"));
            return null;
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.Owner == this) routine.Stop(); }
    }
}
