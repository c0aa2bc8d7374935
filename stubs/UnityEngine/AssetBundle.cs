// Stand-in for UnityEngine's AssetBundle, AssetBundleCreateRequest, AssetBundleRequest and
// AssetBundleManifest. A bundle file here is a text file: one asset name a line, and for a manifest
// bundle lines "bundle: dependency dependency ...". Any other file (binary) is a bundle whose asset
// list is unknown: every name loads. An asset loads as Resources.Load gives it (prefab or blank).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        string[] assetNames;   // null: the asset list is unknown
        readonly Dictionary<string, string[]> dependencies = new Dictionary<string, string[]>();

        // A bundle made with new, not loaded from a file, has nothing behind it: it compares equal to null.
        public AssetBundle() { destroyed = true; }

        AssetBundle(string name) { this.name = name; }

        public static AssetBundle LoadFromFile(string path)
        {
            AssetBundle bundle = Read(path);
            if (bundle == null) Debug.LogError("Unable to open archive file: " + path);
            return bundle;
        }

        // The file is read on a worker thread; the bundle object is made on first use, in the frame loop.
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var request = new AssetBundleCreateRequest { path = path };
            Task task = Task.Run(() =>
            {
                request.data = File.Exists(path) ? File.ReadAllBytes(path) : null;
                request.isDone = true;
            });
            EngineHost.TrackRequest(task);
            return request;
        }

        static AssetBundle Read(string path) => File.Exists(path) ? Parse(path, File.ReadAllBytes(path)) : null;

        internal static AssetBundle Parse(string path, byte[] data)
        {
            var bundle = new AssetBundle(Path.GetFileName(path));
            if (Array.IndexOf(data, (byte)0) >= 0) return bundle;
            var names = new List<string>();
            foreach (string raw in BlankAssets.DecodeText(data).Split('\n'))
            {
                string line = raw.Trim();
                int colon = line.IndexOf(':');
                if (colon > 0)
                    bundle.dependencies[line.Substring(0, colon).Trim()] =
                        line.Substring(colon + 1).Split(new[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                else if (line.Length > 0)
                    names.Add(line);
            }
            bundle.assetNames = names.ToArray();
            return bundle;
        }

        public string[] GetAllAssetNames() => assetNames != null ? (string[])assetNames.Clone() : new string[0];

        // An asset is found by its full name or its file name without extension, ignoring case.
        // Null when the bundle does not hold it.
        string Find(string name)
        {
            if (assetNames == null) return name;
            return assetNames.FirstOrDefault(a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(Path.GetFileNameWithoutExtension(a), name, StringComparison.OrdinalIgnoreCase));
        }

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;

        public Object LoadAsset(string name, Type type)
        {
            if (type == typeof(AssetBundleManifest))
                return name == "AssetBundleManifest" && dependencies.Count > 0 ? new AssetBundleManifest(dependencies) { name = name } : null;
            string entry = string.IsNullOrEmpty(name) ? null : Find(name);
            if (entry == null) return null;
            if (type == typeof(Object)) type = TypeOf(entry);
            return Resources.Load(Path.GetFileNameWithoutExtension(entry), type);
        }

        // An untyped load gives the asset's own type, known here by its file extension.
        static Type TypeOf(string entry)
        {
            switch (Path.GetExtension(entry).ToLowerInvariant())
            {
                case ".png": case ".jpg": case ".jpeg": case ".tga": case ".psd": return typeof(Texture2D);
                case ".wav": case ".mp3": case ".ogg": return typeof(AudioClip);
                case ".txt": case ".bytes": case ".json": case ".csv": case ".xml": return typeof(TextAsset);
                case ".anim": return typeof(AnimationClip);
                case ".controller": return typeof(RuntimeAnimatorController);
                default: return typeof(GameObject);
            }
        }

        // Assets load within the frame; the request is done when the caller first waits on it.
        public AssetBundleRequest LoadAssetAsync(string name) => LoadAssetAsync(name, typeof(Object));

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            var request = new AssetBundleRequest { loaded = LoadAsset(name, type) };
            request.isDone = true;
            return request;
        }

        public void Unload(bool unloadAllLoadedObjects) => Destroy(this);
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal string path;
        internal volatile byte[] data;
        AssetBundle bundle;

        // Null when the file could not be read.
        public AssetBundle assetBundle
        {
            get
            {
                if ((object)bundle == null && isDone && data != null) bundle = AssetBundle.Parse(path, data);
                return bundle;
            }
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal Object loaded;

        public Object asset => loaded;
        public Object[] allAssets => loaded != null ? new[] { loaded } : new Object[0];
    }

    public class AssetBundleManifest : Object
    {
        readonly Dictionary<string, string[]> dependencies;

        internal AssetBundleManifest(Dictionary<string, string[]> dependencies) { this.dependencies = dependencies; }

        // Direct and indirect dependencies of a bundle, each once.
        public string[] GetAllDependencies(string assetBundleName)
        {
            var found = new List<string>();
            var todo = new Stack<string>();
            todo.Push(assetBundleName);
            while (todo.Count > 0)
                if (dependencies.TryGetValue(todo.Pop(), out string[] deps))
                    foreach (string d in deps)
                        if (d != assetBundleName && !found.Contains(d)) { found.Add(d); todo.Push(d); }
            return found.ToArray();
        }
    }
}
