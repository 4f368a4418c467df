// Engine stand-in: time, application, screen, input, logging and saved preferences.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        /// <summary>Game-clock seconds since start, advanced by the frame loop.</summary>
        public static float realtimeSinceStartup => unscaledTime;
        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            unscaledTime += dt;
            time += deltaTime;
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5,
        WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16
    }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);
        public static event LogCallback logMessageReceived;
        internal static void RaiseLog(string msg, string stack, LogType t) => logMessageReceived?.Invoke(msg, stack, t);

        /// <summary>This stand-in is a Linux player, so the code's Android and iOS branches stay out of the run.</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static string dataPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "Data");
        public static string streamingAssetsPath => dataPath + "/StreamingAssets";
        public static string persistentDataPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "persistent");
        public static string version { get; set; } = "1.0";
        public static string bundleIdentifier { get; set; } = "com.example.gamecentre";
        public static string identifier => bundleIdentifier;
        public static bool runInBackground { get; set; }
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static bool isPlaying => true;
        /// <summary>Set once Quit is called; the start's loop ends on it.</summary>
        public static bool quitRequested { get; private set; }
        /// <summary>
        /// Unity closes the player here; this stub only logs and raises the flag.
        /// </summary>
        public static void Quit() { Debug.Log("Application.Quit"); quitRequested = true; }
        public static readonly List<string> openedURLs = new List<string>();
        /// <summary>
        /// No browser opens, unlike Unity: the URL is logged and recorded in openedURLs.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); openedURLs.Add(url); }
        public static void CaptureScreenshot(string file) => ScreenCapture.CaptureScreenshot(file);
    }

    public static class ScreenCapture
    {
        /// <summary>The renderer is not here: the screenshot is a blank picture of the screen's size.</summary>
        public static void CaptureScreenshot(string file)
        {
            var tex = new Texture2D(Screen.width, Screen.height);
            // Unity writes a PNG; this stub writes JPEG bytes and resolves a relative name against
            // persistentDataPath.
            File.WriteAllBytes(Path.IsPathRooted(file) ? file : Path.Combine(Application.persistentDataPath, file), tex.EncodeToJPG());
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static int sleepTimeout { get; set; }
        /// <summary>
        /// The refresh rate is fixed at 60, while Unity reports the display's.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
    }

    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, A = 97, Mouse0 = 323, Mouse1 = 324 }

    /// <summary>No device input here: the inputs are settable by the caller.</summary>
    public static class Input
    {
        public static Vector3 mousePosition { get; set; }
        public static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
        public static bool GetKeyUp(KeyCode k) => keysUp.Contains(k);
    }

    public static class Debug
    {
        static readonly object gate = new object();
        public static bool echo = true;
        static void Write(object message, LogType type)
        {
            string text = message?.ToString() ?? "Null";
            lock (gate)
            {
                if (echo) Console.WriteLine((type == LogType.Log ? "" : type + ": ") + text);
            }
            // As in Unity, logMessageReceived is raised on the main thread only.
            if (System.Threading.Thread.CurrentThread.ManagedThreadId == EngineLoop.MainThreadId)
                Application.RaiseLog(text, type == LogType.Log ? string.Empty : Environment.StackTrace, type);
        }
        public static void Log(object message) => Write(message, LogType.Log);
        public static void Log(object message, Object context) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogWarning(object message, Object context) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        public static void LogError(object message, Object context) => Write(message, LogType.Error);
        public static void LogException(Exception e) => Write(e?.ToString(), LogType.Exception);
    }

    /// <summary>Saved preferences, kept in a file under Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null && loadedFrom == FilePath) return values;
                values = new Dictionary<string, string>();
                loadedFrom = FilePath;
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int i = line.IndexOf('\t');
                        if (i > 0) values[Unescape(line.Substring(0, i))] = Unescape(line.Substring(i + 1));
                    }
                return values;
            }
        }
        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char n = s[++i];
                sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
            }
            return sb.ToString();
        }
        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            var sb = new StringBuilder();
            foreach (var kv in Values) sb.Append(Escape(kv.Key)).Append('\t').Append(Escape(kv.Value)).Append('\n');
            File.WriteAllText(FilePath, sb.ToString());
        }
        /// <summary>
        /// Each setter writes the file at once, whereas Unity keeps changes in memory until Save is
        /// called or the application quits.
        /// </summary>
        static void Set(string key, string value) { Values[key] = value; Save(); }
        public static void SetString(string key, string value) => Set(key, value ?? string.Empty);
        public static void SetInt(string key, int value) => Set(key, value.ToString());
        public static void SetFloat(string key, float value) => Set(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public static string GetString(string key, string def = "") => Values.TryGetValue(key, out string v) ? v : def;
        /// <summary>
        /// Values are stored as text, so GetInt parses a value saved by SetString or SetFloat where
        /// it can, while Unity returns the default for a key stored as another type.
        /// </summary>
        public static int GetInt(string key, int def = 0) => Values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : def;
        public static float GetFloat(string key, float def = 0) =>
            Values.TryGetValue(key, out string v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : def;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
    }

    public static class Handheld
    {
        public static void Vibrate() => Debug.Log("Handheld.Vibrate");
    }

    public static class SystemInfo
    {
        public static string deviceModel => "Linux";
        public static string deviceName => Environment.MachineName;
    }
}

namespace UnityEngine.Internal
{
    static class CodePages
    {
        /// <summary>Unity's runtime knows gb2312; .NET needs the code-pages provider registered once.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register() => System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
    }
}
