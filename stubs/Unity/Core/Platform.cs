// Stand-in for the Unity engine: Debug, Application, Screen, Input, PlayerPrefs, Resources, ScriptableObject and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17,
        WSAPlayerX86 = 18,
        WSAPlayerX64 = 19,
        WSAPlayerARM = 20
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        Landscape = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public enum UserAuthorization
    {
        WebCam = 1,
        Microphone = 2
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString()
        {
            return width + " x " + height + " @ " + refreshRate + "Hz";
        }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
        public float pressure { get; set; }
    }

    public static class Debug
    {
        private static void Write(LogType type, object message, Exception exception = null)
        {
            string text = message?.ToString() ?? "Null";
            string trace = exception?.StackTrace ?? "";
            Application.RaiseLog(text, trace, type);
            TextWriter writer = type == LogType.Log ? Console.Out : Console.Error;
            writer.WriteLine((type == LogType.Log ? "" : type + ": ") + text);
        }

        public static void Log(object message)
        {
            Write(LogType.Log, message);
        }

        /// <summary>
        /// The context object is ignored in this stub, while Unity uses it to select that object in
        /// the editor when the message is clicked.
        /// </summary>
        public static void Log(object message, Object context)
        {
            Write(LogType.Log, message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write(LogType.Log, string.Format(format, args));
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message);
        }

        public static void LogWarning(object message, Object context)
        {
            Write(LogType.Warning, message);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Write(LogType.Warning, string.Format(format, args));
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message);
        }

        public static void LogError(object message, Object context)
        {
            Write(LogType.Error, message);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Write(LogType.Error, string.Format(format, args));
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception, exception);
        }

        public static void LogException(Exception exception, Object context)
        {
            LogException(exception);
        }

        public static void Assert(bool condition)
        {
            if (!condition)
            {
                Write(LogType.Assert, "Assertion failed");
            }
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition)
            {
                Write(LogType.Assert, message);
            }
        }

        /// <summary>
        /// Empty body in this stub, while Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f)
        {
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        /// <summary>
        /// Paths come from the PROGRAM_DATA_DIR environment variable, or a Program folder under the
        /// temp path, and the folder is created on every read, unlike Unity's fixed
        /// platform-specific locations.
        /// </summary>
        private static string Folder(string sub)
        {
            string root = Environment.GetEnvironmentVariable("PROGRAM_DATA_DIR");
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Path.GetTempPath(), "Program");
            }
            string path = sub == null ? root : Path.Combine(root, sub);
            Directory.CreateDirectory(path);
            return path;
        }

        public static string persistentDataPath
        {
            get { return Folder("PersistentData"); }
        }

        public static string dataPath
        {
            get { return Folder("Data"); }
        }

        public static string streamingAssetsPath
        {
            get { return Folder("StreamingAssets"); }
        }

        public static string temporaryCachePath
        {
            get { return Folder("Cache"); }
        }

        internal static string RootFolder
        {
            get { return Folder(null); }
        }

        public static string version { get; set; } = "1.0.0";
        public static string productName { get; set; } = "Program";
        public static string companyName { get; set; } = "Program";
        public static string identifier { get; set; } = "com.program.app";
        /// <summary>
        /// Fixed value in this stub, unlike Unity, which reports the running engine's version.
        /// </summary>
        public static string unityVersion
        {
            get { return "2021.3.0f1"; }
        }
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool isMobilePlatform
        {
            get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; }
        }
        public static bool isEditor
        {
            get { return platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.LinuxEditor; }
        }
        /// <summary>
        /// Always true in this stub, while Unity returns false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying
        {
            get { return true; }
        }
        public static bool isFocused { get; set; } = true;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static bool QuitRequested { get; private set; }
        public static string LastOpenedURL { get; private set; }
        public static HashSet<UserAuthorization> GrantedAuthorizations { get; } = new HashSet<UserAuthorization> { UserAuthorization.Microphone };

        public static void Quit()
        {
            Quit(0);
        }

        /// <summary>
        /// The exit code is ignored here: the stub only sets QuitRequested and calls
        /// EngineHost.Quit, while Unity returns the code from the player process on Windows, Mac
        /// and Linux.
        /// </summary>
        public static void Quit(int exitCode)
        {
            QuitRequested = true;
            EngineHost.Quit();
        }

        /// <summary>
        /// Only records the URL in LastOpenedURL, while Unity opens it with the system browser or
        /// handler.
        /// </summary>
        public static void OpenURL(string url)
        {
            LastOpenedURL = url;
        }

        /// <summary>
        /// Completes at once with no prompt and grants nothing; HasUserAuthorization answers only
        /// from GrantedAuthorizations, which starts with Microphone.
        /// </summary>
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            AsyncOperation op = new AsyncOperation();
            op.SetDone();
            return op;
        }

        public static bool HasUserAuthorization(UserAuthorization mode)
        {
            return GrantedAuthorizations.Contains(mode);
        }
    }

    public enum SystemLanguage
    {
        English = 10,
        French = 14,
        German = 15,
        Spanish = 34,
        Unknown = 42
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 96f;
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static int sleepTimeout { get; set; }

        public static Resolution currentResolution
        {
            get { return new Resolution { width = width, height = height, refreshRate = 60 }; }
        }

        /// <summary>
        /// A fixed list of 1280 x 720 plus the current size, unlike Unity, which lists the modes
        /// the monitor supports.
        /// </summary>
        public static Resolution[] resolutions
        {
            get { return new[] { new Resolution { width = 1280, height = 720, refreshRate = 60 }, currentResolution }; }
        }

        /// <summary>
        /// Always the whole screen here, while Unity leaves out notches and rounded corners on
        /// devices that have them.
        /// </summary>
        public static Rect safeArea
        {
            get { return new Rect(0f, 0f, width, height); }
        }

        /// <summary>
        /// Only stores the size and flag, while Unity resizes the window or display.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        public static void SetResolution(int width, int height, FullScreenMode mode)
        {
            SetResolution(width, height, mode != FullScreenMode.Windowed);
            fullScreenMode = mode;
        }
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen,
        FullScreenWindow,
        MaximizedWindow,
        Windowed
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get; set; } = Environment.MachineName;
        public static string deviceModel { get; set; } = "PC";
        public static string deviceName { get; set; } = Environment.MachineName;
        public static string operatingSystem { get; set; } = Environment.OSVersion.ToString();
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48,
        Alpha1 = 49,
        A = 97,
        D = 100,
        S = 115,
        W = 119,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Mouse0 = 323,
        Mouse1 = 324
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; set; }
        public static Touch[] touches { get; set; } = new Touch[0];
        public static bool[] MouseButtons { get; } = new bool[3];
        public static bool[] MouseButtonsDown { get; } = new bool[3];
        public static bool[] MouseButtonsUp { get; } = new bool[3];
        public static HashSet<KeyCode> KeysHeld { get; } = new HashSet<KeyCode>();
        public static HashSet<KeyCode> KeysDown { get; } = new HashSet<KeyCode>();
        public static HashSet<KeyCode> KeysUp { get; } = new HashSet<KeyCode>();
        public static bool multiTouchEnabled { get; set; } = true;

        public static int touchCount
        {
            get { return touches.Length; }
        }

        public static Touch GetTouch(int index)
        {
            return touches[index];
        }

        public static bool GetMouseButton(int button)
        {
            return MouseButtons[button];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return MouseButtonsDown[button];
        }

        public static bool GetMouseButtonUp(int button)
        {
            return MouseButtonsUp[button];
        }

        public static bool GetKey(KeyCode key)
        {
            return KeysHeld.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return KeysDown.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return KeysUp.Contains(key);
        }

        internal static void ResetState()
        {
            mousePosition = Vector3.zero;
            touches = new Touch[0];
            Array.Clear(MouseButtons);
            Array.Clear(MouseButtonsDown);
            Array.Clear(MouseButtonsUp);
            KeysHeld.Clear();
            KeysDown.Clear();
            KeysUp.Clear();
        }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> values;

        private static string FilePath
        {
            get { return Path.Combine(Application.RootFolder, "PlayerPrefs.json"); }
        }

        private static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                }
                return values;
            }
        }

        internal static void Reload()
        {
            values = null;
        }

        /// <summary>
        /// Every set rewrites the JSON file at once, whereas Unity keeps changes in memory until
        /// Save or application quit.
        /// </summary>
        private static void Set(string key, object value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
            Save();
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, value);
        }

        public static void SetString(string key, string value)
        {
            Set(key, value);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
            Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Component.FindMessage(type, "Awake")?.Invoke(so, null);
            Component.FindMessage(type, "OnEnable")?.Invoke(so, null);
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(string className)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(t => t != null);
            return type == null ? null : CreateInstance(type);
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] data;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            data = Encoding.UTF8.GetBytes(text ?? "");
        }

        public TextAsset(ReadOnlySpan<byte> bytes)
        {
            data = bytes.ToArray();
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(data); }
        }

        public byte[] bytes
        {
            get { return data; }
        }

        public long dataSize
        {
            get { return data.LongLength; }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        private static readonly string[] TextExtensions = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".md" };

        /// <summary>
        /// Text requests read the file's bytes; any other type gets a new asset from
        /// Serialization.CreateAsset, which is not given the file's content.
        /// </summary>
        private static Object LoadFile(string file, string name, Type type)
        {
            if (typeof(TextAsset).IsAssignableFrom(type) || type == typeof(Object))
            {
                return new TextAsset(File.ReadAllBytes(file)) { name = name };
            }
            return Serialization.CreateAsset(type, name);
        }

        /// <summary>
        /// Matches on the file name without its extension and prefers a file with one of the listed
        /// text extensions over any other file with the same stem.
        /// </summary>
        private static string FindFile(string path)
        {
            string basePath = Path.Combine(EngineHost.ResourcesPath, path.Replace('/', Path.DirectorySeparatorChar));
            string dir = Path.GetDirectoryName(basePath);
            if (!Directory.Exists(dir))
            {
                return null;
            }
            string stem = Path.GetFileName(basePath);
            return Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == stem && TextExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                ?? Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == stem);
        }

        /// <summary>
        /// When no file matches, this returns a new GameObject, component or asset where Unity
        /// returns null, so a missing resource never loads as null here.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            string name = Path.GetFileName(path);
            string file = FindFile(path);
            if (file != null)
            {
                return LoadFile(file, name, systemTypeInstance);
            }
            if (systemTypeInstance == typeof(GameObject))
            {
                return new GameObject(name);
            }
            if (typeof(Component).IsAssignableFrom(systemTypeInstance))
            {
                return new GameObject(name).AddComponent(systemTypeInstance);
            }
            return Serialization.CreateAsset(systemTypeInstance == typeof(Object) ? typeof(TextAsset) : systemTypeInstance, name);
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        /// <summary>
        /// Loads synchronously and is already done when returned, unlike Unity's background load.
        /// </summary>
        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            ResourceRequest request = new ResourceRequest { asset = Load<T>(path) };
            request.SetDone();
            return request;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return LoadAll(path, typeof(T)).Cast<T>().ToArray();
        }

        /// <summary>
        /// Every file except .meta files becomes an asset of the requested type, whereas Unity
        /// returns only assets that already have that type.
        /// </summary>
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string dir = Path.Combine(EngineHost.ResourcesPath, path.Replace('/', Path.DirectorySeparatorChar));
            if (!Directory.Exists(dir))
            {
                return new Object[0];
            }
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
                .Where(f => !f.EndsWith(".meta"))
                .OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => LoadFile(f, Path.GetFileNameWithoutExtension(f), systemTypeInstance))
                .Where(o => o != null)
                .ToArray();
        }

        /// <summary>
        /// Empty body in this stub, while Unity frees the asset's memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
        }

        /// <summary>
        /// Completes at once and frees nothing in this stub.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.SetDone();
            return op;
        }
    }
}
