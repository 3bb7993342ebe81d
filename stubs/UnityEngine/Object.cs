// Stand-in for the engine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject and plain components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;
        readonly int m_id = ++s_nextId;
        internal string m_name = "";
        internal bool m_destroyed;

        // A component's name is its GameObject's, as in the engine.
        public string name
        {
            get => NameHolder.m_name;
            set => NameHolder.m_name = value;
        }

        Object NameHolder => this is Component c && c.m_go != null ? c.m_go : this;

        public int GetInstanceID() => m_id;

        /// <summary>
        /// Plain reference equality; in Unity, Equals compares as == does, so a destroyed object
        /// equals null there.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => m_id;

        // The engine's "fake null": a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.m_destroyed, bNull = b is null || b.m_destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Clone(original, null, false, t => { t.position = position; t.rotation = rotation; });

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            Clone(original, parent, worldPositionStays, null);

        static T Clone<T>(T original, Transform parent, bool worldPositionStays, Action<Transform> place) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map);
                copy.m_name = original.m_name + "(Clone)";
                return (T)copy;
            }
            GameObject root = CopyTree(source, map);
            foreach (var pair in new List<KeyValuePair<Object, Object>>(map))
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            // The copied parent link points outside the copy; the copy starts as a root.
            Transform t = root.transform;
            t.m_parent = null;
            root.m_name += "(Clone)";
            if (worldPositionStays)
            {
                t.position = source.transform.position;
                t.rotation = source.transform.rotation;
            }
            place?.Invoke(t);
            if (parent != null) t.SetParent(parent, worldPositionStays);
            root.AwakeTree();
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.m_name, source.transform.GetType()) { m_active = source.m_active };
            map[source] = copy;
            map[source.transform] = copy.transform;
            for (int i = 1; i < source.m_components.Count; i++)
                map[source.m_components[i]] = copy.Attach((Component)Activator.CreateInstance(source.m_components[i].GetType(), true));
            foreach (Transform child in source.transform.m_children) CopyTree(child.gameObject, map);
            return copy;
        }

        // Engine bookkeeping lives on these bases and is not copied; the Transform's parent and
        // children links are fields below them, so they are copied and remapped like any reference.
        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            // Every instance field is copied, private or not, and instances of classes not marked
            // serializable are shared; Unity's Instantiate copies only serialized fields, leaving
            // the rest at their initial values.
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) &&
                 t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object copy) ? copy : o;
                case Events.UnityEventBase e:
                    // Listeners added at run time stay with the original, as in the engine.
                    return Activator.CreateInstance(e.GetType(), true);
                case Array a:
                    var array = (Array)a.Clone();
                    for (int i = 0; i < a.Length; i++) array.SetValue(CopyValue(a.GetValue(i), map), i);
                    return array;
                case IList l when l.GetType().IsGenericType && l.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var list = (IList)Activator.CreateInstance(l.GetType());
                    foreach (object item in l) list.Add(CopyValue(item, map));
                    return list;
            }
            Type type = value.GetType();
            if (!type.IsClass || !type.IsSerializable || value is Delegate || type.Assembly == typeof(object).Assembly) return value;
            object plain = FormatterServices.GetUninitializedObject(type);
            CopyFields(value, plain, map);
            return plain;
        }

        /// <summary>
        /// Destruction and its OnDestroy calls happen at once; Unity's Destroy waits until after
        /// the current update loop, so the object stays usable until then.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                go.transform.m_parent?.m_children.Remove(go.transform);
                go.transform.m_parent = null;
                Kill(go);
            }
            else if (obj is Component c)
            {
                Kill(c);
                c.m_go.m_components.Remove(c);
            }
            obj.m_destroyed = true;
        }

        static void Kill(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray()) Kill(c);
            foreach (Transform child in go.transform.m_children.ToArray()) Kill(child.gameObject);
            go.m_destroyed = true;
        }

        static void Kill(Component c)
        {
            if (c.m_awoken) Message(c, "OnDestroy");
            c.m_destroyed = true;
        }

        /// <summary>
        /// Does nothing; Unity moves the root object into a scene that survives scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        static readonly Dictionary<(Type, string), MethodInfo> s_messages = new();

        // Calls the engine message `name` (Awake, Start, Update, OnDestroy) if the type declares one.
        internal static void Message(object target, string name)
        {
            Type type = target.GetType();
            if (!s_messages.TryGetValue((type, name), out MethodInfo m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                s_messages[(type, name)] = m;
            }
            try
            {
                m?.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                // Exceptions from a message reach the caller; Unity logs them and carries on.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new();
        internal bool m_active = true;

        public GameObject(string name, params Type[] components)
        {
            m_name = name;
            // A RectTransform takes the Transform's place.
            Attach(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform());
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => (Transform)m_components[0];
        public bool activeSelf => m_active;
        public bool activeInHierarchy => m_active && (transform.m_parent == null || transform.m_parent.gameObject.activeInHierarchy);

        /// <summary>
        /// No OnEnable or OnDisable is sent here, unlike Unity; turning an object on wakes any
        /// components not yet awake.
        /// </summary>
        public void SetActive(bool value)
        {
            m_active = value;
            AwakeTree();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            Component c = Attach((Component)Activator.CreateInstance(componentType, true));
            if (activeInHierarchy) c.Wake();
            return c;
        }

        internal Component Attach(Component c)
        {
            c.m_go = this;
            m_components.Add(c);
            if (c is MonoBehaviour b) Time.s_behaviours.Add(b);
            return c;
        }

        // Components wake when their object is first active in the hierarchy.
        internal void AwakeTree()
        {
            if (!activeInHierarchy) return;
            foreach (Component c in m_components.ToArray()) c.Wake();
            foreach (Transform child in transform.m_children.ToArray()) child.gameObject.AwakeTree();
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
                if (c is T t) return t;
            return default;
        }

        /// <summary>
        /// With includeInactive false Unity searches active objects only, the asked object
        /// included; this stub returns an inactive object's own components too.
        /// </summary>
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive)
        {
            // The object asked is always searched; only inactive children are left out.
            foreach (Component c in m_components)
                if (c is T t) found.Add(t);
            foreach (Transform child in transform.m_children)
                if (includeInactive || child.gameObject.activeInHierarchy) child.gameObject.Collect(found, includeInactive);
        }

        /// <summary>
        /// Activity is not checked; Unity's GetComponentInParent skips inactive objects unless told
        /// to include them.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.m_parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Component : Object
    {
        internal GameObject m_go;
        internal bool m_awoken;

        public GameObject gameObject => m_go;
        public Transform transform => m_go.transform;

        internal void Wake()
        {
            if (m_awoken) return;
            m_awoken = true;
            Message(this, "Awake");
        }

        public T GetComponent<T>() => m_go.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_go.GetComponentInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_go.GetComponentInParent<T>();
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            c.Step();
            if (!c.m_done) Time.s_coroutines.Add(c);
            return c;
        }

        public void StopCoroutine(Coroutine routine) => routine.m_done = true;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var o = (T)Activator.CreateInstance(typeof(T), true);
            // Only Awake is sent; Unity also sends OnEnable to a new ScriptableObject.
            Message(o, "Awake");
            return o;
        }
    }

    public class Rigidbody : Component { }

    public class Collider : Component { }

    public class Camera : Behaviour { }

    public class Canvas : Behaviour
    {
        /// <summary>
        /// Get-only and fixed at ScreenSpaceOverlay and null; Unity lets both be set.
        /// </summary>
        public RenderMode renderMode { get; }
        public Camera worldCamera { get; }
    }

    public enum RenderMode { ScreenSpaceOverlay }
}
