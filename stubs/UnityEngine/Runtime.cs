// Stand-in for Unity's runtime services: Time, Application (levels), Debug (to standard error), PlayerPrefs (a file),
// Screen, Input, SystemInfo, the yield instructions and the script attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        static float scale = 1f;
        internal static float fixedAccumulator;
        static float levelLoadTime;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; }
        public static float maximumDeltaTime { get; set; }
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
        public static float timeScale { get { return scale; } set { scale = Math.Max(0f, value); } }

        static Time() { Reset(); }

        internal static void Reset()
        {
            scale = 1f; time = 0f; deltaTime = 0f; unscaledDeltaTime = 0f; realtimeSinceStartup = 0f; frameCount = 0;
            fixedDeltaTime = 0.02f; maximumDeltaTime = 1f / 3f; fixedAccumulator = 0f; levelLoadTime = 0f;
        }

        internal static void Advance(float step)
        {
            unscaledDeltaTime = step;
            realtimeSinceStartup += step;
            deltaTime = step * scale;
            time += deltaTime;
            frameCount++;
        }

        internal static void LevelLoaded() { levelLoadTime = time; }
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1, WindowsPlayer = 2, WindowsWebPlayer = 5,
        WindowsEditor = 7, IPhonePlayer = 8, XBOX360 = 10, Android = 11
    }

    public enum NetworkReachability { NotReachable = 0 }

    public static class Application
    {
        static readonly List<string> levelNames = new List<string>();
        static readonly Dictionary<string, Action> levelBuilders = new Dictionary<string, Action>();
        static string pendingLevel;
        static AsyncOperation pendingOperation;

        public static bool isPlaying { get { return true; } }
        public static bool isQuitting { get; private set; }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static NetworkReachability internetReachability { get { return NetworkReachability.NotReachable; } }
        public static int targetFrameRate { get; set; }
        public static string loadedLevelName { get; private set; }
        public static int loadedLevel { get { return LevelIndex(loadedLevelName); } }
        public static string version { get { return "1.0"; } }
        public static string bundleIdentifier { get { return "com.game.robocop"; } }
        public static string temporaryCachePath { get { return Path.Combine(persistentDataPath, "cache"); } }

        /// <summary>The folder named by GAME_DATA_PATH, else ./data.</summary>
        public static string persistentDataPath
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Directory.GetCurrentDirectory(), "data");
                Directory.CreateDirectory(p);
                return p;
            }
        }

        static Application() { Reset(); }

        internal static void Reset()
        {
            levelNames.Clear(); levelBuilders.Clear();
            levelNames.Add("Start");
            loadedLevelName = "Start";
            pendingLevel = null; pendingOperation = null; isQuitting = false;
        }

        /// <summary>Names a level and what builds it (the host's part: level 0 is the first scene). Other levels load
        /// the objects of their stand-in prefab Resources/Levels/NAME where the project ships one, else empty.</summary>
        public static void AddLevel(string name, Action build)
        {
            if (!levelNames.Contains(name)) levelNames.Add(name);
            levelBuilders[name] = build;
        }

        static int LevelIndex(string name)
        {
            int i = levelNames.IndexOf(name);
            if (i < 0) { levelNames.Add(name); i = levelNames.Count - 1; }
            return i;
        }

        public static void LoadLevel(int index) { LoadLevel(index < levelNames.Count ? levelNames[index] : "Level" + index); }
        public static void LoadLevel(string name) { pendingLevel = name; pendingOperation = null; }
        public static AsyncOperation LoadLevelAsync(string name)
        {
            pendingLevel = name;
            return pendingOperation = new AsyncOperation();
        }

        // at the end of the frame: the old scene goes, the new one is built (empty unless the host named a builder)
        internal static void FinishLevelLoad()
        {
            if (pendingLevel == null) return;
            var name = pendingLevel; var op = pendingOperation;
            pendingLevel = null; pendingOperation = null;
            PlayerLoop.ClearScene();
            loadedLevelName = name;
            LevelIndex(name);
            Time.LevelLoaded();
            Action build;
            if (levelBuilders.TryGetValue(name, out build)) build();
            else LoadLevelStandIn(name);
            PlayerLoop.SendToAll("OnLevelWasLoaded", loadedLevel);
            if (op != null) { op.progress = 1f; op.isDone = true; }
        }

        // a level's objects, where the project ships a stand-in for that scene as a prefab (Resources/Levels/NAME)
        static void LoadLevelStandIn(string name)
        {
            var level = Resources.Load("Levels/" + name) as GameObject;
            if (level == null) return;
            var root = (GameObject)Object.Instantiate(level);
            root.name = level.name;
        }

        public static void Quit()
        {
            if (isQuitting) return;
            isQuitting = true;
            PlayerLoop.SendToAll("OnApplicationQuit", null);
        }

        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
    }

    public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        static void Write(LogType type, object message)
        {
            var text = message == null ? "Null" : message.ToString();
            Console.Error.WriteLine("[" + type + "] " + text);
        }

        public static void Log(object message) { Write(LogType.Log, message); }
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogException(Exception e) { PlayerLoop.Exceptions.Add(e); Write(LogType.Exception, e); }

        // drawing is the renderer's: nothing is drawn
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    /// <summary>Preferences kept in a file under Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (var line in File.ReadAllLines(FilePath))
                    {
                        int i = line.IndexOf('=');
                        if (i > 0) values[Uri.UnescapeDataString(line.Substring(0, i))] = Uri.UnescapeDataString(line.Substring(i + 1));
                    }
                return values;
            }
        }

        internal static void Reload() { values = null; }

        public static void Save()
        {
            File.WriteAllLines(FilePath, Values.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
        }

        static void Set(string key, string value) { Values[key] = value; Save(); }

        public static void SetInt(string key, int value) { Set(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        public static int GetInt(string key, int defaultValue) { string v; int r; return Values.TryGetValue(key, out v) && int.TryParse(v, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out r) ? r : defaultValue; }
    }

    public enum ScreenOrientation { LandscapeLeft = 3 }

    public static class Screen
    {
        public static int width { get; set; }
        public static int height { get; set; }
        public static ScreenOrientation orientation { get; set; }
        static Screen() { width = 1280; height = 720; orientation = ScreenOrientation.LandscapeLeft; }
    }

    public enum KeyCode { Escape = 27 }

    /// <summary>The device's input: keys the host presses for the current frame; no touches unless the host gives them.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>(), nextDown = new HashSet<KeyCode>();
        public static bool multiTouchEnabled { get; set; }

        /// <summary>The host presses and releases a key during the next frame (the device's back key is Escape).</summary>
        public static void PressKey(KeyCode key) { nextDown.Add(key); }

        internal static void BeginFrame()
        {
            up.Clear(); up.UnionWith(down); down.Clear();
            down.UnionWith(nextDown); nextDown.Clear();
        }

        public static bool GetKeyUp(KeyCode k) { return up.Contains(k); }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Stand-in device"; } }
        public static int graphicsShaderLevel { get { return 30; } }
    }

    // --- yield instructions ---

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        internal static AsyncOperation Done() { return new AsyncOperation { isDone = true, progress = 1f }; }
    }

    /// <summary>The network is the device's: a request never reaches anything and ends with an error.</summary>
    public class WWW : IDisposable
    {
        public bool isDone { get { return true; } }
        public void Dispose() { }
    }

    // --- attributes ---

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }

    public class PropertyAttribute : Attribute { }
}
