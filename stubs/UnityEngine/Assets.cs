// Stand-in for UnityEngine's Texture, Texture2D, Sprite, TextAsset and AudioClip, and the blank
// placeholders that stand for art and sound assets (no pixels or samples are kept).
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // Takes the size from a PNG header; the pixels themselves are not decoded.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
            {
                width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            }
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        // pivot is given relative to the rect (0..1) and kept in pixels, as the engine does.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height) };
    }

    public class TextAsset : Object
    {
        byte[] data;

        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { data = bytes; }

        public string text => BlankAssets.DecodeText(data);
        public byte[] bytes => data;
        public override string ToString() => text;
    }

    public sealed class AudioClip : Object
    {
        internal AudioClip() { }

        public float length { get; internal set; } = 1f;
    }

    internal static class BlankAssets
    {
        internal const int TextureSize = 8;

        // Folder of the few real resource files (text assets): env UNITY_RESOURCES, else <app>/Resources.
        internal static string ResourceFolder =>
            Environment.GetEnvironmentVariable("UNITY_RESOURCES") ?? Path.Combine(AppContext.BaseDirectory, "Resources");

        // The placeholder for an asset of type t at a resources path (named, as in the engine, after
        // the file part of the path); null for types that are not assets (objects, components).
        internal static Object CreateBlankAsset(Type t, string path)
        {
            string name = Path.GetFileName(path ?? "");
            Object asset;
            if (t == typeof(Texture) || t == typeof(Texture2D))
                asset = new Texture2D(TextureSize, TextureSize);
            else if (t == typeof(Sprite))
                asset = Sprite.Create(new Texture2D(TextureSize, TextureSize) { name = name }, new Rect(0, 0, TextureSize, TextureSize), new Vector2(0.5f, 0.5f));
            else if (t == typeof(TextAsset))
                asset = new TextAsset(ReadResourceFile(path) ?? new byte[0]);
            else if (t == typeof(AudioClip))
                asset = new AudioClip();
            else if (t == typeof(AnimationClip))
                asset = new AnimationClip();
            else if (t == typeof(RuntimeAnimatorController))
                asset = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { name = name } } };
            else if (typeof(Object).IsAssignableFrom(t) && !typeof(Component).IsAssignableFrom(t) && t != typeof(GameObject)
                     && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                asset = (Object)Activator.CreateInstance(t);
            else
                return null;
            asset.name = name;
            return asset;
        }

        static byte[] ReadResourceFile(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            foreach (string ext in new[] { "", ".txt", ".json", ".bytes", ".csv", ".xml" })
            {
                string file = Path.Combine(ResourceFolder, path + ext);
                if (File.Exists(file)) return File.ReadAllBytes(file);
            }
            return null;
        }

        // UTF-8 text without its byte order mark, as the engine gives it.
        internal static string DecodeText(byte[] data)
        {
            if (data == null) return "";
            int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
            return Encoding.UTF8.GetString(data, skip, data.Length - skip);
        }
    }
}
