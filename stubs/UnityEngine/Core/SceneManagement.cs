// Stand-in for UnityEngine.SceneManagement: scenes are not written, so a scene loads as empty or
// by the builder the start registered for its name; unloading destroys the scene's objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal static readonly Scene DontDestroyOnLoadScene = new Scene("DontDestroyOnLoad", -2);

        readonly string sceneName;
        readonly int sceneHandle;

        internal Scene(string name, int handle)
        {
            sceneName = name;
            sceneHandle = handle;
        }

        public string name {
            get { return sceneName; }
        }

        public int handle {
            get { return sceneHandle; }
        }

        public bool isLoaded {
            get { return SceneManager.IsLoaded(this); }
        }

        public bool IsValid()
        {
            return sceneName != null;
        }

        public GameObject[] GetRootGameObjects()
        {
            var self = this;
            return GameObject.AllLive().Where(go => go.transform.parent == null && go.SceneOf.sceneHandle == self.sceneHandle).ToArray();
        }

        public static bool operator ==(Scene a, Scene b)
        {
            return a.sceneHandle == b.sceneHandle;
        }

        public static bool operator !=(Scene a, Scene b)
        {
            return a.sceneHandle != b.sceneHandle;
        }

        public override bool Equals(object other)
        {
            return other is Scene && ((Scene)other).sceneHandle == sceneHandle;
        }

        public override int GetHashCode()
        {
            return sceneHandle;
        }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<Scene> loaded = new List<Scene>();
        static Scene active = new Scene("Untitled", 0);
        static Scene? building;
        static int lastHandle;

        internal static float LastLoadTime;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        /// <summary>Stand-in control: what a scene of this name holds, built when it loads.</summary>
        public static void RegisterBuilder(string sceneName, Action builder)
        {
            builders[sceneName] = builder;
        }

        internal static Scene SceneForNewObjects {
            get { return building ?? active; }
        }

        internal static bool IsLoaded(Scene scene)
        {
            return loaded.Contains(scene) || scene == DontDestroyScene;
        }

        static Scene DontDestroyScene {
            get { return Scene.DontDestroyOnLoadScene; }
        }

        public static int sceneCount {
            get { return loaded.Count; }
        }

        public static Scene GetActiveScene()
        {
            return active;
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!loaded.Contains(scene)) {
                return false;
            }
            active = scene;
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            return loaded[index];
        }

        public static Scene GetSceneByName(string name)
        {
            return loaded.FirstOrDefault(s => s.name == name);
        }

        /// <summary>Loads at the start of the next frame, as the engine does.</summary>
        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            PlayerLoop.AtNextFrame(() => Load(sceneName, mode));
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            // The build index is turned into its digits and used as the scene name, so index 2
            // loads a scene named "2"; Unity loads the scene at that build index under its real
            // name.
            LoadScene(sceneBuildIndex.ToString(), LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            PlayerLoop.AtNextFrame(() => {
                Load(sceneName, mode);
                op.Complete();
            });
            return op;
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single) {
                foreach (var old in loaded.ToArray()) {
                    Unload(old);
                }
            }
            var scene = new Scene(sceneName, ++lastHandle);
            loaded.Add(scene);
            if (mode == LoadSceneMode.Single || loaded.Count == 1) {
                active = scene;
            }
            Action builder;
            if (builders.TryGetValue(sceneName, out builder)) {
                var outer = building;
                building = scene;
                GameObject.SuspendActivation();
                try {
                    builder();
                } finally {
                    building = outer;
                    GameObject.ResumeActivation();
                }
            } else {
                // An unknown name still loads an empty scene here; Unity logs an error and loads
                // nothing when the scene is not in the build.
                Debug.Log("Scene '" + sceneName + "' loaded empty (no builder registered)");
            }
            LastLoadTime = Time.time;
            if (sceneLoaded != null) {
                sceneLoaded(scene, mode);
            }
        }

        /// <summary>
        /// Any loaded scene can be unloaded here, even the only one; Unity refuses to unload the
        /// last loaded scene.
        /// </summary>
        public static bool UnloadScene(string sceneName)
        {
            var scene = GetSceneByName(sceneName);
            if (!scene.IsValid()) {
                return false;
            }
            Unload(scene);
            return true;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            // The unload happens at once, and a completed operation is returned even for a name
            // that is not loaded; Unity unloads asynchronously and returns null when the scene
            // can't be unloaded.
            UnloadScene(sceneName);
            op.Complete();
            return op;
        }

        static void Unload(Scene scene)
        {
            foreach (var go in scene.GetRootGameObjects()) {
                go.DestroyNow();
            }
            loaded.Remove(scene);
            if (active == scene) {
                active = loaded.Count > 0 ? loaded[0] : new Scene("Untitled", 0);
            }
            if (sceneUnloaded != null) {
                sceneUnloaded(scene);
            }
        }

        internal static void Reset()
        {
            loaded.Clear();
            active = new Scene("Untitled", 0);
            building = null;
            LastLoadTime = 0f;
        }
    }
}
