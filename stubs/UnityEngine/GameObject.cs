// Plain stand-in for the Unity engine (not Unity's code): GameObject, its components, activation and lookup.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool building;
        internal bool asset;
        Transform transformValue;

        /// <summary>
        /// Any string can be assigned here, while Unity throws when the tag is not defined in its
        /// tag list.
        /// </summary>
        public string tag = "Untagged";
        /// <summary>
        /// Takes any int here, while Unity's layer accepts only 0 through 31.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transformValue = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transformValue.Attach(this);
            this.components.Add(transformValue);
            Engine.objects.Add(this);
            foreach (Type t in components)
                if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }

        public Transform transform { get { return transformValue; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelfValue; } }
        public bool activeInHierarchy { get { return activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        internal bool inScene { get { return !transform.root.gameObject.asset; } }
        internal bool live { get { return !destroyed && inScene && activeInHierarchy && !transform.root.gameObject.building; } }

        public bool CompareTag(string tag) { return this.tag == tag; }

        // Components

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                if (type == typeof(RectTransform) && !(transformValue is RectTransform)) ReplaceTransform(new RectTransform());
                return transformValue;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            components.Add(c);
            if (live && c is MonoBehaviour mb) mb.Wake();
            return c;
        }

        void ReplaceTransform(Transform t)
        {
            Transform old = transformValue;
            t.Attach(this);
            t.localPosition = old.localPosition; t.localRotation = old.localRotation; t.localScale = old.localScale;
            foreach (Transform child in old.children.ToList()) child.SetParent(t, false);
            Transform parent = old.parent;
            old.SetParent(null, false);
            components[components.IndexOf(old)] = t;
            transformValue = t;
            if (parent != null) t.SetParent(parent, false);
            old.destroyed = true;
        }

        internal void RemoveComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (live && mb.enabledValue) mb.Disable();
                mb.StopAllCoroutines();
                if (mb.awoken) Engine.Send(mb, "OnDestroy");
            }
            components.Remove(c);
            c.destroyed = true;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>(false).FirstOrDefault(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }
        static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeSelf) return;
            found.AddRange(t.gameObject.components.OfType<T>());
            foreach (Transform child in t.children) Collect(child, includeInactive, found);
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        // Activation

        public void SetActive(bool value)
        {
            if (value == activeSelfValue) return;
            bool before = activeInHierarchy;
            activeSelfValue = value;
            if (!inScene || before == activeInHierarchy) return;
            if (value) Activate(); else Deactivate();
        }

        internal void Activate()
        {
            if (!live) return;
            foreach (Component c in components.ToList())
                if (c is MonoBehaviour mb && !mb.destroyed) mb.Wake();
            foreach (Transform child in transform.children.ToList())
                child.gameObject.Activate();
        }

        void Deactivate()
        {
            foreach (Component c in components.ToList())
                if (c is MonoBehaviour mb)
                {
                    if (mb.enabledValue && mb.awoken) mb.Disable();
                    mb.StopAllCoroutines();
                }
            foreach (Transform child in transform.children.ToList())
                if (child.gameObject.activeSelf) child.gameObject.Deactivate();
        }

        internal void DestroyTree(bool detach)
        {
            if (destroyed) return;
            bool wasLive = live;
            foreach (Transform child in transform.children.ToList()) child.gameObject.DestroyTree(false);
            foreach (Component c in components.ToList())
                if (c is MonoBehaviour mb)
                {
                    if (wasLive && mb.enabledValue && mb.awoken) mb.Disable();
                    mb.StopAllCoroutines();
                    if (mb.awoken) Engine.Send(mb, "OnDestroy");
                }
            if (detach) transform.SetParent(null, true);
            foreach (Component c in components) c.destroyed = true;
            destroyed = true;
            Engine.objects.Remove(this);
        }

        // Messages

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in components.ToList())
                if (c is MonoBehaviour mb && !mb.destroyed)
                    received |= value == null ? Engine.Send(mb, methodName) : Engine.Send(mb, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // Lookup over the active objects of the scene

        public static GameObject Find(string name)
        {
            string[] path = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (GameObject go in Engine.objects.ToList())
            {
                if (go.name != path[0] || !go.live) continue;
                if (path.Length == 1) return go;
                Transform t = go.transform.Find(path[1]);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
        /// <summary>
        /// A tag that no object carries gives an empty array here, and null from
        /// FindGameObjectWithTag, while Unity throws for a tag that is not defined.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.objects.Where(go => go.tag == tag && go.live).ToArray();
        }
    }
}
