/*
 * Converts between axial hex cells (q, r) and points on the x-z plane, tests whether a cell lies
 * within a hex radius, and builds a bevelled hex prism mesh. Position and Coordinate invert each
 * other for the same spacing.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public static class HexGrid
{
    /// <summary>
    /// Axial offsets to the six neighbours, each 60 degrees past the one before under Position;
    /// entry i+3 is the negation of entry i.
    /// </summary>
    public static readonly Vector2Int[] Directions =
    {
        new Vector2Int(1,0), new Vector2Int(0,1), new Vector2Int(-1,1),
        new Vector2Int(-1,0), new Vector2Int(0,-1), new Vector2Int(1,-1)
    };

    public static Vector3 Position(int q, int r, float spacing)
    {
        return new Vector3(spacing * (q + r * .5f), 0f, spacing * .8660254f * r);
    }

    public static Vector2Int Coordinate(Vector3 position, float spacing)
    {
        float r = position.z / (.8660254f * spacing), q = position.x / spacing - r * .5f;
        float cubeY = -q - r;
        int rq = Mathf.RoundToInt(q), rr = Mathf.RoundToInt(r), rs = Mathf.RoundToInt(cubeY);
        float dq = Mathf.Abs(rq - q), dr = Mathf.Abs(rr - r), ds = Mathf.Abs(rs - cubeY);
        // Rounding happens in cube form (q, r, s with q + r + s = 0). The component with the
        // largest rounding error is rebuilt from the other two, so the result is always a real
        // cell. Example: spacing 2 at (4, 0, 3.464) gives r = 2 and q = 1, so the cell is (1, 2),
        // which Position maps back to that point.
        if (dq > dr && dq > ds) rq = -rr - rs;
        else if (dr > ds) rr = -rq - rs;
        return new Vector2Int(rq, rr);
    }

    public static bool Contains(int q, int r, int radius)
    {
        // Hex distance from the origin. Radius 1 accepts 7 cells, and (1, 1) fails because |q + r|
        // = 2.
        return Mathf.Max(Mathf.Abs(q), Mathf.Abs(r), Mathf.Abs(q+r)) <= radius;
    }

    public static Mesh CreateMesh()
    {
        List<Vector3> v = new List<Vector3>(); List<Color> c = new List<Color>(); List<int> t = new List<int>();
        // Each of the 6 sectors adds 8 triangles with unshared vertices, 144 vertices in all, so
        // RecalculateNormals gives flat faces. Corners lie at 30 + 60i degrees on a unit circle,
        // and the caps are inset to .96.
        for (int i = 0; i < 6; ++i)
        {
            float a0 = (30 + 60*i) * Mathf.Deg2Rad, a1 = (30 + 60*(i+1)) * Mathf.Deg2Rad;
            Vector3 p0 = new Vector3(Mathf.Cos(a0), 0, Mathf.Sin(a0));
            Vector3 p1 = new Vector3(Mathf.Cos(a1), 0, Mathf.Sin(a1));
            AddTriangle(v, c, t, Vector3.zero, p1 * .96f, p0 * .96f, 1f);
            AddQuad(v, c, t, p0 * .96f, p1 * .96f, p1 + Vector3.down * .18f, p0 + Vector3.down * .18f, .88f);
            AddQuad(v, c, t, p0 + Vector3.down * .18f, p1 + Vector3.down * .18f,
                    p1 + Vector3.down * .82f, p0 + Vector3.down * .82f, .52f);
            AddQuad(v, c, t, p0 + Vector3.down * .82f, p1 + Vector3.down * .82f,
                    p1 * .96f + Vector3.down, p0 * .96f + Vector3.down, .65f);
            AddTriangle(v, c, t, Vector3.down, p0 * .96f + Vector3.down, p1 * .96f + Vector3.down, .45f);
        }
        Mesh mesh = new Mesh { name = "Hex Tile - shared bevelled prism" };
        mesh.SetVertices(v); mesh.SetColors(c); mesh.SetTriangles(t, 0); mesh.RecalculateNormals(); mesh.RecalculateBounds();
        return mesh;
    }
    static void AddTriangle(List<Vector3> v, List<Color> c, List<int> t, Vector3 a, Vector3 b, Vector3 d, float shade)
    {
        int i = v.Count; v.Add(a); v.Add(b); v.Add(d);
        for (int j = 0; j < 3; ++j) { c.Add(new Color(shade, shade, shade, 1)); t.Add(i + j); }
    }
    static void AddQuad(List<Vector3> v, List<Color> c, List<int> t, Vector3 a, Vector3 b, Vector3 d, Vector3 e, float shade)
    {
        AddTriangle(v, c, t, a, b, d, shade); AddTriangle(v, c, t, a, d, e, shade);
    }
}

public sealed class HexSurvivalBillboard : MonoBehaviour
{
    Camera view;
    void LateUpdate()
    {
        // Camera.main is looked up again whenever the cached camera is missing or destroyed.
        if (!view) view = Camera.main;
        if (view) transform.rotation = view.transform.rotation;
    }
}
