// Stand-in for UnityEngine.GameObject: components, activation, tags and layers, messages, lookup by name and path.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        internal bool inScene;      // false for a prefab template loaded by Resources
        internal bool keepOnLoad;   // DontDestroyOnLoad
        Transform transformField;

        public string tag = "Untagged";
        int layerField;
        public int layer { get { return layerField; } set { layerField = value; } }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { EnterScene(); }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        internal GameObject(string name, bool root)
        {
            this.name = name;
            transformField = new Transform();
            transformField.Bind(this);
            components.Add(transformField);
            if (root) PlayerLoop.AddRoot(this);
        }

        // a template (prefab) lives outside the scene: its components are not awoken
        internal static GameObject CreateTemplate(string name)
        {
            var go = new GameObject(name, false);
            return go;
        }

        internal void EnterScene()
        {
            foreach (var go in SelfAndDescendants(true)) go.inScene = true;
            if (transformField.parent == null && !PlayerLoop.IsRoot(this)) PlayerLoop.AddRoot(this);
            if (activeInHierarchy) Activate();
        }

        public Transform transform { get { return transformField; } }
        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return activeSelfField; } }
        public bool activeInHierarchy
        {
            get
            {
                for (var t = transformField; t != null; t = t.parent)
                    if (!t.gameObject.activeSelfField) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            bool was = activeInHierarchy;
            if (!value && was) Deactivate();
            activeSelfField = value;
            if (value && activeInHierarchy) Activate();
        }

        // Awake/OnEnable down the active hierarchy
        internal void Activate()
        {
            if (!inScene || destroyed) return;
            foreach (var c in components.ToArray())
                if (c is Behaviour) ((Behaviour)c).OnBecameActive();
            foreach (var child in transformField.children.ToArray())
                if (child.gameObject.activeSelfField) child.gameObject.Activate();
        }

        internal void Deactivate()
        {
            if (!inScene) return;
            foreach (var child in transformField.children.ToArray())
                if (child.gameObject.activeSelfField) child.gameObject.Deactivate();
            foreach (var c in components.ToArray())
                if (c is Behaviour) ((Behaviour)c).OnBecameInactive();
        }

        // --- components ---

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            var c = (Component)Cloner.CreateInstance(type);
            c.Bind(this);
            components.Add(c);
            if (inScene && activeInHierarchy && c is Behaviour) ((Behaviour)c).OnBecameActive();
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed); }
        public Component GetComponent(string type) { return components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type); }

        public T[] GetComponents<T>() { return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray(); }
        public Component[] GetComponents(Type type) { return components.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray(); }

        public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
        public Component GetComponentInChildren(Type type) { return GetComponentsInChildren(type, false).FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return new Component[0];
            return SelfAndDescendants(includeInactive).SelectMany(go => go.GetComponents(type)).ToArray();
        }

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeSelfField) yield break;
            yield return this;
            foreach (var child in transformField.children.ToArray())
                foreach (var go in child.gameObject.SelfAndDescendants(includeInactive))
                    yield return go;
        }

        // Unity 4 shortcuts
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public Light light { get { return GetComponent<Light>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

        // --- messages ---

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = Messages.Send(this, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool received = false;
            foreach (var go in SelfAndDescendants(false).ToArray()) received |= Messages.Send(go, methodName, parameter);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        public void SendMessageUpwards(string methodName) { SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            for (var t = transformField; t != null; t = t.parent) received |= Messages.Send(t.gameObject, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessageUpwards " + methodName + " has no receiver!");
        }

        // --- lookup ---

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.StartsWith("/"))
            {
                var parts = name.Substring(1).Split(new[] { '/' }, 2);
                foreach (var root in PlayerLoop.Roots())
                {
                    if (root.name != parts[0] || !root.activeSelfField) continue;
                    if (parts.Length == 1) return root;
                    var t = root.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            if (name.Contains("/"))
            {
                foreach (var root in PlayerLoop.Roots())
                    foreach (var go in root.SelfAndDescendants(false))
                    {
                        var t = go.transform.Find(name);
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                return null;
            }
            return PlayerLoop.Roots().SelectMany(r => r.SelfAndDescendants(false)).FirstOrDefault(go => go.name == name);
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (inScene && activeInHierarchy) Deactivate();
            foreach (var child in transformField.children.ToArray()) child.gameObject.DestroyNow();
            // the components go in the reverse order of their making, the first one (often a singleton) last
            for (int i = components.Count - 1; i >= 0; i--) components[i].DestroyComponent(false);
            if (transformField.parent != null) transformField.Detach();
            PlayerLoop.RemoveRoot(this);
            destroyed = true;
            transformField.destroyed = true;
        }
    }
}
