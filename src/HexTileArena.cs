/*
 * Builds a stack of hex floors and answers tile queries by floor and axial coordinates. Build
 * creates every tile once, wires it to the arena and fills a dense lookup array. During play,
 * tiles call Schedule when stepped on, and Tick polls that list until each scheduled tile
 * disappears or leaves Warning. ResetTiles returns every tile to Ready for a new round without
 * rebuilding. The acceptingSteps flag gates both stepping and ticking, and it is false after both
 * Build and ResetTiles. UpdateCameraVisibility hides the floors above the camera's floor.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns many self-contained floors, the whole-tile warning lifecycle, and a
/// lookup from gameplay coordinates to live tile records.
/// </summary>
public sealed class HexTileArena : MonoBehaviour
{
    [SerializeField] private HexSurvivalConfig config;
    [SerializeField] private List<HexTile> tiles = new List<HexTile>();
    [SerializeField] private List<HexTile> scheduled = new List<HexTile>();
    [SerializeField] private bool acceptingSteps;

    /// <summary>
    /// The lookup is not serialized, so it can be null after a reload; GetTile rebuilds it from
    /// tiles on demand.
    /// </summary>
    private HexTile[] lookup;
    /// <summary>
    /// int.MaxValue matches no real floor, so the next UpdateCameraVisibility call always reapplies
    /// visibility.
    /// </summary>
    private int visibleThroughFloor = int.MaxValue;
    private Mesh ownedMesh;
    private Material ownedMaterial;

    public HexSurvivalConfig Config => config;
    public IReadOnlyList<HexTile> Tiles => tiles;
    public int PendingCount => scheduled.Count;
    public bool AcceptingSteps => acceptingSteps;
    public float WaterY => transform.position.y + config.WaterY;
    public void SetAcceptingSteps(bool value) { acceptingSteps = value; }
    public void Build(HexSurvivalConfig settings)
    {
        // Building twice would duplicate floors and overwrite lookup slots, so a second call
        // throws instead.
        if (tiles.Count > 0)
        {
            throw new System.InvalidOperationException("Arena already built; use ResetTiles for a new round.");
        }
        config = settings;
        config.Validate();

        // The lookup covers the full square of q and r values per floor; radius 2 gives width 5
        // and 25 slots per floor, some of which stay null.
        int width = config.arenaRadius * 2 + 1;
        lookup = new HexTile[config.floorCount * width * width];
        tiles.Capacity = config.TotalTiles;
        scheduled.Capacity = config.TotalTiles;
        // Without a prefab, one runtime mesh and one material are created and shared by all tiles;
        // the arena owns them and destroys them in OnDestroy.
        if (!config.tilePrefab)
        {
            ownedMesh = HexGrid.CreateMesh();
            Shader shader = Resources.Load<Shader>("HexSurvival/HexTile");
            ownedMaterial = new Material(shader)
            {
                name = "Hex Tile shared runtime material",
                enableInstancing = true
            };
        }

        for (int floor = 0; floor < config.floorCount; floor++)
        {
            Transform parent = new GameObject("Floor " + (floor + 1)).transform;
            parent.SetParent(transform, false);
            for (int q = -config.arenaRadius; q <= config.arenaRadius; q++)
            {
                for (int r = -config.arenaRadius; r <= config.arenaRadius; r++)
                {
                    if (!HexGrid.Contains(q, r, config.arenaRadius)) continue;
                    HexTile tile;
                    if (config.tilePrefab) tile = Instantiate(config.tilePrefab, parent);
                    else
                    {
                        tile = new GameObject().AddComponent<HexTile>();
                        tile.transform.SetParent(parent, false);
                        tile.GetComponent<MeshFilter>().sharedMesh = ownedMesh;
                        tile.Visual.sharedMaterial = ownedMaterial;
                        tile.Solid.sharedMesh = ownedMesh;
                        tile.Solid.convex = true;
                    }
                    tile.name = "Hex " + q + "," + r;
                    // Floors share the same hex layout and are stacked floorSpacing apart, with
                    // floor 0 at the arena origin.
                    tile.transform.localPosition = HexGrid.Position(q, r, config.NeighbourDistance)
                        + Vector3.up * floor * config.floorSpacing;
                    tile.transform.localRotation = Quaternion.identity;
                    tile.transform.localScale = new Vector3(
                        config.tileRadius, config.tileThickness, config.tileRadius);
                    tile.Visual.shadowCastingMode =
                        UnityEngine.Rendering.ShadowCastingMode.Off;
                    tile.Visual.receiveShadows = true;
                    // Configure runs last so that ResetTile applies color and visibility to a
                    // fully placed tile.
                    tile.Configure(this, floor, q, r, config.FloorColor(floor), config.disappearDelay);
                    tiles.Add(tile);
                    lookup[Address(floor, q, r)] = tile;
                }
            }
        }
        acceptingSteps = false;
    }

    private int Address(int floor, int q, int r)
    {
        int width = config.arenaRadius * 2 + 1;
        // Offsets q and r by the radius so they start at zero. With radius 2, floor 1, q -2 and r
        // 0, the index is (1*5+0)*5+2 = 27.
        return (floor * width + q + config.arenaRadius) * width + r + config.arenaRadius;
    }

    private void RestoreLookup()
    {
        int width = config.arenaRadius * 2 + 1;
        lookup = new HexTile[config.floorCount * width * width];
        foreach (HexTile tile in tiles) if (tile) lookup[Address(tile.Floor, tile.Q, tile.R)] = tile;
    }

    public HexTile GetTile(int floor, int q, int r)
    {
        // Out-of-range floors or cells outside the hex return null before Address can index
        // outside the array.
        if (!config || floor < 0 || floor >= config.floorCount ||
            !HexGrid.Contains(q, r, config.arenaRadius)) return null;
        if (lookup == null) RestoreLookup();
        return lookup[Address(floor, q, r)];
    }

    public HexTile TileAt(int floor, Vector3 world)
    {
        // The world point is converted into arena local space first, so the arena can be moved or
        // rotated.
        Vector2Int c = HexGrid.Coordinate(transform.InverseTransformPoint(world), config.NeighbourDistance);
        return GetTile(floor, c.x, c.y);
    }

    public HexTile ClosestReady(int floor, Vector3 world)
    {
        HexTile result = null;
        float best = float.PositiveInfinity;
        // Linear scan over every tile on the floor, keeping the Ready tile with the smallest
        // squared distance; returns null if none is Ready.
        foreach (HexTile tile in tiles) if (tile.Floor == floor && tile.State == HexTile.TileState.Ready)
        {
            float d = (tile.transform.position - world).sqrMagnitude;
            if (d < best)
            {
                best = d;
                result = tile;
            }
        }
        return result;
    }

    public int FloorBelow(Vector3 worldFeet)
    {
        // The +0.3 bias treats feet slightly below a floor as standing on it. With spacing 4, a
        // relative height of 3.7 gives (3.7+0.3)/4 = 1, which is floor 1.
        return Mathf.Clamp(Mathf.FloorToInt((worldFeet.y - transform.position.y + 0.3f)
            / config.floorSpacing), 0, config.floorCount - 1);
    }

    internal void Schedule(HexTile tile) { scheduled.Add(tile); }

    public void Tick(float clock)
    {
        // While steps are off, warning tiles keep their deadlines but never disappear.
        if (!acceptingSteps) return;
        // Walking backwards with swap-remove keeps each removal cheap; the element moved in from
        // the end has already been visited. List order is not preserved.
        for (int i = scheduled.Count - 1; i >= 0; --i)
        {
            HexTile tile = scheduled[i];
            // An entry is dropped when its tile is destroyed, has just vanished, or is no longer
            // in Warning.
            if (!tile || tile.Tick(clock) || tile.State != HexTile.TileState.Warning)
            {
                scheduled[i] = scheduled[scheduled.Count - 1];
                scheduled.RemoveAt(scheduled.Count - 1);
            }
        }
    }

    public void ResetTiles()
    {
        acceptingSteps = false;
        scheduled.Clear();
        visibleThroughFloor = int.MaxValue;
        foreach (HexTile tile in tiles) if (tile) tile.ResetTile();
    }

    public void UpdateCameraVisibility(Vector3 cameraTarget)
    {
        // A +0.8 bias applies here. With spacing 4 and a relative height of 3.3, floor is 1, so
        // floors 0 and 1 show and higher floors hide.
        int floor = Mathf.Clamp(Mathf.FloorToInt(
            (cameraTarget.y - transform.position.y + 0.8f) / config.floorSpacing),
            0, config.floorCount - 1);
        if (floor == visibleThroughFloor) return;
        visibleThroughFloor = floor;
        foreach (HexTile tile in tiles) if (tile) tile.SetFloorVisible(tile.Floor <= floor);
    }

    private void OnDestroy()
    {
        // Only the runtime mesh and material created in Build are destroyed; prefab assets are
        // never touched.
        if (ownedMesh) Destroy(ownedMesh);
        if (ownedMaterial) Destroy(ownedMaterial);
    }
}
