// Stand-in for Unity's Object and GameObject: a live object tree with components, activation and cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>As in Unity, a destroyed object compares equal to null.</summary>
        public static bool operator ==(Object x, Object y) => ReferenceEquals(x, y) || Dead(x) && Dead(y);
        public static bool operator !=(Object x, Object y) => !(x == y);

        static bool Dead(Object o) => ReferenceEquals(o, null) || o is GameObject go && go.destroyed || o is Component c && c.destroyed;

        /// <summary>Removes a component, or disables, destroys and detaches a whole GameObject subtree. Runs at once.</summary>
        public static void Destroy(Object obj)
        {
            // Unity defers the destruction until the end of the current frame, but here the
            // subtree or component is torn down inside this call. So OnDisable and OnDestroy have
            // already run, and the object compares equal to null, as soon as Destroy returns. A
            // Transform is ignored without any message, where Unity logs an error.
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c && !(c is Transform) && c.gameObject != null) c.gameObject.RemoveComponent(c);
        }

        /// <summary>
        /// Clones the GameObject (or the object of a component) with its subtree and components. Public and
        /// [SerializeField] fields are copied; references into the original subtree point at the clone's
        /// counterparts. Awake/OnEnable of the clone run before this returns when the clone is active.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject
                ?? throw new ArgumentException("Only GameObjects and components can be instantiated");
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            EngineLoop.Suspend();
            GameObject clone;
            try
            {
                clone = CloneTree(source, parent, map, pairs);
                clone.name = source.name + "(Clone)";
                foreach (var (from, to) in pairs) CopyFields(from, to, map);
            }
            finally { EngineLoop.Resume(); }
            EngineLoop.SyncTree(clone);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name);
            go.SetActiveRaw(src.activeSelf);
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localScale = src.transform.localScale;
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in src.transform.children.ToArray())
                CloneTree(child.gameObject, go.transform, map, pairs);
            return go;
        }

        // Copies what Unity would serialize: public or [SerializeField] instance fields of plain values,
        // engine objects, and arrays/lists of those. Anything else keeps the clone's own initial value.
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !Serializable(f.FieldType)) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                        f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        static bool Serializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            // Unity also serializes fields of [Serializable] classes but not lists of lists. This
            // check differs on all three points: it rejects such classes, so those fields keep the
            // clone's constructor value; it accepts a List of Lists; and it lets any struct
            // through, which is then copied whole, fields Unity would not serialize included.
            return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t);
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(CopyValue(a.GetValue(i), map), i);
                    return array;
                case IList list when value.GetType().IsGenericType:
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) copy.Add(CopyValue(item, map));
                    return copy;
                default:
                    return value;
            }
        }
    }

    public sealed class GameObject : Object
    {
        public string name { get; set; }
        public Transform transform { get; }
        internal readonly List<Component> components = new List<Component>();
        internal bool destroyed;
        bool active = true;

        public GameObject() : this("GameObject") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            EngineLoop.Track(this);
        }

        public bool activeSelf => active;

        public bool activeInHierarchy => !destroyed && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>Runs Awake/OnEnable or OnDisable at once for every component whose active state changes.</summary>
        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            EngineLoop.SyncTree(this);
        }

        internal void SetActiveRaw(bool value) => active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour mb) EngineLoop.Sync(mb);
            return c;
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb) EngineLoop.Register(mb);
        }

        internal void RemoveComponent(Component c)
        {
            if (c is MonoBehaviour mb) EngineLoop.Kill(mb);
            c.destroyed = true;
            components.Remove(c);
        }

        internal void DestroyTree()
        {
            if (destroyed) return;
            var objects = new List<GameObject>();
            CollectTree(this, objects);
            foreach (var go in objects) go.destroyed = true;
            foreach (var go in objects)
                foreach (var c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb) EngineLoop.Kill(mb);
                    c.destroyed = true;
                }
            transform.Detach();
            foreach (var go in objects) EngineLoop.Untrack(go);
        }

        static void CollectTree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var child in go.transform.children) CollectTree(child.gameObject, into);
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t) return t;
            return default;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components) if (c is T t) list.Add(t);
            return list.ToArray();
        }

        /// <summary>Self, then the descendants depth-first; only objects active in the hierarchy.</summary>
        public T GetComponentInChildren<T>()
        {
            var all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : default;
        }

        /// <summary>A snapshot of the components on active objects, depth-first, self included.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>();
            CollectActive(this, list);
            return list.ToArray();
        }

        static void CollectActive<T>(GameObject go, List<T> into)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.components) if (c is T t) into.Add(t);
            foreach (var child in go.transform.children) CollectActive(child.gameObject, into);
        }

        /// <summary>Self, then the ancestors.</summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>Calls the named method (any visibility) on every MonoBehaviour of this object.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            // Unity's SendMessage by default requires a receiver and logs an error when no
            // component has the method; here a missing method is skipped without any message.
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) EngineLoop.SendMessage(mb, methodName, value);
        }
    }
}
