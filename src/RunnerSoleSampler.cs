/*
 * Estimates how high a character's soles currently sit by choosing a few foot vertices once and
 * re-skinning only those per query. The constructor bakes each readable skinned mesh in its
 * present pose, keeps the lowest vertices, splits them by nearest foot and stores the extremes
 * with their bind-pose data. TryGetHeight blends them with live bone matrices and returns the
 * lowest world y.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finds the lowest exposed skinned-mesh vertex per visual foot while the skeleton
/// pose remains live. It operates entirely on cached bind-pose vertices.
/// </summary>
public sealed class RunnerSoleSampler
{
    /// <summary>
    /// Sum of stored samples over accepted renderers; it stays zero if either foot is missing or no
    /// renderer qualifies.
    /// </summary>
    public int SampleCount { get; private set; }
    public bool Valid { get { return SampleCount > 0; } }

    private sealed class SkinSamples
    {
        public Transform[] bones;
        public Matrix4x4[] bindPoses;
        /// <summary>
        /// Per-query scratch of bone-to-world times bind pose, indexed like bones; only the
        /// usedBones slots are refreshed.
        /// </summary>
        public Matrix4x4[] worldSkin;
        public int[] usedBones;
        public Vector3[] vertices;
        public BoneWeight[] weights;
    }
    private readonly List<SkinSamples> skins = new List<SkinSamples>();

    public RunnerSoleSampler(SkinnedMeshRenderer[] renderers, Transform leftFoot, Transform rightFoot)
    {
        if (!leftFoot || !rightFoot) return;
        Mesh probe = new Mesh();
        try
        {
            foreach (SkinnedMeshRenderer renderer in renderers)
            {
                Mesh mesh = renderer.sharedMesh;
                // Vertex and weight arrays are indexed together, so unreadable meshes or
                // mismatched counts are skipped.
                if (!mesh || !mesh.isReadable) continue;
                BoneWeight[] weights = mesh.boneWeights;
                Vector3[] original = mesh.vertices;
                if (weights.Length != original.Length) continue;
                // Baking uses the current pose, so the sole candidates come from how the character
                // stands now; the renderer's scale is left to TransformPoint below.
                renderer.BakeMesh(probe, false);
                Vector3[] world = probe.vertices;
                // A bake whose vertex count differs cannot be matched back to the bind-pose
                // indices.
                if (world.Length != original.Length) continue;

                float minimumY = float.PositiveInfinity;
                for (int i = 0; i < world.Length; i++)
                {
                    world[i] = renderer.transform.TransformPoint(world[i]);
                    minimumY = Mathf.Min(minimumY, world[i].y);
                }

                List<int>[] sides = new[] { new List<int>(), new List<int>() };
                for (int i = 0; i < world.Length; i++)
                {
                    // Candidates lie within 0.35 above the lowest baked point; when the distances
                    // are equal, a vertex goes to the left foot, side 0.
                    if (world[i].y > minimumY + 0.35f) continue;
                    int side = (world[i] - leftFoot.position).sqrMagnitude
                        <= (world[i] - rightFoot.position).sqrMagnitude ? 0 : 1;
                    sides[side].Add(i);
                }

                HashSet<int> extremes = new HashSet<int>();
                foreach (List<int> side in sides)
                {
                    // Each of the 26 non-zero directions with components in {-1,0,1} keeps its
                    // farthest vertex, so a side contributes at most 26 distinct samples and an
                    // empty side is skipped.
                    for (int x = -1; x <= 1; x++)
                        for (int y = -1; y <= 1; y++)
                            for (int z = -1; z <= 1; z++)
                            {
                                if (x == 0 && y == 0 && z == 0 || side.Count == 0) continue;
                                Vector3 direction = new Vector3(x, y, z);
                                int winner = side[0];
                                float best = float.NegativeInfinity;
                                foreach (int candidate in side)
                                {
                                    float projection = Vector3.Dot(world[candidate], direction);
                                    if (projection > best) { best = projection; winner = candidate; }
                                }
                                extremes.Add(winner);
                            }
                }
                if (extremes.Count == 0) continue;
                SkinSamples samples = new SkinSamples
                {
                    bones = renderer.bones,
                    bindPoses = mesh.bindposes,
                    vertices = new Vector3[extremes.Count],
                    weights = new BoneWeight[extremes.Count]
                };
                samples.worldSkin = new Matrix4x4[samples.bones.Length];
                HashSet<int> used = new HashSet<int>();
                int offset = 0;
                foreach (int vertex in extremes)
                {
                    samples.vertices[offset] = original[vertex];
                    BoneWeight w = weights[vertex];
                    samples.weights[offset++] = w;
                    // Only bones with positive weight are recorded, matching the weight checks in
                    // TryGetHeight.
                    if (w.weight0 > 0f) used.Add(w.boneIndex0);
                    if (w.weight1 > 0f) used.Add(w.boneIndex1);
                    if (w.weight2 > 0f) used.Add(w.boneIndex2);
                    if (w.weight3 > 0f) used.Add(w.boneIndex3);
                }
                bool complete = true;
                // One invalid index or missing bone rejects the whole renderer, so the skinning
                // loop reads only checked indices.
                foreach (int index in used)
                    if (index < 0 || index >= samples.bones.Length || index >= samples.bindPoses.Length || !samples.bones[index])
                        complete = false;
                if (!complete) continue;
                samples.usedBones = new int[used.Count];
                used.CopyTo(samples.usedBones);
                skins.Add(samples);
                SampleCount += extremes.Count;
            }
        }
        finally
        {
            // Runs even when a renderer throws; outside play mode DestroyImmediate is needed
            // because Destroy is not allowed there.
            if (Application.isPlaying) Object.Destroy(probe); else Object.DestroyImmediate(probe);
        }
    }

    public bool TryGetHeight(out float height)
    {
        // With no stored skins the height stays infinite and the method returns false.
        height = float.PositiveInfinity;
        foreach (SkinSamples skin in skins)
        {
            foreach (int index in skin.usedBones)
            {
                // A bone destroyed since construction aborts the whole query.
                if (!skin.bones[index]) return false;
                skin.worldSkin[index] = skin.bones[index].localToWorldMatrix * skin.bindPoses[index];
            }
            for (int i = 0; i < skin.vertices.Length; i++)
            {
                Vector3 transformed = Vector3.zero;
                Vector3 vertex = skin.vertices[i];
                BoneWeight w = skin.weights[i];
                // Linear blend skinning: weights 0.75 and 0.25 give three quarters of the first
                // bone's transformed point plus a quarter of the second's.
                if (w.weight0 > 0f) transformed += skin.worldSkin[w.boneIndex0].MultiplyPoint3x4(vertex) * w.weight0;
                if (w.weight1 > 0f) transformed += skin.worldSkin[w.boneIndex1].MultiplyPoint3x4(vertex) * w.weight1;
                if (w.weight2 > 0f) transformed += skin.worldSkin[w.boneIndex2].MultiplyPoint3x4(vertex) * w.weight2;
                if (w.weight3 > 0f) transformed += skin.worldSkin[w.boneIndex3].MultiplyPoint3x4(vertex) * w.weight3;
                height = Mathf.Min(height, transformed.y);
            }
        }
        // NaN or infinity, from no samples or degenerate matrices, is reported as failure.
        return !float.IsNaN(height) && !float.IsInfinity(height);
    }
}
