// Stand-in for UnityEngine.SceneManagement: a scene is built from its layout file
// <LayoutFolder>/Scenes/<name>.txt at the start of the next frame; a single load first destroys the
// roots not kept by DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal string sceneName;

        public string name => sceneName ?? "";
        /// <summary>
        /// Only the active scene counts as loaded here, so a scene added with
        /// LoadSceneMode.Additive reports false, unlike in Unity. The active scene's
        /// GetRootGameObjects returns every root not kept by DontDestroyOnLoad, including the roots
        /// of additive scenes.
        /// </summary>
        public bool isLoaded => sceneName != null && sceneName == SceneManager.active;
        public bool IsValid() => sceneName != null;

        // Its place among the scene layouts, by name; -1 when there is no such layout.
        public int buildIndex
        {
            get
            {
                string dir = Path.Combine(EngineHost.LayoutFolder, "Scenes");
                if (sceneName == null || !Directory.Exists(dir)) return -1;
                return Directory.GetFiles(dir, "*.txt").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n, StringComparer.Ordinal).ToList().IndexOf(sceneName);
            }
        }

        public GameObject[] GetRootGameObjects() =>
            isLoaded ? EngineHost.roots.Where(r => !r.go.keep).Select(r => r.go).ToArray() : new GameObject[0];
    }

    public static class SceneManager
    {
        internal static string active;
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> pending = new List<(string, LoadSceneMode, AsyncOperation)>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene { sceneName = active };

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => pending.Add((sceneName, mode, null));

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            pending.Add((sceneName, mode, op));
            return op;
        }

        internal static void Clear()
        {
            active = null;
            pending.Clear();
            sceneLoaded = null;
        }

        // An async load waits while its allowSceneActivation is false (progress 0.9).
        internal static void ProcessLoads()
        {
            while (pending.Count > 0)
            {
                var (name, mode, op) = pending[0];
                if (op != null && !op.allowSceneActivation) { op.progress = 0.9f; return; }
                pending.RemoveAt(0);
                Load(name, mode);
                if (op != null) op.isDone = true;
            }
        }

        static void Load(string name, LoadSceneMode mode)
        {
            string file = Path.Combine(EngineHost.LayoutFolder, "Scenes", name + ".txt");
            if (!File.Exists(file))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings (no layout " + file + ").");
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (Transform r in EngineHost.roots.ToArray())
                    if (!r.go.keep) Object.DestroyNow(r.go);
                active = name;
            }
            active ??= name;
            Layout.Build(file, true);
            try { sceneLoaded?.Invoke(new Scene { sceneName = name }, mode); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
