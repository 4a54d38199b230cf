/*
 * Draws snowfall as one dynamic mesh of quads that face the camera and hang in a box just ahead of
 * it. Start sets up the random flake states and quad indices. Each LateUpdate drifts every flake
 * and moves any flake that leaves the box back to the top band. It then rewrites each quad's four
 * vertices and colors in the render root's local space. FrostSurface only stores per-surface
 * tuning values.
 */
using System;
using UnityEngine;

namespace Eltavan.FrostPeaks
{
    [DefaultExecutionOrder(600)]
    public sealed class FrostSnowfall : MonoBehaviour
    {
        public Material material;
        public int flakeCount = 1000;
        /// <summary>
        /// A fixed seed gives the same flake layout in every run.
        /// </summary>
        System.Random random = new(91822);
        Mesh mesh; Transform view, renderRoot;
        Vector3[] positions, vertices;
        Color[] colors;
        float[] sizes, speeds, angles;
        /// <summary>
        /// Zero until Start has built the flakes, and it stays zero if Start returned early.
        /// </summary>
        public int ActiveFlakes => positions?.Length ?? 0;
        float Range(float a, float b) => a + (float)random.NextDouble() * (b - a);

        void Start()
        {
            // With no main camera or material, nothing is built, and UpdateFlakes then returns at
            // once.
            if (!Camera.main || !material) return;
            view = Camera.main.transform;
            var root = new GameObject("Local snowfall — one pooled mesh");
            root.transform.SetParent(transform, false); renderRoot = root.transform;
            // Example: a flakeCount of 2000 becomes 1500, and 50 becomes 100.
            int count = Mathf.Clamp(flakeCount, 100, 1500);
            positions = new Vector3[count]; sizes = new float[count]; speeds = new float[count]; angles = new float[count];
            vertices = new Vector3[count * 4]; colors = new Color[count * 4];
            var uvs = new Vector2[count * 4]; var triangles = new int[count * 6];
            Vector3 center = Center();
            for (int f = 0; f < count; f++)
            {
                positions[f] = center + new Vector3(Range(-18f, 18f), Range(-10f, 10f), Range(-18f, 18f));
                sizes[f] = Range(0.025f, 0.075f); speeds[f] = Range(1.8f, 3.1f); angles[f] = Range(0f, 6.2831855f);
                int v = f * 4, t = f * 6;
                uvs[v] = Vector2.zero; uvs[v + 1] = Vector2.right; uvs[v + 2] = Vector2.one; uvs[v + 3] = Vector2.up;
                triangles[t] = v; triangles[t + 1] = v + 1; triangles[t + 2] = v + 2; triangles[t + 3] = v; triangles[t + 4] = v + 2; triangles[t + 5] = v + 3;
            }
            mesh = new Mesh { name = "Bounded snowfall 1000 reusable flakes" }; mesh.MarkDynamic();
            mesh.vertices = vertices; mesh.uv = uvs; mesh.triangles = triangles;
            root.AddComponent<MeshFilter>().sharedMesh = mesh;
            var renderer = root.AddComponent<MeshRenderer>(); renderer.sharedMaterial = material; renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; renderer.receiveShadows = false;
            UpdateFlakes(0f);
        }

        /// <summary>
        /// Forward is flattened, so looking up or down does not tip the box. Its center sits 9
        /// units ahead of the camera and 3 units up.
        /// </summary>
        Vector3 Center() { var forward = view.forward; forward.y = 0f; return view.position + forward.normalized * 9f + Vector3.up * 3f; }

        void UpdateFlakes(float dt)
        {
            if (!mesh || !view) return;
            Vector3 center = Center();
            var localizer = renderRoot.worldToLocalMatrix;
            for (int f = 0; f < positions.Length; f++)
            {
                positions[f] += new Vector3(Mathf.Sin(Time.time * .45f + f) * .38f, -speeds[f], .15f) * dt;
                Vector3 relative = positions[f] - center;
                // A flake outside the box (±19 on x and z, from -10 to 12 on y) respawns 7 to 10
                // units above center. The spawn range of ±18 keeps it inside the box.
                if (relative.y < -10f || Mathf.Abs(relative.x) > 19f || Mathf.Abs(relative.z) > 19f || relative.y > 12f)
                    positions[f] = center + new Vector3(Range(-18f, 18f), Range(7f, 10f), Range(-18f, 18f));
                angles[f] += dt * .3f; float cos = Mathf.Cos(angles[f]), sin = Mathf.Sin(angles[f]);
                // Camera-plane axes rotated by the flake's angle, so each quad faces the camera
                // and spins slowly.
                Vector3 ax = view.right * cos + view.up * sin, ay = view.up * cos - view.right * sin;
                Vector3 eH = ax * sizes[f], eV = ay * sizes[f];
                int v = f * 4;
                Vector3 p = positions[f];
                vertices[v] = localizer.MultiplyPoint3x4(p - eH - eV);
                vertices[v + 1] = localizer.MultiplyPoint3x4(p + eH - eV);
                vertices[v + 2] = localizer.MultiplyPoint3x4(p + eH + eV);
                vertices[v + 3] = localizer.MultiplyPoint3x4(p - eH + eV);
                // Alpha fades over the last 2 units toward the box's top and bottom and within 1.8
                // units of the camera, with a cap of 0.76. Example: a flake 9 units above center
                // and 5 units from the camera gives 0.5·1·0.76 = 0.38.
                float alpha = Mathf.Clamp01((10f - Mathf.Abs((p - center).y)) * .5f) * Mathf.Clamp01(Vector3.Distance(p, view.position) - .8f) * .76f;
                for (int q = 0; q < 4; q++) colors[v + q] = new Color(.88f, .96f, 1f, alpha);
            }
            mesh.vertices = vertices; mesh.colors = colors; mesh.RecalculateBounds();
        }

        /// <summary>
        /// Nothing updates while timeScale is 0, so the flakes freeze.
        /// </summary>
        void LateUpdate() { if (Time.timeScale > 0f) UpdateFlakes(Time.deltaTime); }
        void OnDestroy() { if (mesh) Destroy(mesh); }
    }

    public sealed class FrostSurface : MonoBehaviour
    {
        [Tooltip("Snow has grip; blue ice retains momentum.")] public bool ice = true;
        [Min(.1f)] public float acceleration = 7.0f, braking = 3.2f;
        [Range(0f, 15f)] public float slopeForce = 9f;
    }
}
