// Stand-in for the game engine (headless): PlayerPrefs kept in memory, saved to one readable JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's PlayerPrefs, this stub has no SetFloat, GetFloat or DeleteAll, so float
    /// entries loaded from the file can only be written back out by Save.
    /// </summary>
    public static class PlayerPrefs
    {
        internal const string FileName = "PlayerPrefs.json";
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.Ordinal);

        internal static string FilePath => Path.Combine(Application.persistentDataPath, FileName);

        public static void SetInt(string key, int value) => values[key] = value;
        public static void SetString(string key, string value) => values[key] = value ?? "";

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => key != null && values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => key != null && values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;

        public static bool HasKey(string key) => key != null && values.ContainsKey(key);
        public static void DeleteKey(string key) { if (key != null) values.Remove(key); }

        /// <summary>
        /// Writes every key to one indented JSON file under Application.persistentDataPath by way
        /// of a temporary file, whereas Unity keeps prefs in a platform store such as the Windows
        /// registry.
        /// </summary>
        public static void Save()
        {
            string dir = Application.persistentDataPath;
            Directory.CreateDirectory(dir);
            var keys = new List<string>(values.Keys);
            keys.Sort(StringComparer.Ordinal);
            using var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                w.WriteStartObject();
                foreach (string type in new[] { "int", "float", "string" })
                {
                    w.WriteStartObject(type);
                    foreach (string k in keys)
                    {
                        object v = values[k];
                        if (type == "int" && v is int i) w.WriteNumber(k, i);
                        else if (type == "float" && v is float f) w.WriteNumber(k, f);
                        else if (type == "string" && v is string s) w.WriteString(k, s);
                    }
                    w.WriteEndObject();
                }
                w.WriteEndObject();
            }
            string path = Path.Combine(dir, FileName);
            string tmp = path + ".tmp";
            File.WriteAllBytes(tmp, stream.ToArray());
            File.Move(tmp, path, true);
        }

        /// <summary>
        /// Not part of Unity's API: empties the store and reloads it from the JSON file; a read or
        /// parse failure logs a warning instead of throwing.
        /// </summary>
        internal static void ResetInternal()
        {
            values.Clear();
            string path = FilePath;
            if (!File.Exists(path)) return;
            try
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(path));
                JsonElement root = doc.RootElement;
                if (root.ValueKind != JsonValueKind.Object) return;
                if (root.TryGetProperty("int", out JsonElement ints) && ints.ValueKind == JsonValueKind.Object)
                    foreach (JsonProperty p in ints.EnumerateObject())
                        if (p.Value.ValueKind == JsonValueKind.Number && p.Value.TryGetInt32(out int i)) values[p.Name] = i;
                if (root.TryGetProperty("float", out JsonElement floats) && floats.ValueKind == JsonValueKind.Object)
                    foreach (JsonProperty p in floats.EnumerateObject())
                        if (p.Value.ValueKind == JsonValueKind.Number && p.Value.TryGetSingle(out float f)) values[p.Name] = f;
                if (root.TryGetProperty("string", out JsonElement strings) && strings.ValueKind == JsonValueKind.Object)
                    foreach (JsonProperty p in strings.EnumerateObject())
                        if (p.Value.ValueKind == JsonValueKind.String) values[p.Name] = p.Value.GetString();
            }
            catch (Exception e) when (e is JsonException || e is IOException || e is UnauthorizedAccessException)
            {
                Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
            }
        }
    }
}
