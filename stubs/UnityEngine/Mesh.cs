// Stand-in for the game engine (headless): Mesh, MeshFilter, BoneWeight and the primitive unit meshes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps mesh data in arrays that are copied in and out, recomputes the bounds from the
    /// vertices whenever vertices or triangles are set, and builds one shared mesh per primitive
    /// type for CreatePrimitiveMesh, caching it and building it again once it has been destroyed.
    /// </summary>
    public sealed class Mesh : Object
    {
        private Vector3[] verts = new Vector3[0];
        private int[] tris = new int[0];
        private Vector2[] uvs = new Vector2[0];
        private Color[] cols = new Color[0];
        private Bounds localBounds;
        internal bool IsDynamic;

        public Mesh() { }

        public Vector3[] vertices
        {
            get { return (Vector3[])verts.Clone(); }
            set { verts = value == null ? new Vector3[0] : (Vector3[])value.Clone(); RecalculateBounds(); }
        }
        public int[] triangles
        {
            get { return (int[])tris.Clone(); }
            // Triangle indices are stored without being checked against the vertex count, whereas
            // Unity reports indices that point past the vertices and rejects the array.
            set { tris = value == null ? new int[0] : (int[])value.Clone(); RecalculateBounds(); }
        }
        public Vector2[] uv
        {
            get { return (Vector2[])uvs.Clone(); }
            set { uvs = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }
        public Color[] colors
        {
            get { return (Color[])cols.Clone(); }
            set { cols = value == null ? new Color[0] : (Color[])value.Clone(); }
        }
        public Bounds bounds { get { return localBounds; } }
        /// <summary>
        /// Bind poses and bone weights are always empty arrays in this stub, while Unity returns
        /// the ones stored on the mesh.
        /// </summary>
        public Matrix4x4[] bindposes { get { return new Matrix4x4[0]; } }
        public BoneWeight[] boneWeights { get { return new BoneWeight[0]; } }
        /// <summary>
        /// Always true here; Unity reports false for meshes whose data is not readable on the CPU.
        /// </summary>
        public bool isReadable { get { return true; } }

        public void Clear()
        {
            verts = new Vector3[0]; tris = new int[0]; uvs = new Vector2[0]; cols = new Color[0];
            localBounds = new Bounds(Vector3.zero, Vector3.zero);
        }
        public void MarkDynamic() { IsDynamic = true; }
        /// <summary>
        /// Does nothing in this stub, while Unity computes vertex normals from the triangles.
        /// </summary>
        public void RecalculateNormals() { }
        public void RecalculateBounds()
        {
            if (verts.Length == 0) { localBounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            float minX = float.MaxValue, minY = float.MaxValue, minZ = float.MaxValue;
            float maxX = float.MinValue, maxY = float.MinValue, maxZ = float.MinValue;
            foreach (Vector3 v in verts)
            {
                minX = Math.Min(minX, v.x); minY = Math.Min(minY, v.y); minZ = Math.Min(minZ, v.z);
                maxX = Math.Max(maxX, v.x); maxY = Math.Max(maxY, v.y); maxZ = Math.Max(maxZ, v.z);
            }
            localBounds = new Bounds(new Vector3((minX + maxX) * .5f, (minY + maxY) * .5f, (minZ + maxZ) * .5f),
                new Vector3(maxX - minX, maxY - minY, maxZ - minZ));
        }
        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices == null ? null : inVertices.ToArray(); }
        /// <summary>
        /// The submesh argument is ignored and the list replaces all triangles, unlike Unity, which
        /// sets only the given submesh.
        /// </summary>
        public void SetTriangles(List<int> triangles, int submesh) { this.triangles = triangles == null ? null : triangles.ToArray(); }
        public void SetColors(List<Color> inColors) { colors = inColors == null ? null : inColors.ToArray(); }

        protected internal override Object CloneObject()
        {
            Mesh copy = (Mesh)base.CloneObject();
            copy.verts = (Vector3[])verts.Clone(); copy.tris = (int[])tris.Clone();
            copy.uvs = (Vector2[])uvs.Clone(); copy.cols = (Color[])cols.Clone();
            return copy;
        }

        internal void CopyFrom(Mesh source)
        {
            verts = (Vector3[])source.verts.Clone(); tris = (int[])source.tris.Clone();
            uvs = (Vector2[])source.uvs.Clone(); cols = (Color[])source.cols.Clone();
            localBounds = source.localBounds;
        }

        // Unit meshes as the engine's primitives: cube ±0.5, sphere r .5, capsule r .5 h 2, cylinder r .5 h 2, plane 10x10 in XZ.
        // Shared per type, like the engine's built-in meshes; rebuilt if destroyed.
        private static readonly Dictionary<string, Mesh> builtin = new Dictionary<string, Mesh>();
        internal static Mesh CreatePrimitiveMesh(PrimitiveType type)
        {
            if (builtin.TryGetValue(type.ToString(), out Mesh shared) && shared != null) return shared;
            var v = new List<Vector3>(); var t = new List<int>(); var uv = new List<Vector2>();
            string name = type.ToString();
            switch (name)
            {
                case "Sphere": Rings(v, t, uv, 24, 16, .5f, 0f, false); break;
                case "Capsule": Rings(v, t, uv, 24, 16, .5f, .5f, true); break;
                case "Cylinder": Cylinder(v, t, uv, 24); break;
                case "Plane": Plane(v, t, uv); break;
                default: Cube(v, t, uv); name = "Cube"; break;
            }
            var mesh = new Mesh();
            mesh.name = name;
            mesh.verts = v.ToArray(); mesh.tris = t.ToArray(); mesh.uvs = uv.ToArray();
            mesh.RecalculateBounds();
            builtin[type.ToString()] = mesh;
            return mesh;
        }

        private static void Quad(List<Vector3> v, List<int> t, List<Vector2> uv, Vector3 a, Vector3 b, Vector3 c, Vector3 d)
        {
            int i = v.Count;
            v.Add(a); v.Add(b); v.Add(c); v.Add(d);
            uv.Add(new Vector2(0, 0)); uv.Add(new Vector2(0, 1)); uv.Add(new Vector2(1, 1)); uv.Add(new Vector2(1, 0));
            t.Add(i); t.Add(i + 1); t.Add(i + 2); t.Add(i); t.Add(i + 2); t.Add(i + 3);
        }

        private static void Cube(List<Vector3> v, List<int> t, List<Vector2> uv)
        {
            const float h = .5f;
            Quad(v, t, uv, new Vector3(-h, -h, -h), new Vector3(-h, h, -h), new Vector3(h, h, -h), new Vector3(h, -h, -h));
            Quad(v, t, uv, new Vector3(h, -h, h), new Vector3(h, h, h), new Vector3(-h, h, h), new Vector3(-h, -h, h));
            Quad(v, t, uv, new Vector3(-h, -h, h), new Vector3(-h, h, h), new Vector3(-h, h, -h), new Vector3(-h, -h, -h));
            Quad(v, t, uv, new Vector3(h, -h, -h), new Vector3(h, h, -h), new Vector3(h, h, h), new Vector3(h, -h, h));
            Quad(v, t, uv, new Vector3(-h, h, -h), new Vector3(-h, h, h), new Vector3(h, h, h), new Vector3(h, h, -h));
            Quad(v, t, uv, new Vector3(-h, -h, h), new Vector3(-h, -h, -h), new Vector3(h, -h, -h), new Vector3(h, -h, h));
        }

        // Latitude rings from top to bottom; a capsule splits at the equator into two hemispheres offset by ±half.
        private static void Rings(List<Vector3> v, List<int> t, List<Vector2> uv, int lon, int lat, float r, float half, bool capsule)
        {
            var rings = new List<(float y, float rr)>();
            for (int i = 0; i <= lat; i++)
            {
                double th = Math.PI * i / lat;
                float y = (float)Math.Cos(th) * r, rr = (float)Math.Sin(th) * r;
                if (capsule && i == lat / 2) { rings.Add((y + half, rr)); rings.Add((y - half, rr)); continue; }
                rings.Add((capsule ? (i < lat / 2 ? y + half : y - half) : y, rr));
            }
            int start = v.Count;
            for (int i = 0; i < rings.Count; i++)
                for (int j = 0; j <= lon; j++)
                {
                    double a = 2 * Math.PI * j / lon;
                    v.Add(new Vector3((float)Math.Cos(a) * rings[i].rr, rings[i].y, (float)Math.Sin(a) * rings[i].rr));
                    uv.Add(new Vector2((float)j / lon, 1f - (float)i / (rings.Count - 1)));
                }
            for (int i = 0; i < rings.Count - 1; i++)
                for (int j = 0; j < lon; j++)
                {
                    int a = start + i * (lon + 1) + j, b = a + lon + 1;
                    t.Add(a); t.Add(a + 1); t.Add(b); t.Add(a + 1); t.Add(b + 1); t.Add(b);
                }
        }

        private static void Cylinder(List<Vector3> v, List<int> t, List<Vector2> uv, int lon)
        {
            const float r = .5f;
            int start = v.Count;
            for (int k = 0; k < 2; k++)
                for (int j = 0; j <= lon; j++)
                {
                    double a = 2 * Math.PI * j / lon;
                    v.Add(new Vector3((float)Math.Cos(a) * r, k == 0 ? 1f : -1f, (float)Math.Sin(a) * r));
                    uv.Add(new Vector2((float)j / lon, k == 0 ? 1f : 0f));
                }
            for (int j = 0; j < lon; j++)
            {
                int a = start + j, b = a + lon + 1;
                t.Add(a); t.Add(a + 1); t.Add(b); t.Add(a + 1); t.Add(b + 1); t.Add(b);
            }
            for (int k = 0; k < 2; k++)
            {
                float y = k == 0 ? 1f : -1f;
                int centre = v.Count;
                v.Add(new Vector3(0, y, 0)); uv.Add(new Vector2(.5f, .5f));
                for (int j = 0; j <= lon; j++)
                {
                    double a = 2 * Math.PI * j / lon;
                    v.Add(new Vector3((float)Math.Cos(a) * r, y, (float)Math.Sin(a) * r));
                    uv.Add(new Vector2(.5f + (float)Math.Cos(a) * .5f, .5f + (float)Math.Sin(a) * .5f));
                }
                for (int j = 0; j < lon; j++)
                {
                    if (k == 0) { t.Add(centre); t.Add(centre + j + 2); t.Add(centre + j + 1); }
                    else { t.Add(centre); t.Add(centre + j + 1); t.Add(centre + j + 2); }
                }
            }
        }

        private static void Plane(List<Vector3> v, List<int> t, List<Vector2> uv)
        {
            const int n = 10;
            int start = v.Count;
            for (int z = 0; z <= n; z++)
                for (int x = 0; x <= n; x++)
                {
                    v.Add(new Vector3(5f - x, 0f, 5f - z));
                    uv.Add(new Vector2((float)x / n, (float)z / n));
                }
            for (int z = 0; z < n; z++)
                for (int x = 0; x < n; x++)
                {
                    int a = start + z * (n + 1) + x, b = a + n + 1;
                    t.Add(a); t.Add(b); t.Add(a + 1); t.Add(a + 1); t.Add(b); t.Add(b + 1);
                }
        }
    }

    public class MeshFilter : Component
    {
        /// <summary>
        /// Only sharedMesh exists here; Unity's MeshFilter also has a mesh property that hands out
        /// a per-object copy.
        /// </summary>
        public Mesh sharedMesh { get; set; }
    }

    public struct BoneWeight
    {
        /// <summary>
        /// The properties are get-only in this stub, so every index and weight stays zero; in Unity
        /// they can be set.
        /// </summary>
        public int boneIndex0 { get; }
        public int boneIndex1 { get; }
        public int boneIndex2 { get; }
        public int boneIndex3 { get; }
        public float weight0 { get; }
        public float weight1 { get; }
        public float weight2 { get; }
        public float weight3 { get; }
    }
}
