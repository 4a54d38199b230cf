// Stand-in for the game engine (headless): physics queries, character controller movement, triggers and kinematic bodies.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        Collider m_Collider;
        Vector3 m_Point, m_Normal;
        float m_Distance;
        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            m_Collider = collider; m_Point = point; m_Normal = normal; m_Distance = distance;
        }
        public Collider collider { get { return m_Collider; } }
        public Vector3 point { get { return m_Point; } }
        public Vector3 normal { get { return m_Normal; } }
        public float distance { get { return m_Distance; } }
    }

    // A world shape: an oriented box (Kind 1) or a capsule / sphere (Kind 2: segment P0-P1 swept by radius R).
    internal struct PhysShape
    {
        public int Kind;
        public Vector3 C, Ax, Ay, Az, E;
        public Vector3 P0, P1;
        public float R;
        public Vector3 Min, Max;

        public static PhysShape Box(Vector3 pos, Quaternion rot, Vector3 scale, Vector3 center, Vector3 size)
        {
            PhysShape s = default(PhysShape);
            s.Kind = 1;
            s.C = pos + rot * Vector3.Scale(center, scale);
            Vector3 sz = Vector3.Scale(size, scale);
            s.E = new Vector3(Math.Abs(sz.x) * .5f, Math.Abs(sz.y) * .5f, Math.Abs(sz.z) * .5f);
            s.Ax = rot * Vector3.right; s.Ay = rot * Vector3.up; s.Az = rot * Vector3.forward;
            Vector3 ext = new Vector3(
                Math.Abs(s.Ax.x) * s.E.x + Math.Abs(s.Ay.x) * s.E.y + Math.Abs(s.Az.x) * s.E.z,
                Math.Abs(s.Ax.y) * s.E.x + Math.Abs(s.Ay.y) * s.E.y + Math.Abs(s.Az.y) * s.E.z,
                Math.Abs(s.Ax.z) * s.E.x + Math.Abs(s.Ay.z) * s.E.y + Math.Abs(s.Az.z) * s.E.z);
            s.Min = s.C - ext; s.Max = s.C + ext;
            return s;
        }

        public static PhysShape Capsule(Vector3 p0, Vector3 p1, float r)
        {
            PhysShape s = default(PhysShape);
            s.Kind = 2; s.P0 = p0; s.P1 = p1; s.R = r; s.C = (p0 + p1) * .5f;
            s.Min = new Vector3(Math.Min(p0.x, p1.x) - r, Math.Min(p0.y, p1.y) - r, Math.Min(p0.z, p1.z) - r);
            s.Max = new Vector3(Math.Max(p0.x, p1.x) + r, Math.Max(p0.y, p1.y) + r, Math.Max(p0.z, p1.z) + r);
            return s;
        }

        public Vector3 ToLocal(Vector3 p) { Vector3 d = p - C; return new Vector3(Vector3.Dot(d, Ax), Vector3.Dot(d, Ay), Vector3.Dot(d, Az)); }
        public Vector3 DirToLocal(Vector3 d) { return new Vector3(Vector3.Dot(d, Ax), Vector3.Dot(d, Ay), Vector3.Dot(d, Az)); }
        public Vector3 ToWorld(Vector3 l) { return C + Ax * l.x + Ay * l.y + Az * l.z; }
        public Vector3 DirToWorld(Vector3 l) { return Ax * l.x + Ay * l.y + Az * l.z; }
    }

    internal static class PhysMath
    {
        const float Eps = 1e-9f;

        static float Clamp(float v, float lo, float hi) { return v < lo ? lo : (v > hi ? hi : v); }
        static float Clamp01(float v) { return v < 0f ? 0f : (v > 1f ? 1f : v); }

        public static bool AabbOverlap(ref PhysShape s, Vector3 min, Vector3 max)
        {
            return s.Min.x <= max.x && s.Max.x >= min.x && s.Min.y <= max.y && s.Max.y >= min.y && s.Min.z <= max.z && s.Max.z >= min.z;
        }

        public static bool AabbOverlap(ref PhysShape a, ref PhysShape b) { return AabbOverlap(ref a, b.Min, b.Max); }

        public static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 d = b - a; float dd = Vector3.Dot(d, d);
            if (dd < Eps) return a;
            return a + d * Clamp01(Vector3.Dot(p - a, d) / dd);
        }

        static Vector3 ClampBox(Vector3 l, Vector3 e)
        {
            return new Vector3(Clamp(l.x, -e.x, e.x), Clamp(l.y, -e.y, e.y), Clamp(l.z, -e.z, e.z));
        }

        public static Vector3 ClosestPoint(ref PhysShape s, Vector3 p)
        {
            if (s.Kind == 1) return s.ToWorld(ClampBox(s.ToLocal(p), s.E));
            Vector3 q = ClosestOnSegment(s.P0, s.P1, p);
            Vector3 d = p - q; float m = d.magnitude;
            if (m <= s.R) return p;
            return q + d * (s.R / m);
        }

        // Closest points of two segments; returns the distance.
        public static float SegSeg(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
            float s, t;
            if (a <= Eps && e <= Eps) { s = 0f; t = 0f; }
            else if (a <= Eps) { s = 0f; t = Clamp01(f / e); }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= Eps) { t = 0f; s = Clamp01(-c / a); }
                else
                {
                    float b = Vector3.Dot(d1, d2), denom = a * e - b * b;
                    s = denom > Eps * a * e ? Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f) { t = 0f; s = Clamp01(-c / a); }
                    else if (t > 1f) { t = 1f; s = Clamp01((b - c) / a); }
                }
            }
            c1 = p1 + d1 * s; c2 = p2 + d2 * t;
            return (c1 - c2).magnitude;
        }

        static float Get(Vector3 v, int i) { return i == 0 ? v.x : (i == 1 ? v.y : v.z); }

        static float BoxSqDist(Vector3 a, Vector3 d, Vector3 e, float t)
        {
            float sum = 0f;
            for (int i = 0; i < 3; i++)
            {
                float p = Get(a, i) + t * Get(d, i), ei = Get(e, i);
                if (p > ei) sum += (p - ei) * (p - ei); else if (p < -ei) sum += (p + ei) * (p + ei);
            }
            return sum;
        }

        // Squared distance of the local segment a + t*d (t in 0..1) to the box of half extents e; exact
        // (piecewise quadratic minimised between the slab crossings).
        static float SegBoxLocal(Vector3 a, Vector3 d, Vector3 e, out float tBest)
        {
            Span<float> ts = stackalloc float[8];
            int n = 0; ts[n++] = 0f; ts[n++] = 1f;
            for (int i = 0; i < 3; i++)
            {
                float di = Get(d, i);
                if (Math.Abs(di) < 1e-12f) continue;
                float ai = Get(a, i), ei = Get(e, i);
                float t1 = (ei - ai) / di, t2 = (-ei - ai) / di;
                if (t1 > 0f && t1 < 1f) ts[n++] = t1;
                if (t2 > 0f && t2 < 1f) ts[n++] = t2;
            }
            for (int i = 1; i < n; i++) { float v = ts[i]; int j = i - 1; while (j >= 0 && ts[j] > v) { ts[j + 1] = ts[j]; j--; } ts[j + 1] = v; }
            float best = float.MaxValue; tBest = 0f;
            for (int k = 0; k + 1 < n; k++)
            {
                float t0 = ts[k], t1 = ts[k + 1], tm = (t0 + t1) * .5f, A = 0f, B = 0f;
                for (int i = 0; i < 3; i++)
                {
                    float ai = Get(a, i), di = Get(d, i), ei = Get(e, i), p = ai + tm * di;
                    if (p > ei) { float o = ai - ei; A += di * di; B += 2f * o * di; }
                    else if (p < -ei) { float o = ai + ei; A += di * di; B += 2f * o * di; }
                }
                float tc = A > 1e-12f ? Clamp(-B / (2f * A), t0, t1) : t0;
                float v = BoxSqDist(a, d, e, tc);
                if (v < best) { best = v; tBest = tc; }
                if (best <= 0f) break;
            }
            return best;
        }

        // Contact of the core segment a-b (no radius) with shape s: returns the separation distance to the
        // shape surface (negative: depth of the segment inside it), the point on the shape and the normal
        // pointing from the shape towards the segment.
        public static float SegmentContact(Vector3 a, Vector3 b, ref PhysShape s, out Vector3 point, out Vector3 normal)
        {
            if (s.Kind == 2)
            {
                Vector3 c1, c2;
                float d = SegSeg(a, b, s.P0, s.P1, out c1, out c2);
                if (d > 1e-6f) normal = (c1 - c2) / d;
                else
                {
                    Vector3 h = (a + b) * .5f - s.C; h.y = 0f;
                    normal = h.sqrMagnitude > 1e-10f ? h.normalized : Vector3.up;
                    Vector3 axis = s.P1 - s.P0;
                    if (axis.sqrMagnitude > 1e-10f && Math.Abs(Vector3.Dot(normal, axis.normalized)) > .99f) normal = Vector3.Cross(axis.normalized, Vector3.up).normalized;
                }
                point = c2 + normal * s.R;
                return d - s.R;
            }
            Vector3 la = s.ToLocal(a), ld = s.DirToLocal(b - a);
            float t;
            float sq = SegBoxLocal(la, ld, s.E, out t);
            if (sq > 1e-12f)
            {
                Vector3 q = la + ld * t, bp = ClampBox(q, s.E);
                float dist = (float)Math.Sqrt(sq);
                normal = s.DirToWorld((q - bp) / dist);
                point = s.ToWorld(bp);
                return dist;
            }
            // The segment reaches into the box: separating axis with the least overlap.
            float bestOverlap = float.MaxValue; Vector3 bestN = Vector3.up;
            Vector3 u = b - a; float ul = u.magnitude; if (ul > 1e-6f) u /= ul;
            for (int i = 0; i < 6; i++)
            {
                Vector3 n;
                if (i < 3) n = i == 0 ? s.Ax : (i == 1 ? s.Ay : s.Az);
                else
                {
                    if (ul <= 1e-6f) break;
                    n = Vector3.Cross(u, i == 3 ? s.Ax : (i == 4 ? s.Ay : s.Az));
                    float m = n.magnitude; if (m < 1e-4f) continue; n /= m;
                }
                float half = s.E.x * Math.Abs(Vector3.Dot(s.Ax, n)) + s.E.y * Math.Abs(Vector3.Dot(s.Ay, n)) + s.E.z * Math.Abs(Vector3.Dot(s.Az, n));
                float bc = Vector3.Dot(s.C, n), pa = Vector3.Dot(a, n), pb = Vector3.Dot(b, n);
                float smin = Math.Min(pa, pb), smax = Math.Max(pa, pb);
                float up = bc + half - smin, down = smax - (bc - half);
                float ov; Vector3 dir;
                if (up <= down) { ov = up; dir = n; } else { ov = down; dir = -n; }
                if (ov < bestOverlap) { bestOverlap = ov; bestN = dir; }
            }
            normal = bestN;
            Vector3 deepest = Vector3.Dot(a, bestN) <= Vector3.Dot(b, bestN) ? a : b;
            point = deepest + bestN * bestOverlap;
            return -bestOverlap;
        }

        // Penetration of two shapes: true when they overlap; dir moves a out of b by depth.
        public static bool Penetration(ref PhysShape a, ref PhysShape b, out Vector3 dir, out float depth)
        {
            Vector3 p, n;
            if (a.Kind == 2)
            {
                float d = SegmentContact(a.P0, a.P1, ref b, out p, out n);
                depth = a.R - d; dir = n;
                return depth > 0f;
            }
            if (b.Kind == 2)
            {
                float d = SegmentContact(b.P0, b.P1, ref a, out p, out n);
                depth = b.R - d; dir = -n;
                return depth > 0f;
            }
            return BoxBox(ref a, ref b, out dir, out depth);
        }

        static bool BoxBox(ref PhysShape a, ref PhysShape b, out Vector3 dir, out float depth)
        {
            dir = Vector3.up; depth = 0f;
            float best = float.MaxValue; Vector3 centers = b.C - a.C;
            for (int i = 0; i < 15; i++)
            {
                Vector3 n;
                if (i < 3) n = Axis(ref a, i);
                else if (i < 6) n = Axis(ref b, i - 3);
                else
                {
                    n = Vector3.Cross(Axis(ref a, (i - 6) / 3), Axis(ref b, (i - 6) % 3));
                    float m = n.magnitude; if (m < 1e-4f) continue; n /= m;
                }
                float ha = a.E.x * Math.Abs(Vector3.Dot(a.Ax, n)) + a.E.y * Math.Abs(Vector3.Dot(a.Ay, n)) + a.E.z * Math.Abs(Vector3.Dot(a.Az, n));
                float hb = b.E.x * Math.Abs(Vector3.Dot(b.Ax, n)) + b.E.y * Math.Abs(Vector3.Dot(b.Ay, n)) + b.E.z * Math.Abs(Vector3.Dot(b.Az, n));
                float dc = Vector3.Dot(centers, n);
                float ov = ha + hb - Math.Abs(dc);
                if (ov <= 0f) return false;
                if (ov < best) { best = ov; dir = dc > 0f ? -n : n; }
            }
            depth = best;
            return true;
        }

        static Vector3 Axis(ref PhysShape s, int i) { return i == 0 ? s.Ax : (i == 1 ? s.Ay : s.Az); }

        static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), cc = Vector3.Dot(m, m) - r * r;
            t = 0f;
            if (cc > 0f && b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = -b - (float)Math.Sqrt(disc);
            return t >= 0f;
        }

        // Ray (unit d) against a capsule of radius r; the origin is outside.
        static bool RayCapsule(Vector3 o, Vector3 d, Vector3 p0, Vector3 p1, float r, out float t)
        {
            t = float.MaxValue; bool hit = false; float ts;
            if (RaySphere(o, d, p0, r, out ts) && ts < t) { t = ts; hit = true; }
            Vector3 axis = p1 - p0; float len = axis.magnitude;
            if (len > 1e-6f)
            {
                if (RaySphere(o, d, p1, r, out ts) && ts < t) { t = ts; hit = true; }
                Vector3 u = axis / len, op = o - p0;
                Vector3 dp = d - u * Vector3.Dot(d, u), opp = op - u * Vector3.Dot(op, u);
                float A = Vector3.Dot(dp, dp), B = 2f * Vector3.Dot(opp, dp), Cq = Vector3.Dot(opp, opp) - r * r;
                if (A > 1e-12f)
                {
                    float disc = B * B - 4f * A * Cq;
                    if (disc >= 0f)
                    {
                        float tc = (-B - (float)Math.Sqrt(disc)) / (2f * A);
                        if (tc >= 0f && tc < t)
                        {
                            float along = Vector3.Dot(op + d * tc, u);
                            if (along >= 0f && along <= len) { t = tc; hit = true; }
                        }
                    }
                }
            }
            return hit;
        }

        // Ray against the box grown by 'grow' on each side (slab test); tEnter / axis / sign of the entry face.
        static bool RayBoxLocal(Vector3 o, Vector3 d, Vector3 e, out float tEnter, out float tExit, out int axis, out float sign)
        {
            tEnter = float.NegativeInfinity; tExit = float.PositiveInfinity; axis = -1; sign = 1f;
            for (int i = 0; i < 3; i++)
            {
                float oi = Get(o, i), di = Get(d, i), ei = Get(e, i);
                if (Math.Abs(di) < 1e-12f) { if (oi > ei || oi < -ei) return false; continue; }
                float t1 = (-ei - oi) / di, t2 = (ei - oi) / di;
                float en = Math.Min(t1, t2), ex = Math.Max(t1, t2);
                if (en > tEnter) { tEnter = en; axis = i; sign = di > 0f ? -1f : 1f; }
                if (ex < tExit) tExit = ex;
                if (tEnter > tExit) return false;
            }
            return true;
        }

        // Ray (radius 0) or sphere (radius > 0) cast along unit d. A shape that already contains the origin
        // (ray) or overlaps the start sphere (sphere cast) is not hit.
        public static bool Cast(ref PhysShape s, Vector3 o, Vector3 d, float radius, float maxD, out float t, out Vector3 normal, out Vector3 point)
        {
            t = 0f; normal = Vector3.up; point = o;
            if (s.Kind == 2)
            {
                float R = s.R + radius;
                Vector3 q0 = ClosestOnSegment(s.P0, s.P1, o);
                if ((o - q0).sqrMagnitude <= R * R) return false;
                if (!RayCapsule(o, d, s.P0, s.P1, R, out t) || t > maxD) return false;
                Vector3 c = o + d * t, q = ClosestOnSegment(s.P0, s.P1, c);
                Vector3 n = c - q; float m = n.magnitude;
                normal = m > 1e-7f ? n / m : -d;
                point = radius > 0f ? q + normal * s.R : c;
                return true;
            }
            Vector3 lo = s.ToLocal(o), ldir = s.DirToLocal(d);
            if (radius <= 0f)
            {
                float te, tx; int axis; float sign;
                if (!RayBoxLocal(lo, ldir, s.E, out te, out tx, out axis, out sign)) return false;
                if (axis < 0 || te < 0f || te > maxD) return false;
                t = te;
                normal = Axis(ref s, axis) * sign;
                point = o + d * t;
                return true;
            }
            // Sphere against box: start inside the grown slab box, then conservative advancement.
            Vector3 lc = ClampBox(lo, s.E);
            float d0 = (lo - lc).magnitude;
            if (d0 <= radius) return false;
            float te2, tx2; int ax2; float sg2;
            Vector3 grown = s.E + new Vector3(radius, radius, radius);
            if (!RayBoxLocal(lo, ldir, grown, out te2, out tx2, out ax2, out sg2)) return false;
            if (tx2 < 0f || te2 > maxD) return false;
            float tt = Math.Max(te2, 0f);
            if (te2 >= 0f && ax2 >= 0)
            {
                // Entering through a face of the grown box inside the face's own extent: exact face hit.
                Vector3 pe = lo + ldir * te2;
                int outside = 0;
                for (int i = 0; i < 3; i++) if (i != ax2 && Math.Abs(Get(pe, i)) > Get(s.E, i)) outside++;
                if (outside == 0)
                {
                    if (te2 > maxD) return false;
                    Vector3 nl = Vector3.zero;
                    if (ax2 == 0) nl.x = sg2; else if (ax2 == 1) nl.y = sg2; else nl.z = sg2;
                    normal = s.DirToWorld(nl);
                    point = s.ToWorld(ClampBox(pe, s.E));
                    t = te2;
                    return true;
                }
            }
            for (int it = 0; it < 64; it++)
            {
                Vector3 p = lo + ldir * tt, cp = ClampBox(p, s.E);
                float dist = (p - cp).magnitude - radius;
                if (dist < 1e-4f)
                {
                    if (tt > maxD) return false;
                    Vector3 nl = p - cp; float m = nl.magnitude;
                    normal = m > 1e-7f ? s.DirToWorld(nl / m) : -d;
                    point = s.ToWorld(cp);
                    t = tt;
                    return true;
                }
                tt += dist;
                if (tt > maxD || tt > tx2) return false;
            }
            return false;
        }
    }

    public static class Physics
    {
        static readonly List<Collider> colliders = new List<Collider>();
        static readonly List<Rigidbody> pendingBodies = new List<Rigidbody>();
        static readonly HashSet<long> ignored = new HashSet<long>();
        static int listCount = -1, listFrame = int.MinValue, epochFrame = int.MinValue;
        internal static int epoch = 1, listVersion;

        struct TriggerPair { public Collider Body, Trigger; }
        static List<TriggerPair> pairs = new List<TriggerPair>(), nextPairs = new List<TriggerPair>();
        static Dictionary<long, int> pairIndex = new Dictionary<long, int>(), nextPairIndex = new Dictionary<long, int>();

        /// <summary>
        /// Contacts are sorted into floor, ceiling and wall by this fixed limit on the normal's y.
        /// The controller's slopeLimit is never read, whereas Unity uses slopeLimit to decide which
        /// slopes the controller can climb.
        /// </summary>
        const float WalkableY = .7f;

        internal static void ResetInternal()
        {
            colliders.Clear(); pendingBodies.Clear(); ignored.Clear();
            pairs.Clear(); nextPairs.Clear(); pairIndex.Clear(); nextPairIndex.Clear();
            listCount = -1; listFrame = int.MinValue; epochFrame = int.MinValue; epoch++; listVersion++;
        }

        internal static void TransformsChanged() { epoch++; }

        internal static void QueueBody(Rigidbody rb)
        {
            if (rb.queued) return;
            rb.queued = true; pendingBodies.Add(rb);
        }

        internal static void ForgetCollider(Collider c) { listCount = -1; }

        // ---- collider bookkeeping ----

        static float[] boxes = new float[0];
        static int builtEpoch = -1, builtVersion = -1;

        // Collider list (rebuilt when components were added or removed, and each frame) and the world
        // shapes with their boxes (rebuilt when the epoch changes: each frame, physics step, SyncTransforms
        // and Rigidbody pose writes; a controller's own entry after each Move).
        static void Refresh()
        {
            int f = Time.frameCount;
            if (f != epochFrame) { epochFrame = f; epoch++; }
            List<Component> comps = Engine.Components;
            if (comps.Count != listCount || f != listFrame)
            {
                listCount = comps.Count; listFrame = f; listVersion++;
                colliders.Clear();
                for (int i = 0; i < comps.Count; i++)
                    if (comps[i] is Collider c && !c.IsDestroyed) { c.slot = colliders.Count; colliders.Add(c); }
            }
            if (builtEpoch != epoch || builtVersion != listVersion)
            {
                builtEpoch = epoch; builtVersion = listVersion;
                if (boxes.Length < colliders.Count * 6) boxes = new float[Math.Max(colliders.Count * 6 * 2, 64)];
                for (int i = 0; i < colliders.Count; i++)
                {
                    Collider c = colliders[i];
                    if (c.IsDestroyed || (object)c.gameObject == null) { WriteBox(i, false, ref c.shape); continue; }
                    if (c.shapeEpoch != epoch) Rebuild(c);
                    else WriteBox(i, c.shapeValid, ref c.shape);
                }
            }
        }

        static void WriteBox(int i, bool valid, ref PhysShape s)
        {
            int o = i * 6;
            if (!valid) { boxes[o] = float.PositiveInfinity; boxes[o + 3] = float.NegativeInfinity; boxes[o + 1] = boxes[o + 2] = boxes[o + 4] = boxes[o + 5] = 0f; return; }
            boxes[o] = s.Min.x; boxes[o + 1] = s.Min.y; boxes[o + 2] = s.Min.z;
            boxes[o + 3] = s.Max.x; boxes[o + 4] = s.Max.y; boxes[o + 5] = s.Max.z;
        }

        static bool BoxOverlap(int i, Vector3 min, Vector3 max)
        {
            int o = i * 6;
            return boxes[o] <= max.x && boxes[o + 3] >= min.x && boxes[o + 1] <= max.y && boxes[o + 4] >= min.y && boxes[o + 2] <= max.z && boxes[o + 5] >= min.z;
        }

        static bool IsLive(Collider c)
        {
            if (c.IsDestroyed || !c.enabled) return false;
            GameObject go = c.gameObject;
            return (object)go != null && !go.IsDestroyed && go.activeInHierarchy;
        }

        // Cached world shape of a collider (see Refresh).
        internal static bool ShapeOf(Collider c)
        {
            if (c.shapeEpoch == epoch) return c.shapeValid;
            return Rebuild(c);
        }

        static bool Rebuild(Collider c)
        {
            Transform t = c.transform;
            if ((object)t == null) c.shapeValid = false;
            else c.shapeValid = c.BuildShape(t.position, t.rotation, t.lossyScale, out c.shape);
            c.shapeEpoch = epoch;
            int i = c.slot;
            if (i >= 0 && i < colliders.Count && (object)colliders[i] == (object)c && boxes.Length >= (i + 1) * 6) WriteBox(i, c.shapeValid, ref c.shape);
            return c.shapeValid;
        }

        // Shape from the transform as it is now (single-collider calls).
        internal static bool LiveShape(Collider c, out PhysShape s)
        {
            if (c.IsDestroyed || (object)c.gameObject == null) { s = default(PhysShape); return false; }
            bool ok = Rebuild(c);
            s = c.shape;
            return ok;
        }

        internal static void ShapeChanged(Collider c) { c.shapeEpoch = -1; builtEpoch = -1; }

        static Rigidbody BodyOf(Collider c)
        {
            if (c.cBodyVersion != listVersion)
            {
                c.cBodyVersion = listVersion;
                c.cBody = null;
                for (Transform t = c.transform; (object)t != null; t = t.parent)
                {
                    Rigidbody rb = t.gameObject.GetComponent<Rigidbody>();
                    if ((object)rb != null && !rb.IsDestroyed) { c.cBody = rb; break; }
                }
            }
            return (object)c.cBody != null && !c.cBody.IsDestroyed ? c.cBody : null;
        }

        static long PairKey(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            if (x > y) { int z = x; x = y; y = z; }
            return ((long)x << 32) ^ (uint)y;
        }

        /// <summary>
        /// UseGlobal is treated like Collide here, so triggers are hit unless Ignore is passed.
        /// This stub has no queriesHitTriggers setting to read, whereas Unity's UseGlobal follows
        /// that setting (true by default).
        /// </summary>
        static bool Passes(Collider c, int layerMask, QueryTriggerInteraction q)
        {
            if (c.isTrigger && q == QueryTriggerInteraction.Ignore) return false;
            if (!IsLive(c)) return false;
            return ((1 << (c.gameObject.layer & 31)) & layerMask) != 0;
        }

        // ---- queries ----

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = -5, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return CastNearest(origin, 0f, direction, out hit, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -5, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return CastNearest(origin, 0f, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = -5, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var list = new List<RaycastHit>();
            CastAll(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction, list);
            // The hits are sorted by distance, nearest first. Unity returns RaycastAll results in
            // no defined order.
            list.Sort((a, b) => a.distance.CompareTo(b.distance));
            return list.ToArray();
        }

        static readonly List<RaycastHit> scratchHits = new List<RaycastHit>();

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = -5, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            if (results == null || results.Length == 0) return 0;
            scratchHits.Clear();
            CastAll(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction, scratchHits);
            // Hits are sorted nearest first, so a short results array keeps the nearest hits.
            // Unity gives RaycastNonAlloc results in no defined order.
            scratchHits.Sort((a, b) => a.distance.CompareTo(b.distance));
            int n = Math.Min(results.Length, scratchHits.Count);
            for (int i = 0; i < n; i++) results[i] = scratchHits[i];
            scratchHits.Clear();
            return n;
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -5, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return CastNearest(origin, Math.Max(radius, 0f), direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Refresh();
            var result = new List<Collider>();
            Vector3 r3 = new Vector3(radius, radius, radius), min = position - r3, max = position + r3;
            for (int i = 0; i < colliders.Count; i++)
            {
                if (!BoxOverlap(i, min, max)) continue;
                Collider c = colliders[i];
                if (!Passes(c, layerMask, queryTriggerInteraction) || !ShapeOf(c)) continue;
                Vector3 p, n;
                if (PhysMath.SegmentContact(position, position, ref c.shape, out p, out n) <= radius) result.Add(c);
            }
            return result.ToArray();
        }

        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA, Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            direction = Vector3.zero; distance = 0f;
            if ((object)colliderA == null || (object)colliderB == null || colliderA.IsDestroyed || colliderB.IsDestroyed) return false;
            PhysShape a, b;
            if (!colliderA.BuildShape(positionA, rotationA, colliderA.transform.lossyScale, out a)) return false;
            if (!colliderB.BuildShape(positionB, rotationB, colliderB.transform.lossyScale, out b)) return false;
            if (!PhysMath.AabbOverlap(ref a, ref b)) return false;
            Vector3 dir; float depth;
            if (!PhysMath.Penetration(ref a, ref b, out dir, out depth)) return false;
            direction = dir; distance = depth;
            return true;
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2) { IgnoreCollision(collider1, collider2, true); }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            if ((object)collider1 == null || (object)collider2 == null) return;
            long k = PairKey(collider1, collider2);
            if (ignore) ignored.Add(k); else ignored.Remove(k);
        }

        public static bool GetIgnoreCollision(Collider collider1, Collider collider2)
        {
            if ((object)collider1 == null || (object)collider2 == null) return false;
            return ignored.Contains(PairKey(collider1, collider2));
        }

        public static void SyncTransforms() { epoch++; }

        // Does the ray segment [0, maxD] (inverse direction inv) meet box i grown by r?
        static bool RayBox(int i, Vector3 o, Vector3 inv, float maxD, float r)
        {
            int k = i * 6;
            float t0 = 0f, t1 = maxD, ta, tb, x;
            ta = (boxes[k] - r - o.x) * inv.x; tb = (boxes[k + 3] + r - o.x) * inv.x;
            if (float.IsNaN(ta) || float.IsNaN(tb)) { if (o.x < boxes[k] - r || o.x > boxes[k + 3] + r) return false; }
            else { if (ta > tb) { x = ta; ta = tb; tb = x; } if (ta > t0) t0 = ta; if (tb < t1) t1 = tb; if (t0 > t1) return false; }
            ta = (boxes[k + 1] - r - o.y) * inv.y; tb = (boxes[k + 4] + r - o.y) * inv.y;
            if (float.IsNaN(ta) || float.IsNaN(tb)) { if (o.y < boxes[k + 1] - r || o.y > boxes[k + 4] + r) return false; }
            else { if (ta > tb) { x = ta; ta = tb; tb = x; } if (ta > t0) t0 = ta; if (tb < t1) t1 = tb; if (t0 > t1) return false; }
            ta = (boxes[k + 2] - r - o.z) * inv.z; tb = (boxes[k + 5] + r - o.z) * inv.z;
            if (float.IsNaN(ta) || float.IsNaN(tb)) { if (o.z < boxes[k + 2] - r || o.z > boxes[k + 5] + r) return false; }
            else { if (ta > tb) { x = ta; ta = tb; tb = x; } if (ta > t0) t0 = ta; if (tb < t1) t1 = tb; if (t0 > t1) return false; }
            return true;
        }

        static bool CastNearest(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            hitInfo = default(RaycastHit);
            if (direction.sqrMagnitude < 1e-12f || !(maxDistance >= 0f)) return false;
            Refresh();
            Vector3 d = direction.normalized;
            Vector3 inv = new Vector3(1f / d.x, 1f / d.y, 1f / d.z);
            float best = maxDistance; bool found = false;
            for (int i = 0; i < colliders.Count; i++)
            {
                if (!RayBox(i, origin, inv, best, radius)) continue;
                Collider c = colliders[i];
                if (!Passes(c, layerMask, q) || !ShapeOf(c)) continue;
                float t; Vector3 n, p;
                if (!PhysMath.Cast(ref c.shape, origin, d, radius, best, out t, out n, out p)) continue;
                if (!found || t < best) { best = t; found = true; hitInfo = new RaycastHit(c, p, n, t); }
            }
            return found;
        }

        static void CastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q, List<RaycastHit> list)
        {
            if (direction.sqrMagnitude < 1e-12f || !(maxDistance >= 0f)) return;
            Refresh();
            Vector3 d = direction.normalized;
            Vector3 inv = new Vector3(1f / d.x, 1f / d.y, 1f / d.z);
            for (int i = 0; i < colliders.Count; i++)
            {
                if (!RayBox(i, origin, inv, maxDistance, radius)) continue;
                Collider c = colliders[i];
                if (!Passes(c, layerMask, q) || !ShapeOf(c)) continue;
                float t; Vector3 n, p;
                if (PhysMath.Cast(ref c.shape, origin, d, radius, maxDistance, out t, out n, out p)) list.Add(new RaycastHit(c, p, n, t));
            }
        }

        // ---- character controller ----

        struct Candidate { public Collider Col; public PhysShape Shape; }
        sealed class MoveState
        {
            public readonly List<Candidate> Cands = new List<Candidate>();
            public readonly List<ControllerColliderHit> Hits = new List<ControllerColliderHit>();
            public CollisionFlags Flags;
            public Vector3 MoveDir;
            public float Half, R;
        }
        static readonly Stack<MoveState> statePool = new Stack<MoveState>();

        enum Pass { Up, Side, Down }

        internal static CollisionFlags MoveController(CharacterController cc, Vector3 motion)
        {
            // The controller's minMoveDistance is never checked, so even a tiny motion runs the
            // full move. Unity's CharacterController.Move skips motions shorter than
            // minMoveDistance.
            if (cc.IsDestroyed || !cc.enabled || (object)cc.gameObject == null || !cc.gameObject.activeInHierarchy) return CollisionFlags.None;
            if (float.IsNaN(motion.x) || float.IsNaN(motion.y) || float.IsNaN(motion.z) || float.IsInfinity(motion.x) || float.IsInfinity(motion.y) || float.IsInfinity(motion.z)) return cc.collisionFlags;
            Refresh();
            Transform tr = cc.transform;
            Vector3 pos = tr.position;
            Vector3 c0; float half, r;
            cc.Capsule(pos, tr.rotation, tr.lossyScale, out c0, out half, out r);
            float skin = Math.Max(cc.skinWidth, .001f);
            float R = r + skin;

            MoveState st = statePool.Count > 0 ? statePool.Pop() : new MoveState();
            st.Cands.Clear(); st.Hits.Clear(); st.Flags = CollisionFlags.None; st.Half = half; st.R = R;
            st.MoveDir = motion.sqrMagnitude > 1e-12f ? motion.normalized : Vector3.zero;

            Vector3 horiz = new Vector3(motion.x, 0f, motion.z);
            bool hasHoriz = horiz.sqrMagnitude > 1e-12f;
            float step = Math.Max(0f, Math.Min(cc.stepOffset, half * 2f + r));
            float stepUp = cc.isGrounded && hasHoriz ? step : 0f;
            float up = stepUp + Math.Max(motion.y, 0f);

            // Candidates: solid colliders near the swept capsule.
            float m = .1f;
            Vector3 lo = new Vector3(Math.Min(c0.x, c0.x + motion.x), Math.Min(c0.y, c0.y + motion.y), Math.Min(c0.z, c0.z + motion.z));
            Vector3 hi = new Vector3(Math.Max(c0.x, c0.x + motion.x), Math.Max(c0.y + up, c0.y + motion.y), Math.Max(c0.z, c0.z + motion.z));
            lo -= new Vector3(R + m, half + R + m, R + m);
            hi += new Vector3(R + m, half + R + m, R + m);
            GameObject self = cc.gameObject;
            bool anyIgnored = ignored.Count > 0;
            // No layer collision matrix is applied: every live, non-trigger collider on another
            // game object can block the controller. Unity skips colliders on layers set to ignore
            // the controller's layer.
            for (int i = 0; i < colliders.Count; i++)
            {
                if (!BoxOverlap(i, lo, hi)) continue;
                Collider col = colliders[i];
                if ((object)col == (object)cc || col.isTrigger || !IsLive(col) || (object)col.gameObject == (object)self) continue;
                if (anyIgnored && ignored.Contains(PairKey(cc, col))) continue;
                if (!ShapeOf(col)) continue;
                st.Cands.Add(new Candidate { Col = col, Shape = col.shape });
            }

            Vector3 c = c0;
            if (up > 0f) RunPass(st, ref c, new Vector3(0f, up, 0f), Pass.Up);
            float achievedUp = Math.Max(0f, c.y - c0.y);
            float stepPart = Math.Max(0f, Math.Min(stepUp, achievedUp - Math.Max(motion.y, 0f)));
            if (hasHoriz) RunPass(st, ref c, horiz, Pass.Side);
            float down = stepPart + Math.Max(-motion.y, 0f);
            RunPass(st, ref c, new Vector3(0f, -down, 0f), Pass.Down);

            Vector3 delta = c - c0;
            tr.position = pos + delta;
            Rebuild(cc);
            CollisionFlags flags = st.Flags;
            cc.collisionFlags = flags;
            cc.isGrounded = (flags & CollisionFlags.Below) != 0;
            float dt = Time.deltaTime;
            cc.velocity = dt > 0f ? motion / dt : Vector3.zero;

            var hits = st.Hits.ToArray();
            st.Cands.Clear(); st.Hits.Clear();
            statePool.Push(st);
            for (int i = 0; i < hits.Length; i++)
            {
                if (cc.IsDestroyed || self.IsDestroyed) break;
                Engine.Send(self, "OnControllerColliderHit", hits[i]);
            }
            return flags;
        }

        static void RunPass(MoveState st, ref Vector3 c, Vector3 move, Pass pass)
        {
            float len = move.magnitude;
            if (len <= 1e-7f) { Vector3 none = Vector3.zero; Contacts(st, ref c, ref none, pass, true); return; }
            float maxStep = Math.Max(st.R * .5f, .02f);
            int n = (int)Math.Ceiling(len / maxStep);
            if (n > 2000) n = 2000;
            Vector3 stepV = move / n;
            for (int i = 0; i < n; i++)
            {
                Vector3 rem = stepV;
                if (Penetrates(st, c + rem))
                {
                    // Advance to the first touch; the touching contacts then shape the rest of the motion.
                    float lo = 0f, hi = 1f;
                    for (int k = 0; k < 8; k++) { float mid = (lo + hi) * .5f; if (Penetrates(st, c + rem * mid)) hi = mid; else lo = mid; }
                    c += rem * lo;
                    rem *= 1f - lo;
                    Contacts(st, ref c, ref rem, pass, true);
                    float rl = rem.magnitude;
                    if (rl < 1e-7f) { stepV = Vector3.zero; }
                    else
                    {
                        Vector3 u = rem / rl;
                        stepV = u * Math.Max(0f, Vector3.Dot(stepV, u));
                    }
                }
                c += rem;
                Contacts(st, ref c, ref rem, pass, false);
                if (stepV.sqrMagnitude < 1e-14f) break;
            }
            if (pass == Pass.Down) { Vector3 none = Vector3.zero; Contacts(st, ref c, ref none, pass, true); }
        }

        static bool Penetrates(MoveState st, Vector3 c)
        {
            float R = st.R - 1e-4f, half = st.Half;
            Vector3 a = c - Vector3.up * half, b = c + Vector3.up * half;
            for (int k = 0; k < st.Cands.Count; k++)
            {
                Candidate cand = st.Cands[k];
                if (cand.Shape.Max.y < a.y - R || cand.Shape.Min.y > b.y + R) continue;
                Vector3 p, n;
                if (PhysMath.SegmentContact(a, b, ref cand.Shape, out p, out n) < R) return true;
            }
            return false;
        }

        // Contacts at the current position: touching (within a small tolerance) ones only shape the
        // motion when 'touching' is set; penetrating ones push the capsule out. Each one sets the flags
        // and is reported once per Move.
        static void Contacts(MoveState st, ref Vector3 c, ref Vector3 rem, Pass pass, bool touching)
        {
            float R = st.R, half = st.Half, tol = touching ? 2e-3f : 0f;
            for (int iter = 0; iter < 4; iter++)
            {
                bool any = false;
                for (int k = 0; k < st.Cands.Count; k++)
                {
                    Candidate cand = st.Cands[k];
                    Vector3 a = c - Vector3.up * half, b = c + Vector3.up * half;
                    if (cand.Shape.Max.y < a.y - R - .01f || cand.Shape.Min.y > b.y + R + .01f) continue;
                    Vector3 p, n;
                    float dist = PhysMath.SegmentContact(a, b, ref cand.Shape, out p, out n);
                    float pen = R - dist;
                    if (pen <= -tol) continue;
                    Vector3 dir; float amount;
                    if (n.y > WalkableY)
                    {
                        dir = Vector3.up; amount = pen / n.y;
                        if (pass != Pass.Up) st.Flags |= CollisionFlags.Below;
                    }
                    else if (n.y < -WalkableY)
                    {
                        dir = n; amount = pen;
                        st.Flags |= CollisionFlags.Above;
                    }
                    else
                    {
                        Vector3 h = new Vector3(n.x, 0f, n.z);
                        float hm = h.magnitude;
                        dir = h / hm; amount = pen / hm;
                        st.Flags |= CollisionFlags.Sides;
                    }
                    float into = Vector3.Dot(rem, dir);
                    if (into < 0f) rem -= dir * into;
                    if (pen > 0f) { c += dir * (amount + 1e-4f); any = true; }
                    AddHit(st, cand.Col, p, n);
                }
                if (!any) break;
            }
        }

        static void AddHit(MoveState st, Collider col, Vector3 point, Vector3 normal)
        {
            for (int i = 0; i < st.Hits.Count; i++) if ((object)st.Hits[i].m_Collider == (object)col) return;
            st.Hits.Add(new ControllerColliderHit { m_Collider = col, m_Point = point, m_Normal = normal, m_MoveDirection = st.MoveDir });
        }

        // ---- simulation step: kinematic poses, then triggers ----

        internal static void StepInternal()
        {
            // Only poses queued on bodies are applied here. No forces, gravity or velocities move
            // anything, and no OnCollisionEnter, Stay or Exit messages are ever sent, unlike
            // Unity's simulation step. Only trigger messages come from this step.
            if (pendingBodies.Count > 0)
            {
                var bodies = pendingBodies.ToArray();
                pendingBodies.Clear();
                foreach (Rigidbody rb in bodies)
                {
                    rb.queued = false;
                    if (rb.IsDestroyed || (object)rb.gameObject == null) continue;
                    Transform t = rb.transform;
                    if (rb.hasPendingPosition && rb.hasPendingRotation) t.SetPositionAndRotation(rb.pendingPosition, rb.pendingRotation);
                    else if (rb.hasPendingPosition) t.position = rb.pendingPosition;
                    else if (rb.hasPendingRotation) t.rotation = rb.pendingRotation;
                    rb.hasPendingPosition = rb.hasPendingRotation = false;
                }
            }
            epoch++;
            Refresh();
            Triggers();
        }

        static readonly List<Collider> stepTriggers = new List<Collider>(), stepBodies = new List<Collider>();

        static void Triggers()
        {
            stepTriggers.Clear(); stepBodies.Clear();
            for (int i = 0; i < colliders.Count; i++)
            {
                Collider c = colliders[i];
                if (!IsLive(c)) continue;
                if (c.isTrigger) stepTriggers.Add(c);
                if (c is CharacterController || BodyOf(c) != null) stepBodies.Add(c);
            }
            nextPairs.Clear(); nextPairIndex.Clear();
            bool anyIgnored = ignored.Count > 0;
            if (stepTriggers.Count > 0)
            {
                for (int i = 0; i < stepBodies.Count; i++)
                {
                    Collider body = stepBodies[i];
                    if (!ShapeOf(body)) continue;
                    PhysShape bs = body.shape;
                    // A controller's trigger volume includes its skin.
                    if (body is CharacterController bcc) { bs.R += Math.Max(bcc.skinWidth, 0f); bs.Min -= Vector3.one * bcc.skinWidth; bs.Max += Vector3.one * bcc.skinWidth; }
                    Rigidbody brb = BodyOf(body);
                    // Trigger pairs are not filtered by layer either. Unity gives no trigger
                    // events for layer pairs set to ignore each other in the collision matrix.
                    for (int j = 0; j < stepTriggers.Count; j++)
                    {
                        Collider trig = stepTriggers[j];
                        if ((object)trig == (object)body || (object)trig.gameObject == (object)body.gameObject) continue;
                        if (!ShapeOf(trig) || !PhysMath.AabbOverlap(ref bs, ref trig.shape)) continue;
                        if ((object)brb != null && (object)BodyOf(trig) == (object)brb) continue;
                        long key = PairKey(body, trig);
                        if (nextPairIndex.ContainsKey(key)) continue;
                        if (anyIgnored && ignored.Contains(key)) continue;
                        Vector3 dir; float depth;
                        if (!PhysMath.Penetration(ref bs, ref trig.shape, out dir, out depth)) continue;
                        nextPairIndex[key] = nextPairs.Count;
                        nextPairs.Add(new TriggerPair { Body = body, Trigger = trig });
                    }
                }
            }
            // Swap in the new set, then send messages: exits of vanished pairs, enter/stay of current ones.
            var oldPairs = pairs; var oldIndex = pairIndex;
            pairs = nextPairs; pairIndex = nextPairIndex;
            nextPairs = oldPairs; nextPairIndex = oldIndex;
            var exits = new List<TriggerPair>();
            foreach (TriggerPair p in oldPairs)
                if (!pairIndex.ContainsKey(PairKey(p.Body, p.Trigger))) exits.Add(p);
            var enters = new List<bool>(pairs.Count);
            foreach (TriggerPair p in pairs) enters.Add(!oldIndex.ContainsKey(PairKey(p.Body, p.Trigger)));
            var current = pairs.ToArray();
            foreach (TriggerPair p in exits) SendPair(p, "OnTriggerExit");
            for (int i = 0; i < current.Length; i++) SendPair(current[i], enters[i] ? "OnTriggerEnter" : "OnTriggerStay");
        }

        static void SendPair(TriggerPair p, string message)
        {
            SendSide(p.Trigger, p.Body, message);
            SendSide(p.Body, p.Trigger, message);
        }

        static void SendSide(Collider to, Collider other, string message)
        {
            if (to.IsDestroyed) return;
            GameObject go = to.gameObject;
            if ((object)go == null || go.IsDestroyed) return;
            Engine.Send(go, message, other);
            Rigidbody rb = BodyOf(to);
            if ((object)rb != null && (object)rb.gameObject != (object)go && !rb.gameObject.IsDestroyed) Engine.Send(rb.gameObject, message, other);
        }
    }
}
