// Stand-in for UnityEngine.Resources and TextAsset: loads from the Resources/ folder beside the binaries:
// .txt/.bytes files as TextAsset, .prefab files (the text form below) as GameObject templates, and for art a blank
// placeholder of the asked type.
//
// Prefab text form, one line per object:   path/under/root: ComponentType OtherType
// followed by indented lines for an inspector field the code needs:   ComponentType.field=value
// A value is a number, a bool, an enum name, "x,y[,z[,w]]" for vectors and colours, text for strings,
// "@path" for an object of the prefab (or "@path:Type" for one of its components), "a|b|c" for an array or list,
// a Resources path for an asset (texture, material...), "{field=value;field=value}" for a [Serializable] class or
// struct, "time,value[,inTangent,outTangent]|..." for an AnimationCurve.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() { data = new byte[0]; }
        internal TextAsset(string name, byte[] data) { this.name = name; this.data = data; }
        public string text { get { return Encoding.UTF8.GetString(data); } }
        public byte[] bytes { get { return data; } }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        /// <summary>The Resources folder (beside the binaries).</summary>
        public static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        internal static void ClearCache() { cache.Clear(); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type type)
        {
            var key = path + "|" + type.FullName;
            Object result;
            if (cache.TryGetValue(key, out result) && result) return result;
            result = LoadFile(path, type);
            if (result == null && IsArt(type)) result = Placeholder(path, type);
            if (result != null) cache[key] = result;
            return result;
        }

        static Object LoadFile(string path, Type type)
        {
            var basePath = Path.Combine(Root, path.Replace('\\', '/'));
            if ((type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) && File.Exists(basePath + ".prefab"))
            {
                var go = Prefab.Parse(Path.GetFileName(path), File.ReadAllLines(basePath + ".prefab"));
                if (type == typeof(Object) || type == typeof(GameObject)) return go;
                return go.GetComponent(type);
            }
            if (type == typeof(Object) || type == typeof(TextAsset))
                foreach (var ext in new[] { ".txt", ".bytes", ".xml", ".json", ".csv", "" })
                    if (File.Exists(basePath + ext) && !Directory.Exists(basePath + ext))
                        return new TextAsset(Path.GetFileName(path), File.ReadAllBytes(basePath + ext));
            return null;
        }

        static bool IsArt(Type type)
        {
            return typeof(Texture).IsAssignableFrom(type) || type == typeof(Material) || type == typeof(Shader) || type == typeof(AudioClip)
                || type == typeof(Mesh) || type == typeof(AnimationClip) || type == typeof(PhysicMaterial) || type == typeof(Font);
        }

        static Object Placeholder(string path, Type type)
        {
            Object o = type == typeof(Texture) || type == typeof(Texture2D) ? new Texture2D(1, 1)
                : type == typeof(Material) ? new Material((Shader)null)
                : (Object)Activator.CreateInstance(type, true);
            o.name = Path.GetFileName(path);
            return o;
        }

        public static AsyncOperation UnloadUnusedAssets() { return AsyncOperation.Done(); }

        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            return Object.SceneObjects(type, true).Concat(cache.Values.Where(v => type.IsInstanceOfType(v))).Distinct().ToArray();
        }
    }

    static class Prefab
    {
        // splits at a separator outside braces
        static string[] SplitTop(string value, char separator)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '{') depth++;
                else if (value[i] == '}') depth--;
                else if (value[i] == separator && depth == 0) { parts.Add(value.Substring(start, i - start)); start = i + 1; }
            }
            parts.Add(value.Substring(start));
            return parts.ToArray();
        }

        static FieldInfo FindField(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            return null;
        }

        public static GameObject Parse(string name, string[] lines)
        {
            GameObject root = null;
            GameObject current = null;
            var byPath = new Dictionary<string, GameObject>();
            var fields = new List<KeyValuePair<GameObject, string>>();
            foreach (var raw in lines)
            {
                if (raw.Trim().Length == 0 || raw.TrimStart().StartsWith("#")) continue;
                if (char.IsWhiteSpace(raw[0]))
                {
                    fields.Add(new KeyValuePair<GameObject, string>(current, raw.Trim()));
                    continue;
                }
                int colon = raw.IndexOf(':');
                var path = (colon < 0 ? raw : raw.Substring(0, colon)).Trim();
                var types = colon < 0 ? new string[0] : raw.Substring(colon + 1).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (root == null)
                {
                    root = current = GameObject.CreateTemplate(path.Split('/')[0]);
                    byPath[path] = root;
                }
                else
                {
                    current = Ensure(root, path, byPath);
                }
                foreach (var t in types)
                {
                    if (t == "inactive") { current.activeSelfField = false; continue; }
                    var type = PlayerLoop.FindType(t);
                    if (type == null) throw new InvalidDataException("prefab " + name + ": unknown component type " + t);
                    if (type == typeof(Transform)) continue;
                    current.AddComponent(type);
                }
            }
            foreach (var f in fields) SetField(root, f.Key, f.Value, byPath, name);
            return root;
        }

        static GameObject Ensure(GameObject root, string path, Dictionary<string, GameObject> byPath)
        {
            GameObject go;
            if (byPath.TryGetValue(path, out go)) return go;
            int slash = path.LastIndexOf('/');
            var parent = slash < 0 ? root : Ensure(root, path.Substring(0, slash), byPath);
            go = new GameObject(path.Substring(slash + 1), false);
            go.transform.AttachTo(parent.transform);
            return byPath[path] = go;
        }

        static void SetField(GameObject root, GameObject go, string line, Dictionary<string, GameObject> byPath, string prefab)
        {
            int eq = line.IndexOf('=');
            var lhs = line.Substring(0, eq).Trim();
            var value = line.Substring(eq + 1);
            int dot = lhs.LastIndexOf('.');
            var typeName = lhs.Substring(0, dot);
            var member = lhs.Substring(dot + 1);
            object target;
            if (typeName == "GameObject") target = go;
            else
            {
                var type = PlayerLoop.FindType(typeName);
                target = go.components.FirstOrDefault(c => type != null && type.IsInstanceOfType(c));
            }
            if (target == null) throw new InvalidDataException("prefab " + prefab + ": no " + typeName + " on " + go.name);
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(member, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, Convert(value, f.FieldType, root, byPath)); return; }
                var p = t.GetProperty(member, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (p != null && p.CanWrite) { p.SetValue(target, Convert(value, p.PropertyType, root, byPath), null); return; }
            }
            throw new InvalidDataException("prefab " + prefab + ": " + typeName + " has no field " + member);
        }

        internal static object Convert(string value, Type type, GameObject root, Dictionary<string, GameObject> byPath)
        {
            var inv = CultureInfo.InvariantCulture;
            if (type == typeof(string)) return value.Replace("\\n", "\n");
            if (type == typeof(AnimationCurve))
                return new AnimationCurve(SplitTop(value, '|').Select(k => k.Split(',').Select(n => float.Parse(n.Trim(), inv)).ToArray())
                    .Select(n => n.Length >= 4 ? new Keyframe(n[0], n[1], n[2], n[3]) : new Keyframe(n[0], n[1])).ToArray());
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var et = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = value.Length == 0 ? new string[0] : SplitTop(value, '|');
                var arr = Array.CreateInstance(et, items.Length);
                for (int i = 0; i < items.Length; i++) arr.SetValue(Convert(items[i].Trim(), et, root, byPath), i);
                if (type.IsArray) return arr;
                var list = (IList)Activator.CreateInstance(type);
                foreach (var e in arr) list.Add(e);
                return list;
            }
            value = value.Trim();
            if (value.StartsWith("{") && value.EndsWith("}"))
            {
                // a [Serializable] class or struct: {field=value;field=value}
                var obj = Activator.CreateInstance(type, true);
                foreach (var pair in SplitTop(value.Substring(1, value.Length - 2), ';'))
                {
                    int eq = pair.IndexOf('=');
                    if (eq < 0) continue;
                    var f = FindField(type, pair.Substring(0, eq).Trim());
                    if (f == null) throw new InvalidDataException(type.Name + " has no field " + pair.Substring(0, eq).Trim());
                    f.SetValue(obj, Convert(pair.Substring(eq + 1), f.FieldType, root, byPath));
                }
                return obj;
            }
            if (typeof(Object).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject) && !value.StartsWith("@"))
                return Resources.Load(value, type);
            value = value.Trim();
            if (value.StartsWith("@"))
            {
                var refPath = value.Substring(1);
                string comp = null;
                int c = refPath.IndexOf(':');
                if (c >= 0) { comp = refPath.Substring(c + 1); refPath = refPath.Substring(0, c); }
                GameObject go;
                if (!byPath.TryGetValue(refPath, out go)) throw new InvalidDataException("prefab reference not found: " + value);
                if (type == typeof(GameObject)) return go;
                if (comp != null) return go.GetComponent(PlayerLoop.FindType(comp));
                return go.GetComponent(type);
            }
            if (type.IsEnum) return Enum.Parse(type, value);
            if (type == typeof(bool)) return bool.Parse(value);
            if (type == typeof(int)) return int.Parse(value, inv);
            if (type == typeof(float)) return float.Parse(value, inv);
            if (type == typeof(double)) return double.Parse(value, inv);
            var n = value.Split(',').Select(s => float.Parse(s.Trim(), inv)).ToArray();
            if (type == typeof(Vector2)) return new Vector2(n[0], n[1]);
            if (type == typeof(Vector3)) return new Vector3(n[0], n[1], n.Length > 2 ? n[2] : 0f);
            if (type == typeof(Vector4)) return new Vector4(n[0], n[1], n[2], n[3]);
            if (type == typeof(Color)) return new Color(n[0], n[1], n[2], n.Length > 3 ? n[3] : 1f);
            if (type == typeof(Quaternion)) return Quaternion.Euler(n[0], n[1], n[2]);
            if (type == typeof(Rect)) return new Rect(n[0], n[1], n[2], n[3]);
            return System.Convert.ChangeType(value, type, inv);
        }
    }
}
