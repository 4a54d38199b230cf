/*
 * Drives one automated runner by sending its player a move vector and jump flag, deciding afresh
 * only once per reaction interval and replaying the last move in between. Each decision steers
 * toward the lane target of the current route node. It then adds gap jumps, sweeper dodges,
 * conveyor compensation, stall recovery and a learned escape from backward belts. Configure must
 * run first, because decisions draw on its seeded random.
 */
using System;
using UnityEngine;
namespace Eltavan.SpinCircuit {
    /// Human-feeling local SPIN course participant driven entirely through Player.SetAIMove.
    [DefaultExecutionOrder(-50)] public sealed class SpinBot : MonoBehaviour {
        public SpinRider rider; int lastNode = -1; public int skill,lane;
        System.Random random; float jumpReady,nextThink,reaction,waiting,blocked,progressZ; public float longestWait; Vector3 chosen;
        bool learnedCounterflow; float trapExposure;
        float Range(float a,float b)=>Mathf.Lerp(a,b,(float)random.NextDouble());
        public void Configure(int seed){
            random=new System.Random(seed);skill=random.Next(3);lane=random.Next(3);
            rider.speed=Range(7.05f,7.65f);
            // Lower skill reacts more slowly: skill 0 adds .08 s of reaction time, skill 2 adds
            // none.
            reaction=Range(.08f,.14f)+(2-skill)*.04f;progressZ=transform.position.z;
            lastNode=-1;chosen=Vector3.zero;learnedCounterflow=false;trapExposure=0;nextThink=jumpReady=waiting=blocked=longestWait=0;
        }
        void Update(){
            var course=rider.course;var player=rider.player;
            if(!course||!rider.automated||rider.finished||course.Paused||!player.MovementEnabled)return;
            // Between decisions the last move is replayed without a jump.
            if(Time.time<nextThink){player.SetAIMove(chosen,false);return;}
            float thinkInterval=reaction;nextThink=Time.time+thinkInterval;
            int n=Mathf.Clamp(rider.node,0,course.route.Length-1);
            var node=course.route[n];
            var pos=transform.position;
            if(n != lastNode){
                if(node.chooseLane){float best=float.MaxValue;
                    for(int i=0;i<node.targets.Length;i++){
                        // The lowest score wins. A lane scores its sideways distance plus up to
                        // 2.4 of noise, plus 100 for lane 1 once the belt trap is learned at
                        // checkpoint 0, plus .75 for each unfinished rival near that target.
                        float score=Mathf.Abs(node.targets[i].position.x-pos.x)+Range(0,2.4f);
                        if(learnedCounterflow&&rider.checkpoint==0&&i==1)score+=100;
                        foreach(var other in course.runners)if(other!=rider&&!other.finished&&Mathf.Abs(other.transform.position.x-node.targets[i].position.x)<2&&Mathf.Abs(other.transform.position.z-pos.z)<8)score+=.75f;
                        if(score<best){best=score;lane=i;}}
                }
                lane%=node.targets.Length;
                lastNode=n;
            }
            Vector3 target=node.targets[lane].position;
            var mover=node.targets[lane].GetComponentInParent<SpinMechanism>();
            // On a shuttle, the target is moved by the platform's own movement .42 s ahead.
            if(mover&&mover.kind==SpinMechanism.Kind.Shuttle)target += mover.PositionAt(course.Clock+.42f,course.pattern)-mover.moving.position;
            bool grounded=player.VerticalSpeed<=.1f&&rider.Ground(pos,out _,1.3f);
            // The bot moves to the next node once it is grounded, within .45 of the target's z or
            // past it, and within 3.8 sideways; the last node never advances.
            if(n<course.route.Length-1&&pos.z>target.z-.45f&&Mathf.Abs(pos.x-target.x)<3.8f&&grounded){rider.node++;lastNode=-1;player.SetAIMove(Vector3.zero,false);return;}
            var desired=target-pos;desired.y=0;
            bool jump=false;bool hold=false;
            bool trap=grounded&&rider.support&&rider.support.kind==SpinMechanism.Kind.Belt&&Vector3.Dot(rider.support.Flow(course.pattern),Vector3.forward)<-rider.speed;
            // A belt flowing backward faster than the rider's speed traps it. After .45 s plus .25
            // s per missing skill level, the bot learns this and takes lane 0 if left of x=0,
            // otherwise lane 2, capped to the last lane.
            if(trap){trapExposure+=thinkInterval;if(trapExposure>.45f+(2-skill)*.25f){learnedCounterflow=true;lane=Mathf.Min(pos.x<0?0:2,node.targets.Length-1);
                    target=node.targets[lane].position;desired=target-pos;desired.y=0;}}
            else trapExposure=0;
            float distance=desired.magnitude;var direction=desired.normalized;
            if(grounded){
                if(!rider.Ground(pos+direction*1.05f,out _,1.5f)&&distance>1.5f){
                    /* A high coiled-loop entrance is not a cliff: any walkable standing point ahead proves it
                       belongs to the same course. */
                    bool sameCourseReached=false;
                    // Looks for landing ground .42 to .82 s of travel ahead, no more than 1.45
                    // below the feet; finding it means jump, otherwise hold at the edge.
                    for(float sample=.42f;sample<=.82f;sample+=.08f){
                        var ahead=pos+direction*(rider.speed*sample);ahead.y=pos.y+2;
                        if(rider.Ground(ahead,out var reachedGround,6)&&reachedGround.point.y>=pos.y-1.45f){sameCourseReached=true;break;}
                    }
                    if(sameCourseReached)jump=true; else hold=true;
                }
                foreach(var sweeper in course.sweepers){if((pos-sweeper.transform.position).sqrMagnitude>(sweeper.radius+2)*(sweeper.radius+2))continue;
                    float look=skill==2?.3f:skill==1?.24f:.19f;
                    if(sweeper.WillHit(rider.body,pos+direction*rider.speed*look,course.Clock+look,course.pattern))jump=true;
                }
                if(rider.support&&rider.support.kind!=SpinMechanism.Kind.Shuttle){var velocity=rider.support.SurfaceVelocity(pos,course.Clock,course.pattern);
                    // Cancels most of the surface drift: at speed 7, a backward flow of 3.5 adds
                    // .5 × .82, about .41, forward.
                    desired=(direction-velocity/rider.speed*(skill==2?.93f:.82f));
                }
            }
            if(hold&&!jump){waiting+=thinkInterval;longestWait=Mathf.Max(longestWait,waiting);
                desired=waiting>1.9f?Vector3.right*Mathf.Clamp(target.x-pos.x,-.8f,.8f):Vector3.zero;
            }
            else waiting=0;
            // Stalls escalate without .35 of z progress: a sidestep jump after 1.4 s, a jump from
            // a hold after 3.5 s, and a lane switch after 7 s.
            if(pos.z>progressZ+.35f){progressZ=pos.z;blocked=0;} else blocked+=thinkInterval;
            if(blocked>1.4f&&grounded && !hold){jump=true;desired+=Vector3.right*((lane%2==0?1:-1)*.55f);}
            if(blocked>3.5f&&hold&&grounded)jump=true;
            if(blocked>7f){lane=(lane+1)%node.targets.Length;lastNode=-1;blocked=0;}
            if(trap&&learnedCounterflow){desired=Vector3.right*(lane==0?-1:1)+Vector3.forward*.15f;jump=false;blocked=0;}
            // Jumps are limited to one per .72 s and counted on the rider.
            if(jump && Time.time>=jumpReady){jumpReady=Time.time+.72f;rider.jumps++;} else jump=false;
            chosen=Vector3.ClampMagnitude(desired,1);player.SetAIMove(chosen,jump);
        }
    }
}
