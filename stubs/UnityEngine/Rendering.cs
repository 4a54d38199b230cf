// Stand-in for the game engine (headless): renderers, materials, shaders, textures, cameras, lights, text meshes and render settings.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Color = 2, Depth = 3, Nothing = 4 }
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }
    public enum ShadowQuality { Disable = 0, HardOnly = 1, All = 2 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2 }
    public enum TextAlignment { Left = 0, Center = 1, Right = 2 }
    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

    public class Renderer : Component
    {
        private Material[] mats = new Material[0];
        private bool instanced;
        private MaterialPropertyBlock block;

        public bool enabled { get; set; } = true;
        public bool receiveShadows { get; set; } = true;
        public UnityEngine.Rendering.ShadowCastingMode shadowCastingMode { get; set; } = UnityEngine.Rendering.ShadowCastingMode.On;

        public Material sharedMaterial
        {
            get { return mats.Length > 0 ? mats[0] : null; }
            set
            {
                if (mats.Length <= 1) mats = new[] { value }; else { mats = (Material[])mats.Clone(); mats[0] = value; }
                instanced = false;
            }
        }
        public Material[] sharedMaterials
        {
            get { return (Material[])mats.Clone(); }
            set { mats = value == null ? new Material[0] : (Material[])value.Clone(); instanced = false; }
        }
        // Reading material/materials gives this renderer its own copies once, as the engine does.
        public Material material
        {
            get { Instance(); return mats.Length > 0 ? mats[0] : null; }
            set { sharedMaterial = value; instanced = true; }
        }
        public Material[] materials
        {
            get { Instance(); return (Material[])mats.Clone(); }
            set { sharedMaterials = value; instanced = true; }
        }
        private void Instance()
        {
            if (instanced) return;
            mats = (Material[])mats.Clone();
            for (int i = 0; i < mats.Length; i++)
                if (mats[i] != null) mats[i] = new Material(mats[i]) { name = mats[i].name + " (Instance)" };
            instanced = true;
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) return;
            properties.Clear();
            if (block != null) properties.CopyFrom(block);
        }
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { block = null; return; }
            block = new MaterialPropertyBlock();
            block.CopyFrom(properties);
        }

        public Bounds bounds { get { return WorldBoundsInternal(); } }

        internal virtual Bounds WorldBoundsInternal() { return new Bounds(transform.position, Vector3.zero); }

        // World axis-aligned box of a local box transformed by this object's transform.
        internal Bounds TransformBounds(Bounds local)
        {
            Vector3 c = local.center, e = local.extents;
            float minX = float.MaxValue, minY = float.MaxValue, minZ = float.MaxValue;
            float maxX = float.MinValue, maxY = float.MinValue, maxZ = float.MinValue;
            for (int i = 0; i < 8; i++)
            {
                Vector3 p = transform.TransformPoint(new Vector3(c.x + ((i & 1) == 0 ? -e.x : e.x),
                    c.y + ((i & 2) == 0 ? -e.y : e.y), c.z + ((i & 4) == 0 ? -e.z : e.z)));
                minX = Math.Min(minX, p.x); minY = Math.Min(minY, p.y); minZ = Math.Min(minZ, p.z);
                maxX = Math.Max(maxX, p.x); maxY = Math.Max(maxY, p.y); maxZ = Math.Max(maxZ, p.z);
            }
            return new Bounds(new Vector3((minX + maxX) * .5f, (minY + maxY) * .5f, (minZ + maxZ) * .5f),
                new Vector3(maxX - minX, maxY - minY, maxZ - minZ));
        }

        internal static Bounds PointsBounds(IList<Vector3> points)
        {
            float minX = float.MaxValue, minY = float.MaxValue, minZ = float.MaxValue;
            float maxX = float.MinValue, maxY = float.MinValue, maxZ = float.MinValue;
            foreach (Vector3 p in points)
            {
                minX = Math.Min(minX, p.x); minY = Math.Min(minY, p.y); minZ = Math.Min(minZ, p.z);
                maxX = Math.Max(maxX, p.x); maxY = Math.Max(maxY, p.y); maxZ = Math.Max(maxZ, p.z);
            }
            return new Bounds(new Vector3((minX + maxX) * .5f, (minY + maxY) * .5f, (minZ + maxZ) * .5f),
                new Vector3(maxX - minX, maxY - minY, maxZ - minZ));
        }

        protected internal override Object CloneObject()
        {
            Renderer copy = (Renderer)base.CloneObject();
            copy.mats = (Material[])mats.Clone();
            copy.instanced = false;
            if (block != null) { copy.block = new MaterialPropertyBlock(); copy.block.CopyFrom(block); }
            return copy;
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds WorldBoundsInternal()
        {
            TextMesh text = GetComponent<TextMesh>();
            if (text != null) return TransformBounds(text.LocalBoundsInternal());
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter != null && filter.sharedMesh != null) return TransformBounds(filter.sharedMesh.bounds);
            return base.WorldBoundsInternal();
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        private bool hasLocalBounds;
        private Bounds local;
        /// <summary>
        /// This property has no setter in this stub, so it always stays null, while Unity's
        /// SkinnedMeshRenderer lets sharedMesh be assigned.
        /// </summary>
        public Mesh sharedMesh { get; }
        public Transform[] bones { get; set; } = new Transform[0];
        public bool updateWhenOffscreen { get; set; }
        public bool forceMatrixRecalculationPerRender { get; set; }
        public Bounds localBounds
        {
            get { return hasLocalBounds ? local : sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero); }
            set { local = value; hasLocalBounds = true; }
        }
        /// <summary>
        /// This stub only copies the shared mesh (or clears the target) and ignores useScale and
        /// the bones, while Unity bakes the current skinned pose into the mesh.
        /// </summary>
        public void BakeMesh(Mesh mesh, bool useScale)
        {
            if (mesh == null) return;
            if (sharedMesh != null) mesh.CopyFrom(sharedMesh); else mesh.Clear();
        }
        internal override Bounds WorldBoundsInternal()
        {
            if (!hasLocalBounds && sharedMesh == null) return base.WorldBoundsInternal();
            return TransformBounds(localBounds);
        }
        protected internal override Object CloneObject()
        {
            SkinnedMeshRenderer copy = (SkinnedMeshRenderer)base.CloneObject();
            copy.bones = bones == null ? null : (Transform[])bones.Clone();
            return copy;
        }
    }

    public class LineRenderer : Renderer
    {
        private List<Vector3> points = new List<Vector3>();
        public bool loop { get; set; }
        public bool useWorldSpace { get; set; } = true;
        public int numCornerVertices { get; set; }
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int positionCount
        {
            get { return points.Count; }
            set
            {
                int n = Math.Max(0, value);
                while (points.Count > n) points.RemoveAt(points.Count - 1);
                while (points.Count < n) points.Add(Vector3.zero);
            }
        }
        public Vector3 GetPosition(int index) { return points[index]; }
        public void SetPosition(int index, Vector3 position) { points[index] = position; }
        public void SetPositions(Vector3[] positions)
        {
            if (positions == null) return;
            for (int i = 0; i < positions.Length && i < points.Count; i++) points[i] = positions[i];
        }
        internal override Bounds WorldBoundsInternal()
        {
            if (points.Count == 0) return base.WorldBoundsInternal();
            if (useWorldSpace) return PointsBounds(points);
            var world = new List<Vector3>();
            foreach (Vector3 p in points) world.Add(transform.TransformPoint(p));
            return PointsBounds(world);
        }
        protected internal override Object CloneObject()
        {
            LineRenderer copy = (LineRenderer)base.CloneObject();
            copy.points = new List<Vector3>(points);
            return copy;
        }
    }

    public class TrailRenderer : Renderer
    {
        internal int ClearCount;
        public bool emitting { get; set; } = true;
        /// <summary>
        /// Clear only counts calls in this stub, while Unity's TrailRenderer.Clear removes all
        /// points of the trail.
        /// </summary>
        public void Clear() { ClearCount++; }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public static Shader Find(string name)
        {
            if (name == null) return null;
            if (found.TryGetValue(name, out Shader s) && s != null) return s;
            // Any name gives a new Shader here, and the same name gives the same object again,
            // while Unity's Shader.Find returns null for a shader it cannot find.
            s = new Shader();
            s.name = name;
            found[name] = s;
            return s;
        }
        public static int PropertyToID(string name)
        {
            name = name ?? "";
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) { id = ids.Count + 1; ids[name] = id; }
                return id;
            }
        }
    }

    public class Material : Object
    {
        private static readonly string[] Standard = { "_Color", "_BaseColor", "_MainTex" };
        private static readonly string[] StandardLit = { "_Glossiness", "_Metallic", "_EmissionColor", "_BumpMap" };

        internal Shader ShaderInternal;
        internal Dictionary<string, Color> Colors = new Dictionary<string, Color>();
        internal Dictionary<string, float> Floats = new Dictionary<string, float>();
        internal Dictionary<string, Texture> Textures = new Dictionary<string, Texture>();
        internal Dictionary<string, Vector2> Offsets = new Dictionary<string, Vector2>();

        public Material(Shader shader) { ShaderInternal = shader; name = ""; }
        public Material(Material source)
        {
            name = "";
            if (source == null) return;
            ShaderInternal = source.ShaderInternal;
            name = source.name;
            enableInstancing = source.enableInstancing;
            CopyProperties(source);
        }

        public bool enableInstancing { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture
        {
            get { return Textures.TryGetValue("_MainTex", out Texture t) ? t : null; }
            set { SetTexture("_MainTex", value); }
        }
        public Color GetColor(string name)
        {
            if (name != null && Colors.TryGetValue(name, out Color c)) return c;
            if (name == "_Color" && Colors.TryGetValue("_BaseColor", out c)) return c;
            if (name == "_BaseColor" && Colors.TryGetValue("_Color", out c)) return c;
            return name == "_Color" || name == "_BaseColor" ? Color.white : new Color(0f, 0f, 0f, 0f);
        }
        public void SetColor(string name, Color value) { if (name != null) Colors[name] = value; }
        public void SetFloat(string name, float value) { if (name != null) Floats[name] = value; }
        public void SetTexture(string name, Texture value) { if (name != null) Textures[name] = value; }
        public void SetTextureOffset(string name, Vector2 value) { if (name != null) Offsets[name] = value; }
        /// <summary>
        /// This stub answers from properties set on this material plus a fixed list of names, while
        /// Unity answers from the properties that the material's shader declares.
        /// </summary>
        public bool HasProperty(string name)
        {
            if (name == null) return false;
            if (Colors.ContainsKey(name) || Floats.ContainsKey(name) || Textures.ContainsKey(name) || Offsets.ContainsKey(name)) return true;
            if (Array.IndexOf(Standard, name) >= 0) return true;
            return ShaderInternal != null && ShaderInternal.name == "Standard" && Array.IndexOf(StandardLit, name) >= 0;
        }

        private void CopyProperties(Material source)
        {
            Colors = new Dictionary<string, Color>(source.Colors);
            Floats = new Dictionary<string, float>(source.Floats);
            Textures = new Dictionary<string, Texture>(source.Textures);
            Offsets = new Dictionary<string, Vector2>(source.Offsets);
        }
        protected internal override Object CloneObject()
        {
            Material copy = (Material)base.CloneObject();
            copy.CopyProperties(this);
            return copy;
        }
    }

    public class MaterialPropertyBlock
    {
        internal Dictionary<int, Color> Colors = new Dictionary<int, Color>();
        internal Dictionary<int, float> Floats = new Dictionary<int, float>();
        internal Dictionary<int, Texture> Textures = new Dictionary<int, Texture>();

        public MaterialPropertyBlock() { }
        public void SetColor(int nameID, Color value) { Colors[nameID] = value; }
        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { Floats[nameID] = value; }
        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { Textures[nameID] = value; }
        internal void Clear() { Colors.Clear(); Floats.Clear(); Textures.Clear(); }
        internal void CopyFrom(MaterialPropertyBlock other)
        {
            foreach (var kv in other.Colors) Colors[kv.Key] = kv.Value;
            foreach (var kv in other.Floats) Floats[kv.Key] = kv.Value;
            foreach (var kv in other.Textures) Textures[kv.Key] = kv.Value;
        }
    }

    public class Texture : Object
    {
        internal int Width, Height;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    public class Texture2D : Texture
    {
        private static Texture2D white, gray;
        internal TextureFormat Format;
        internal bool MipChain, Readable = true;
        internal int ApplyCount;
        internal Color[] Pixels;
        internal Color32[] Pixels32;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Width = width; Height = height; Format = textureFormat; MipChain = mipChain; name = "";
        }
        public static Texture2D whiteTexture { get { return white != null ? white : (white = Filled("UnityWhite", Color.white)); } }
        public static Texture2D grayTexture { get { return gray != null ? gray : (gray = Filled("UnityGrey", new Color(.5f, .5f, .5f, 1f))); } }
        private static Texture2D Filled(string name, Color c)
        {
            var t = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            t.name = name;
            var px = new Color[16];
            for (int i = 0; i < px.Length; i++) px[i] = c;
            t.Pixels = px;
            return t;
        }
        public void SetPixels(Color[] colors) { Pixels = colors == null ? null : (Color[])colors.Clone(); }
        public void SetPixels32(Color32[] colors) { Pixels32 = colors == null ? null : (Color32[])colors.Clone(); }
        /// <summary>
        /// Apply only counts calls and clears Readable in this stub, while Unity uploads the pixel
        /// data to the GPU.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { ApplyCount++; if (makeNoLongerReadable) Readable = false; }
        protected internal override Object CloneObject()
        {
            Texture2D copy = (Texture2D)base.CloneObject();
            if (Pixels != null) copy.Pixels = (Color[])Pixels.Clone();
            if (Pixels32 != null) copy.Pixels32 = (Color32[])Pixels32.Clone();
            return copy;
        }
    }

    public class RenderTexture : Texture
    {
        internal int Depth;
        internal RenderTextureFormat Format;
        internal bool Created;
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            Width = width; Height = height; Depth = depth; Format = format; name = "";
        }
        public int antiAliasing { get; set; } = 1;
        public bool autoGenerateMips { get; set; } = true;
        public bool useMipMap { get; set; }
        /// <summary>
        /// Create only sets a flag and always returns true in this stub, while Unity allocates the
        /// texture on the GPU.
        /// </summary>
        public bool Create() { Created = true; return true; }
        public void Release() { Created = false; }
    }

    public class Camera : Behaviour
    {
        private float aspectSet = -1f;
        public bool allowHDR { get; set; } = true;
        public Color backgroundColor { get; set; } = new Color(.19f, .3f, .47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = .3f;
        public float farClipPlane { get; set; } = 1000f;
        public RenderTexture targetTexture { get; set; }
        public float aspect
        {
            get
            {
                if (aspectSet > 0f) return aspectSet;
                PixelSize(out float w, out float h);
                return h > 0f ? w / h : 1f;
            }
            set { aspectSet = value; }
        }

        public static Camera main
        {
            get
            {
                foreach (Component c in Engine.Components)
                {
                    Camera cam = c as Camera;
                    if (cam != null && cam.enabled && cam.gameObject.activeInHierarchy && cam.gameObject.tag == "MainCamera") return cam;
                }
                return null;
            }
        }

        private void PixelSize(out float w, out float h)
        {
            if (targetTexture != null && targetTexture.Width > 0 && targetTexture.Height > 0) { w = targetTexture.Width; h = targetTexture.Height; }
            else { w = Screen.width; h = Screen.height; }
        }

        // Perspective projection: pixels from the bottom-left corner, z = depth along the camera's forward axis.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            PixelSize(out float w, out float h);
            float depth = local.z;
            float d = Math.Abs(depth) < 1e-6f ? (depth < 0f ? -1e-6f : 1e-6f) : depth;
            float tanHalf = (float)Math.Tan(fieldOfView * .5 * Math.PI / 180.0);
            float ny = local.y / (d * tanHalf);
            float nx = local.x / (d * tanHalf * aspect);
            return new Vector3((nx + 1f) * .5f * w, (ny + 1f) * .5f * h, depth);
        }
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public int cullingMask { get; set; } = -1;
        public LightShadows shadows { get; set; } = LightShadows.None;
        public float shadowStrength { get; set; } = 1f;
    }

    public class Font : Object
    {
        private static Font builtin;
        private Material mat;
        public Material material
        {
            get
            {
                if (mat == null)
                {
                    mat = new Material(Shader.Find("GUI/Text Shader")) { name = "Font Material" };
                    mat.mainTexture = new Texture2D(256, 256, TextureFormat.Alpha8, false) { name = "Font Texture" };
                }
                return mat;
            }
        }
        internal static Font Default
        {
            get
            {
                if (builtin == null) { builtin = new Font(); builtin.name = "LegacyRuntime"; }
                return builtin;
            }
        }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public float characterSize { get; set; } = 1f;
        public int fontSize { get; set; }
        public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;
        public TextAlignment alignment { get; set; } = TextAlignment.Left;
        public Color color { get; set; } = Color.white;
        public Font font { get { return Font.Default; } }

        // Plain metric: each character is characterSize*fontSize*0.05 wide, each line characterSize*fontSize*0.1 high.
        internal Bounds LocalBoundsInternal()
        {
            string[] lines = (text ?? "").Split('\n');
            int longest = 0;
            foreach (string l in lines) longest = Math.Max(longest, l.TrimEnd('\r').Length);
            float size = characterSize * (fontSize > 0 ? fontSize : 13);
            float w = longest * size * .05f, h = (text ?? "").Length == 0 ? 0f : lines.Length * size * .1f;
            string a = anchor.ToString();
            float x = a.EndsWith("Left") ? w * .5f : a.EndsWith("Right") ? -w * .5f : 0f;
            float y = a.StartsWith("Upper") ? -h * .5f : a.StartsWith("Lower") ? h * .5f : 0f;
            return new Bounds(new Vector3(x, y, 0f), new Vector3(w, h, 0f));
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        /// <summary>
        /// Both draw calls have empty bodies in this stub, while Unity draws the gizmo in the Scene
        /// view.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class RenderSettings
    {
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static float ambientIntensity { get; set; }
        public static UnityEngine.Rendering.AmbientMode ambientMode { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }
        public static FogMode fogMode { get; set; }
        public static Material skybox { get; set; }

        static RenderSettings() { ResetInternal(); }
        internal static void ResetInternal()
        {
            ambientSkyColor = new Color(.212f, .227f, .259f, 1f);
            ambientEquatorColor = new Color(.114f, .125f, .133f, 1f);
            ambientGroundColor = new Color(.047f, .043f, .035f, 1f);
            ambientIntensity = 1f;
            ambientMode = UnityEngine.Rendering.AmbientMode.Skybox;
            fog = false; fogColor = new Color(.5f, .5f, .5f, 1f); fogDensity = .01f; fogMode = FogMode.ExponentialSquared;
            skybox = null;
        }
    }

    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }
        public static float shadowDistance { get; set; } = 150f;
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static int vSyncCount { get; set; } = 1;

        internal static void ResetInternal() { antiAliasing = 0; shadowDistance = 150f; shadows = ShadowQuality.All; vSyncCount = 1; }
    }
}
