/*
 * Tracks one hex tile through Ready, Warning and Gone, and drives its collider and renderer from
 * that state. TryStep moves a Ready tile to Warning, stamps a deadline and registers the tile with
 * its arena. The arena later polls Tick, which hides the tile and disables its collider once the
 * deadline passes. Appearance goes through a MaterialPropertyBlock, so tiles can share one
 * material. Visibility combines the tile state with a per-floor flag that the arena sets from the
 * camera height.
 */
using UnityEngine;

/// <summary>
/// Reusable data/visual state for one hex. Floors can be moved without changing
/// the grid topology; gameplay reads IReadOnlyList&lt;HexTile&gt; instead of
/// assuming every tile is a child of its current floor transform.
/// </summary>
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider))]
public sealed class HexTile : MonoBehaviour
{
    public enum TileState { Ready, Warning, Gone }

    [SerializeField] private TileState state;
    [SerializeField] private float disappearsAt;
    [SerializeField] private int floor;
    [SerializeField] private int q;
    [SerializeField] private int r;
    [SerializeField] private float disappearDelay = 0.5f;
    [SerializeField] private Color floorColor = Color.cyan;
    [SerializeField] private HexTileArena arena;

    private MeshRenderer visual;
    private MeshCollider solid;
    private MaterialPropertyBlock properties;
    /// <summary>
    /// Set by the arena's camera culling; a Gone tile stays hidden regardless of this flag.
    /// </summary>
    private bool floorVisible = true;
    private static readonly int TileColor = Shader.PropertyToID("_TileColor");
    private static readonly int Warning = Shader.PropertyToID("_Warning");
    public TileState State => state;
    public int Floor => floor;
    public int Q => q;
    public int R => r;
    public float DisappearsAt => disappearsAt;
    public float DisappearDelay => disappearDelay;
    public HexTileArena Arena => arena;
    /// <summary>
    /// Getters cache lazily, so the arena can use them during Build before or without OnEnable.
    /// </summary>
    public MeshCollider Solid { get { Cache(); return solid; } }
    public MeshRenderer Visual { get { Cache(); return visual; } }
    private void Cache()
    {
        if (!visual) visual = GetComponent<MeshRenderer>();
        if (!solid) solid = GetComponent<MeshCollider>();
        properties ??= new MaterialPropertyBlock();
    }

    private void OnEnable()
    {
        Cache();
        ApplyAppearance();
    }

    public void Configure(HexTileArena owner, int floorIndex, int axialQ,
        int axialR, Color color, float delay)
    {
        arena = owner;
        floor = floorIndex;
        q = axialQ;
        r = axialR;
        floorColor = color;
        // A delay of 0 becomes 0.01, so a tile stepped at clock 2.0 cannot vanish in the same Tick
        // at 2.0.
        disappearDelay = Mathf.Max(0.01f, delay);
        ResetTile();
    }

    /// <summary>First entry wins; returns false when this hex is already fading.</summary>
    public bool TryStep(float clock)
    {
        // Warning and Gone tiles reject steps, so the first step wins and a repeat step never
        // restarts the timer.
        if (!arena || !arena.AcceptingSteps || state != TileState.Ready) return false;
        state = TileState.Warning;
        disappearsAt = clock + disappearDelay;
        ApplyAppearance();
        // Registration puts the tile in the arena's scheduled list, which is the only place Tick
        // is called from.
        arena.Schedule(this);
        return true;
    }

    public bool Tick(float clock)
    {
        // The 0.00001 tolerance lets a deadline of 2.5 fire at clock 2.499995. This method relies
        // on Configure or OnEnable having already cached solid and visual.
        if (state != TileState.Warning || clock + 0.00001f < disappearsAt) return false;
        state = TileState.Gone;
        solid.enabled = false;
        visual.enabled = false;
        return true;
    }

    public void ResetTile()
    {
        Cache();
        state = TileState.Ready;
        disappearsAt = 0f;
        solid.enabled = true;
        // Resetting forces the floor visible; HexTileArena.ResetTiles also clears its cached
        // visible floor, so the next camera update re-hides upper floors.
        floorVisible = true;
        ApplyAppearance();
    }

    public void SetFloorVisible(bool visible)
    {
        floorVisible = visible;
        Cache();
        visual.enabled = visible && state != TileState.Gone;
    }

    private void ApplyAppearance()
    {
        properties.SetColor(TileColor, floorColor);
        // The shader's Warning value is 1 only while the tile is fading and 0 otherwise.
        properties.SetFloat(Warning, state == TileState.Warning ? 1f : 0f);
        visual.SetPropertyBlock(properties);
        visual.enabled = floorVisible && state != TileState.Gone;
    }
}
