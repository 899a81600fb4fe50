// Stand-in for the Unity engine: PlayerPrefs, kept in prefs.json under Application.persistentDataPath
// (read at first use, written by Save and when the game quits).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Bestand
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static Bestand _b;

        static string Pad => Path.Combine(Application.persistentDataPath, "prefs.json");

        static Bestand B
        {
            get
            {
                if (_b != null) return _b;
                // Malformed JSON starts an empty store, which Save then writes over the file;
                // Unity keeps prefs in a platform store, such as the Windows registry.
                try { _b = File.Exists(Pad) ? JsonSerializer.Deserialize<Bestand>(File.ReadAllText(Pad)) : null; }
                catch (JsonException) { _b = null; }
                return _b ??= new Bestand();
            }
        }

        static void Wis(string key) { B.ints.Remove(key); B.strings.Remove(key); }

        public static void SetInt(string key, int value) { Wis(key); B.ints[key] = value; }
        public static int GetInt(string key, int defaultValue = 0) => B.ints.TryGetValue(key, out int v) ? v : defaultValue;
        public static void SetString(string key, string value) { Wis(key); B.strings[key] = value; }
        public static string GetString(string key, string defaultValue = "") => B.strings.TryGetValue(key, out string v) ? v : defaultValue;
        public static bool HasKey(string key) => B.ints.ContainsKey(key) || B.strings.ContainsKey(key);
        public static void DeleteKey(string key) => Wis(key);

        public static void Save()
        {
            if (_b != null) File.WriteAllText(Pad, JsonSerializer.Serialize(_b));
        }
    }
}
