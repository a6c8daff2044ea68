// Stand-in of Unity's scene manager (not Unity itself). Scenes are not files here: the example
// registers, per scene name, the code that builds it. Loads and unloads run on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public class Scene
    {
        internal Scene(string name)
        {
            this.name = name;
        }

        public string name { get; }
        /// <summary>
        /// Scene is a class in this stub, so a scene that is not found is null, while Unity's Scene
        /// is a struct and returns an invalid Scene whose IsValid() is false.
        /// </summary>
        public bool isLoaded => SceneManager.loaded.Contains(this);
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static readonly List<(AsyncOperation operation, Action work)> pending = new List<(AsyncOperation, Action)>();
        internal static readonly List<Scene> loaded = new List<Scene>();
        internal static readonly Scene dontDestroyOnLoad = new Scene("DontDestroyOnLoad");
        internal static Scene building;
        private static Scene active;

        /// <summary>Stand-in only: the code that builds the scene of that name.</summary>
        public static void Register(string name, Action build) => builders[name] = build;

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            return Queue(() => Load(sceneName, mode));
        }

        /// <summary>As in Unity, the last loaded scene can't be unloaded: that logs an error and returns null.</summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Scene scene = GetSceneByName(sceneName);
            if (scene == null || loaded.Count <= 1)
            {
                Debug.LogError(scene == null ? $"Scene {sceneName} is not loaded" : $"Unloading the last loaded scene {sceneName} is not supported");
                return null;
            }
            return Queue(() => Unload(scene));
        }

        public static Scene GetActiveScene() => active;
        /// <summary>
        /// With the name "DontDestroyOnLoad", this returns null: that scene is never placed in the
        /// loaded list, so isLoaded is also false for it.
        /// </summary>
        public static Scene GetSceneByName(string name) => loaded.FirstOrDefault(s => s.name == name);

        public static bool SetActiveScene(Scene scene)
        {
            if (scene == null || !scene.isLoaded) return false;
            active = scene;
            return true;
        }

        private static AsyncOperation Queue(Action work)
        {
            var operation = new AsyncOperation();
            pending.Add((operation, work));
            return operation;
        }

        internal static void ProcessPending()
        {
            var now = pending.ToList();
            pending.Clear();
            foreach (var (operation, work) in now)
            {
                work();
                operation.Complete();
            }
        }

        private static void Load(string sceneName, LoadSceneMode mode)
        {
            if (!builders.TryGetValue(sceneName, out Action build))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject g in GameObject.all.Where(g => g.parent == null && g.scene != dontDestroyOnLoad).ToList()) g.DestroyNow();
                loaded.Clear();
            }
            var scene = new Scene(sceneName);
            loaded.Add(scene);
            if (mode == LoadSceneMode.Single || active == null) active = scene;
            building = scene;
            try
            {
                build();
            }
            finally
            {
                building = null;
            }
        }

        private static void Unload(Scene scene)
        {
            foreach (GameObject g in GameObject.all.Where(g => g.parent == null && g.scene == scene).ToList()) g.DestroyNow();
            loaded.Remove(scene);
            if (active == scene) active = loaded.FirstOrDefault();
        }

        internal static void Clear()
        {
            pending.Clear();
            loaded.Clear();
            active = null;
        }
    }
}
