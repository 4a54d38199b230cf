/*
 * Builds a row-major tile map for a seeded board, where index y*columns+x is true for a safe tile.
 * A 7x6 board starts from a zigzag spine running from the top row to the bottom. The spine is then
 * grown one tile at a time until 17 to 19 tiles are safe. Throughout, safe runs stay at three or
 * fewer, the cheapest top-to-bottom path keeps at least four turns, and no unsafe stripe runs
 * longer than four. Other sizes get a simple compact route.
 */
using System;
using System.Collections.Generic;

namespace Eltavan.TidalTrail {
    public static class TidalTrailRouteGenerator {
        public static bool[] Generate(int columns, int rows, int seed, int style) {
            if (columns < 3 || rows < 2) throw new ArgumentOutOfRangeException("Board must have at least 3 columns and 2 rows.");
            var random = new Random(seed);
            // Any other size skips the quality rules.
            if (columns != 7 || rows != 6) return CompactRoute(columns, rows, random);
            for (int attempt = 0; attempt < 1024; attempt++) {
                var route = Spine(columns, rows, random, style);
                if (!ValidSafePath(route, columns, rows)) continue;
                // Next's upper bound is exclusive, so the goal is 17, 18 or 19 safe tiles.
                int target = random.Next(17, 20);
                int safe = CountSafe(route);
                while (safe < target) {
                    int before = StripePenalty(route, columns, rows);
                    int best = -1, bestScore = int.MinValue;
                    int start = random.Next(route.Length);
                    for (int i = 0; i < route.Length; i++) {
                        int id = (start + i) % route.Length;
                        // Only tiles touching an existing safe tile are tried, so the route grows
                        // as one connected shape.
                        if (route[id] || !HasSafeNeighbour(route, columns, rows, id)) continue;
                        route[id] = true;
                        int after = StripePenalty(route, columns, rows);
                        bool good = after <= before && ValidSafePath(route, columns, rows);
                        route[id] = false;
                        if (!good) continue;
                        /* Preserve straight-run quality, then choose any safe contribution for natural shortcuts. */
                        int score = (before - after) * 100 + random.Next(30);
                        if (score > bestScore) { bestScore = score; best = id; }
                    }
                    // If no tile can be added without breaking a rule, growth stops and the
                    // attempt is judged as it stands.
                    if (best < 0) break;
                    route[best] = true;
                    safe = CountSafe(route);
                }
                // An attempt that falls short of 17 or still leaves a long unsafe stripe is
                // discarded, and a fresh spine is drawn.
                if (safe >= 17 && safe <= 19 && StripePenalty(route, columns, rows) == 0) return route;
            }
            throw new InvalidOperationException("Tidal Trail could not find a route satisfying its anti-straight rules.");
        }

        /// <summary>
        /// Fills each row from the previous row's column to a new column shifted 0 to 2 places, so
        /// consecutive rows share a column. Style 0 mostly alternates direction, style 1 mostly
        /// keeps it and flips at row 3, and other styles pick at random.
        /// </summary>
        static bool[] Spine(int columns, int rows, Random random, int style) {
            var route = new bool[columns * rows];
            int x = random.Next(columns);
            int direction = random.Next(2) == 0 ? -1 : 1;
            for (int y = 0; y < rows; y++) {
                int next = x;
                if (y > 0) {
                    if (style == 0) { if (random.Next(3) != 0) direction = -direction; }
                    else if (style == 1) { if (y == 3 || random.Next(5) == 0) direction = -direction; }
                    else direction = random.Next(2) == 0 ? -1 : 1;
                    int shift = random.Next(5) == 0 ? 0 : random.Next(1, 3);
                    // A shift that would leave the board is reversed.
                    if (x + direction * shift < 0 || x + direction * shift >= columns) direction = -direction;
                    next = Math.Max(0, Math.Min(columns - 1, x + direction * shift));
                }
                for (int c = Math.Min(x, next); c <= Math.Max(x, next); c++) route[y * columns + c] = true;
                x = next;
            }
            return route;
        }

        static bool ValidSafePath(bool[] map, int columns, int rows) {
            if (LongestRun(map, columns, rows, true) > 3) return false;
            int turns = MinimumTurns(map, columns, rows);
            // A result of 999 means the bottom row cannot be reached.
            return turns >= 4 && turns < 999;
        }

        static bool[] CompactRoute(int columns, int rows, Random random) {
            var route = new bool[columns * rows];
            int x = random.Next(columns), used = 0;
            // Keeps safe tiles under half the board. A row widens to two cells only if one cell
            // per remaining row still fits; for example, 5x2 has a budget of 4, and row 1 may
            // widen because 1+2+0 ≤ 4.
            int budget = (route.Length - 1) / 2;
            for (int y = 0; y < rows; y++) {
                int next = x;
                if (y > 0 && used + 2 + (rows - y - 1) <= budget) next = Math.Max(0, Math.Min(columns - 1, x + (random.Next(2) == 0 ? -1 : 1)));
                for (int c = Math.Min(x, next); c <= Math.Max(x, next); c++) { route[y * columns + c] = true; used++; }
                x = next;
            }
            return route;
        }

        static bool HasSafeNeighbour(bool[] map, int columns, int rows, int id) {
            int y = id / columns, x = id % columns;
            return y > 0 && map[id - columns] || y + 1 < rows && map[id + columns]
                || x > 0 && map[id - 1] || x + 1 < columns && map[id + 1];
        }

        public static int CountSafe(bool[] map) { int n = 0; foreach (bool b in map) if (b) n++; return n; }

        public static int LongestRun(bool[] map, int columns, int rows, bool safe) {
            int best = 0;
            for (int y = 0; y < rows; y++) { int run = 0; for (int x = 0; x < columns; x++) { run = map[y * columns + x] == safe ? run + 1 : 0; best = Math.Max(best, run); } }
            for (int x = 0; x < columns; x++) { int run = 0; for (int y = 0; y < rows; y++) { run = map[y * columns + x] == safe ? run + 1 : 0; best = Math.Max(best, run); } }
            return best;
        }

        static int StripePenalty(bool[] map, int columns, int rows) {
            int penalty = 0;
            // Each unsafe cell beyond the fourth in an unbroken run adds one, so six unsafe cells
            // in a row add 2.
            for (int y = 0; y < rows; y++) { int run = 0; for (int x = 0; x < columns; x++) { run = map[y * columns + x] ? 0 : run + 1; if (run > 4) penalty++; } }
            for (int x = 0; x < columns; x++) { int run = 0; for (int y = 0; y < rows; y++) { run = map[y * columns + x] ? 0 : run + 1; if (run > 4) penalty++; } }
            return penalty;
        }

        public static int MinimumTurns(bool[] map, int columns, int rows) {
            // Searches over states of cell plus arrival direction (0 down a row, 1 right, 2 up, 3
            // left). Changing direction costs one turn, and a state is queued again whenever a
            // cheaper cost is found.
            var distance = new int[map.Length * 4];
            var queue = new Queue<int>(); var queued = new bool[distance.Length];
            for (int i = 0; i < distance.Length; i++) distance[i] = 999;
            // Paths begin on any safe top-row tile, heading down, at no cost.
            for (int x = 0; x < columns; x++) if (map[x]) { int b = x * 4; distance[b] = 0; queue.Enqueue(b); queued[b] = true; }
            while (queue.Count > 0) {
                int node = queue.Dequeue();
                queued[node] = false;
                int cell = node / 4, dir = node % 4, y = cell / columns, x = cell % columns;
                for (int next = 0; next < 4; next++) {
                    int ny = y + (next == 2 ? -1 : next == 0 ? 1 : 0), nx = x + (next == 3 ? -1 : next == 1 ? 1 : 0);
                    if (ny < 0 || ny >= rows || nx < 0 || nx >= columns || !map[ny * columns + nx]) continue;
                    int nn = (ny * columns + nx) * 4 + next, cost = distance[node] + (next == dir ? 0 : 1);
                    if (cost < distance[nn]) { distance[nn] = cost; if (!queued[nn]) { queue.Enqueue(nn); queued[nn] = true; } }
                }
            }
            int best = 999;
            // Ending on the bottom row while not heading down costs one more turn. A straight
            // column costs 0, and a single sideways step between downward moves costs 2.
            for (int x = 0; x < columns; x++) for (int d = 0; d < 4; d++)
                best = Math.Min(best, distance[((rows - 1) * columns + x) * 4 + d] + (d == 0 ? 0 : 1));
            return best;
        }
    }
}
