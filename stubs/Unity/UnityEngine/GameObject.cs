// Stand-in for Unity's GameObject (UnityEngine): a named, tagged node holding components, with active
// state, component look-up, AddComponent (which runs Awake/OnEnable on live objects), tag look-up and
// SendMessage. Objects built as loaded assets (prefab placeholders) are never live.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates a GameObject whose component look-ups and name and tag searches scan plain lists,
    /// and whose activation and AddComponent pass through EngineLoop, which runs Awake, OnEnable
    /// and OnDisable. A placeholder object differs from Unity in one way: where Unity would return
    /// null, it makes the missing components blank on demand.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform _transform;
        private bool _activeSelf = true;
        /// <summary>Part of a loaded asset (prefab placeholder): never live, never runs.</summary>
        internal bool isAsset;
        /// <summary>On a root: kept across scene loads (DontDestroyOnLoad).</summary>
        internal bool kept;
        /// <summary>
        /// A blank placeholder for scene or prefab content that was never written: what the game asks
        /// it for (a child by name, a component by concrete type) is made blank on demand.
        /// </summary>
        internal bool placeholder;

        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            _transform = new Transform { go = this };
            components.Add(_transform);
            EngineLoop.Register(this);
        }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return _activeSelf; } }
        public bool activeInHierarchy { get { return !isAsset && !destroyed && ActiveInTree; } }

        /// <summary>Active with all its parents, whether or not it is live.</summary>
        internal bool ActiveInTree
        {
            get { return _activeSelf && (_transform._parent == null || _transform._parent.go.ActiveInTree); }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            bool now = activeInHierarchy;
            if (!was && now) EngineLoop.Activate(this);
            else if (was && !now) EngineLoop.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(_transform is RectTransform)) ReplaceTransform();
                return _transform;
            }
            if (type.IsAbstract)
            {
                Debug.LogError("Cannot add component of abstract type " + type.Name + " to " + name);
                return null;
            }
            foreach (Type required in RequiredComponents(type))
                if (GetComponent(required) == null) AddComponent(required);
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
            c.go = this;
            components.Add(c);
            EngineLoop.ComponentAdded(c);
            return c;
        }

        // [RequireComponent(typeof(X))]: the attribute's Type-valued fields and properties.
        private static IEnumerable<Type> RequiredComponents(Type type)
        {
            foreach (object a in type.GetCustomAttributes(true))
            {
                if (a.GetType().Name != "RequireComponent") continue;
                foreach (FieldInfo f in a.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (f.FieldType == typeof(Type) && f.GetValue(a) is Type t) yield return t;
                foreach (PropertyInfo p in a.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
                    if (p.PropertyType == typeof(Type) && p.GetValue(a) is Type t) yield return t;
            }
        }

        private void ReplaceTransform()
        {
            Transform old = _transform;
            var rt = new RectTransform { go = this };
            rt.CopyFrom(old);
            if (old._parent != null) old._parent.children[old._parent.children.IndexOf(old)] = rt;
            foreach (Transform child in old.children) child._parent = rt;
            components[0] = rt;
            _transform = rt;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t) return t;
            // On a placeholder, a missing component is created through Placeholders.Made instead
            // of giving null as Unity does.
            return placeholder && GetComponent(typeof(T)) is T made ? made : default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c)) return c;
            return placeholder ? Placeholders.Made(this, type) : null;
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (Component c in components)
                if (c is T t) found.Add(t);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive, true);
            return found.Count > 0 ? found[0] : placeholder ? GetComponent<T>() : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive, false);
            return found.ToArray();
        }

        // Depth first, this object before its children.
        internal void Collect<T>(List<T> found, bool includeInactive, bool firstOnly)
        {
            if (!includeInactive && !ActiveInTree) return;
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    found.Add(t);
                    if (firstOnly) return;
                }
            }
            foreach (Transform child in _transform.children.ToArray())
            {
                child.go.Collect(found, includeInactive, firstOnly);
                if (firstOnly && found.Count > 0) return;
            }
        }

        public void SendMessage(string methodName, object value = null)
        {
            if (!activeInHierarchy) return;
            bool received = false;
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour mb && EngineLoop.CallMessage(mb, methodName, value)) received = true;
            if (!received)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        /// <summary>An active object by name (a path with '/' starts at a root).</summary>
        public static GameObject Find(string name)
        {
            string first = name.TrimStart('/').Split('/')[0];
            string rest = name.TrimStart('/').Contains("/") ? name.TrimStart('/').Substring(first.Length + 1) : null;
            foreach (GameObject go in EngineLoop.LiveGameObjects())
            {
                if (go.name != first || !go.activeInHierarchy || (rest != null && go._transform._parent != null)) continue;
                if (rest == null) return go;
                Transform t = go._transform.Find(rest);
                if (t != null && t.go.activeInHierarchy) return t.go;
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined simply matches nothing here and gives null, unlike Unity,
        /// which throws for an undefined tag.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in EngineLoop.LiveGameObjects())
                if (go.tag == tag && go.activeInHierarchy) return go;
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var found = new List<GameObject>();
            foreach (GameObject go in EngineLoop.LiveGameObjects())
                if (go.tag == tag && go.activeInHierarchy) found.Add(go);
            return found.ToArray();
        }
    }
}
