// Stand-in for UnityEngine.PlayerPrefs: kept in memory and written to
// <data folder>-engine/PlayerPrefs.json on every change (beside persistentDataPath, which the game may clean).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static Store store;

        static string FilePath => Path.Combine(Application.engineDataPath, "PlayerPrefs.json");

        // Read from the file on first use after start or EngineHost.Reset.
        static Store Loaded
        {
            get
            {
                if (store != null) return store;
                try { if (File.Exists(FilePath)) store = JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)); }
                catch (JsonException e) { EngineHost.Log.WriteLine("[PlayerPrefs] unreadable " + FilePath + ": " + e.Message); }
                return store ??= new Store();
            }
        }

        internal static void Reload() => store = null;

        static void Write() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Loaded, new JsonSerializerOptions { WriteIndented = true }));

        static void Remove(string key)
        {
            Loaded.ints.Remove(key);
            Loaded.floats.Remove(key);
            Loaded.strings.Remove(key);
        }

        /// <summary>
        /// Each setter and DeleteKey or DeleteAll writes the file at once. Unity keeps changes in
        /// memory until Save or quit, so here nothing is lost when the process stops before Save.
        /// </summary>
        public static void SetInt(string key, int value) { Remove(key); Loaded.ints[key] = value; Write(); }
        public static void SetFloat(string key, float value) { Remove(key); Loaded.floats[key] = value; Write(); }
        public static void SetString(string key, string value) { Remove(key); Loaded.strings[key] = value ?? ""; Write(); }
        public static int GetInt(string key, int defaultValue = 0) => Loaded.ints.TryGetValue(key, out int v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Loaded.floats.TryGetValue(key, out float v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Loaded.strings.TryGetValue(key, out string v) ? v : defaultValue;
        public static bool HasKey(string key) => Loaded.ints.ContainsKey(key) || Loaded.floats.ContainsKey(key) || Loaded.strings.ContainsKey(key);
        public static void DeleteKey(string key) { Remove(key); Write(); }
        public static void DeleteAll() { store = new Store(); Write(); }
        public static void Save() => Write();
    }
}
