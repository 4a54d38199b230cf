/*
 * Runs one round of a tilting-platform race course. It registers runners and stores each runner's
 * highest checkpoint in a `reached` list that runs parallel to `runners`. On each physics step it
 * clears every platform's load, adds a contact point for each supported runner standing on a
 * platform's solid collider, advances checkpoints strictly in order, and then ticks the platforms.
 * `Initialize` must run first because every update is skipped until `Owner` is set. `LateUpdate`
 * ends the round through `Owner` once the time limit passes, and the finish trigger accepts only
 * runners whose checkpoint equals the last checkpoint index.
 */
namespace Eltavan.BalanceBay
{
    using System.Collections.Generic;
    using UnityEngine;
    [DefaultExecutionOrder(-120)]
    public sealed class BalanceBayCourse : MonoBehaviour
    {
        public const string Resource = "BalanceBay/BalanceBayCourse";
        public BalanceBaySettings settings; public BalanceBayPlatform[] platforms; public BalanceBayHazard[] hazards = new BalanceBayHazard[0]; public BalanceBayCheckpoint[] checkpoints;
        public int contentRevision = 1;
        [System.Serializable] public sealed class RouteStep { public BalanceBayPlatform[] options; public Transform islandTarget; public BalanceBayHazard gate; public int checkpoint; }
        public RouteStep[] route; public Transform spawnGrid; public Transform finishApproach;
        [field: SerializeField] public TumbleRush Owner { get; private set; }
        [field: SerializeField] public bool RoundActive { get; private set; } = true;
        [SerializeField] private List<Player> runners = new List<Player>(); [SerializeField] private List<int> reached = new List<int>();
        public IReadOnlyList<Player> Runners => runners;
        public void Initialize(TumbleRush owner){Owner=owner;Resources.Load<BalanceBayLayout>("BalanceBay/BalanceBayLayout")?.Apply(transform);ResetRound();}
        /// <summary>
        /// The runner is configured on every call, but it is added only once. `reached` gets a
        /// matching 0 entry so the two lists keep the same indices.
        /// </summary>
        public void Register(Player runner){if(!runner)return;runner.ConfigureBalanceBay(this);if(runners.Contains(runner))return;
            // Collisions are ignored only between the new runner and the runners already
            // registered, so each pair is covered exactly once as runners join.
            if(settings.preventBodyBlocking)for(int i=0;i<runners.Count;i++)if(runners[i])Physics.IgnoreCollision(runner.GetComponent<CharacterController>(),runners[i].GetComponent<CharacterController>());
            runners.Add(runner);reached.Add(0);}
        /// <summary>
        /// An unregistered runner reads as checkpoint 0, which sends it to the spawn grid in
        /// `RespawnPoint`.
        /// </summary>
        public int CheckpointOf(Player runner){int index=runners.IndexOf(runner);return index>=0&&index<reached.Count?reached[index]:0;}
        /// <summary>
        /// The slot is clamped to 0..19 and then rotated by two positions. Slot 0 becomes 2, which
        /// gives x=(2-2)*4.6=0, z=0 (front centre). Slot 3 becomes 5, which gives x=-9.2, z=-3.25
        /// (second row, far left).
        /// </summary>
        public Vector3 Spawn(int slot){slot=(Mathf.Clamp(slot,0,19)+2)%20;return spawnGrid.TransformPoint(new Vector3((slot%5-2)*4.6f,1.58f,-(slot/5)*3.25f));}
        /// <summary>
        /// Checkpoint 0 uses the start grid. Any later checkpoint spreads runners five per row
        /// around that checkpoint's respawn transform. An index of -1 is treated as slot 0.
        /// </summary>
        public Vector3 RespawnPoint(Player runner){int c=CheckpointOf(runner),i=Mathf.Max(0,runners.IndexOf(runner));return c==0?Spawn(i):checkpoints[c].respawn.TransformPoint(new Vector3((i%5-2)*3.1f,1.58f,-(i/5)*0.7f));}
        /// <summary>
        /// Place 1 maps to x=-6.6, z=1.5. Place 6 starts a new row at z=3.05, because the row
        /// number comes from integer division before it is multiplied by 1.55.
        /// </summary>
        public Vector3 WaitingSpot(int place)=>checkpoints[checkpoints.Length-1].transform.TransformPoint(new Vector3((Mathf.Clamp(place-1,0,19)%5-2)*3.3f,1.58f,1.5f+Mathf.Clamp(place-1,0,19)/5*1.55f));
        /// <summary>
        /// Rebinding hazards also resets their poses and hit counts. `SyncTransforms` pushes the
        /// directly written transforms to physics before the next query.
        /// </summary>
        public void ResetRound(){RoundActive=true;for(int i=0;i<platforms.Length;i++)if(platforms[i])platforms[i].ResetPose();for(int i=0;i<hazards.Length;i++)if(hazards[i])hazards[i].Bind(this);for(int i=0;i<reached.Count;i++){reached[i]=0;if(runners[i])runners[i].GetComponent<BalanceBayBot>()?.ResetBrain();}Physics.SyncTransforms();}
        public void EndRound(){RoundActive=false;}
        /// <summary>
        /// The ray reaches 1.45 units below the runner's position and ignores triggers. It counts
        /// as support only if the surface normal's y exceeds 0.68, roughly no steeper than 47
        /// degrees.
        /// </summary>
        public bool TrySupport(Player runner,out RaycastHit hit){hit=default;return runner&&runner.BalanceBayCanLoad&&Physics.Raycast(runner.transform.position,Vector3.down,out hit,1.45f,~0,QueryTriggerInteraction.Ignore)&&hit.normal.y>0.68f;}
        void FixedUpdate(){if(!Owner||!Owner.RaceStarted||!RoundActive||Time.timeScale<=0f)return;
            // Loads are rebuilt from scratch each step so that only current contacts tilt a deck.
            for(int i=0;i<platforms.Length;i++)if(platforms[i])platforms[i].ClearLoad();
            for(int i=0;i<runners.Count;i++){var r=runners[i];if(r&&r.MovementEnabled&&!Owner.HasFinished(r)&&TrySupport(r,out var hit)){var p=hit.collider.GetComponentInParent<BalanceBayPlatform>();if(p&&p.solid==hit.collider)p.AddLoad(hit.point);
            // A checkpoint counts only if it is the next one in sequence, so landing on a later
            // checkpoint early does not advance the runner.
            var c=hit.collider.GetComponentInParent<BalanceBayCheckpoint>();if(c&&c.index==reached[i]+1)reached[i]=c.index;}}
            // Ticking runs after every load for this step has been added.
            for(int i=0;i<platforms.Length;i++)if(platforms[i])platforms[i].Tick(Time.fixedDeltaTime,settings);}
        void LateUpdate(){if(Owner&&Owner.RaceStarted&&RoundActive&&Time.timeScale>0f&&Owner.Elapsed>=settings.TimeLimit)Owner.EndBalanceBayRound();}
    }

    [RequireComponent(typeof(BoxCollider))]
    public sealed class BalanceBayFinish : MonoBehaviour
    {
        private void OnTriggerEnter(Collider other) => TryFinish(other);
        private void OnTriggerStay(Collider other) => TryFinish(other);
        private void TryFinish(Collider other)
        {
            var runner = other.GetComponent<Player>(); var course = GetComponentInParent<BalanceBayCourse>();
            // `OnTriggerStay` also calls this method, so a runner already inside the box finishes
            // as soon as it reaches the last checkpoint.
            if (runner && course && course.Owner && course.CheckpointOf(runner) == course.checkpoints.Length - 1) course.Owner.RacerFinished(runner);
        }
    }
}
