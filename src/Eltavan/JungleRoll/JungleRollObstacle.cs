/*
 * Drives swinging or sweeping obstacle arms around their pivots on a shared clock and knocks back
 * racers the arms touch. Bind must run first: it stores the course and phase and resets the pose.
 * FixedUpdate then advances the clock while the race runs. Pose rotates each pivot and, before
 * moving it, Sweep tests the arm's path against nearby racers. WouldTouchAt predicts contact at
 * any clock time without moving anything.
 */
using UnityEngine;

namespace Eltavan.JungleRoll
{
    public sealed class JungleRollObstacle:MonoBehaviour
    {
        /// <summary>
        /// RotatingBeams shares BambooSweep's underlying value, so it behaves as a sweep.
        /// </summary>
        public enum Mechanism { BambooSweep, HangingLogs, RotatingBeams = BambooSweep }
        public Mechanism kind;public Transform[] pivots;public Collider[] shapes;
        public float period=4.4f,amplitude=52,armLength=5.8f,impactSpeed=9.5f;
        public float stagingDistance=5f,exitDistance=4f;
        [SerializeField] JungleRollCourse course; [SerializeField] float clock,phase;
        [field:SerializeField] public int HitCount { get; private set; }
        public float Clock=>clock;
        /// <summary>
        /// Posing at time 0 without collision places the arms at their start positions without
        /// hitting anyone.
        /// </summary>
        public void Bind(JungleRollCourse owner,float offset){course=owner;phase=offset;clock=0;HitCount=0;Pose(0,false);}
        /// <summary>
        /// A sweep spins one full turn per period about Y. At period 4.4, time 1.1 and phase 0,
        /// that is 90°. Other kinds swing about Z by a sine of amplitude degrees, each pivot offset
        /// by 0.8π. Only the swing floors the period at 2 seconds.
        /// </summary>
        public Quaternion RotationAt(float time,int i){float s=(time+phase)/Mathf.Max(2,period)*Mathf.PI*2;return kind==Mechanism.BambooSweep?Quaternion.Euler(0,(time+phase)*360f/period,0):Quaternion.Euler(0,0,Mathf.Sin(s+i*Mathf.PI*.8f)*amplitude);}
        public Vector3 StagingPoint(float x)=>transform.TransformPoint(new Vector3(x,.5f,-stagingDistance));
        public Vector3 ExitPoint(float x)=>transform.TransformPoint(new Vector3(x,.5f,exitDistance));
        public bool WouldTouchAt(Collider racer,float time)=>WouldTouchAt(racer,racer.transform.position,time);
        /// <summary>
        /// shapes must be at least as long as pivots, since both are indexed together.
        /// </summary>
        public bool WouldTouchAt(Collider racer,Vector3 racerPosition,float time)
        {
            for(int i=0;i<pivots.Length;i++)
            {
                Transform pivot=pivots[i];Collider shape=shapes[i];
                Quaternion pivotPose=transform.rotation*RotationAt(time,i);
                // Takes the shape's offset from the pivot in pivot space, scales it by lossyScale,
                // then rotates it by the predicted pose.
                Vector3 poseCenter=pivot.position+pivotPose*Vector3.Scale(pivot.InverseTransformPoint(shape.transform.position),pivot.lossyScale);
                Quaternion poseRotation=pivotPose*Quaternion.Inverse(pivot.rotation)*shape.transform.rotation;
                if(Physics.ComputePenetration(shape,poseCenter,poseRotation,racer,racerPosition,racer.transform.rotation,out _,out _))return true;
            }
            return false;
        }
        void FixedUpdate()
        {
            // The clock only advances while the race has started, the round is active and time is
            // not paused.
            if(!course||!course.Owner||!course.Owner.RaceStarted||!course.RoundActive||Time.timeScale<=0)return;
            clock+=Time.fixedDeltaTime;Pose(clock,true);
        }
        void Pose(float time,bool collide)
        {
            for(int i=0;i<pivots.Length;i++)
            {
                var pivot=pivots[i];if(!pivot)continue;
                Quaternion rotation=transform.rotation*RotationAt(time,i);
                // Sweep runs before the pivot is rotated, because it reads the shape's current
                // transform as the start of the motion.
                if(collide&&i<shapes.Length&&shapes[i])Sweep(shapes[i],pivot,rotation);
                pivot.rotation=rotation;
                // Keeps any Rigidbody on the pivot in step with the transform.
                var body=pivot.GetComponent<Rigidbody>();if(body){body.position=pivot.position;body.rotation=rotation;}
            }
        }
        void Sweep(Collider shape,Transform pivot,Quaternion rotation)
        {
            Quaternion from=shape.transform.rotation;Vector3 startCenter=shape.transform.position;
            Vector3 localCenter=pivot.InverseTransformPoint(startCenter);
            Vector3 endCenter=pivot.position+rotation*Vector3.Scale(localCenter,pivot.lossyScale);
            Quaternion to=rotation*Quaternion.Inverse(pivot.rotation)*from;
            // Path length plus the rotation as a 6-unit arc, divided by 0.22 and clamped to 1–10.
            // For example, 0.5 units plus 5° (0.087 rad × 6 = 0.52) gives 1.02 / 0.22 → 5 samples.
            int samples=Mathf.Clamp(Mathf.CeilToInt((Vector3.Distance(startCenter,endCenter)+Quaternion.Angle(from,to)*Mathf.Deg2Rad*6)/.22f),1,10);
            foreach(Player racer in course.Runners)
            {
                if(!racer||!racer.MovementEnabled||course.Owner.HasFinished(racer))continue;
                Vector3 local=transform.InverseTransformPoint(racer.transform.position);
                // Racers more than 12 units away along local z, or 15 along local x, are skipped.
                if(Mathf.Abs(local.z)>12||Mathf.Abs(local.x)>15)continue;
                var body=racer.GetComponent<CharacterController>();if(!body||!body.enabled)continue;
                bool hit=false;Vector3 aroundPivot;
                // Step runs from 0 through samples inclusive, testing both endpoints.
                for(int step=0;step<=samples&&!hit;step++)
                {
                    float u=step/(float)samples;
                    hit=Physics.ComputePenetration(shape,Vector3.Lerp(startCenter,endCenter,u),Quaternion.Slerp(from,to,u),body,body.transform.position,body.transform.rotation,out _,out _);
                }
                if(!hit)
                {
                    // As a fallback, a racer within 0.59 units of the shape's closest point also
                    // counts as hit.
                    Vector3 nearest=shape.ClosestPoint(racer.transform.position)-racer.transform.position;
                    hit=nearest.sqrMagnitude<.59f*.59f;
                }
                if(!hit)continue;
                // A sweep pushes tangentially around the pivot, while a swing pushes along the
                // arm's motion. Flattening to the horizontal keeps the push horizontal.
                aroundPivot=kind==Mechanism.BambooSweep?Vector3.Cross(Vector3.up,racer.transform.position-pivot.position):endCenter-startCenter;
                aroundPivot.y=0;
                // HitCount only rises when ApplyPunchImpact reports that it applied the impact.
                if(racer.ApplyPunchImpact(-transform.forward*.65f+aroundPivot.normalized*.65f,impactSpeed,2.8f))HitCount++;
            }
        }
    }
}
