/*
 * Holds the jungle course's scene references and per-runner progress and advances the course each
 * physics step. Runners are kept in a list with a parallel reached list; FixedUpdate ticks the
 * rollers and moves a runner's reached index up by exactly one when the floor under it belongs to
 * the next checkpoint. ResetRound chooses a pattern and resets rollers, obstacles, progress and
 * bot brains. LateUpdate can push overlapping bodies apart through JungleRollCrowd and calls the
 * owner's round end at the time limit; DefaultExecutionOrder(-120) runs these updates before
 * scripts with the default order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Eltavan.JungleRoll
{
    [DefaultExecutionOrder(-120)]
    public sealed class JungleRollCourse:MonoBehaviour
    {
        public const string Resource = "JungleRoll/JungleRollCourse";
        public JungleRollSettings settings; public JungleRollRoller[] rollers; public JungleRollObstacle[] obstacles; public JungleRollCheckpoint[] checkpoints; public JungleRollMudRoute[] mudRoutes; public RouteStep[] route;
        /// <summary>
        /// JungleRollBot reads logs first, then gate, then target; checkpoint is the reached index
        /// the step belongs to.
        /// </summary>
        [Serializable]public sealed class RouteStep { public int checkpoint; public JungleRollRoller[] logs; public Transform target; public JungleRollObstacle gate; [Range(0,8)]public float laneWidth=1.4f; }
        public int contentRevision=1; [field:SerializeField]public bool RoundActive { get; private set; }=true; [field:SerializeField]public int Pattern { get; private set; }=-1; [field:SerializeField]public TumbleRush Owner { get; private set; }
        public Transform spawnGrid, finishApproach;
        /// <summary>
        /// reached[i] is the checkpoint of runners[i]; Register adds to both lists together so the
        /// indexes stay aligned.
        /// </summary>
        [SerializeField] List<Player> runners=new List<Player>(); [SerializeField] List<int> reached=new List<int>();
        public IReadOnlyList<Player> Runners=>runners;
        /// <summary>
        /// The layout asset is applied only when found in Resources; ResetRound runs either way.
        /// </summary>
        public void Initialize(TumbleRush owner){ Owner=owner; var layout=Resources.Load<JungleRollLayout>("JungleRoll/JungleRollLayout"); if(layout)layout.Apply(transform); ResetRound(); }
        /// <summary>
        /// Collision settings against every other runner are reapplied on each call, even for a
        /// runner already in the list; preventBodyBlocking true makes the bodies pass through each
        /// other.
        /// </summary>
        public void Register(Player runner){ if(!runner)return; runner.ConfigureJungleRoll(this); foreach(var other in runners)if(other&&other!=runner)Physics.IgnoreCollision(runner.GetComponent<CharacterController>(),other.GetComponent<CharacterController>(),settings.preventBodyBlocking);
            if(runners.Contains(runner))return; runners.Add(runner); reached.Add(0); }
        /// <summary>
        /// Unregistered runners read as checkpoint 0.
        /// </summary>
        public int CheckpointOf(Player runner){int i=runners.IndexOf(runner); return i<0||i>=reached.Count?0:reached[i];}
        /// <summary>
        /// The slot is clamped to 0..19 and rotated by 2 on a 5-wide grid, 4.6 apart with rows 3.25
        /// back. Example: slot 0 maps to 2, x 0; slot 18 maps to 0, x -9.2.
        /// </summary>
        public Vector3 Spawn(int slot){ slot=(Mathf.Clamp(slot,0,19)+2)%20; return spawnGrid.TransformPoint(new Vector3((slot%5-2)*4.6f,1.58f,-(slot/5)*3.25f)); }
        /// <summary>
        /// At checkpoint 0 the start grid is used; otherwise the 28 positions of a 7 by 4 grid at
        /// the checkpoint's respawn are tried from the runner's own slot. The first with no runner
        /// within about 1.24 horizontally and 2 vertically wins; if all are crowded, the first
        /// candidate is used. Example: slot 10 starts at column 3, x 0, row 1, z -1.4.
        /// </summary>
        public Vector3 RespawnPoint(Player runner){int cp=CheckpointOf(runner), slot=Mathf.Max(0,runners.IndexOf(runner)); if(cp==0)return Spawn(slot); Vector3 fallback=default;
            for(int tries=0;tries<28;tries++){int offset=(slot+tries)%28; Vector3 candidate=checkpoints[cp].respawn.TransformPoint(new Vector3((offset%7-3)*2.6f,1.58f,-(offset/7)*1.4f)); if(tries==0)fallback=candidate;
                bool crowded=false; foreach(Player other in runners)if(other&&other!=runner&&Mathf.Abs(other.transform.position.y-candidate.y)<=2f){Vector3 d=other.transform.position-candidate; d.y=0;if(d.sqrMagnitude<1.55f){crowded=true;break;}}
                if(!crowded)return candidate;}
            return fallback; }
        /// <summary>
        /// place counts from one and is clamped to 20 spots on the last checkpoint, five per row
        /// 3.3 apart, rows 1.55 apart starting 1 ahead.
        /// </summary>
        public Vector3 WaitingSpot(int place){int slot=Mathf.Clamp(place-1,0,19); return checkpoints[checkpoints.Length-1].transform.TransformPoint(new Vector3((slot%5-2)*3.3f,1.58f,1+(slot/5)*1.55f));}
        /// <summary>
        /// Needs JungleRollCanLoad and a floor within 1.65 below whose normal y exceeds .65; hit
        /// stays default when the runner is missing.
        /// </summary>
        public bool TrySupport(Player runner,out RaycastHit hit){hit=default; return runner&&runner.JungleRollCanLoad&&Physics.Raycast(runner.transform.position,Vector3.down,out hit,1.65f,~0,QueryTriggerInteraction.Ignore)&&hit.normal.y>.65f;}
        /// <summary>
        /// A fixed settings.pattern is clamped to 0..2; otherwise the first round picks at random
        /// and later rounds add 1 or 2 modulo 3, so the pattern always changes. Roller speed
        /// follows (i + Pattern) % 3 with direction alternating by parity, obstacle phases are
        /// spaced .61 apart, and SyncTransforms lets physics queries see the reset poses.
        /// </summary>
        public void ResetRound(){int old=Pattern;Pattern=settings.pattern>=0?Mathf.Clamp(settings.pattern,0,2):(old<0?UnityEngine.Random.Range(0,3):(old+UnityEngine.Random.Range(1,3))%3);RoundActive=true;for(int i=0;i<rollers.Length;i++)if(rollers[i])rollers[i].ResetPose(settings.RollSpeed((i+Pattern)%3)*(((i+Pattern)%2)==0?1:-1));for(int i=0;i<obstacles.Length;i++)if(obstacles[i])obstacles[i].Bind(this,Pattern*.87f+i*.61f);for(int i=0;i<reached.Count;i++){reached[i]=0;if(runners[i])runners[i].GetComponent<JungleRollBot>()?.ResetBrain();}Physics.SyncTransforms();}
        public void EndRound(){RoundActive=false;}
        /// <summary>
        /// A checkpoint counts only when its index is exactly one above the reached one, so
        /// skipping a checkpoint floor records nothing.
        /// </summary>
        void FixedUpdate(){ if(!Owner||!Owner.RaceStarted||!RoundActive||Time.timeScale<=0)return; foreach(JungleRollRoller roller in rollers)if(roller)roller.Tick(Time.fixedDeltaTime); for(int i=0;i<runners.Count;i++){Player runner=runners[i]; if(!runner||!runner.MovementEnabled||Owner.HasFinished(runner)||!TrySupport(runner,out RaycastHit hit))continue; var cp=hit.collider.GetComponentInParent<JungleRollCheckpoint>(); if(cp&&cp.index==reached[i]+1)reached[i]=cp.index;} }
        /// <summary>
        /// Push-apart runs only when bodies are not already set to ignore each other.
        /// </summary>
        void LateUpdate(){ if(!Owner||!Owner.RaceStarted||!RoundActive||Time.timeScale<=0)return; if(!settings.preventBodyBlocking)JungleRollCrowd.Resolve(runners); if(Owner.Elapsed>=settings.TimeLimit)Owner.EndJungleRollRound(); }
    }
    static class JungleRollCrowd{
        struct ContactPair{public CharacterController a,b;}
        static readonly List<ContactPair> correctionPairs=new List<ContactPair>(190);
        /// <summary>
        /// Guards against a nested Resolve while one is already running.
        /// </summary>
        static bool resolving;
        public static void Resolve(IReadOnlyList<Player> runners)
        {
            // A cheap pre-pass returns as soon as it confirms no pair overlaps.
            if(resolving)return; int count=runners.Count; bool anyOverlap=false;
            for(int a=0;a<count&&!anyOverlap;a++)for(int b=a+1;b<count;b++)if(TryOverlap(runners[a],runners[b],out _,out _)){anyOverlap=true;break;}
            if(!anyOverlap)return;
            resolving=true;
            try{
                // Collisions between every pair of enabled bodies not yet ignoring each other are
                // switched off for the separation and recorded so the finally block restores
                // exactly those pairs.
                for(int i=0;i<count;i++)for(int j=i+1;j<count;j++){
                    var a=runners[i]?runners[i].JungleBody:null; var b=runners[j]?runners[j].JungleBody:null;
                    if(a&&b&&a.enabled&&b.enabled&&!Physics.GetIgnoreCollision(a,b)){correctionPairs.Add(new ContactPair{a=a,b=b});Physics.IgnoreCollision(a,b,true);}
                }
                const int maxPasses=8;
                for(int pass=0;pass<maxPasses;pass++){
                    // The pair order flips with frame count and pass so the push does not always
                    // favour the same runners.
                    bool moved=false; bool reverse=((Time.frameCount+pass)&1)!=0;
                    for(int i=0;i<count;i++)for(int j=i+1;j<count;j++){
                        int first=reverse?count-1-i:i, second=reverse?count-1-j:j;
                        Player pairA=runners[first], pairB=runners[second];
                        if(!TryOverlap(pairA,pairB,out Vector3 direction,out float depth))continue;
                        // Coincident centres are pushed along x, with the sign set by the pair
                        // order.
                        if(direction.sqrMagnitude<.01f)direction=Vector3.right*(first<second?1:-1);
                        // Correction is the depth plus .006, capped at .4, split in half when both
                        // runners can move; otherwise the movable one takes it all.
                        float correction=Mathf.Min(depth+.006f,.40f);
                        if(pairA.MovementEnabled&&pairB.MovementEnabled)correction*=.5f;
                        if(pairA.MovementEnabled)pairA.SeparateJungleBody(-direction*correction);
                        if(pairB.MovementEnabled)pairB.SeparateJungleBody(direction*correction);
                        moved=true;
                    }
                    // Up to 8 passes, stopping early once a pass moves nobody.
                    if(!moved)break;
                }
            }finally{
                foreach(ContactPair pair in correctionPairs)if(pair.a&&pair.b)Physics.IgnoreCollision(pair.a,pair.b,false);
                correctionPairs.Clear();
                resolving=false;
            }
        }
        /// <summary>
        /// Treats both bodies as capsules: the vertical gap between their end spheres shrinks the
        /// horizontal distance needed to clear. Example: radii .4, heights 2, centres 2 apart
        /// vertically: required .82, gap .8, planar required √(.6724 - .64) = .18. Depths under
        /// .005 are ignored, and direction points from a to b.
        /// </summary>
        static bool TryOverlap(Player a,Player b,out Vector3 direction,out float depth)
        {
            direction=Vector3.zero;depth=0;
            if(!a||!b||(!a.MovementEnabled&&!b.MovementEnabled))return false;
            var ca=a.JungleBody;var cb=b.JungleBody;
            if(!ca||!cb||!ca.enabled||!cb.enabled)return false;
            Vector3 delta=b.transform.TransformPoint(cb.center)-a.transform.TransformPoint(ca.center);
            float required=ca.radius+cb.radius+.02f;
            float verticalGap=Mathf.Max(0,Mathf.Abs(delta.y)-(ca.height+cb.height)*.5f+ca.radius+cb.radius);
            if(verticalGap>=required)return false;
            delta.y=0;
            float planarRequired=Mathf.Sqrt(required*required-verticalGap*verticalGap);
            if(delta.sqrMagnitude>=planarRequired*planarRequired)return false;
            float distance=delta.magnitude;
            depth=planarRequired-distance;
            if(depth<.005f)return false;
            direction=distance>.001f?delta/distance:Vector3.zero;
            return true;
        }
    }
}
