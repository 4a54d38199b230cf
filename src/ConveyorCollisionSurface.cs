/*
 * Drives a conveyor belt's look and physics from the belt's rendered bounds. ConveyorBeltVisual
 * scrolls texture offsets on its own material copies each frame. Every 0.15 s of unscaled time it
 * measures its child renderers and leaves at most one child collider enabled. It then finds or
 * creates a sibling "<name> Solid Top" object that holds a ConveyorCollisionSurface. That surface
 * stays disabled when the belt already has an exact mesh collider; otherwise it builds a convex
 * collider with sloped ends from the measured bounds. The same sync turns off colliders on sibling
 * ramp objects and re-fits a sibling Physics Area trigger, and the cached bounds answer lateral
 * edge queries.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns one generated mesh and the MeshCollider it feeds; ConveyorBeltVisual adds this to the Solid
/// Top sibling and calls Configure before Fit or SetCollisionEnabled.
/// </summary>
[DisallowMultipleComponent]
public sealed class ConveyorCollisionSurface : MonoBehaviour
{
    /// <summary>
    /// Insets both x edges of the collider, so a belt spanning x from -1 to 1 gets a solid from
    /// -0.975 to 0.975.
    /// </summary>
    private const float FootprintMargin = 0.025f;
    /// <summary>
    /// Fraction of the bounds height at which the two end lips sit, before the clearance is added.
    /// </summary>
    private const float EndHeight01 = 0.55f;
    /// <summary>
    /// Fraction of the z length used for each sloped end, floored at 0.08 units in Fit.
    /// </summary>
    private const float RollLength01 = 0.046f;
    /// <summary>
    /// Added to both top heights so the solid sits slightly above the rendered surface.
    /// </summary>
    private const float SurfaceClearance = 0.018f;

    [SerializeField, HideInInspector] private ConveyorBeltVisual owner;
    [SerializeField, HideInInspector] private MeshCollider surfaceCollider;
    [SerializeField, HideInInspector] private Mesh generatedMesh;
    /// <summary>
    /// Last fitted bounds. They are not serialized, so after a reload the first Fit always rebuilds
    /// the mesh.
    /// </summary>
    private Vector3 lastBoundsCenter;
    private Vector3 lastBoundsSize;
    private bool fitted;

    public ConveyorBeltVisual Owner { get { return owner; } }
    public Collider SolidCollider { get { return surfaceCollider; } }

    public void Configure(ConveyorBeltVisual belt)
    {
        owner = belt;
        EnsureComponents();
    }

    public void SetCollisionEnabled(bool value)
    {
        EnsureComponents();
        surfaceCollider.enabled = value;
    }

    public void Fit(Bounds bounds)
    {
        EnsureComponents();
        // Skips the rebuild when both centre and size moved by less than 0.001 units, because the
        // sqrMagnitude threshold is 0.000001. This matters because the belt resyncs every 0.15 s.
        if (fitted && (bounds.center - lastBoundsCenter).sqrMagnitude < 0.000001f && (bounds.size - lastBoundsSize).sqrMagnitude < 0.000001f)
        {
            return;
        }

        fitted = true;
        lastBoundsCenter = bounds.center;
        lastBoundsSize = bounds.size;
        // Resetting the local transform and converting the world-space corners with
        // InverseTransformPoint keeps the mesh on the world bounds, whatever the parent's
        // transform is.
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;

        float beltTop = bounds.max.y + SurfaceClearance;
        float endTop = Mathf.Lerp(bounds.min.y, bounds.max.y, EndHeight01) + SurfaceClearance;
        // The floor ring drops 0.04 below the bounds, so the solid keeps some depth even under a
        // flat renderer.
        float subfloor = bounds.min.y - 0.04f;
        float roll = Mathf.Max(0.08f, bounds.size.z * RollLength01);
        float minX = bounds.min.x + FootprintMargin;
        float maxX = bounds.max.x - FootprintMargin;
        // Four rings along z. The two ends sit at endTop height and the middle span sits at the belt
        // top, giving a rolled lip. For bounds with y from 0 to 1 and z length 10: roll =
        // max(0.08, 0.46) = 0.46, beltTop = 1.018 and endTop = 0.568.
        float[] z = { bounds.min.z, bounds.min.z + roll, bounds.max.z - roll, bounds.max.z };
        float[] top = { endTop, beltTop, beltTop, endTop };
        // Indices 0-7 are the top rings and 8-15 the floor rings; within each, ring*2 is the minX
        // corner and ring*2+1 the maxX corner.
        Vector3[] vertices = new Vector3[16];
        for (int ring = 0; ring < 4; ring++)
        {
            vertices[ring * 2] = transform.InverseTransformPoint(new Vector3(minX, top[ring], z[ring]));
            vertices[ring * 2 + 1] = transform.InverseTransformPoint(new Vector3(maxX, top[ring], z[ring]));
            vertices[8 + ring * 2] = transform.InverseTransformPoint(new Vector3(minX, subfloor, z[ring]));
            vertices[8 + ring * 2 + 1] = transform.InverseTransformPoint(new Vector3(maxX, subfloor, z[ring]));
        }

        // Rows in order are the three top strips, the three floor strips, the minX side, the maxX
        // side, then the two end caps. The y-z profile (low ends, raised middle, flat floor) is
        // convex, so marking the collider convex keeps this shape.
        int[] triangles =
        {
            0, 2, 1, 1, 2, 3,
            2, 4, 3, 3, 4, 5,
            4, 6, 5, 5, 6, 7,
            8, 9, 10, 9, 11, 10,
            10, 11, 12, 11, 13, 12,
            12, 13, 14, 13, 15, 14,
            0, 8, 2, 2, 8, 10,
            2, 10, 4, 4, 10, 12,
            4, 12, 6, 6, 12, 14,
            1, 3, 9, 3, 11, 9,
            3, 5, 11, 5, 13, 11,
            5, 7, 13, 7, 15, 13,
            0, 1, 8, 1, 9, 8,
            6, 14, 7, 7, 14, 15
        };

        // The collider is detached and disabled while the mesh is rewritten; reassigning
        // sharedMesh afterwards makes it rebuild from the new vertices.
        surfaceCollider.enabled = false;
        surfaceCollider.sharedMesh = null;
        generatedMesh.Clear();
        generatedMesh.vertices = vertices;
        generatedMesh.triangles = triangles;
        generatedMesh.RecalculateNormals();
        generatedMesh.RecalculateBounds();
        surfaceCollider.sharedMesh = generatedMesh;
        surfaceCollider.convex = true;
        surfaceCollider.enabled = true;
    }

    /// <summary>
    /// Setup called by every public method, giving the same result on repeat calls. It reuses or
    /// adds the MeshCollider, creates the dynamic mesh once, and disables any other collider on
    /// this object so only the generated surface collides here.
    /// </summary>
    private void EnsureComponents()
    {
        if (!surfaceCollider)
        {
            surfaceCollider = GetComponent<MeshCollider>();
        }

        if (!surfaceCollider)
        {
            surfaceCollider = gameObject.AddComponent<MeshCollider>();
        }

        if (!generatedMesh)
        {
            generatedMesh = new Mesh { name = gameObject.name + " Continuous Collision" };
            generatedMesh.MarkDynamic();
        }

        Collider[] colliders = GetComponents<Collider>();
        for (int i = 0; i < colliders.Length; i++)
        {
            if (colliders[i] != surfaceCollider)
            {
                colliders[i].enabled = false;
            }
        }
    }

    /// <summary>
    /// The mesh is created in code, so this component is its only owner and frees it.
    /// </summary>
    private void OnDestroy()
    {
        if (generatedMesh)
        {
            Destroy(generatedMesh);
        }
    }
}

/// <summary>
/// Sync needs a parent transform, because the helper objects are looked up and created among the
/// parent's children.
/// </summary>
public sealed class ConveyorBeltVisual : MonoBehaviour
{
    private const float TriggerFootprintMargin = 0.035f;
    private readonly List<Material> materials = new List<Material>();
    private Vector2 offset;
    /// <summary>
    /// UV units per second; Configure replaces this default.
    /// </summary>
    private Vector2 scrollPerSecond = new Vector2(-0.58f, 0f);
    private bool prepared;
    private float nextGeometrySync;
    /// <summary>
    /// World-space union of enabled child renderer bounds. The edge queries fill it lazily and each
    /// sync refreshes it.
    /// </summary>
    private Bounds renderedBounds;
    private bool hasRenderedBounds;

    public void Configure(Vector2 uvVelocity)
    {
        scrollPerSecond = uvVelocity;
    }

    /// <summary>
    /// True when the move pushes outward within clearance of a side edge, where clearance is
    /// max(0.1, radius + 0.1). With radius 0.4 and bounds min.x of -1, a move with x below -0.02
    /// qualifies at x &lt;= -0.5. Returns false when no enabled renderer exists.
    /// </summary>
    public bool ShouldReleaseLaterally(Vector3 worldPosition, Vector3 attemptedMove, float capsuleRadius)
    {
        if (!hasRenderedBounds && !TryGetRenderedBounds(out renderedBounds)) return false;
        hasRenderedBounds = true;
        float clearance = Mathf.Max(0.1f, capsuleRadius + 0.1f);
        bool left = attemptedMove.x < -0.02f && worldPosition.x <= renderedBounds.min.x + clearance;
        bool right = attemptedMove.x > 0.02f && worldPosition.x >= renderedBounds.max.x - clearance;
        return left || right;
    }

    /// <summary>
    /// Picks +x or -x from the sign of the move's x. For a near-zero x move it uses the side of the
    /// bounds centre the position lies on.
    /// </summary>
    public Vector3 LateralReleaseDirection(Vector3 attemptedMove, Vector3 worldPosition)
    {
        float side = Mathf.Abs(attemptedMove.x) > 0.001f
            ? Mathf.Sign(attemptedMove.x)
            : Mathf.Sign(worldPosition.x - renderedBounds.center.x);
        if (Mathf.Abs(side) < 0.5f) side = 1f;
        return Vector3.right * side;
    }

    /// <summary>
    /// Clear means beyond either side edge by radius + 0.09; with no renderer the position counts
    /// as clear.
    /// </summary>
    public bool IsClearOfLateralEdge(Vector3 worldPosition, float capsuleRadius)
    {
        if (!hasRenderedBounds && !TryGetRenderedBounds(out renderedBounds)) return true;
        hasRenderedBounds = true;
        float clearance = capsuleRadius + 0.09f;
        return worldPosition.x < renderedBounds.min.x - clearance || worldPosition.x > renderedBounds.max.x + clearance;
    }

    /// <summary>
    /// Runs once. Each renderer gets fresh copies of its non-null shared materials, so offset
    /// changes don't reach other objects using the same assets. Null slots stay null, and the
    /// copies are kept for scrolling and later destruction.
    /// </summary>
    private void PrepareMaterials()
    {
        if (prepared)
        {
            return;
        }

        prepared = true;
        Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < renderers.Length; i++)
        {
            Material[] shared = renderers[i].sharedMaterials;
            Material[] instances = new Material[shared.Length];
            for (int j = 0; j < shared.Length; j++)
            {
                if (!shared[j])
                {
                    continue;
                }

                instances[j] = new Material(shared[j]);
                materials.Add(instances[j]);
            }

            renderers[i].sharedMaterials = instances;
        }
    }

    private void Update()
    {
        PrepareMaterials();
        // The geometry timer uses unscaled time, so syncing continues when timeScale is zero,
        // while the scroll below uses scaled deltaTime and stops.
        if (Time.unscaledTime >= nextGeometrySync)
        {
            nextGeometrySync = Time.unscaledTime + 0.15f;
            SyncPhysicalGeometry();
        }

        offset += scrollPerSecond * Time.deltaTime;
        // Wrapping keeps the offset in [0, 1). Starting at 0 with -0.58 per second and a 0.5 s
        // frame, x becomes -0.29 and wraps to 0.71.
        offset.x = Mathf.Repeat(offset.x, 1f);
        offset.y = Mathf.Repeat(offset.y, 1f);
        for (int i = 0; i < materials.Count; i++)
        {
            Material material = materials[i];
            if (!material)
            {
                continue;
            }

            // The built-in and URP main texture names are each set when present, so materials
            // using either shader family scroll.
            if (material.HasProperty("_MainTex"))
            {
                material.SetTextureOffset("_MainTex", offset);
            }

            if (material.HasProperty("_BaseMap"))
            {
                material.SetTextureOffset("_BaseMap", offset);
            }
        }
    }

    /// <summary>
    /// Returns without changes when there are no enabled renderers or no parent.
    /// </summary>
    private void SyncPhysicalGeometry()
    {
        if (!TryGetRenderedBounds(out Bounds bounds) || !transform.parent)
        {
            return;
        }

        renderedBounds = bounds;
        hasRenderedBounds = true;
        MeshCollider exactSurfaceCollider = FindExactVisualCollider();
        // Every child collider, including those on inactive objects, is disabled first. Only the
        // exact collider is then re-enabled as a solid, non-convex collider.
        Collider[] colliders = GetComponentsInChildren<Collider>(true);
        for (int i = 0; i < colliders.Length; i++)
        {
            bool exactSurface = colliders[i] == exactSurfaceCollider;
            colliders[i].enabled = false;
            if (exactSurface)
            {
                exactSurfaceCollider.isTrigger = false;
                exactSurfaceCollider.convex = false;
                exactSurfaceCollider.enabled = true;
            }
        }

        string sourceName = gameObject.name;
        // Dropping this suffix lets the helper siblings be found under the base name.
        if (sourceName.EndsWith(" - Demo Kit")) sourceName = sourceName.Substring(0, sourceName.Length - " - Demo Kit".Length);
        Transform parent = transform.parent;
        // Creates the Solid Top sibling on the first sync and reuses it afterwards, matched by
        // exact name.
        Transform solid = FindDirectChild(parent, sourceName + " Solid Top");
        if (!solid)
        {
            GameObject container = new GameObject(sourceName + " Solid Top");
            container.transform.SetParent(parent);
            solid = container.transform;
        }

        ConveyorCollisionSurface surface = solid.GetComponent<ConveyorCollisionSurface>();
        if (!surface)
        {
            surface = solid.gameObject.AddComponent<ConveyorCollisionSurface>();
        }

        surface.Configure(this);
        if (exactSurfaceCollider)
        {
            // The complete authored belt has already supplied the exact runtime mesh.
            surface.SetCollisionEnabled(false);
        }
        else
        {
            // Without an exact collider the generated surface stands in, and Fit skips the rebuild
            // when the bounds are unchanged.
            surface.Fit(bounds);
            surface.SetCollisionEnabled(true);
        }
        // Only colliders on the ramp objects themselves are disabled, not those on their children.
        DisableHelper(FindDirectChild(parent, sourceName + " Entry Ramp"));
        DisableHelper(FindDirectChild(parent, sourceName + " Exit Ramp"));

        Transform triggerRoot = FindDirectChild(parent, sourceName + " Physics Area");
        BoxCollider trigger = triggerRoot ? triggerRoot.GetComponent<BoxCollider>() : null;
        if (trigger)
        {
            // The box is centred 0.92 above a top 0.035 over the belt and is 2.2 tall, so it spans
            // from 0.18 below that top to 2.02 above it. Its width is the belt width minus 0.07,
            // for example 2.93 for a 3-wide belt, and both width and length are floored at 1.
            float top = bounds.max.y + TriggerFootprintMargin;
            triggerRoot.localScale = Vector3.one;
            triggerRoot.SetPositionAndRotation(new Vector3(bounds.center.x, top + 0.92f, bounds.center.z), Quaternion.identity);
            trigger.center = Vector3.zero;
            trigger.size = new Vector3(Mathf.Max(1f, bounds.size.x - 0.07f), 2.2f, Mathf.Max(1f, bounds.size.z));
        }
    }

    /// <summary>
    /// Syncs at once instead of waiting for the timer, then pushes transform changes to the physics
    /// engine so queries made right away see the new colliders.
    /// </summary>
    public void RefreshPhysics()
    {
        SyncPhysicalGeometry();
        Physics.SyncTransforms();
    }

    /// <summary>
    /// Prefers a MeshCollider whose own MeshFilter shares its mesh, otherwise the first one with
    /// any mesh; null when none has a mesh.
    /// </summary>
    private MeshCollider FindExactVisualCollider()
    {
        MeshCollider[] colliders = GetComponentsInChildren<MeshCollider>(true);
        MeshCollider firstWithMesh = null;
        for (int i = 0; i < colliders.Length; i++)
        {
            MeshCollider candidate = colliders[i];
            if (!candidate || !candidate.sharedMesh) continue;
            if (!firstWithMesh) firstWithMesh = candidate;
            MeshFilter filter = candidate.GetComponent<MeshFilter>();
            if (filter && filter.sharedMesh == candidate.sharedMesh) return candidate;
        }
        return firstWithMesh;
    }

    /// <summary>
    /// Includes renderers on inactive child objects but skips disabled renderer components; the
    /// result is a world-space box.
    /// </summary>
    private bool TryGetRenderedBounds(out Bounds bounds)
    {
        bounds = default;
        Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
        bool found = false;
        for (int i = 0; i < renderers.Length; i++)
        {
            if (!renderers[i] || !renderers[i].enabled)
            {
                continue;
            }

            if (!found)
            {
                bounds = renderers[i].bounds;
                found = true;
            }
            else
            {
                bounds.Encapsulate(renderers[i].bounds);
            }
        }

        return found;
    }

    /// <summary>
    /// Searches one level only and returns the first exact name match, or null.
    /// </summary>
    private static Transform FindDirectChild(Transform parent, string childName)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (child.name == childName)
            {
                return child;
            }
        }

        return null;
    }

    private static void DisableHelper(Transform helper)
    {
        if (!helper)
        {
            return;
        }

        Collider[] colliders = helper.GetComponents<Collider>();
        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = false;
        }
    }

    /// <summary>
    /// Destroys the material copies made in PrepareMaterials.
    /// </summary>
    private void OnDestroy()
    {
        for (int i = 0; i < materials.Count; i++)
        {
            if (materials[i])
            {
                Destroy(materials[i]);
            }
        }

        materials.Clear();
    }
}
