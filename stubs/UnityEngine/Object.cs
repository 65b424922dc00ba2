// Stand-in for UnityEngine.Object: Unity's null rules, Instantiate (deep copy of a hierarchy), Destroy, DontDestroyOnLoad, Find*.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { DontSave = 4, HideAndDontSave = 13 }

    public class Object
    {
        static int nextId = 1;
        readonly int id = nextId++;
        string objectName = "";
        internal bool destroyed;

        public string name { get { return objectName; } set { objectName = value ?? ""; } }
        public HideFlags hideFlags { get; set; }
        public override int GetHashCode() { return id; }
        public override bool Equals(object o) { return CompareBaseObjects(this, o as Object) && (o == null || o is Object); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        static bool CompareBaseObjects(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator ==(Object a, Object b) { return CompareBaseObjects(a, b); }
        public static bool operator !=(Object a, Object b) { return !CompareBaseObjects(a, b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        // --- creation and destruction ---

        public static Object Instantiate(Object original) { return Cloner.Clone(original, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, null); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            PlayerLoop.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            obj.DestroyNow();
        }
        public static void DestroyObject(Object obj) { Destroy(obj); }

        internal virtual void DestroyNow() { destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        // --- finding ---

        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static Object[] FindObjectsOfType(Type type) { return SceneObjects(type, false).ToArray(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return SceneObjects(typeof(T), false).Cast<T>().ToArray(); }
        public static Object[] FindSceneObjectsOfType(Type type) { return SceneObjects(type, false).ToArray(); }

        internal static IEnumerable<Object> SceneObjects(Type type, bool includeInactive)
        {
            foreach (var root in PlayerLoop.Roots())
                foreach (var go in root.SelfAndDescendants(includeInactive))
                {
                    if (type.IsInstanceOfType(go)) yield return go;
                    foreach (var c in go.components.ToArray())
                        if (type.IsInstanceOfType(c) && (includeInactive || !(c is Behaviour) || ((Behaviour)c).enabled)) yield return c;
                }
        }
    }

    // deep copy of a GameObject hierarchy and its components' serialized fields, references inside the copy remapped
    static class Cloner
    {
        public static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var go = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
            if (go == null)
            {
                var copy = (Object)CreateInstance(original.GetType());
                CopyFields(original, copy, new Dictionary<Object, Object>(), 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            var clone = CopyHierarchy(go, null, map);
            foreach (var pair in map)
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map, 0);
            clone.name = go.name + "(Clone)";
            if (position.HasValue) clone.transform.position = position.Value;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            clone.EnterScene();
            return original is Component ? map[original] : clone;
        }

        static GameObject CopyHierarchy(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var dst = new GameObject(src.name, parent == null);
            map[src] = dst;
            dst.activeSelfField = src.activeSelf;
            dst.tag = src.tag;
            dst.layer = src.layer;
            map[src.transform] = dst.transform;
            if (parent != null) dst.transform.AttachTo(parent);
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var copy = (Component)CreateInstance(c.GetType());
                copy.Bind(dst);
                dst.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform.children.ToArray())
                CopyHierarchy(child.gameObject, dst.transform, map);
            return dst;
        }

        internal static object CreateInstance(Type t)
        {
            return Activator.CreateInstance(t, true);
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] SerializedFields(Type type)
        {
            FieldInfo[] result;
            if (fieldCache.TryGetValue(type, out result)) return result;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) list.Add(f);
                }
            return fieldCache[type] = list.ToArray();
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in SerializedFields(src.GetType()))
            {
                object v;
                if (TryCloneValue(f.GetValue(src), f.FieldType, map, depth, out v)) f.SetValue(dst, v);
            }
        }

        static bool TryCloneValue(object v, Type declared, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = v;
            if (v == null) return !typeof(Delegate).IsAssignableFrom(declared) && depth < 7;
            var t = v.GetType();
            if (v is Object)
            {
                Object mapped;
                if (map.TryGetValue((Object)v, out mapped)) result = mapped;
                return true;
            }
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return true;
            if (depth >= 7 || v is Delegate) return false;
            if (t.IsArray)
            {
                var a = (Array)v;
                var copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { object e; if (TryCloneValue(a.GetValue(i), t.GetElementType(), map, depth + 1, out e)) copy.SetValue(e, i); }
                result = copy;
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) { object ce; TryCloneValue(e, t.GetGenericArguments()[0], map, depth + 1, out ce); l.Add(ce); }
                result = l;
                return true;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                var copy = CreateInstance(t);
                CopyFields(v, copy, map, depth + 1);
                result = copy;
                return true;
            }
            return false;
        }
    }
}
