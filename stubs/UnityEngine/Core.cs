// Stand-in for the Unity engine (written for this project's host, not the real engine):
// Object, GameObject, Component, Transform, Behaviour and MonoBehaviour with their messages,
// destruction and Instantiate's deep copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        /// <summary>
        /// The enum lacks None (0) and HideInInspector (2), which Unity's HideFlags has; DontSave
        /// and HideAndDontSave still come to Unity's values of 52 and 61.
        /// </summary>
        HideInHierarchy = 1, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32,
        DontSave = DontSaveInEditor | DontSaveInBuild | DontUnloadUnusedAsset,
        HideAndDontSave = HideInHierarchy | NotEditable | DontSave,
    }

    /// <summary>Base of everything the engine owns; compares equal to null once destroyed.</summary>
    public class Object
    {
        static int lastId;
        readonly int id = ++lastId;
        string objectName = "";
        internal bool destroyed, destroyPending, dying;

        public virtual string name { get => objectName; set => objectName = value ?? ""; }
        public HideFlags hideFlags { get; set; }
        public override string ToString() => destroyed ? "null" : $"{name} ({GetType().FullName})";
        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        public override int GetHashCode() => id;

        static bool Dead(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>Destroyed at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (Dead(obj) || obj.destroyPending) return;
            obj.destroyPending = true;
            Engine.pendingDestroy.Add(obj);
        }
        public static void DestroyImmediate(Object obj) { if (!Dead(obj)) obj.DestroyNow(); }
        internal virtual void DestroyNow() => destroyed = true;

        /// <summary>Scenes never unload objects here, so this only notes the wish.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // For a child object, this stub marks its root as kept, while Unity accepts only root
            // objects or their components and otherwise logs a warning and keeps nothing.
            if (go != null) go.transform.root.gameObject.keptOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static Object[] FindObjectsOfType(Type type) =>
            Engine.AllGameObjects().Where(g => g.activeInHierarchy)
                .SelectMany(g => type.IsInstanceOfType(g) ? new Object[] { g } : g.components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray())
                .ToArray();

        /// <summary>
        /// Only this three-argument overload exists, and Cloner.Clone throws ArgumentException for
        /// anything that is not a GameObject or a component, unlike Unity, which also instantiates
        /// other objects such as ScriptableObjects and has overloads without a parent.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Cloner.Clone(original, parent, worldPositionStays);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, keptOnLoad;
        Transform tr;

        public GameObject(string name)
        {
            this.name = name;
            tr = new Transform();
            Attach(tr);
            Engine.roots.Add(tr);
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var type in components) AddComponent(type);
        }

        public Transform transform => tr;
        public int layer { get; set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (tr.parentT is null || tr.parentT.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value || destroyed) return;
            active = value;
            Engine.RefreshTree(tr);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        /// <summary>A Transform subclass (RectTransform) replaces the plain Transform; UI parts bring a RectTransform.</summary>
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (!type.IsInstanceOfType(tr)) ReplaceTransform((Transform)Activator.CreateInstance(type, true));
                return tr;
            }
            // RequireComponent and DisallowMultipleComponent are not consulted here, unlike Unity,
            // which adds the required components and refuses a second copy of a disallowed one.
            var c = (Component)Activator.CreateInstance(type, true);
            if (c.WantsRect && !(tr is RectTransform)) ReplaceTransform(new RectTransform());
            Attach(c);
            if (c is MonoBehaviour mb) Engine.Refresh(mb);
            return c;
        }

        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb) Engine.behaviours.Add(mb);
        }

        void ReplaceTransform(Transform n)
        {
            var old = tr;
            n.go = this;
            var siblings = old.Siblings;
            siblings[siblings.IndexOf(old)] = n;
            n.parentT = old.parentT;
            foreach (var child in old.children) { child.parentT = n; n.children.Add(child); }
            components[0] = n;
            tr = n;
            n.localPosition = old.localPosition;
            old.destroyed = true;
        }

        public T GetComponent<T>() => GetComponent(typeof(T)) is T c ? c : default;
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Engine.Walk(tr).Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();
        public T GetComponentInParent<T>()
        {
            // Inactive ancestors are searched too, whereas Unity's GetComponentInParent without
            // includeInactive returns only components on active objects.
            for (var t = tr; t != null; t = t.parentT)
                if (t.gameObject.GetComponent<T>() is T c && c != null) return c;
            return default;
        }

        internal override void DestroyNow()
        {
            if (dying) return;
            var all = Engine.Walk(tr).ToList();
            foreach (var g in all) g.dying = true;
            foreach (var mb in all.SelectMany(g => g.components).OfType<MonoBehaviour>().ToList())
                if (mb.enabledCalled) { mb.enabledCalled = false; Engine.Send(mb, Message.OnDisable); }
            foreach (var mb in all.SelectMany(g => g.components).OfType<MonoBehaviour>().ToList())
                if (mb.awoken) Engine.Send(mb, Message.OnDestroy);
            tr.Siblings.Remove(tr);
            foreach (var g in all)
            {
                foreach (var c in g.components) { c.destroyed = true; if (c is MonoBehaviour mb) Engine.behaviours.Remove(mb); }
                g.destroyed = true;
            }
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go?.name; set { if (go != null) go.name = value; } }
        /// <summary>UI parts need a RectTransform on their object.</summary>
        internal virtual bool WantsRect => false;

        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();

        internal override void DestroyNow()
        {
            // Destroying a Transform silently does nothing here; Unity refuses it as well, but
            // logs an error.
            if (this is Transform || dying) return;
            dying = true;
            if (this is MonoBehaviour mb)
            {
                if (mb.enabledCalled) { mb.enabledCalled = false; Engine.Send(mb, Message.OnDisable); }
                if (mb.awoken) Engine.Send(mb, Message.OnDestroy);
                Engine.behaviours.Remove(mb);
            }
            go?.components.Remove(this);
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;
        public bool enabled
        {
            get => isEnabled;
            set { if (isEnabled == value) return; isEnabled = value; if (this is MonoBehaviour mb) Engine.Refresh(mb); }
        }
        public bool isActiveAndEnabled => !destroyed && isEnabled && go != null && go.activeInHierarchy;
    }

    /// <summary>Gets Awake, OnEnable, Start, Update, OnGUI, OnDisable and OnDestroy by reflection.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, enabledCalled, started;
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 local;

        public virtual Vector3 localPosition { get => local; set => local = value; }
        /// <summary>World position; scales are 1 and rotations identity, so it is the sum of local positions.</summary>
        public Vector3 position
        {
            get => (parentT is null ? Vector3.zero : parentT.position) + localPosition;
            set => localPosition = value - (parentT is null ? Vector3.zero : parentT.position);
        }

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p is object && p.IsChildOf(this)) return;
            var world = position;
            Siblings.Remove(this);
            parentT = p;
            Siblings.Add(this);
            if (worldPositionStays) position = world;
            Engine.RefreshTree(this);
        }
        internal List<Transform> Siblings => parentT is null ? Engine.roots : parentT.children;

        public Transform root { get { var t = this; while (t.parentT is object) t = t.parentT; return t; } }
        public int childCount => children.Count;
        public bool IsChildOf(Transform p)
        {
            for (var t = this; t is object; t = t.parentT) if (ReferenceEquals(t, p)) return true;
            return false;
        }
        /// <summary>A child by name, or a path of names ("a/b"); inactive children count.</summary>
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t is null) return null;
            }
            return t;
        }
        public int GetSiblingIndex() => Siblings.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            var list = Siblings;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        internal virtual void CopyGeometry(Transform src)
        {
            local = src.local;
        }
    }

    internal enum Message { Awake, OnEnable, Start, Update, OnGUI, OnDisable, OnDestroy }

    /// <summary>The stand-in's bookkeeping: root objects, behaviours in creation order, pending destroys.</summary>
    internal static class Engine
    {
        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static int suspended;
        static readonly Dictionary<Type, MethodInfo[]> messages = new Dictionary<Type, MethodInfo[]>();

        /// <summary>Depth-first, parents before children, siblings in order.</summary>
        internal static IEnumerable<GameObject> Walk(Transform t)
        {
            yield return t.gameObject;
            foreach (var child in t.children.ToArray())
                foreach (var g in Walk(child)) yield return g;
        }
        internal static IEnumerable<GameObject> AllGameObjects() => roots.ToArray().SelectMany(Walk);

        static MethodInfo Find(Type type, Message m)
        {
            if (!messages.TryGetValue(type, out var found))
            {
                found = new MethodInfo[7];
                foreach (Message msg in Enum.GetValues(typeof(Message)))
                    for (var t = type; t != null && t.Assembly != typeof(Engine).Assembly && found[(int)msg] == null; t = t.BaseType)
                        found[(int)msg] = t.GetMethod(msg.ToString(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                            null, Type.EmptyTypes, null);
                messages[type] = found;
            }
            return found[(int)m];
        }
        internal static bool Has(MonoBehaviour mb, Message m) => Find(mb.GetType(), m) != null;

        internal static void Send(MonoBehaviour mb, Message m)
        {
            var method = Find(mb.GetType(), m);
            if (method == null) return;
            try { method.Invoke(mb, null); }
            catch (TargetInvocationException e) when (e.InnerException is ExitGUIException) { }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        /// <summary>Awake on first activation, then OnEnable/OnDisable to match active-and-enabled.</summary>
        internal static void Refresh(MonoBehaviour mb)
        {
            if (suspended > 0 || mb.destroyed || mb.go == null) return;
            if (!mb.awoken && mb.go.activeInHierarchy) { mb.awoken = true; Send(mb, Message.Awake); }
            bool want = !mb.destroyed && mb.isEnabled && mb.go.activeInHierarchy;
            if (want && !mb.enabledCalled) { mb.enabledCalled = true; Send(mb, Message.OnEnable); }
            else if (!want && mb.enabledCalled) { mb.enabledCalled = false; Send(mb, Message.OnDisable); }
        }
        internal static void RefreshTree(Transform t)
        {
            foreach (var mb in Walk(t).SelectMany(g => g.components).OfType<MonoBehaviour>().ToArray()) Refresh(mb);
        }

        internal static void StartOnce(MonoBehaviour mb)
        {
            if (mb.started || !mb.enabledCalled) return;
            mb.started = true;
            Send(mb, Message.Start);
        }

        internal static void FlushDestroy()
        {
            while (pendingDestroy.Count > 0)
            {
                var obj = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                if (!obj.destroyed) obj.DestroyNow();
            }
        }
    }

    /// <summary>Instantiate: copies a hierarchy with its components, remapping references into the copy.</summary>
    internal static class Cloner
    {
        static readonly HashSet<Type> engineBases = new HashSet<Type>
            { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform) };
        static readonly MethodInfo shallow = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            var source = original as GameObject ?? (original as Component)?.gameObject
                ?? throw new ArgumentException("Only GameObjects and components can be instantiated here.");
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            Engine.suspended++;
            GameObject copy;
            try
            {
                copy = CopyTree(source, map, pairs);
                foreach (var (from, to) in pairs)
                {
                    if (from is Behaviour b) ((Behaviour)to).isEnabled = b.isEnabled;
                    // Every instance field of the game's own classes is copied, private and
                    // NonSerialized ones included, whereas Unity's Instantiate carries over only
                    // serialized fields and leaves the rest at their constructed values.
                    for (var t = from.GetType(); t != null && !engineBases.Contains(t); t = t.BaseType)
                        foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
                copy.name = source.name + "(Clone)";
                var t0 = copy.transform;
                Engine.roots.Remove(t0);
                t0.parentT = parent;
                t0.Siblings.Add(t0);
                if (worldPositionStays) t0.position = source.transform.position;
            }
            finally { Engine.suspended--; }
            Engine.RefreshTree(copy.transform);
            return original is GameObject ? copy : map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var dst = new GameObject(src.name) { layer = src.layer, hideFlags = src.hideFlags };
            dst.active = src.active;
            if (src.transform is RectTransform) dst.AddComponent<RectTransform>();
            dst.transform.CopyGeometry(src.transform);
            map[src] = dst;
            map[src.transform] = dst.transform;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var k = (Component)Activator.CreateInstance(c.GetType(), true);
                dst.Attach(k);
                map[c] = k;
                pairs.Add((c, k));
            }
            foreach (var child in src.transform.children)
            {
                var t = CopyTree(child.gameObject, map, pairs).transform;
                Engine.roots.Remove(t);
                t.parentT = dst.transform;
                dst.transform.children.Add(t);
            }
            return dst;
        }

        /// <summary>Objects inside the copy are remapped; events, lists, arrays and the engine's or game's
        /// own serializable classes are copied; anything else is shared.</summary>
        internal static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case UnityEventBase e: return e.CopyFor(map);
                case string _: return value;
                case Delegate _: return value;
                case Array a:
                    var arr = (Array)a.Clone();
                    for (int i = 0; i < arr.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
            }
            var type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value) list.Add(CopyValue(item, map));
                return list;
            }
            if (type.IsClass && type.IsSerializable && type.Assembly != typeof(object).Assembly)
            {
                var copy = shallow.Invoke(value, null);
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.FieldType.IsPrimitive) f.SetValue(copy, CopyValue(f.GetValue(value), map));
                return copy;
            }
            return value;
        }
    }
}
