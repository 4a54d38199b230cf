/*
 * Asset that holds the arena's shape, local match settings and per-floor colours. Derived
 * properties work out tile counts, spacing, arena reach and heights from the raw fields. Validate
 * keeps every field in its inspector range and swaps NaN or infinite floats for defaults.
 * OnValidate runs it whenever the asset is edited.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Eltavan/TUMBLE RUSH/Hex Survival Config", fileName = "HexSurvivalConfig")]
public sealed class HexSurvivalConfig : ScriptableObject
{
    [Header("Arena (metres; floor zero is the bottom floor)")]
    [Range(1, 8)] public int floorCount = 4;
    [Tooltip("Hexagonal rings around the centre. 6 = 127 tiles per floor.")]
    [Range(2, 10)] public int arenaRadius = 6;
    [Tooltip("Optional reusable prefab. The supplied HexTile prefab shares one mesh and material.")]
    public HexTile tilePrefab;
    [Range(1.15f, 3f)] public float tileRadius = 1.55f;
    [Tooltip("Empty space between adjacent hexagon edges, in metres."), Range(0.02f, 0.45f)] public float tileGap = 0.09f;
    [Range(4.5f, 10f)] public float floorSpacing = 5.5f;
    [Range(0.12f, 0.5f)] public float tileThickness = 0.24f;
    [Range(3f, 8f)] public float waterDrop = 4.5f;

    [Header("Local match")]
    [Range(0.15f, 5f)] public float disappearDelay = 0.5f;
    [Range(1, 11)] public int botCount = 7;
    [Range(1, 5)] public float countdownSeconds = 3f;
    [Header("Floor colours, bottom to top")]
    public Color[] floorColors = { new Color(1f, .24f, .55f), new Color(.62f, .30f, 1f), new Color(1f, .72f, .12f), new Color(.06f, .83f, 1f) };

    /// <summary>
    /// Centred hexagonal number. Radius 6 gives 1 + 3·6·7 = 127 tiles.
    /// </summary>
    public int TilesPerFloor => 1 + 3 * arenaRadius * (arenaRadius + 1);
    /// <summary>
    /// Default 4 floors × 127 tiles = 508.
    /// </summary>
    public int TotalTiles => floorCount * TilesPerFloor;
    /// <summary>
    /// Distance between centres of edge-adjacent hexes, which is √3 × circumradius, plus the gap.
    /// Defaults give 1.732 × 1.55 + 0.09 ≈ 2.77 m.
    /// </summary>
    public float NeighbourDistance => Mathf.Sqrt(3f) * tileRadius + tileGap;
    /// <summary>
    /// Defaults give 2.77 × 6 + 1.55 ≈ 18.2 m to the far edge of the outer ring.
    /// </summary>
    public float OuterRadius => NeighbourDistance * arenaRadius + tileRadius;
    /// <summary>
    /// Floor zero sits at y 0, so 4 floors at 5.5 m put the top floor at 16.5.
    /// </summary>
    public float TopY => (floorCount - 1) * floorSpacing;
    public float WaterY => -waterDrop;
    public Color FloorColor(int floor)
    {
        // Floors past the colour count wrap around, so floor 5 with 4 colours uses index 1. A
        // missing or empty array gives cyan.
        return floorColors == null || floorColors.Length == 0 ? Color.cyan : floorColors[floor % floorColors.Length];
    }
    private void OnValidate() { Validate(); }
    public void Validate()
    {
        floorCount = Mathf.Clamp(floorCount, 1, 8);
        arenaRadius = Mathf.Clamp(arenaRadius, 2, 10);
        tileRadius = FiniteClamp(tileRadius, 1.15f, 3f, 1.55f);
        tileGap = FiniteClamp(tileGap, 0.02f, 0.45f, 0.09f);
        floorSpacing = FiniteClamp(floorSpacing, 4.5f, 10f, 5.5f);
        tileThickness = FiniteClamp(tileThickness, 0.12f, 0.5f, 0.24f);
        waterDrop = FiniteClamp(waterDrop, 3f, 8f, 4.5f);
        disappearDelay = FiniteClamp(disappearDelay, 0.15f, 5f, 0.5f);
        countdownSeconds = FiniteClamp(countdownSeconds, 1f, 5f, 3f);
        botCount = Mathf.Clamp(botCount, 1, 11);
    }
    /// <summary>
    /// A plain Mathf.Clamp would return NaN unchanged, so non-finite values fall back to the
    /// default instead.
    /// </summary>
    private static float FiniteClamp(float value, float min, float max, float fallback) { return float.IsNaN(value) || float.IsInfinity(value) ? fallback : Mathf.Clamp(value, min, max); }
}
