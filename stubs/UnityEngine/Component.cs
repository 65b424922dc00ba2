// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: the messages the player loop sends, coroutines, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        GameObject owner;

        internal void Bind(GameObject go) { owner = go; }

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public new string name { get { return owner.name; } set { owner.name = value; } }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return owner.GetComponentsInChildren<T>(includeInactive); }

        public Renderer renderer { get { return owner.renderer; } }
        public Collider collider { get { return owner.collider; } }
        public Rigidbody rigidbody { get { return owner.rigidbody; } }
        public Camera camera { get { return owner.camera; } }
        public Animation animation { get { return owner.animation; } }
        public Light light { get { return owner.light; } }

        public void SendMessage(string methodName) { owner.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { owner.SendMessage(methodName, value); }
        public void SendMessage(string methodName, SendMessageOptions options) { owner.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { owner.SendMessage(methodName, value, options); }
        public void BroadcastMessage(string methodName) { owner.BroadcastMessage(methodName); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { owner.BroadcastMessage(methodName, parameter, options); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { owner.BroadcastMessage(methodName, options); }
        public void SendMessageUpwards(string methodName) { owner.SendMessageUpwards(methodName); }
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { owner.SendMessageUpwards(methodName, value, options); }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (this is Transform) { owner.DestroyNow(); return; }
            DestroyComponent(true);
        }

        internal virtual void DestroyComponent(bool detach)
        {
            if (detach) owner.components.Remove(this);
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        internal bool awoken, started, running;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (!awoken || destroyed || !gameObject.activeInHierarchy) return;
                if (value) Enable(); else Disable();
            }
        }

        internal void OnBecameActive()
        {
            if (destroyed) return;
            if (!awoken)
            {
                awoken = true;
                PlayerLoop.Register(this);
                Messages.Call(this, "Awake");
                if (destroyed || !gameObject.activeInHierarchy) return;
            }
            if (m_Enabled) Enable();
        }

        internal void OnBecameInactive()
        {
            Disable();
            OnDeactivated();
        }

        internal virtual void OnDeactivated() { }

        void Enable()
        {
            if (running) return;
            running = true;
            Messages.Call(this, "OnEnable");
        }

        void Disable()
        {
            if (!running) return;
            running = false;
            Messages.Call(this, "OnDisable");
        }

        internal override void DestroyComponent(bool detach)
        {
            if (destroyed) return;
            Disable();
            OnDeactivated();
            if (awoken) Messages.Call(this, "OnDestroy");
            PlayerLoop.Unregister(this);
            base.DestroyComponent(detach);
        }
    }

    public class MonoBehaviour : Behaviour
    {
        // --- coroutines ---

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            if (destroyed || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return PlayerLoop.StartCoroutine(this, routine, null);
        }
        public void StopCoroutine(string methodName) { PlayerLoop.StopCoroutines(this, c => c.methodName == methodName); }
        public void StopAllCoroutines() { PlayerLoop.StopCoroutines(this, c => true); }

        internal override void OnDeactivated() { StopAllCoroutines(); }

        // --- Invoke ---

        public void Invoke(string methodName, float time) { PlayerLoop.AddInvoke(this, methodName, time, -1f); }

        internal override void DestroyComponent(bool detach)
        {
            base.DestroyComponent(detach);
            PlayerLoop.CancelInvokes(this, null);
        }
    }

    // message dispatch by method name, found by reflection as Unity does
    static class Messages
    {
        static readonly Dictionary<string, MethodInfo> cache = new Dictionary<string, MethodInfo>();

        public static MethodInfo Find(Type type, string name, int args)
        {
            var key = type.AssemblyQualifiedName + "|" + name + "|" + args;
            MethodInfo m;
            if (cache.TryGetValue(key, out m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && !mi.IsGenericMethodDefinition)
                    {
                        int n = mi.GetParameters().Length;
                        if (n == args || (args == 1 && n == 0)) { m = mi; if (n == args) break; }
                    }
            return cache[key] = m;
        }

        // calls a message on one behaviour; exceptions are logged and the loop goes on, as in Unity
        public static bool Call(Behaviour b, string name) { return Invoke(b, name, null, 0); }

        public static bool Invoke(Component c, string name, object arg, int args)
        {
            var m = Find(c.GetType(), name, args);
            if (m == null) return false;
            try
            {
                var result = m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg });
                var routine = result as IEnumerator;
                if (routine != null && c is MonoBehaviour && !c.destroyed && c.gameObject.activeInHierarchy)
                    PlayerLoop.StartCoroutine((MonoBehaviour)c, routine, name);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return true;
        }

        public static bool Send(GameObject go, string name, object arg)
        {
            bool received = false;
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour && !c.destroyed) received |= Invoke(c, name, arg, 1);
            return received;
        }
    }
}
