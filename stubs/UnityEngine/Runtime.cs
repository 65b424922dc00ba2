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
        public static float unscaledTime { get { return realtimeSinceStartup; } }
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; }
        public static float maximumDeltaTime { get; set; }
        public static float smoothDeltaTime { get { return deltaTime; } }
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
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5,
        WindowsEditor = 7, IPhonePlayer = 8, XBOX360 = 10, PS3 = 9, Android = 11, LinuxPlayer = 13, WP8Player = 18,
        XBOX = 10
    }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
        static readonly List<string> levelNames = new List<string>();
        static readonly Dictionary<string, Action> levelBuilders = new Dictionary<string, Action>();
        static string pendingLevel;
        static AsyncOperation pendingOperation;

        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool isQuitting { get; private set; }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static NetworkReachability internetReachability { get { return NetworkReachability.NotReachable; } }
        public static int targetFrameRate { get; set; }
        public static string loadedLevelName { get; private set; }
        public static int loadedLevel { get { return LevelIndex(loadedLevelName); } }
        public static bool isLoadingLevel { get { return pendingLevel != null; } }
        public static string version { get { return "1.0"; } }
        public static string bundleIdentifier { get { return "com.game.robocop"; } }
        public static string dataPath { get { return AppContext.BaseDirectory; } }
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
        public static string temporaryCachePath { get { return Path.Combine(persistentDataPath, "cache"); } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }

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
        public static AsyncOperation LoadLevelAsync(int index) { return LoadLevelAsync(index < levelNames.Count ? levelNames[index] : "Level" + index); }
        public static AsyncOperation LoadLevelAsync(string name)
        {
            pendingLevel = name;
            return pendingOperation = new AsyncOperation();
        }
        public static void LoadLevelAdditive(string name) { Action b; if (levelBuilders.TryGetValue(name, out b)) b(); }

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
        public static void ExternalCall(string functionName, params object[] args) { }

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static void RegisterLogCallback(LogCallback handler) { Debug.callback = handler; }
        public static void RegisterLogCallbackThreaded(LogCallback handler) { Debug.callback = handler; }
    }

    public enum SystemLanguage { English = 10, Russian = 30, German = 15, French = 14, Spanish = 34, Italian = 21, Japanese = 22, Korean = 23, Chinese = 6, Portuguese = 28, Unknown = 42 }
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        internal static Application.LogCallback callback;
        public static bool isDebugBuild { get { return true; } }

        static void Write(LogType type, object message)
        {
            var text = message == null ? "Null" : message.ToString();
            Console.Error.WriteLine("[" + type + "] " + text);
            if (callback != null) callback(text, "", type);
        }

        public static void Log(object message) { Write(LogType.Log, message); }
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogException(Exception e) { PlayerLoop.Exceptions.Add(e); Write(LogType.Exception, e); }
        public static void LogException(Exception e, Object context) { LogException(e); }
        public static void Break() { }

        // drawing is the renderer's: nothing is drawn
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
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

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void SetInt(string key, int value) { Set(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Set(key, value.ToString("R", System.Globalization.CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { string v; int r; return Values.TryGetValue(key, out v) && int.TryParse(v, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out r) ? r : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { string v; float r; return Values.TryGetValue(key, out v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out r) ? r : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { string v; return Values.TryGetValue(key, out v) ? v : defaultValue; }
    }

    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }

    public static class Screen
    {
        public static int width { get; set; }
        public static int height { get; set; }
        public static float dpi { get { return 320f; } }
        public static ScreenOrientation orientation { get; set; }
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
        public static int sleepTimeout { get; set; }
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
        static Screen() { width = 1280; height = 720; orientation = ScreenOrientation.LandscapeLeft; }
    }

    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Menu = 319 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public float deltaTime;
        public int tapCount;
        public TouchPhase phase;
    }

    /// <summary>The device's input: keys the host presses for the current frame; no touches unless the host gives them.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>(), nextDown = new HashSet<KeyCode>();
        public static bool multiTouchEnabled { get; set; }
        public static int touchCount { get { return 0; } }
        public static Touch[] touches { get { return new Touch[0]; } }
        public static Touch GetTouch(int i) { throw new ArgumentOutOfRangeException("i"); }
        public static Vector3 mousePosition { get; set; }
        public static Vector3 acceleration { get { return new Vector3(0f, 0f, -1f); } }
        public static bool GetMouseButton(int b) { return false; }
        public static bool GetMouseButtonDown(int b) { return false; }
        public static bool GetMouseButtonUp(int b) { return false; }

        /// <summary>The host presses and releases a key during the next frame (the device's back key is Escape).</summary>
        public static void PressKey(KeyCode key) { nextDown.Add(key); }

        internal static void BeginFrame()
        {
            up.Clear(); up.UnionWith(down); down.Clear();
            down.UnionWith(nextDown); nextDown.Clear();
        }

        public static bool GetKeyDown(KeyCode k) { return down.Contains(k); }
        public static bool GetKeyUp(KeyCode k) { return up.Contains(k); }
        public static bool GetKey(KeyCode k) { return down.Contains(k); }
        public static float GetAxis(string name) { return 0f; }
    }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Stand-in device"; } }
        public static string deviceName { get { return "stand-in"; } }
        public static string deviceUniqueIdentifier { get { return "00000000000000000000000000000000"; } }
        public static string operatingSystem { get { return "Android OS (stand-in)"; } }
        public static int graphicsShaderLevel { get { return 30; } }
        public static int systemMemorySize { get { return 2048; } }
        public static int graphicsMemorySize { get { return 512; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static string graphicsDeviceName { get { return "stand-in renderer"; } }
        public static bool supportsImageEffects { get { return true; } }
        public static bool supportsRenderTextures { get { return true; } }
        public static DeviceType deviceType { get { return DeviceType.Handheld; } }
    }

    // --- yield instructions ---

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; }
        internal static AsyncOperation Done() { return new AsyncOperation { isDone = true, progress = 1f }; }
    }

    /// <summary>The network is the device's: a request never reaches anything and ends with an error.</summary>
    public class WWW : IDisposable
    {
        public WWW(string url) { this.url = url; }
        public WWW(string url, WWWForm form) { this.url = url; }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers) { this.url = url; }
        public string url { get; private set; }
        public bool isDone { get { return true; } }
        public string error { get { return "network not available"; } }
        public string text { get { return ""; } }
        public byte[] bytes { get { return new byte[0]; } }
        public float progress { get { return 1f; } }
        public Texture2D texture { get { return new Texture2D(1, 1); } }
        public void Dispose() { }
        public static string EscapeURL(string s) { return Uri.EscapeDataString(s ?? ""); }
    }

    public class WWWForm
    {
        public void AddField(string name, string value) { }
        public void AddField(string name, int value) { }
        public void AddBinaryData(string name, byte[] data) { }
        public Dictionary<string, string> headers { get { return new Dictionary<string, string>(); } }
        public byte[] data { get { return new byte[0]; } }
    }

    // --- attributes ---

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public RequireComponent(Type t) { } public RequireComponent(Type t, Type t2) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string t) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class MultilineAttribute : Attribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string h) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float h) { } }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string name) { } }
    [AttributeUsage(AttributeTargets.Method)] public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute { }

    public class PropertyAttribute : Attribute { }
}
