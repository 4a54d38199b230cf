/*
 * Adds a lava layer on top of the frost race course. The course subclass advances Clock, poses the
 * hazards and moving islands, and keeps one burn component per rider slot. Crossfire orbs fly
 * along an arc on a repeating timer. Boulder impacts alternate between burning one rider and
 * pushing riders. A burn hides the rider, plays a spark burst and respawns the rider after a
 * delay. Each hit test skips riders for whom IsBurning is true, and LateUpdate hides burning
 * riders from the base class.
 */
using System;
using System.Collections.Generic;
using Eltavan.FrostPeaks;
using UnityEngine;

namespace Eltavan.EmberRun
{
    /// <summary>
    /// The order -200 runs this Update ahead of LavaCrossfire (order 40), so each crossfire reads
    /// Clock after this frame's advance.
    /// </summary>
    [DefaultExecutionOrder(-200)]
    public class LavaCourse : FrostCourse
    {
        public const string Resource = "EmberRun/LavaCourse";
        /// <summary>
        /// Empty by default, so the loops over hazards and islands simply run zero times when
        /// nothing is assigned.
        /// </summary>
        public LavaHazard[] hazards = Array.Empty<LavaHazard>();
        public LavaIsland[] islands = Array.Empty<LavaIsland>();
        public Material sparkMaterial;
        /// <summary>
        /// Indexed by rider slot. A rider whose slot is 20 or more gets no burn, and IsBurning
        /// reports false for it.
        /// </summary>
        protected readonly LavaBurn[] burns = new LavaBurn[20];
        /// <summary>
        /// Scratch copy that LateUpdate uses to put the racer list back after removing burning
        /// riders.
        /// </summary>
        readonly FrostRacer[] separationSnapshot = new FrostRacer[20];
        /// <summary>
        /// Island displacement per rider slot for the current frame. A zero vector means the rider
        /// is not carried.
        /// </summary>
        readonly Vector3[] carries = new Vector3[20];
        public bool IsBurning(FrostRacer r) => r && r.slot >= 0 && r.slot < burns.Length && burns[r.slot] && burns[r.slot].Burning;
        /// <summary>
        /// Does nothing when the slot has no burn. Ignite itself ignores a rider that is already
        /// burning.
        /// </summary>
        public void Burn(FrostRacer r) { if (r && r.slot < burns.Length && burns[r.slot]) burns[r.slot].Ignite(); }
        public void Initialize(TumbleRush owner) { base.Initialize(owner); ResetLava(); }
        /// <summary>
        /// Reuses a LavaBurn already on the player, so re-registering never stacks components. Only
        /// a newly added burn is initialized.
        /// </summary>
        public FrostRacer RegisterRider(Player p, int slot, bool automated)
        {
            var racer = base.RegisterRider(p, slot, automated);
            var burn = p.GetComponent<LavaBurn>();
            if (!burn) { burn = p.gameObject.AddComponent<LavaBurn>(); burn.Initialize(racer, this, sparkMaterial); }
            if (slot < burns.Length) burns[slot] = burn;
            return racer;
        }
        /// <summary>
        /// Registers each racer again after the base rebind so that the burns array matches the
        /// current slots.
        /// </summary>
        public void RebindRiders(IEnumerable<Player> players) { base.RebindRiders(players); foreach (var racer in racers) RegisterRider(racer.player, racer.slot, racer.automated); }
        public void ResetRound()
        {
            // Cancels burns first, so no rider is left hidden or disabled by a burn when the round
            // restarts.
            foreach (var burn in burns) if (burn) burn.CancelBurn();
            base.ResetRound(); ResetLava();
        }
        void ResetLava()
        {
            foreach (var hazard in hazards) hazard.ResetHazard();
            foreach (var island in islands) island.Pose(0);
            foreach (var crossfire in GetComponentsInChildren<LavaCrossfire>()) crossfire.ResetFlight();
            // Pushes the reposed transforms to the physics scene at once, so ground probes see the
            // islands at pose 0.
            Physics.SyncTransforms();
        }
        protected override void Update()
        {
            // Stops all lava motion once every racer has finished.
            if (!Owner || Paused || !Ready || Finished == racers.Count) return;
            // Runs first because it advances Clock, so hazards and islands are posed at this
            // frame's time.
            TickLavaBoulders(Time.deltaTime);
            foreach (var hazard in hazards) hazard.Pose(Clock, pattern);
            MoveIslands();
        }
        protected void TickLavaBoulders(float dt)
        {
            Clock += dt;
            foreach (var shot in snowballs)
            {
                // A boulder with an impact component does its own posing and hit tests. A disabled
                // impact leaves the boulder untouched.
                var attack = shot.GetComponent<LavaBoulderImpact>();
                if (attack)
                {
                    if (attack.enabled) attack.Tick(this);
                }
                else
                {
                    shot.Pose(Clock, pattern);
                    // A plain boulder gives every rider it hits within 0.6 units an impact each
                    // frame. Burning riders are skipped.
                    foreach (var racer in racers)
                        if (!racer.finished && racer.enabled && !IsBurning(racer) && shot.Hits(racer.transform.position, .6f)) racer.Impact(shot);
                }
            }
        }
        /// <summary>
        /// Records each carry before the islands move, then poses the islands and moves each rider
        /// by its carry. A rider counts as standing on an island only when it is enabled and
        /// unfinished, rises no faster than 0.2, and the ground probe within 1.35 units hits an
        /// island deck.
        /// </summary>
        protected void MoveIslands()
        {
            // Clearing first gives every rider who is off an island a zero carry, which the final
            // loop skips.
            Array.Clear(carries, 0, carries.Length);
            foreach (var racer in racers)
            {
                if (!racer.enabled || racer.finished || racer.player.VerticalSpeed > .2f || !racer.Ground(racer.transform.position, out var ground, 1.35f)) continue;
                foreach (var island in islands) if (ground.collider == island.deck && racer.slot < carries.Length) { carries[racer.slot] = island.DeltaAt(Clock); break; }
            }
            foreach (var island in islands) island.Pose(Clock);
            // Synced only when islands moved, so that the controller moves below collide with the
            // new deck positions.
            if (islands.Length > 0) Physics.SyncTransforms();
            // The extra 0.045 downward step is added to each carried rider's move.
            foreach (var racer in racers) if (racer.body.enabled && racer.slot < carries.Length && carries[racer.slot].sqrMagnitude > 0f) racer.body.Move(carries[racer.slot] + Vector3.down * .045f);
        }
        protected override void LateUpdate()
        {
            // Copies the list before it is changed. The finally block puts it back in the same
            // order, even if base.LateUpdate throws.
            int saved = racers.Count; racers.CopyTo(separationSnapshot);
            try
            {
                // Walks backwards so RemoveAt never shifts an index that has not been checked yet.
                for (int i = racers.Count - 1; i >= 0; i--) if (IsBurning(racers[i])) racers.RemoveAt(i);
                base.LateUpdate();
            }
            finally { racers.Clear(); for (int i = 0; i < saved; i++) racers.Add(separationSnapshot[i]); }
        }
    }

    /// <summary>
    /// Order 40 places this Update after LavaCourse's, so Clock is already advanced.
    /// </summary>
    [DefaultExecutionOrder(40)]
    public sealed class LavaCrossfire : MonoBehaviour
    {
        public LavaCourse course;
        public Transform orb, warning;
        public TrailRenderer trail;
        /// <summary>
        /// The orb travels span units along local x. Its height gains up to arcHeight at
        /// mid-flight, and radius is its hit radius.
        /// </summary>
        public float span = 72, launchHeight = -1.05f, arcHeight = 14.3f, radius = .95f;
        public float period = 4.8f, travelTime = 2.9f, warningTime = .65f, phase = 0;
        public int direction = 1;
        public bool pingPong;
        public bool Flying { get; private set; }
        float previousClock = -1; Vector3 previous; bool wasFlying;
        /// <summary>
        /// Parabola in local space, with u from 0 to 1. With the defaults, u=0 gives x=-36 and
        /// height -1.05, and u=0.5 gives x=0 and height -1.05+14.3=13.25; direction mirrors x.
        /// </summary>
        public Vector3 PositionAt(float u) => transform.TransformPoint(new Vector3(Mathf.Lerp(-span * .5f, span * .5f, u) * direction, launchHeight + 4f * arcHeight * u * (1 - u), 0));
        public bool Sample(float clock, out Vector3 position)
        {
            if (pingPong)
            {
                // In ping-pong mode the orb is always flying and goes 0→1→0 once per period,
                // because the time is scaled by 2/period.
                position = PositionAt(Mathf.PingPong((clock + phase + (course ? course.pattern * .71f : 0)) * 2f / period, 1f));
                return true;
            }
            float timeInCycle = Mathf.Repeat(clock + phase + (course ? course.pattern * .71f : 0), period);
            // With the defaults (period 4.8, warning 0.65, travel 2.9), a cycle time of 2.1 gives
            // u=0.5. From 3.55 to 4.8 it reports not flying, and u stays clamped at 1.
            position = PositionAt(Mathf.Clamp01((timeInCycle - warningTime) / travelTime));
            return timeInCycle >= warningTime && timeInCycle < warningTime + travelTime;
        }
        public void Pose(float clock)
        {
            float timeInCycle = Mathf.Repeat(clock + phase + (course ? course.pattern * .71f : 0), period);
            Flying = Sample(clock, out Vector3 position);
            orb.gameObject.SetActive(Flying); orb.position = position; orb.localRotation = Quaternion.Euler(clock * 75, clock * 115, 0);
            if (warning)
            {
                // Before launch, the warning pulses between scale 0.9 and 1.3 at the start point,
                // just above the course's water height.
                warning.gameObject.SetActive(timeInCycle < warningTime);
                var start = PositionAt(0); start.y = course ? course.waterY + .08f : transform.position.y + .08f;
                warning.position = start; warning.localScale = Vector3.one * (1.1f + .2f * Mathf.Sin(timeInCycle * 32f));
            }
            if (trail)
            {
                trail.emitting = Flying;
                // Clears the trail when the orb is idle, on the first flying frame and when the
                // clock runs backwards. Otherwise the trail would draw a streak from a stale
                // position.
                if (!Flying || !wasFlying || clock < previousClock) trail.Clear();
            }
        }
        /// <summary>
        /// Sets wasFlying to false so the next Update tests a single point instead of sweeping from
        /// an old position.
        /// </summary>
        public void ResetFlight() { previousClock = -1; wasFlying = false; Pose(0); previous = orb.position; if (trail) trail.Clear(); }
        /// <summary>
        /// Swept test along a→b, with samples no more than 0.4·radius apart. For a 1.9-unit move
        /// with radius 0.95, that gives 5 steps and 6 samples. Each sample is checked against the
        /// nearest point on the controller's vertical axis.
        /// </summary>
        bool Touches(Vector3 a, Vector3 b, CharacterController body)
        {
            var bounds = body.bounds;
            float reach = radius + body.radius;
            int steps = Mathf.Max(1, Mathf.CeilToInt(Vector3.Distance(a, b) / (.4f * radius)));
            for (int i = 0; i <= steps; i++)
            {
                var lavaPoint = Vector3.Lerp(a, b, i / (float)steps);
                // Clamped between the centers of the capsule's end spheres, so the distance check
                // matches the capsule's shape.
                var axisPoint = new Vector3(bounds.center.x, Mathf.Clamp(lavaPoint.y, bounds.min.y + body.radius, bounds.max.y - body.radius), bounds.center.z);
                if ((lavaPoint - axisPoint).sqrMagnitude <= reach * reach) return true;
            }
            return false;
        }
        void Update()
        {
            if (!course || !course.Ready || course.Paused) return;
            float clock = course.Clock; Pose(clock); var position = orb.position;
            if (Flying)
            {
                float old = Mathf.Repeat(previousClock + phase + course.pattern * .71f, period), now = Mathf.Repeat(clock + phase + course.pattern * .71f, period);
                // Sweeps from last frame's position only if the flight is unbroken: the orb was
                // flying, the clock did not go back and, outside ping-pong mode, the cycle did not
                // wrap. Otherwise only the current point is tested.
                var oldPosition = wasFlying && clock >= previousClock && (pingPong || now >= old) ? previous : position;
                // The local-depth check runs before the costlier swept test.
                foreach (var racer in course.racers)
                    if (!racer.finished && racer.enabled && racer.body.enabled && !course.IsBurning(racer) && Mathf.Abs(transform.InverseTransformPoint(racer.transform.position).z) <= radius + 1.4f && Touches(oldPosition, position, racer.body)) course.Burn(racer);
            }
            previous = position; previousClock = clock; wasFlying = Flying;
        }
    }

    /// <summary>
    /// Gives a boulder a per-cycle outcome. Even values of cycle+launchOrdinal make it explosive,
    /// and it burns the first rider it touches. Odd values make it push each rider once.
    /// </summary>
    public sealed class LavaBoulderImpact : MonoBehaviour
    {
        public FrostSnowball shot;
        public int launchOrdinal;
        /// <summary>
        /// Starts at int.MinValue so the first Tick always resets.
        /// </summary>
        int cycle = int.MinValue;
        float lastClock = -1;
        readonly bool[] touched = new bool[20];
        bool spent;
        public bool Explosive { get; private set; }
        public int Bursts { get; private set; }
        public int Pushes { get; private set; }
        public void Tick(LavaCourse course)
        {
            // Example: Clock 7, phase 0, pattern 0 and period 3 give cycle 2. With launchOrdinal 0
            // that cycle is explosive, and cycle 3 is not.
            int next = Mathf.FloorToInt((course.Clock + shot.phase + course.pattern * .83f) / shot.period);
            // A clock that runs backwards, such as at a round reset, also counts as a new cycle.
            bool reset = next != cycle || course.Clock < lastClock;
            if (reset) { cycle = next; spent = false; Array.Clear(touched, 0, touched.Length); }
            lastClock = course.Clock;
            Explosive = ((cycle + launchOrdinal) & 1) == 0;
            if (reset) shot.Pose(course.Clock, course.pattern); shot.Pose(course.Clock, course.pattern);
            // Once it has burned a rider, the boulder stays hidden until the next cycle.
            if (spent) { shot.ball.gameObject.SetActive(false); return; }
            foreach (var racer in course.racers)
            {
                if (!racer || !racer.enabled || racer.finished || !racer.body.enabled || course.IsBurning(racer) || racer.slot < 0 || racer.slot >= touched.Length || touched[racer.slot] || !shot.Hits(racer.transform.position, .6f)) continue;
                touched[racer.slot] = true;
                if (Explosive) { course.Burn(racer); Bursts++; spent = true; shot.ball.gameObject.SetActive(false); return; }
                // A push is counted only when Impact actually raised the rider's hit count.
                int before = racer.hits; racer.Impact(shot); if (racer.hits > before) Pushes++;
            }
        }
    }

    public sealed class LavaBurn : MonoBehaviour
    {
        /// <summary>
        /// Seconds before respawn. The sparks shrink and fade over the same span.
        /// </summary>
        public float delay = 1.25f;
        public bool Burning { get; private set; }
        FrostRacer racer; LavaCourse course; Renderer[] visuals; bool[] visible;
        Mesh mesh; MeshRenderer sparks; Vector3[] vertices, origins, velocities; MaterialPropertyBlock tint;
        float started; Vector3 anchor; const int Count = 42;
        public void Initialize(FrostRacer r, LavaCourse c, Material material)
        {
            // Renderers are collected before the spark object is added, so hiding the rider never
            // hides its sparks.
            racer = r; course = c; visuals = r.GetComponentsInChildren<Renderer>(true); visible = new bool[visuals.Length];
            var burst = new GameObject("Pooled amber spark burst");
            burst.transform.SetParent(r.transform, false);
            mesh = new Mesh { name = "Original ember burst" }; mesh.MarkDynamic(); burst.AddComponent<MeshFilter>().sharedMesh = mesh;
            sparks = burst.AddComponent<MeshRenderer>(); sparks.sharedMaterial = material; sparks.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; sparks.receiveShadows = false; sparks.enabled = false;
            vertices = new Vector3[Count * 6]; origins = new Vector3[Count]; velocities = new Vector3[Count];
            // Each spark is 6 vertices and 8 triangles. The generator is seeded from the slot, so
            // each slot's burst layout is the same in every run.
            int[] triangles = new int[Count * 24]; var rng = new System.Random(619 + r.slot * 197);
            // Octahedron faces: vertices 0 to 3 are the horizontal tips, 4 is the top and 5 is the
            // bottom.
            int[] order = { 0,2,4, 2,1,4, 1,3,4, 3,0,4, 2,0,5, 1,2,5, 3,1,5, 0,3,5 };
            for (int i = 0; i < Count; i++)
            {
                float angle = (float)rng.NextDouble() * Mathf.PI * 2f, speed = 1.3f + (float)rng.NextDouble() * 2.8f;
                origins[i] = new Vector3(Mathf.Cos(angle) * .33f, -.65f + (float)rng.NextDouble() * 1.8f, Mathf.Sin(angle) * .33f);
                velocities[i] = new Vector3(Mathf.Cos(angle) * speed, 2.5f + (float)rng.NextDouble() * 3.5f, Mathf.Sin(angle) * speed);
                for (int j = 0; j < order.Length; j++) triangles[i * order.Length + j] = i * 6 + order[j];
            }
            mesh.vertices = vertices; mesh.triangles = triangles;
            tint = new MaterialPropertyBlock();
        }
        public void Ignite()
        {
            if (Burning || !racer || racer.finished) return;
            // Records the start time and the world position, so the burst stays where the rider
            // caught fire.
            Burning = true; started = Time.time; anchor = racer.transform.position;
            for (int i = 0; i < visuals.Length; i++) if (visuals[i]) { visible[i] = visuals[i].enabled; visuals[i].enabled = false; }
            racer.hits++; racer.momentum = Vector3.zero; racer.player.SetAIMove(Vector3.zero, false); racer.player.SetMovementEnabled(false);
            // Draws at age 0 at once, so the burst appears on the first frame.
            racer.enabled = false; racer.player.enabled = false; racer.body.enabled = false; sparks.enabled = true; Draw(0);
        }
        void Update()
        {
            if (!Burning || course.Paused) return;
            float age = Time.time - started; Draw(age);
            if (age < delay) return;
            // After the delay, a fall is counted, the course respawns the rider and the saved
            // renderer states are restored. Movement is re-enabled only if the course is ready.
            sparks.enabled = false; Burning = false; racer.falls++; course.Respawn(racer);
            for (int i = 0; i < visuals.Length; i++) if (visuals[i]) visuals[i].enabled = visible[i];
            racer.player.enabled = true; racer.enabled = true; racer.player.SetMovementEnabled(course.Ready);
        }
        void Draw(float age)
        {
            // Placed at the anchor with no rotation on every draw, so the burst stays put even
            // though it is parented to the rider.
            sparks.transform.SetPositionAndRotation(anchor, Quaternion.identity);
            float fade = Mathf.Clamp01(1f - age / delay);
            for (int i = 0; i < Count; i++)
            {
                // Each spark moves on a ballistic path. At age 0.5 a spark sits at origin +
                // 0.5·velocity, 0.625 lower, and fade is 1−0.5/1.25=0.6.
                var center = origins[i] + velocities[i] * age + Vector3.down * (age * age * 2.5f);
                float size = (.065f + (i % 5) * .014f) * fade;
                vertices[i*6]=center+Vector3.right*size;vertices[i*6+1]=center-Vector3.right*size;vertices[i*6+2]=center+Vector3.forward*size;vertices[i*6+3]=center-Vector3.forward*size;vertices[i*6+4]=center+Vector3.up*size*2.8f;vertices[i*6+5]=center-Vector3.up*size*2.8f;
            }
            mesh.vertices = vertices; mesh.RecalculateBounds();
            // Colors run from opaque yellow at the start to transparent red as fade reaches 0.
            tint.SetColor("_Color", Color.Lerp(new Color(1,.15f,.015f,0), new Color(1,.85f,.24f,1), fade)); sparks.SetPropertyBlock(tint);
        }
        /// <summary>
        /// Restores the rider without a respawn or a fall count, and also re-enables the character
        /// controller.
        /// </summary>
        public void CancelBurn()
        {
            if (!Burning) return;
            Burning = false; if (sparks) sparks.enabled = false;
            for (int i = 0; i < visuals.Length; i++) if (visuals[i]) visuals[i].enabled = visible[i];
            racer.body.enabled = true; racer.player.enabled = true; racer.enabled = true;
        }
        /// <summary>
        /// Destroys the mesh that Initialize created.
        /// </summary>
        void OnDestroy() { if (mesh) Destroy(mesh); }
    }
}
