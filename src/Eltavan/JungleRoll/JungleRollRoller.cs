/*
 * Spins a drum around its local Z axis at a set speed and gives runners points on its surface.
 * These are entry and exit spots, and wait spots in front of notches that won't open in time.
 * ResetPose sets the speed and zeroes the angle. Tick then advances the rotation each step.
 */
using UnityEngine;

namespace Eltavan.JungleRoll
{
    public sealed class JungleRollRoller:MonoBehaviour
    {
        [SerializeField] float angle,speed;
        public float radius=3f,length=24f; public Transform drum;public Rigidbody body;public MeshCollider surface;public JungleRollNotch[] notches;
        public float Angle=>angle;public float AngularSpeed=>speed;
        public bool TryWaitPoint(Vector3 runnerPosition,out Vector3 point,float side=0)
        {
            point=default;if(notches==null)return false;float runnerZ=transform.InverseTransformPoint(runnerPosition).z;
            // Uses the first notch, in array order, that lies 1.1–3.8 units ahead and won't be
            // open within 0.55 s. The wait point sits 2.1 units before it.
            foreach(var candidate in notches){float gap=candidate.LocalZ-runnerZ;if(gap>1.1f&&gap<3.8f&&!candidate.IsOpen(.55f,side)){point=transform.TransformPoint(new Vector3(side,.5f,candidate.LocalZ-2.1f));return true;}}
            return false;
        }
        /// <summary>
        /// degrees is the angular speed in degrees per second.
        /// </summary>
        public void ResetPose(float degrees){speed=degrees;angle=0;if(drum){drum.localRotation=Quaternion.identity;if(body){body.position=drum.position;body.rotation=drum.rotation;}}}
        /// <summary>
        /// dt is capped at 0.1 and the angle wraps to 0–360. During play MoveRotation drives the
        /// body; otherwise, or when immediate, the pose snaps.
        /// </summary>
        public void Tick(float dt,bool immediate=false){if(!drum||dt<=0)return;angle=Mathf.Repeat(angle+speed*Mathf.Min(dt,.1f),360);Quaternion target=transform.rotation*Quaternion.AngleAxis(angle,Vector3.forward);if(body&&Application.isPlaying&&!immediate)body.MoveRotation(target);
                else{drum.rotation=target;if(body)body.rotation=target;}}
        /// <summary>
        /// Side is clamped to ±0.38·radius and the height follows the drum's circle. With radius 3
        /// and side 1, y = 0.5 − 3 + √8 ≈ 0.33. For length 24, z = ±10.75.
        /// </summary>
        public Vector3 RoutePoint(bool exit,float side=0){side=Mathf.Clamp(side,-radius*.38f,radius*.38f);return transform.TransformPoint(new Vector3(side,.5f-radius+Mathf.Sqrt(radius*radius-side*side),(exit?1:-1)*(length/2-1.25f)));}
    }
}
