// Stand-in for the Unity engine (not the engine itself): the scene graph of GameObjects,
// components and transforms, Instantiate and Destroy, and the behaviours' life cycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Has no overloaded ==, so a destroyed object never equals null here, unlike Unity, where it
    /// does.
    /// </summary>
    public class Object
    {
        string _name = string.Empty;
        public virtual string name { get { return _name; } set { _name = value; } }

        public static T Instantiate<T>(T original) where T : Object { return Instantiate(original, null); }

        /// <summary>Clones the whole hierarchy with copies of its components; references inside it
        /// point at the clones, runtime button listeners are not copied.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject src = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = Clone(src, map);
            copy.name = src.name + "(Clone)";
            foreach (Object o in map.Values)
            {
                if (!(o is Component)) continue;
                foreach (FieldInfo f in ReferenceFields(o.GetType()))
                {
                    Object v = f.GetValue(o) as Object;
                    Object mapped;
                    if (v != null && map.TryGetValue(v, out mapped)) f.SetValue(o, mapped);
                }
            }
            copy.transform.parent = null;
            if (parent != null) copy.transform.SetParent(parent, false);
            copy.Activated();
            return original is GameObject ? (T)(Object)copy : (T)map[original];
        }

        static readonly Dictionary<Type, FieldInfo[]> referenceFields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>A component type's fields that may point at an object, but for its own GameObject.</summary>
        static FieldInfo[] ReferenceFields(Type type)
        {
            FieldInfo[] fields;
            if (referenceFields.TryGetValue(type, out fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != typeof(Object); t = t.BaseType)
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => f.Name != "_gameObject" && (typeof(Object).IsAssignableFrom(f.FieldType) || f.FieldType.IsAssignableFrom(typeof(Object)))));
            return referenceFields[type] = list.ToArray();
        }

        static GameObject Clone(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, false) { activeSelf = src.activeSelf };
            map[src] = go;
            foreach (Component c in src.components)
            {
                var cc = (Component)c.MemberwiseClone();
                cc._gameObject = go;
                cc.Cloned();
                go.components.Add(cc);
                map[c] = cc;
                var mb = cc as MonoBehaviour;
                if (mb != null) Engine.behaviours.Add(mb);
            }
            foreach (Transform child in src.transform)
            {
                GameObject cgo = Clone(child.gameObject, map);
                cgo.transform.parent = go.transform;
                go.transform.children.Add(cgo.transform);
            }
            return go;
        }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj) { if (obj != null) Engine.destroyQueue.Add(obj); }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool destroyed;
        public bool activeSelf { get; internal set; }

        public GameObject(string name) : this(name, true) { }
        public GameObject() : this("New Game Object") { }
        internal GameObject(string name, bool withTransform)
        {
            this.name = name;
            activeSelf = true;
            if (withTransform) AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }

        public bool activeInHierarchy
        {
            get { return activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Calls no OnEnable or OnDisable, which Unity calls on the behaviours this turns on or
        /// off.
        /// </summary>
        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            if (Engine.Trace != null) Engine.Trace((value ? "shown " : "hidden ") + name);
            Activated();
        }

        /// <summary>Calls Awake on behaviours that have just become active for the first time.</summary>
        internal void Activated()
        {
            if (!activeInHierarchy) return;
            foreach (Component c in components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb != null && !mb.awoken) { mb.awoken = true; Engine.Call(mb, "Awake"); }
            }
            foreach (Transform child in transform.children.ToArray()) child.gameObject.Activated();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T();
            c._gameObject = this;
            if (c is Transform && components.Count > 0)
            {
                var old = (Transform)components[0];
                var t = (Transform)(Component)c;
                t.parent = old.parent;
                t.children = old.children;
                foreach (Transform ch in t.children) ch.parent = t;
                if (t.parent != null) t.parent.children[t.parent.children.IndexOf(old)] = t;
                components[0] = c;
                return c;
            }
            components.Add(c);
            var mb = c as MonoBehaviour;
            if (mb != null)
            {
                Engine.behaviours.Add(mb);
                if (activeInHierarchy) { mb.awoken = true; Engine.Call(mb, "Awake"); }
            }
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }
    }

    public class Component : Object
    {
        internal GameObject _gameObject;
        public GameObject gameObject { get { return _gameObject; } }
        public Transform transform { get { return _gameObject.transform; } }
        public override string name { get { return _gameObject.name; } set { _gameObject.name = value; } }
        public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return _gameObject.GetComponent(type); }
        internal virtual void Cloned() { }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal List<IEnumerator> coroutines = new List<IEnumerator>();

        internal override void Cloned() { awoken = started = false; coroutines = new List<IEnumerator>(); }

        /// <summary>Runs the named method's enumerator to its first yield now, then on from frame to frame.</summary>
        public void StartCoroutine(string methodName)
        {
            // Each yield holds the coroutine for one frame, whatever it yields, so a wait in
            // seconds is not honoured as it is in Unity.
            var e = (IEnumerator)GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, null);
            if (e.MoveNext()) coroutines.Add(e);
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        Vector3 _euler;

        internal override void Cloned() { children = new List<Transform>(); }

        public Transform parent
        {
            get { return _parent; }
            // Only sets the field and leaves both parents' child lists as they were, where Unity
            // reparents as SetParent does.
            set { _parent = value; }
        }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 world = position;
            if (_parent != null) _parent.children.Remove(this);
            _parent = p;
            if (p != null) p.children.Add(this);
            if (worldPositionStays) position = world;
            gameObject.Activated();
        }

        public Vector3 position
        {
            // Sums the local positions of the parents and ignores their rotation and scale, which
            // Unity applies.
            get { return _parent == null ? localPosition : _parent.position + localPosition; }
            set { localPosition = _parent == null ? value : value - _parent.position; }
        }

        public Vector3 eulerAngles
        {
            get { return _euler; }
            set { _euler = new Vector3(Wrap(value.x), Wrap(value.y), Wrap(value.z)); }
        }
        static float Wrap(float a) { a %= 360; return a < 0 ? a + 360 : a; }
        public void Rotate(Vector3 euler) { eulerAngles = _euler + euler; }

        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        /// <summary>
        /// Matches direct children by exact name only, where Unity also follows a path such as a/b.
        /// </summary>
        public Transform Find(string n) { return children.FirstOrDefault(c => c.name == n); }
        /// <summary>
        /// A root gives 0 here, where Unity gives its index among the scene's roots.
        /// </summary>
        public int GetSiblingIndex() { return _parent == null ? 0 : _parent.children.IndexOf(this); }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
    }
}
