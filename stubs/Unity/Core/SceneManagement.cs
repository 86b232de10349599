// Stand-in for the Unity engine: scenes, built from the scene table in EngineHost.Scenes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public enum UnloadSceneOptions
    {
        None = 0,
        UnloadAllEmbeddedSceneObjects = 1
    }

    public struct Scene : IEquatable<Scene>
    {
        private readonly int handleField;

        internal Scene(int handle)
        {
            handleField = handle;
        }

        public int handle
        {
            get { return handleField; }
        }

        private SceneManager.SceneData Data
        {
            get { return SceneManager.Find(handleField); }
        }

        public string name
        {
            get { return Data?.name; }
        }

        /// <summary>
        /// Built from the scene name under a fixed Assets/Scenes folder, not read from the build
        /// settings as in Unity.
        /// </summary>
        public string path
        {
            get { return Data == null ? null : "Assets/Scenes/" + Data.name + ".unity"; }
        }

        /// <summary>
        /// The name's position among the EngineHost.Scenes keys, so a scene outside that table
        /// gives -1.
        /// </summary>
        public int buildIndex
        {
            get { return Data == null ? -1 : SceneManager.BuildIndex(Data.name); }
        }

        public bool isLoaded
        {
            get { return Data != null && Data.loaded; }
        }

        public int rootCount
        {
            get { return GetRootGameObjects().Length; }
        }

        public bool IsValid()
        {
            return Data != null;
        }

        public GameObject[] GetRootGameObjects()
        {
            int h = handleField;
            return EngineHost.AllGameObjects().Where(go => go.transform.parent == null && go.sceneHandle == h).ToArray();
        }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            rootGameObjects.AddRange(GetRootGameObjects());
        }

        public bool Equals(Scene other)
        {
            return handleField == other.handleField;
        }

        public override bool Equals(object obj)
        {
            return obj is Scene other && Equals(other);
        }

        public override int GetHashCode()
        {
            return handleField;
        }

        public static bool operator ==(Scene a, Scene b)
        {
            return a.handleField == b.handleField;
        }

        public static bool operator !=(Scene a, Scene b)
        {
            return a.handleField != b.handleField;
        }
    }

    public static class SceneManager
    {
        internal class SceneData
        {
            public int handle;
            public string name;
            public bool loaded;
        }

        private static readonly List<SceneData> scenes = new List<SceneData>();
        private static int nextHandle = 1;
        private static int activeHandle;
        private static int dontDestroyHandle;

        internal static SceneData Find(int handle)
        {
            return scenes.FirstOrDefault(s => s.handle == handle);
        }

        internal static int BuildIndex(string name)
        {
            return EngineHost.Scenes.Keys.ToList().IndexOf(name);
        }

        internal static int ActiveHandle
        {
            get
            {
                // When no active scene exists, an empty Untitled scene is created on demand.
                if (Find(activeHandle) == null)
                {
                    activeHandle = NewScene("Untitled", true).handle;
                }
                return activeHandle;
            }
        }

        internal static int DontDestroyOnLoadHandle
        {
            get
            {
                if (Find(dontDestroyHandle) == null)
                {
                    dontDestroyHandle = NewScene("DontDestroyOnLoad", true).handle;
                }
                return dontDestroyHandle;
            }
        }

        internal static void ResetScenes()
        {
            scenes.Clear();
            initialized = false;
            activeHandle = 0;
            dontDestroyHandle = 0;
        }

        private static SceneData NewScene(string name, bool loaded)
        {
            SceneData data = new SceneData { handle = nextHandle++, name = name, loaded = loaded };
            scenes.Add(data);
            return data;
        }

        public static int sceneCount
        {
            get { return scenes.Count(s => s.handle != dontDestroyHandle); }
        }

        public static int sceneCountInBuildSettings
        {
            get { return EngineHost.Scenes.Count; }
        }

        public static Scene GetSceneAt(int index)
        {
            return new Scene(scenes.Where(s => s.handle != dontDestroyHandle).ElementAt(index).handle);
        }

        public static Scene GetActiveScene()
        {
            return new Scene(ActiveHandle);
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded)
            {
                return false;
            }
            activeHandle = scene.handle;
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            SceneData data = scenes.LastOrDefault(s => s.name == name && s.handle != dontDestroyHandle);
            return new Scene(data == null ? 0 : data.handle);
        }

        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            string name = EngineHost.Scenes.Keys.ElementAtOrDefault(buildIndex);
            return name == null ? default(Scene) : GetSceneByName(name);
        }

        private static string SceneName(int buildIndex)
        {
            string name = EngineHost.Scenes.Keys.ElementAtOrDefault(buildIndex);
            if (name == null)
            {
                throw new ArgumentException("Scene with build index " + buildIndex + " is not in the scene table.");
            }
            return name;
        }

        private static SceneData Begin(string sceneName, LoadSceneMode mode)
        {
            if (!EngineHost.Scenes.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it is not in the scene table (EngineHost.Scenes).");
                return null;
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData old in scenes.ToArray())
                {
                    if (old.handle != dontDestroyHandle)
                    {
                        Unload(old);
                    }
                }
            }
            return NewScene(sceneName, false);
        }

        private static bool initialized;

        private static void RunInitializers(RuntimeInitializeLoadType when)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                string name = assembly.GetName().Name;
                if (assembly.IsDynamic || name.StartsWith("System") || name.StartsWith("Microsoft") || name == "netstandard" || name == "mscorlib")
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type type in types)
                {
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        RuntimeInitializeOnLoadMethodAttribute attribute = method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (attribute != null && attribute.loadType == when && method.GetParameters().Length == 0)
                        {
                            method.Invoke(null, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A scene's content is one root GameObject named after the scene, holding the component
        /// types listed in EngineHost.Scenes, not objects read from a scene file;
        /// RuntimeInitializeOnLoadMethod methods run around the first load and not at startup.
        /// </summary>
        private static void Build(SceneData data, LoadSceneMode mode)
        {
            if (Find(data.handle) == null)
            {
                return;
            }
            bool first = !initialized;
            if (first)
            {
                initialized = true;
                RunInitializers(RuntimeInitializeLoadType.SubsystemRegistration);
                RunInitializers(RuntimeInitializeLoadType.AfterAssembliesLoaded);
                RunInitializers(RuntimeInitializeLoadType.BeforeSplashScreen);
                RunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
            }
            Type[] types = EngineHost.Scenes[data.name] ?? new Type[0];
            GameObject root = new GameObject(data.name, data.handle);
            root.AddComponents(types);
            data.loaded = true;
            Scene scene = new Scene(data.handle);
            if (mode == LoadSceneMode.Single || Find(activeHandle) == null || Find(activeHandle).name == "Untitled")
            {
                SetActiveScene(scene);
            }
            Time.timeSinceLevelLoad = 0f;
            if (first)
            {
                RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
            }
        }

        private static void Unload(SceneData data)
        {
            Scene scene = new Scene(data.handle);
            foreach (GameObject go in scene.GetRootGameObjects())
            {
                Object.Destroy(go);
            }
            scenes.Remove(data);
            if (activeHandle == data.handle)
            {
                SceneData next = scenes.FirstOrDefault(s => s.handle != dontDestroyHandle && s.loaded);
                activeHandle = next == null ? 0 : next.handle;
            }
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        /// <summary>
        /// Builds the scene before returning, whereas Unity finishes a LoadScene on the next frame.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            SceneData data = Begin(sceneName, mode);
            if (data != null)
            {
                Build(data, mode);
            }
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            LoadScene(SceneName(sceneBuildIndex), mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            SceneData data = Begin(sceneName, mode);
            if (data == null)
            {
                return null;
            }
            EngineHost.RunNextFrame(() =>
            {
                Build(data, mode);
                op.SetDone();
            });
            return op;
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            return LoadSceneAsync(SceneName(sceneBuildIndex), mode);
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            AsyncOperation op = new AsyncOperation();
            SceneData data = Find(scene.handle);
            if (data == null)
            {
                return null;
            }
            EngineHost.RunNextFrame(() =>
            {
                if (Find(data.handle) != null)
                {
                    Unload(data);
                }
                op.SetDone();
            });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return UnloadSceneAsync(GetSceneByName(sceneName));
        }

        /// <summary>
        /// The options are ignored in this stub, while Unity can also unload embedded scene
        /// objects.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options)
        {
            return UnloadSceneAsync(scene);
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            go.MoveToScene(scene.handle);
        }
    }
}
