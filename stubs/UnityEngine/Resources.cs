// Stand-in for the game engine (headless): Resources.Load/LoadAll over the Resources folder beside the game.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>(StringComparer.Ordinal);

        /// <summary>
        /// Assets are read from a Resources folder on disk beside the running program, while Unity
        /// loads Resources from assets packed into the build.
        /// </summary>
        internal static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null || systemTypeInstance == null) return null;
            string rel = Clean(path);
            if (rel.Length == 0) return null;
            string baseFile = Path.Combine(Root, rel.Replace('/', Path.DirectorySeparatorChar));
            string dir = Path.GetDirectoryName(baseFile);
            if (dir == null || !Directory.Exists(dir)) return null;
            string stem = Path.GetFileName(baseFile);
            var files = new List<string>();
            foreach (string f in Directory.GetFiles(dir))
                if (string.Equals(Path.GetFileNameWithoutExtension(f), stem, StringComparison.Ordinal)) files.Add(f);
            files.Sort(StringComparer.Ordinal);
            foreach (string f in files)
            {
                Object asset = LoadFile(f, systemTypeInstance);
                if (asset != null) return asset;
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            Object[] all = LoadAll(path, typeof(T));
            var result = new T[all.Length];
            for (int i = 0; i < all.Length; i++) result[i] = (T)all[i];
            return result;
        }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var found = new List<(string name, string file, Object asset)>();
            if (path == null || systemTypeInstance == null) return Array.Empty<Object>();
            string rel = Clean(path);
            string target = rel.Length == 0 ? Root : Path.Combine(Root, rel.Replace('/', Path.DirectorySeparatorChar));
            var files = new List<string>();
            if (Directory.Exists(target)) files.AddRange(Directory.GetFiles(target, "*", SearchOption.AllDirectories));
            string parent = Path.GetDirectoryName(target);
            if (rel.Length > 0 && parent != null && Directory.Exists(parent))
                foreach (string f in Directory.GetFiles(parent))
                    if (string.Equals(Path.GetFileNameWithoutExtension(f), Path.GetFileName(target), StringComparison.Ordinal)) files.Add(f);
            foreach (string f in files)
            {
                Object asset = LoadFile(f, systemTypeInstance);
                if (asset != null) found.Add((Path.GetFileName(f), f, asset));
            }
            found.Sort((a, b) =>
            {
                int c = string.CompareOrdinal(a.name, b.name);
                return c != 0 ? c : string.CompareOrdinal(a.file, b.file);
            });
            var result = new Object[found.Count];
            for (int i = 0; i < found.Count; i++) result[i] = found[i].asset;
            return result;
        }

        internal static void ResetInternal() => cache.Clear();

        private static string Clean(string path)
        {
            string p = path.Replace('\\', '/').Trim();
            while (p.StartsWith("/", StringComparison.Ordinal)) p = p.Substring(1);
            while (p.EndsWith("/", StringComparison.Ordinal)) p = p.Substring(0, p.Length - 1);
            return p;
        }

        private static Type AssetType(string file)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            // Only .wav and .prefab files map to a type, so other files never load here, while
            // Unity's Resources can also hold textures, materials and other asset kinds.
            if (ext == ".wav") return typeof(AudioClip);
            if (ext == ".prefab") return typeof(GameObject);
            return null;
        }

        // Loads one file as an asset of its kind when that kind fits the requested type; cached per file.
        private static Object LoadFile(string file, Type wanted)
        {
            Type kind = AssetType(file);
            if (kind == null || !wanted.IsAssignableFrom(kind)) return null;
            string key = Path.GetFullPath(file);
            if (cache.TryGetValue(key, out Object cached) && cached != null && !cached.IsDestroyed) return cached;
            Object asset = null;
            try
            {
                if (kind == typeof(AudioClip)) asset = LoadWav(file);
                else if (kind == typeof(GameObject)) asset = LoadPrefab(file);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Debug.LogWarning("Resources: could not read " + file + ": " + e.Message);
                asset = null;
            }
            if (asset != null) cache[key] = asset;
            return asset;
        }

        // A blank placeholder model in the smallest part of the engine's YAML prefab form: GameObject
        // m_Name; Transform m_GameObject, m_Father, m_LocalPosition, m_LocalScale; MeshFilter m_Mesh
        // (the built-in cube); MeshRenderer. The root is named after the file.
        private static GameObject LoadPrefab(string file)
        {
            var docs = new List<(string type, string id, Dictionary<string, string> fields)>();
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.TrimEnd();
                if (line.StartsWith("--- !u!", StringComparison.Ordinal))
                {
                    int amp = line.IndexOf('&');
                    docs.Add((null, amp < 0 ? "" : line.Substring(amp + 1).Split(' ')[0], new Dictionary<string, string>()));
                }
                else if (docs.Count > 0 && docs[docs.Count - 1].type == null && line.EndsWith(":", StringComparison.Ordinal) && !line.StartsWith(" ", StringComparison.Ordinal))
                    docs[docs.Count - 1] = (line.TrimEnd(':'), docs[docs.Count - 1].id, docs[docs.Count - 1].fields);
                else if (docs.Count > 0 && line.StartsWith("  ", StringComparison.Ordinal) && line[2] != ' ' && line[2] != '-' && line.IndexOf(':') > 0)
                {
                    int colon = line.IndexOf(':');
                    docs[docs.Count - 1].fields[line.Substring(2, colon - 2)] = line.Substring(colon + 1).Trim();
                }
            }
            var objects = new Dictionary<string, GameObject>();
            var transforms = new Dictionary<string, Transform>();
            foreach (var d in docs)
                if (d.type == "GameObject") objects[d.id] = GameObject.CreateAsset(d.fields.TryGetValue("m_Name", out string n) ? n : "GameObject");
            GameObject root = null;
            foreach (var d in docs)
            {
                if (!objects.TryGetValue(Map(d.fields, "m_GameObject", "fileID"), out GameObject go)) continue;
                if (d.type == "Transform")
                {
                    transforms[d.id] = go.transform;
                    go.transform.localPosition = Vec(d.fields, "m_LocalPosition", Vector3.zero);
                    go.transform.localScale = Vec(d.fields, "m_LocalScale", Vector3.one);
                }
                else if (d.type == "MeshFilter")
                    go.AddComponent<MeshFilter>().sharedMesh = Map(d.fields, "m_Mesh", "fileID") == "10202"
                        && Map(d.fields, "m_Mesh", "guid") == "0000000000000000e000000000000000" ? Mesh.CreatePrimitiveMesh(PrimitiveType.Cube) : null;
                else if (d.type == "MeshRenderer") go.AddComponent<MeshRenderer>();
            }
            foreach (var d in docs)
            {
                if (d.type != "Transform" || !transforms.TryGetValue(d.id, out Transform t)) continue;
                if (transforms.TryGetValue(Map(d.fields, "m_Father", "fileID"), out Transform father)) t.SetParentInternal(father, false, false);
                else if (root == null) root = t.gameObject;
            }
            if (root == null) return GameObject.CreateAsset(Path.GetFileNameWithoutExtension(file));
            root.name = Path.GetFileNameWithoutExtension(file);
            return root;
        }

        // One key of an inline map such as {x: 0, y: 1, z: 0} or {fileID: 400000}.
        private static string Map(Dictionary<string, string> fields, string field, string key)
        {
            if (!fields.TryGetValue(field, out string value)) return "";
            foreach (string part in value.Trim('{', '}').Split(','))
            {
                int colon = part.IndexOf(':');
                if (colon > 0 && part.Substring(0, colon).Trim() == key) return part.Substring(colon + 1).Trim();
            }
            return "";
        }

        private static Vector3 Vec(Dictionary<string, string> fields, string field, Vector3 fallback)
        {
            if (!fields.ContainsKey(field)) return fallback;
            float Axis(string k) => float.TryParse(Map(fields, field, k), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : 0f;
            return new Vector3(Axis("x"), Axis("y"), Axis("z"));
        }

        private static AudioClip LoadWav(string file)
        {
            byte[] b = File.ReadAllBytes(file);
            if (b.Length < 12 || Ascii(b, 0) != "RIFF" || Ascii(b, 8) != "WAVE") return null;
            int format = 0, channels = 0, frequency = 0, bits = 0, blockAlign = 0;
            int dataOffset = -1, dataSize = 0;
            int pos = 12;
            while (pos + 8 <= b.Length)
            {
                string id = Ascii(b, pos);
                int size = BitConverter.ToInt32(b, pos + 4);
                int body = pos + 8;
                if (size < 0) break;
                if (id == "fmt " && body + 16 <= b.Length)
                {
                    format = BitConverter.ToUInt16(b, body);
                    channels = BitConverter.ToUInt16(b, body + 2);
                    frequency = BitConverter.ToInt32(b, body + 4);
                    blockAlign = BitConverter.ToUInt16(b, body + 12);
                    bits = BitConverter.ToUInt16(b, body + 14);
                    if (format == 0xFFFE && size >= 26 && body + 26 <= b.Length) format = BitConverter.ToUInt16(b, body + 24);
                }
                else if (id == "data")
                {
                    dataOffset = body;
                    dataSize = (int)Math.Min((long)size, b.Length - body);
                    break;
                }
                pos = body + size + (size & 1);
            }
            if (channels <= 0 || frequency <= 0 || dataOffset < 0) return null;
            if (blockAlign <= 0) blockAlign = channels * Math.Max(1, bits / 8);
            int samples = dataSize / blockAlign;
            AudioClip clip = AudioClip.Create(Path.GetFileNameWithoutExtension(file), samples, channels, frequency, false);
            int bytesPer = bits / 8;
            if (samples > 0 && bytesPer > 0 && bytesPer * channels <= blockAlign)
            {
                var data = new float[samples * channels];
                for (int s = 0; s < samples; s++)
                {
                    for (int c = 0; c < channels; c++)
                    {
                        int o = dataOffset + s * blockAlign + c * bytesPer;
                        float v = 0f;
                        if (format == 1 && bits == 8) v = (b[o] - 128) / 128f;
                        else if (format == 1 && bits == 16) v = BitConverter.ToInt16(b, o) / 32768f;
                        else if (format == 1 && bits == 24) v = ((b[o] | (b[o + 1] << 8) | ((sbyte)b[o + 2] << 16))) / 8388608f;
                        else if (format == 1 && bits == 32) v = BitConverter.ToInt32(b, o) / 2147483648f;
                        else if (format == 3 && bits == 32) v = BitConverter.ToSingle(b, o);
                        data[s * channels + c] = v;
                    }
                }
                clip.SetData(data, 0);
            }
            return clip;
        }

        private static string Ascii(byte[] b, int offset) =>
            offset + 4 <= b.Length ? System.Text.Encoding.ASCII.GetString(b, offset, 4) : "";
    }
}
