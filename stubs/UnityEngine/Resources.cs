// Stand-in for UnityEngine.Resources: a prefab is built from its layout <LayoutFolder>/<path>.txt, or
// else is a root carrying the component named like the path's last part (or nothing); any other asset
// is a blank placeholder. Loaded prefabs stay out of the scene, to be cloned by Instantiate.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            Type type = systemTypeInstance ?? typeof(Object);
            if (type != typeof(Object) && type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
            {
                string key = type.FullName + ":" + path;
                if (!cache.TryGetValue(key, out Object asset) || asset == null) cache[key] = asset = BlankAssets.CreateBlankAsset(type, path);
                return asset;
            }
            GameObject root = Prefab(path);
            return typeof(Component).IsAssignableFrom(type) ? root.GetComponent(type) : root;
        }

        static GameObject Prefab(string path)
        {
            if (cache.TryGetValue(path, out Object cached) && cached != null) return (GameObject)cached;
            string file = Path.Combine(EngineHost.LayoutFolder, path + ".txt");
            GameObject root;
            if (File.Exists(file)) root = Layout.Build(file, false)[0];
            else if (Closed(path)) return null;
            else
            {
                string name = Path.GetFileName(path.TrimEnd('/'));
                root = new GameObject(name, null, true, typeof(Transform));
                Type t = Layout.FindComponentType(name);
                if (t != null) root.AddInternal(t);
            }
            cache[path] = root;
            return root;
        }

        // Under a layout folder holding a file named _closed, only the prefabs with a layout exist.
        static bool Closed(string path)
        {
            for (string dir = Path.GetDirectoryName(path); !string.IsNullOrEmpty(dir); dir = Path.GetDirectoryName(dir))
                if (File.Exists(Path.Combine(EngineHost.LayoutFolder, dir, "_closed"))) return true;
            return false;
        }

        // The prefab layouts in a folder, by file name.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(EngineHost.LayoutFolder, path);
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir, "*.txt").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n, StringComparer.Ordinal)
                .Select(n => Load(path.TrimEnd('/') + "/" + n, typeof(T)) as T).Where(o => o != null).ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.isDone = true;
            return op;
        }

        internal static void Clear()
        {
            foreach (Object o in cache.Values)
                if (o is GameObject g) foreach (GameObject part in g.All()) part.MarkDestroyed();
            cache.Clear();
        }
    }
}
