/*
 * Runs an obstacle race. It holds route nodes, moving mechanisms, sweepers, checkpoints and the
 * runner list, and registers players as riders, each with a bot. PrepareRound draws a race seed,
 * shuffles bot skill levels and poses mechanisms at time zero. TickCourse then advances a shared
 * clock that poses every mechanism and carries riders. Riders respawn on checkpoint grids,
 * finishers park in a grid on the last checkpoint floor, and LateUpdate pushes overlapping riders
 * apart. With an owning TumbleRush set, pause, start and finishing defer to it. Two small
 * components keep sign text meshes matched to the font atlas and the course language.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Eltavan.OverUnder
{
    /// <summary>
    /// Order -200 lets the course act before the bots, which use -50.
    /// </summary>
    [DefaultExecutionOrder(-200)]
    public class OverUnderCourse : MonoBehaviour
    {
        public const string Resource = "OverUnder/OverUnderCourse";
        [Header("Up & Down — approved course")]
        [Range(0, 19)] public int botCount = 19;
        [Range(0, 2)] public int pattern = 0;
        public bool automateHuman = false;
        [HideInInspector] public int approvalRevision = 0;
        [Tooltip("0: new seed every restart. Positive: reproducible approval QA, never a skin setting.")]
        public int replaySeed = 0;
        [Tooltip("Local approval preview only. System inherits the game's saved/device language; no preferences are written.")]
        public GameLanguage signLanguageOverride = GameLanguage.System;
        public float waterY = -5;
        /// <summary>
        /// Index 0 is treated as the human by Human.
        /// </summary>
        public readonly List<OverUnderRider> runners = new List<OverUnderRider>();
        public OverUnderMechanism[] mechanisms, sweepers;
        public Transform[] checkpoints;
        public Collider[] checkpointFloors;
        public Transform finish, spawnGrid;
        public int RaceSeed { get; protected set; }
        public GameLanguage SignLanguage
        {
            // System resolves to the game's active language.
            get { return signLanguageOverride == GameLanguage.System ? L10n.Active : signLanguageOverride; }
        }
        public float Clock { get; protected set; }
        public bool Paused
        {
            get
            {
                return owner ? owner.OverUnderPaused : previewPaused;
            }
        }
        public int Finished { get; protected set; }
        public OverUnderRider Human { get { return runners.Count > 0 ? runners[0] : null; } }
        public TumbleRush Owner { get { return owner; } }
        [Serializable]
        public sealed class RouteNode
        {
            /// <summary>
            /// targets holds one goal per lane, and gates is indexed by the same lane. jump marks a
            /// takeoff node, and Respawn compares checkpoint with the rider's checkpoint.
            /// </summary>
            public string name; public Transform[] targets; public OverUnderMechanism[] gates; public bool jump;
            public int checkpoint;
        }
        public RouteNode[] route;
        /// <summary>
        /// Holds each rider pair's collision-ignore state while LateUpdate separates them, which
        /// caps the pair indexes at 20 runners.
        /// </summary>
        private readonly bool[,] collisionMasks = new bool[20, 20];
        /// <summary>
        /// Skill level per slot, reshuffled each round.
        /// </summary>
        private readonly int[] skills = new int[20];
        [SerializeField] private TumbleRush owner;
        protected bool previewPaused;
        private System.Random profileRandom;

        /// <summary>
        /// Clears the preview-only settings so owned play always uses the game's language and a
        /// human-driven player.
        /// </summary>
        public void Initialize(TumbleRush game)
        {
            owner = game;
            automateHuman = false;
            signLanguageOverride = GameLanguage.System;
            PrepareRound();
        }

        protected void PrepareRound()
        {
            Clock = 0; Finished = 0;
            // A positive replaySeed reproduces a race. Otherwise the Guid hash has its sign bit
            // cleared.
            RaceSeed = replaySeed > 0 ? replaySeed
                : Guid.NewGuid().GetHashCode() & int.MaxValue;
            profileRandom = new System.Random(RaceSeed);
            // i % 3 gives seven slots at skill 0, seven at 1 and six at 2, and a seeded
            // Fisher-Yates shuffle assigns them to slots.
            for (int i = 0; i < skills.Length; i++) skills[i] = i % 3;
            for (int i = skills.Length - 1; i > 0; i--)
            {
                int swap = profileRandom.Next(i + 1), held = skills[i];
                skills[i] = skills[swap]; skills[swap] = held;
            }
            // Posing at time zero and then syncing transforms makes colliders match before any
            // rider queries physics.
            foreach (var mechanism in mechanisms) mechanism.Pose(0, pattern);
            Physics.SyncTransforms();
        }

        /// <summary>
        /// Adds rider and bot components if missing. Bot seeds come from profileRandom, so
        /// registration order decides which seed each bot gets. Configure must precede ResetBrain,
        /// and registering the same player twice keeps one entry.
        /// </summary>
        public OverUnderRider RegisterRider(Player player, int slot, bool automated)
        {
            var rider = player.GetComponent<OverUnderRider>();
            if (!rider) rider = player.gameObject.AddComponent<OverUnderRider>();
            rider.course = this; rider.player = player; rider.body = player.GetComponent<CharacterController>();
            rider.slot = slot; rider.automated = automated;
            rider.body.skinWidth = 0.045f; rider.body.stepOffset = 0.12f;
            var bot = player.GetComponent<OverUnderBot>();
            if (!bot) bot = player.gameObject.AddComponent<OverUnderBot>();
            bot.rider = rider; bot.Configure(profileRandom.Next(), skills[Mathf.Clamp(slot, 0, 19)]);
            if (automated) player.ConfigureBot(L10n.T("race.bot") + " " + slot.ToString("00"), rider.speed);
            bot.ResetBrain();
            if (!runners.Contains(rider)) runners.Add(rider);
            return rider;
        }

        public void ResetRound()
        {
            // Cycles pattern 0→1→2→0 and draws a fresh seed and skill shuffle before reconfiguring
            // each bot.
            pattern = (pattern + 1) % 3; PrepareRound();
            foreach (var rider in runners)
            {
                rider.ResetRaceState();
                var bot = rider.GetComponent<OverUnderBot>();
                bot.Configure(profileRandom.Next(), skills[Mathf.Clamp(rider.slot, 0, 19)]);
                bot.ResetBrain();
                if (rider.automated) rider.player.ConfigureBot(L10n.T("race.bot") + " " + rider.slot.ToString("00"), rider.speed);
            }
        }

        /// <summary>
        /// Rebuilds the runner list from the given players and skips those without a rider. Each
        /// bot gets a seed of RaceSeed plus slot, or 17 plus slot when RaceSeed is 0, and keeps its
        /// existing skill.
        /// </summary>
        public void RebindRiders(IEnumerable<Player> players)
        {
            runners.Clear();
            Finished = 0;
            foreach (Player player in players)
            {
                var rider = player.GetComponent<OverUnderRider>();
                if (rider == null) continue;
                rider.course = this;
                rider.player = player;
                rider.body = player.GetComponent<CharacterController>();
                runners.Add(rider);
                var bot = player.GetComponent<OverUnderBot>();
                bot.rider = rider;
                bot.Configure((RaceSeed > 0 ? RaceSeed : 17) + rider.slot, bot.Skill);
                bot.ResetBrain();
                if (player.QualifiedPlace > 0)
                {
                    // A form-preserving replay: the returning race keeps its
                    // placed runners visible/frozen instead of restarting them.
                    rider.finished = false;
                    ParkRacer(rider, player.QualifiedPlace);
                }
                else if (rider.automated)
                    player.ConfigureBot(L10n.T("race.bot") + " " + rider.slot.ToString("00"), rider.speed);
            }
            // Sorting by slot restores runner order, so the lowest slot becomes Human.
            runners.Sort((a, b) => a.slot.CompareTo(b.slot));
        }

        /// <summary>
        /// Five columns 3.7 m apart around column 2, with rows 1.9 m back. For example, slot 7 sits
        /// at column offset 0 and z -1.9. Checkpoint 0 uses spawnGrid instead of checkpoints[0].
        /// </summary>
        public Vector3 Spawn(int slot, int cp)
        {
            Transform frame = cp == 0 ? spawnGrid : checkpoints[cp];
            return frame.TransformPoint(new Vector3((slot % 5 - 2) * 3.7f, 1.08f, -(slot / 5) * 1.9f));
        }

        public void Respawn(OverUnderRider rider)
        {
            if (!rider || rider.finished) return;
            int cp = Mathf.Clamp(rider.checkpoint, 0, checkpoints.Length - 1);
            int slot = rider.slot;
            // Tries up to 20 slots starting at the rider's own and takes the first with no other
            // rider within 1.3 m. If all are occupied, the own slot is kept.
            for (int offset = 0; offset < 20; offset++)
            {
                Vector3 candidate = Spawn((slot + offset) % 20, cp);
                bool occupied = false;
                foreach (var mate in runners)
                    if (mate != rider && Vector3.Distance(mate.transform.position, candidate) < 1.3f)
                    { occupied = true; break; }
                if (!occupied) { slot = (slot + offset) % 20; break; }
            }
            rider.ClearReleasedContacts();
            rider.player.Teleport(Spawn(slot, cp)); rider.routeIndex = 0;
            // Sets the route index one past the last node whose checkpoint is below cp. For
            // example, node checkpoints 0,0,1,1 with cp 1 give index 2.
            for (int i = 0; i < route.Length; i++) if (route[i].checkpoint < cp) rider.routeIndex = i + 1;
            rider.GetComponent<OverUnderBot>().ResetBrain();
        }

        /// <summary>
        /// With an owner, the owner decides placement. Otherwise the rider takes the next place and
        /// celebrates only if parking succeeded.
        /// </summary>
        public virtual void Finish(OverUnderRider rider)
        {
            if (!rider || rider.finished) return;
            if (owner)
            {
                owner.RacerFinished(rider.player);
                return;
            }
            if (ParkRacer(rider, Finished + 1)) rider.player.Celebrate();
        }

        public bool ParkRacer(OverUnderRider rider, int place)
        {
            if (!rider || rider.finished) return false;
            Vector3 position;
            Quaternion rotation;
            if (!TryFinishPose(rider, place, out position, out rotation)) return false;
            rider.finished = true;
            // Max keeps the count from shrinking when places arrive out of order.
            Finished = Mathf.Max(Finished, place);
            rider.player.SetQualifiedPlace(place);
            rider.ParkFinish(checkpointFloors[checkpointFloors.Length - 1].transform,
                             position,
                             rotation);
            return true;
        }

        /// <summary>
        /// Lays out up to 20 places as four rows of five in the mesh's local space on the last
        /// checkpoint floor, with the scales turning metres into local units. The gap is 3.7 m,
        /// narrowed so lanes at offsets -2..2 fit inside the margins. Rows start 3 m past the
        /// finish and are 2 m apart, narrowed so four rows fit. Spacing under 1.5 m, a missed
        /// downward ray or a floor steeper than a 0.9 normal rejects the place.
        /// </summary>
        public bool TryFinishPose(OverUnderRider rider, int place,
                                  out Vector3 position, out Quaternion rotation)
        {
            position = default(Vector3);
            rotation = Quaternion.identity;
            if (!rider || place < 1 || place > 20 || checkpointFloors.Length == 0) return false;
            MeshCollider floor = checkpointFloors[checkpointFloors.Length - 1] as MeshCollider;
            if (floor == null || !floor.enabled || floor.sharedMesh == null) return false;
            Transform surface = floor.transform;
            Bounds bounds = floor.sharedMesh.bounds;
            float xScale = surface.TransformVector(Vector3.right).magnitude;
            float zScale = surface.TransformVector(Vector3.forward).magnitude;
            if (xScale < 0.001f || zScale < 0.001f) return false;
            float margin = Mathf.Max(1.5f, rider.body.radius + 0.8f);
            float gap = Mathf.Min(3.7f / xScale, (bounds.size.x - 2f * margin / xScale) / 4f);
            float start = Mathf.Max(bounds.min.z + margin / zScale,
                surface.InverseTransformPoint(finish.position).z + 3.0f / zScale);
            float row = Mathf.Min(2.0f / zScale,
                (bounds.max.z - margin / zScale - start) / 3f);
            if (gap * xScale < 1.5f || row * zScale < 1.5f) return false;
            int index = place - 1, lane = index % 5;
            // Lanes 0-4 map to offsets 0, -1, 1, -2, 2, alternating outward from the centre.
            int side = lane == 0 ? 0 : (lane % 2 == 1 ? -((lane + 1) / 2) : (lane / 2));
            Vector3 sample = surface.TransformPoint(new Vector3(bounds.center.x + side * gap,
                bounds.max.y, start + (index / 5) * row));
            RaycastHit hit;
            if (!floor.Raycast(new Ray(sample + Vector3.up * 2f, Vector3.down), out hit, 4f)
                || hit.normal.y < 0.9f) return false;
            // Lifts the transform so the bottom of the controller capsule rests on the hit point,
            // with 0.08 m of clearance.
            float feet = (rider.body.height * 0.5f - rider.body.center.y)
                * Mathf.Abs(rider.transform.lossyScale.y);
            position = hit.point + Vector3.up * (feet + 0.08f);
            rotation = Quaternion.LookRotation(Vector3.ProjectOnPlane(-surface.forward, Vector3.up).normalized,
                                               Vector3.up);
            return true;
        }

        /// <summary>
        /// Mechanisms are posed and synced before any rider prepares contact. All riders prepare
        /// before any is carried, and the second sync publishes the carried positions to physics.
        /// </summary>
        protected void TickCourse(float deltaTime)
        {
            Clock += deltaTime;
            foreach (var mechanism in mechanisms) mechanism.Pose(Clock, pattern);
            Physics.SyncTransforms();
            foreach (var rider in runners) rider.PrepareContact();
            foreach (var rider in runners) rider.Carry();
            Physics.SyncTransforms();
        }

        protected virtual void Update()
        {
            // With no owner, or before the start or after the round ends, the clock never
            // advances.
            if (!owner || Paused || !owner.RaceStarted || owner.OverUnderRoundOver) return;
            TickCourse(Time.deltaTime);
        }

        protected virtual void LateUpdate()
        {
            if (Paused) return;
            // A cheap first scan skips all collision-mask work when nobody overlaps.
            bool anyOverlap = false;
            for (int i = 0; i < runners.Count; i++)
                for (int j = i + 1; j < runners.Count; j++)
                {
                    if (Overlap(runners[i], runners[j], out _, out _)) anyOverlap = true;
                }
            if (!anyOverlap) return;
            var oldCollisionMasks = collisionMasks;
            try
            {
                // Rider-to-rider collisions are switched off while separating, so controller moves
                // are not blocked by the other rider. The finally block restores each pair's
                // earlier state.
                for (int i = 0; i < runners.Count; i++)
                    for (int j = i + 1; j < runners.Count; j++)
                    {
                        oldCollisionMasks[i, j] = Physics.GetIgnoreCollision(runners[i].body, runners[j].body);
                        Physics.IgnoreCollision(runners[i].body, runners[j].body, true);
                    }
                // Up to six passes. Each pass moves the pair apart by 0.52 of the depth, capped at
                // 0.22 m, in total. A finished rider stays put while the other moves double, and
                // grounded riders get a slight downward push to keep ground contact.
                for (int pass = 0; pass < 6; pass++)
                    for (int i = 0; i < runners.Count; i++)
                        for (int j = i + 1; j < runners.Count; j++)
                            if (Overlap(runners[i], runners[j], out var direction, out var depth))
                            {
                                Vector3 fix = direction * Mathf.Min(0.22f, depth * 0.52f);
                                Vector3 holdA = runners[i].player.IsGrounded ? Vector3.down * 0.025f : Vector3.zero;
                                Vector3 holdB = runners[j].player.IsGrounded ? Vector3.down * 0.025f : Vector3.zero;
                                if (runners[i].finished) runners[j].body.Move(fix * 2 + holdB);
                                else if (runners[j].finished) runners[i].body.Move(-fix * 2 + holdA);
                                else { runners[i].body.Move(-fix + holdA); runners[j].body.Move(fix + holdB); }
                            }
            }
            finally
            {
                for (int i = 0; i < runners.Count; i++)
                    for (int j = i + 1; j < runners.Count; j++)
                        Physics.IgnoreCollision(runners[i].body, runners[j].body, oldCollisionMasks[i, j]);
            }
        }
        /// <summary>
        /// Treats riders as radius 1.12 m horizontally, shrinking once vertical separation passes
        /// 0.9 m. For example, a 1.5 m height gap gives a radius of about 0.946 m. Riders at the
        /// same spot separate along +x, and overlaps under 0.025 m, disabled controllers or riders
        /// releasing an edge are ignored.
        /// </summary>
        private static bool Overlap(OverUnderRider a, OverUnderRider b, out Vector3 direction, out float depth)
        {
            if (a.finished && b.finished) { direction = Vector3.zero; depth = 0; return false; }
            Vector3 delta = b.transform.position - a.transform.position;
            float heightGap = Mathf.Max(0, Mathf.Abs(delta.y) - 0.90f);
            float radius = Mathf.Sqrt(Mathf.Max(0, 1.12f * 1.12f - heightGap * heightGap));
            delta.y = 0; float distance = delta.magnitude;
            direction = distance > 0.001f ? delta / distance : Vector3.right;
            depth = radius - distance;
            return depth > 0.025f && a.body.enabled && b.body.enabled
                && !a.ReleasingEdge && !b.ReleasingEdge;
        }
    }

    /// <summary>
    /// Before each render it pushes the font's current atlas into the renderer's property block
    /// whenever the atlas changes. This leaves the shared material untouched, and OnEnable clears
    /// the cache to force a reapply.
    /// </summary>
    [ExecuteAlways, RequireComponent(typeof(TextMesh))]
    public sealed class OverUnderDepthText : MonoBehaviour
    {
        private TextMesh label;
        private Renderer target;
        private MaterialPropertyBlock properties;
        private Texture atlas;
        private static readonly int MainTex = Shader.PropertyToID("_MainTex");
        private void OnEnable() { atlas = null; RefreshAtlas(); }
        private void OnWillRenderObject() { RefreshAtlas(); }
        private void RefreshAtlas()
        {
            if (!label) label = GetComponent<TextMesh>();
            if (!target) target = GetComponent<Renderer>();
            if (!label.font || !target) return;
            Texture live = label.font.material.mainTexture;
            if (!live || live == atlas) return;
            if (properties == null) properties = new MaterialPropertyBlock();
            target.GetPropertyBlock(properties); properties.SetTexture(MainTex, live);
            target.SetPropertyBlock(properties); atlas = live;
        }
    }

    [ExecuteAlways, RequireComponent(typeof(TextMesh))]
    public sealed class OverUnderLocalizedSign : MonoBehaviour
    {
        public enum Key { Course, Finish }
        public Key key;
        public float maxWidth = 22, maxHeight = 1.25f;
        private TextMesh label;
        private OverUnderCourse course;
        /// <summary>
        /// An out-of-range language value makes the first Update or Refresh always redraw.
        /// </summary>
        private GameLanguage shown = (GameLanguage)(-99);
        private static readonly string[] Names =
            { "SOBE E DESCE", "UP & DOWN", "SUBE Y BAJA", "MONTE ET DESCENDS", "AUF UND AB", "SU E GIÙ" };
        private static readonly string[] Finish =
            { "CHEGADA", "FINISH", "META", "ARRIVÉE", "ZIEL", "ARRIVO" };
        /// <summary>
        /// Indexes both arrays by the enum's integer value, and any value outside them falls back
        /// to English's index.
        /// </summary>
        public static string Translate(Key key, GameLanguage language)
        {
            int raw = (int)language;
            if (raw < 0 || raw >= Names.Length) raw = (int)GameLanguage.English;
            return (key == Key.Course ? Names : Finish)[raw];
        }
        private void OnEnable() { shown = (GameLanguage)(-99); Refresh(); }
        private void Update()
        {
            if (!course) course = GetComponentInParent<OverUnderCourse>();
            if (shown != (course ? course.SignLanguage : L10n.Active)) Refresh();
        }
        public void Refresh()
        {
            if (!label) label = GetComponent<TextMesh>();
            if (!course) course = GetComponentInParent<OverUnderCourse>();
            shown = course ? course.SignLanguage : L10n.Active;
            label.text = Translate(key, shown);
            label.characterSize = 0.30f;
            Bounds bounds = label.GetComponent<Renderer>().bounds;
            // Measures at size 0.30 and only shrinks to fit both limits. For example, 30 m of
            // width against maxWidth 22 gives a fit of 0.733 and a size of 0.22.
            float fit = Mathf.Min(1f, Mathf.Min(maxWidth / Mathf.Max(0.01f, bounds.size.x),
                                                maxHeight / Mathf.Max(0.01f, bounds.size.y)));
            label.characterSize *= fit;
        }
    }
}
