/*
 * Lays a seeded route onto a columns-by-rows grid of tiles and plans bot steps across it. Cells
 * are indexed row-major, row * columns + column, with row 0 nearest the entry side, and positions
 * are read in the board's local space. ResetBoard turns the generator's one bool per cell into
 * tile resets. NextObservedStep searches for the cheapest traversable path to the last row, priced
 * by what each tile currently shows.
 */
using System;
using UnityEngine;

namespace Eltavan.TidalTrail {
    /// <summary>
    /// Authored connected route. Three explicit variants preserve movement learning
    /// instead of adding many unrelated obstacle systems.
    /// </summary>
    public sealed class TidalTrailBoard : MonoBehaviour {
        public enum RouteStyle {
            Weave,
            SideSwitch,
            PairedSteps
        }

        public int columns = 7;
        public int rows = 6;
        public float pitch = 3.6f;
        public int index;
        public TidalTrailTile[] tiles;
        public Transform exitTarget;
        public const int StyleCount = 3;
        [field: SerializeField] public RouteStyle ActiveStyle { get; private set; }
        [field: SerializeField] public int ActiveSeed { get; private set; }
        [SerializeField, HideInInspector] private string previousRoute;

        public static bool[] GenerateRoute(int columns, int rows, int seed) {
            // StyleCount is the modulus, so it has to equal the enum's member count. The uint cast
            // keeps negative seeds in range: seed 5 gives 5 % 3 = 2, PairedSteps, and seed -1
            // becomes 4294967295, which gives 0, Weave.
            return GenerateRoute(columns, rows, seed, (RouteStyle)((uint)seed % StyleCount));
        }

        public static bool[] GenerateRoute(int columns, int rows, int seed, RouteStyle style) {
            return TidalTrailRouteGenerator.Generate(columns, rows, seed, (int)style);
        }

        public void ResetBoard(int seed) {
            ResetBoard(seed, (RouteStyle)((uint)seed % StyleCount));
        }

        public void ResetBoard(int seed, RouteStyle style, bool avoidRepeat = false) {
            bool[] route;
            string signature;
            int attempts = 0;
            while (true) {
                route = GenerateRoute(columns, rows, seed, style);
                char[] chars = new char[route.Length];
                for (int i = 0; i < route.Length; i++) chars[i] = route[i] ? '1' : '0';
                signature = new string(chars);
                if (!avoidRepeat || signature != previousRoute) break;
                attempts++;
                // Each retry shifts the seed by 7919; if 128 routes in a row all match the
                // previous one, the reset throws.
                if (attempts >= 128) throw new InvalidOperationException("Unable to select a different connected route.");
                seed += 7919;
            }
            // The seed that produced the accepted route is stored, which can differ from the
            // argument.
            ActiveSeed = seed;
            ActiveStyle = style;
            previousRoute = signature;
            for (int i = 0; i < tiles.Length; i++) tiles[i].ResetTile(route[i]);
        }

        public int NearestCell(Vector3 point) {
            Vector3 local = transform.InverseTransformPoint(point);
            // Column 0 sits at local x = -(columns - 1) / 2 * pitch. With 7 columns and pitch 3.6,
            // x = 0 maps to column 3 and z = 7.2 to row 2, giving cell 17; points off the grid
            // clamp to the nearest edge cell.
            int column = Mathf.Clamp(Mathf.RoundToInt(local.x / pitch + (columns - 1) * 0.5f), 0, columns - 1);
            int row = Mathf.Clamp(Mathf.RoundToInt(local.z / pitch), 0, rows - 1);
            return row * columns + column;
        }

        public bool OnEntrySide(Vector3 point) {
            return transform.InverseTransformPoint(point).z < -0.60f;
        }

        public bool BeyondGrid(Vector3 point) {
            return transform.InverseTransformPoint(point).z > (rows - 1) * pitch + 0.45f;
        }

        public int NextObservedStep(Vector3 point, int personality) {
            int count = tiles.Length;
            int current = NearestCell(point);
            var distance = new float[count];
            var prior = new int[count];
            var done = new bool[count];
            bool entry = OnEntrySide(point);
            for (int i = 0; i < count; i++) { distance[i] = float.PositiveInfinity; prior[i] = -1; }
            if (entry) {
                // From the entry side, every traversable first-row tile is a start, priced at a
                // quarter of its straight distance plus its cost. Otherwise only the current cell
                // starts, at zero.
                for (int c = 0; c < columns; c++) if (tiles[c].IsTraversable) distance[c] = Vector3.Distance(point, tiles[c].StandingPoint) * 0.25f + PublicCost(c, personality);
            } else distance[current] = 0f;
            int goal = -1;
            for (int round = 0; round < count; round++) {
                int best = -1; float bestDistance = float.PositiveInfinity;
                for (int i = 0; i < count; i++) if (!done[i] && distance[i] < bestDistance) { best = i; bestDistance = distance[i]; }
                if (best < 0) break;
                if (best / columns == rows - 1) { goal = best; break; }
                done[best] = true;
                int row = best / columns, column = best % columns;
                Relax(best, row + 1, column); Relax(best, row, column - 1); Relax(best, row, column + 1); Relax(best, row - 1, column);
            }
            if (goal < 0) return -1;
            int cursor = goal;
            while (prior[cursor] >= 0 && (entry || prior[cursor] != current)) cursor = prior[cursor];
            return cursor;

            void Relax(int from, int row, int column) {
                if (row < 0 || row >= rows || column < 0 || column >= columns) return;
                int to = row * columns + column;
                if (!tiles[to].IsTraversable) return;
                float candidate = distance[from] + PublicCost(to, personality);
                if (candidate < distance[to]) { distance[to] = candidate; prior[to] = from; }
            }
        }

        private float PublicCost(int id, int personality) {
            // Masking with 1023 keeps the salt in 0..1023 even when the product wraps negative. Id
            // 0 with personality 1 gives 12345 & 1023 = 57, so a Safe tile costs 1 + 57 / 1023 *
            // 1.2, about 1.07; any other state starts at 3.8.
            int salt = (id * 1103515245 + personality * 12345) & 1023;
            return (tiles[id].State == TidalTrailTile.Knowledge.Safe ? 1 : 3.8f) + salt / 1023f * 1.2f;
        }
    }
}
