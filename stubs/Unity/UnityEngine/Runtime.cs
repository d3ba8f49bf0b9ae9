// Stand-in for UnityEngine's runtime services: Debug (to standard output), Application (settings
// from GALRAVO_VERSION and GALRAVO_DATA; OpenURL and Quit recorded), PlayerPrefs (a file under
// persistentDataPath), Resources (files beside the program), Time (simulated), Input (keys the
// host presses for one frame), Screen, SceneManager and the attributes scripts carry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public static class Debug
    {
        static void Write(string prefix, object message) => Console.WriteLine(prefix + (message ?? "Null"));

        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);
    }

    public enum RuntimePlatform { Android = 11, LinuxPlayer = 13 }

    public enum UserAuthorization { WebCam = 1, Microphone = 2 }

    public static class Application
    {
        /// <summary>
        /// Read from GALRAVO_VERSION with a fixed fallback, and writable, whereas Unity's
        /// Application.version is read-only and comes from the build settings.
        /// </summary>
        public static string version = Environment.GetEnvironmentVariable("GALRAVO_VERSION") ?? "1.0.0";
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;

        static string _persistentDataPath;
        public static string persistentDataPath
        {
            get
            {
                if (_persistentDataPath == null)
                {
                    _persistentDataPath = Environment.GetEnvironmentVariable("GALRAVO_DATA")
                        ?? Path.Combine(Path.GetTempPath(), "galravo-data");
                    Directory.CreateDirectory(_persistentDataPath);
                }
                return _persistentDataPath;
            }
            // Unity's persistentDataPath has no setter. Here setting it also creates the folder
            // and makes PlayerPrefs reread its file from the new place on next use.
            set
            {
                _persistentDataPath = value;
                Directory.CreateDirectory(value);
                PlayerPrefs.Reload();
            }
        }

        /// <summary>The deep link the app was opened with (the host sets it), and links received while running.</summary>
        public static string absoluteURL = "";
        public static event Action<string> deepLinkActivated;

        /// <summary>Every URL opened, in order.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();
        public static bool QuitRequested { get; set; }
        static readonly HashSet<UserAuthorization> granted = new HashSet<UserAuthorization>();

        /// <summary>
        /// Unity hands the URL to the system to open. This stub only records and logs it.
        /// </summary>
        public static void OpenURL(string url)
        {
            OpenedUrls.Add(url);
            Debug.Log("OpenURL: " + url);
        }

        /// <summary>
        /// Unity stops the player. Here only QuitRequested is set, and the run goes on.
        /// </summary>
        public static void Quit()
        {
            QuitRequested = true;
            Debug.Log("Application.Quit");
        }

        public static bool HasUserAuthorization(UserAuthorization mode) => granted.Contains(mode);

        /// <summary>The user's answer is a device matter: this stand-in grants it.</summary>
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            granted.Add(mode);
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, object>();
                }
                return values;
            }
        }

        internal static void Reload() => values = null;

        /// <summary>
        /// Every change rewrites the whole JSON file at once, whereas Unity keeps changes in memory
        /// until Save or a normal quit.
        /// </summary>
        static void Set(string key, object value) { Values[key] = value; Save(); }

        public static void SetString(string key, string value) => Set(key, value);
        public static void SetInt(string key, int value) => Set(key, value);
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && (v is long || v is int) ? Convert.ToInt32(v) : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
        public override string ToString() => text;
    }

    public static class Resources
    {
        /// <summary>Folder the resources are read from: Resources/ beside the program.</summary>
        public static string Folder = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type type)
        {
            string dir = Path.GetDirectoryName(Path.Combine(Folder, path));
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault();
            if (file == null) return null;
            if (type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(Sprite))
            {
                var tex = new Texture2D(2, 2);
                tex.LoadImage(File.ReadAllBytes(file));
                tex.name = Path.GetFileNameWithoutExtension(file);
                if (type == typeof(Sprite)) return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                return tex;
            }
            // A request for plain Object always yields a TextAsset of the file's text, even for an
            // image file, whereas Unity returns the asset as imported. Any other type gives null
            // here.
            if (type == typeof(TextAsset) || type == typeof(Object)) return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };
            return null;
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        /// <summary>
        /// Settable, and added to time only when Advance is called, whereas Unity's deltaTime is
        /// read-only and measured each frame.
        /// </summary>
        public static float deltaTime { get; set; } = 1f / 60f;

        internal static void Advance()
        {
            time += deltaTime;
        }
    }

    public enum KeyCode { None = 0, Tab = 9 }

    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        /// <summary>The host presses a key: GetKeyDown answers true during the next frame.</summary>
        public static void PressKey(KeyCode key) { down.Add(key); }

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        internal static void EndFrame() => down.Clear();
    }

    public enum ScreenOrientation { Portrait = 1, LandscapeLeft = 3 }

    public static class Screen
    {
        /// <summary>
        /// Settable with fixed defaults, whereas Unity's Screen.width and height are read-only and
        /// report the actual window.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type a, Type b) { m_Type0 = a; m_Type1 = b; }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// A class compared by reference, whereas Unity's Scene is a struct.
    /// </summary>
    public sealed class Scene
    {
        public Scene(string name) { this.name = name; }
        public string name { get; }
        public GameObject[] GetRootGameObjects() =>
            GameObject.AllLive().Where(g => g.scene == this && g.transform.parent == null).ToArray();
    }

    public static class SceneManager
    {
        /// <summary>The active scene.</summary>
        internal static Scene activeScene = new Scene("");

        public static Scene GetActiveScene() => activeScene;

        /// <summary>Makes the named scene the active one: objects of the old scene go, but those kept with DontDestroyOnLoad.</summary>
        public static void LoadScene(string sceneName)
        {
            // Old objects go at once and any name is accepted, whereas Unity finishes the load in
            // the next frame and logs an error for a scene not added to the build.
            foreach (GameObject go in activeScene.GetRootGameObjects())
                if (!go.dontDestroy) Object.DestroyImmediate(go);
            activeScene = new Scene(sceneName);
        }
    }
}
