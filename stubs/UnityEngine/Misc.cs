// Engine stand-in: audio, animation, cameras and renderers keep their state only (no output);
// Ping pings for real; AndroidJavaClass/AndroidJavaObject stand for the device's Java side and
// GUI/GUILayout for the renderer: each of their calls is logged and returns the default.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string t) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int min, int max) { } }
    [AttributeUsage(AttributeTargets.Class)] public class AddComponentMenu : Attribute { public AddComponentMenu(string menu) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type a, Type b) { m_Type0 = a; m_Type1 = b; }
    }

    public struct Resolution { public int width, height, refreshRate; }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }
        public float time { get; set; }
        /// <summary>The clips started here, in order; nothing is heard.</summary>
        public readonly List<AudioClip> played = new List<AudioClip>();
        public void Play() { isPlaying = clip != null; if (clip != null) played.Add(clip); }
        /// <summary>
        /// The delay is ignored here and the clip counts as started at once; in Unity the delay is
        /// counted in samples before playback.
        /// </summary>
        public void Play(ulong delay) => Play();
        public void Stop() => isPlaying = false;
        public void Pause() => isPlaying = false;
        public static void PlayClipAtPoint(AudioClip c, Vector3 position) => Debug.Log("PlayClipAtPoint " + c?.name);
        public static void PlayClipAtPoint(AudioClip c, Vector3 position, float volume) => PlayClipAtPoint(c, position);
    }

    public class RuntimeAnimatorController : Object { }
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1;
        public AnimatorControllerParameter[] parameters { get; set; } = new AnimatorControllerParameter[0];
        public string playing { get; private set; }
        public void SetInteger(string name, int value) => values[name] = value;
        public void SetBool(string name, bool value) => values[name] = value;
        /// <summary>
        /// The trigger stays true until overwritten; Unity's controller resets a trigger once a
        /// transition consumes it.
        /// </summary>
        public void SetTrigger(string name) => values[name] = true;
        public int GetInteger(string name) => values.TryGetValue(name, out object v) ? (int)v : 0;
        public bool GetBool(string name) => values.TryGetValue(name, out object v) && (bool)v;
        public void Play(string state) => playing = state;
        /// <summary>
        /// Layer and normalized time are ignored by these overloads, which only record the state
        /// name.
        /// </summary>
        public void Play(string state, int layer) => playing = state;
        public void Play(string state, int layer, float normalizedTime) => playing = state;
    }
    public class AnimatorControllerParameter { public string name; }
    public class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);
        /// <summary>
        /// Any camera found counts as main here, whereas Unity returns the first enabled camera
        /// tagged MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectOfType<Camera>();
        public bool orthographic { get; set; }
    }

    public class LineRenderer : Component
    {
        Vector3[] points = new Vector3[2];
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public float startWidth { get; set; } = 1;
        public float endWidth { get; set; } = 1;
        public void SetVertexCount(int n) => positionCount = n;
        public void SetPosition(int i, Vector3 p) => points[i] = p;
        public Vector3 GetPosition(int i) => points[i];
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        /// <summary>
        /// The colours are dropped here; Unity's SetColors sets the start and end colours.
        /// </summary>
        public void SetColors(Color a, Color b) { }
    }

    public class Collider : Component { public bool enabled { get; set; } = true; }

    /// <summary>A real ICMP ping through the system's network stack.</summary>
    public sealed class Ping
    {
        volatile bool done;
        public string ip { get; }
        public int time { get; private set; } = -1;
        public bool isDone => done;
        public Ping(string address)
        {
            ip = address;
            var th = new System.Threading.Thread(() =>
            {
                try
                {
                    using (var p = new System.Net.NetworkInformation.Ping())
                    {
                        var r = p.Send(address, 2000);
                        if (r.Status == System.Net.NetworkInformation.IPStatus.Success) time = (int)r.RoundtripTime;
                    }
                }
                catch (Exception e) { Debug.Log("Ping " + address + ": " + e.Message); }
                done = true;
            }) { IsBackground = true };
            th.Start();
        }
        public void DestroyPing() { }
    }

    public class AndroidJavaObject : IDisposable
    {
        protected readonly string className;
        public AndroidJavaObject(string className, params object[] args) { this.className = className; Debug.Log("AndroidJavaObject " + className); }
        static string Args(object[] a) => string.Join(", ", (a ?? new object[0]).Select(x => x?.ToString() ?? "null"));
        public void Call(string method, params object[] args) => Debug.Log("AndroidJava " + className + "." + method + "(" + Args(args) + ")");
        public T Call<T>(string method, params object[] args) { Call(method, args); return default; }
        public void CallStatic(string method, params object[] args) => Call(method, args);
        public T CallStatic<T>(string method, params object[] args) => Call<T>(method, args);
        public T Get<T>(string field) { Debug.Log("AndroidJava " + className + "." + field); return default; }
        public T GetStatic<T>(string field) => Get<T>(field);
        public void Set<T>(string field, T value) => Debug.Log("AndroidJava " + className + "." + field + " = " + value);
        public void Dispose() { }
    }
    public class AndroidJavaClass : AndroidJavaObject { public AndroidJavaClass(string className) : base(className) { } }

    public class GUILayoutOption { }
    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static bool Button(Rect r, string text) { Debug.Log("GUI.Button " + text); return false; }
        public static string TextField(Rect r, string text) => text;
    }
    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) => Debug.Log("GUILayout.Label " + text);
        public static bool Button(string text, params GUILayoutOption[] options) { Debug.Log("GUILayout.Button " + text); return false; }
        public static GUILayoutOption Width(float w) => new GUILayoutOption();
        public static GUILayoutOption Height(float h) => new GUILayoutOption();
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name; public int buildIndex; public bool isLoaded;
        /// <summary>
        /// The roots of every live object are returned, whichever Scene value this is called on,
        /// including objects kept with DontDestroyOnLoad.
        /// </summary>
        public GameObject[] GetRootGameObjects() => Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).Select(t => t.gameObject).ToArray();
    }
    public enum LoadSceneMode { Single, Additive }
    /// <summary>
    /// Scenes are built by the host; loading one by name runs the builder the host registered for it.
    /// A single load first destroys the objects at the root, but those kept with DontDestroyOnLoad.
    /// </summary>
    public static class SceneManager
    {
        public static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static Scene active = new Scene { name = "Main", isLoaded = true };
        public static Scene GetActiveScene() => active;
        public static void LoadScene(string name) => LoadScene(name, LoadSceneMode.Single);
        /// <summary>
        /// Destroying the old roots and running the builder both happen within this call, while
        /// Unity completes LoadScene in the next frame.
        /// </summary>
        public static void LoadScene(string name, LoadSceneMode mode)
        {
            Debug.Log("LoadScene " + name);
            if (mode == LoadSceneMode.Single)
                foreach (GameObject g in active.GetRootGameObjects()) if (!Object.kept.Contains(g)) Object.DestroyImmediate(g);
            active = new Scene { name = name, isLoaded = true };
            if (builders.TryGetValue(name, out Action build)) build();
        }
    }
}
