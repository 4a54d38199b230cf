/*
 * Decides whether a gap in a rotating roller is turned far enough upward for a runner to pass
 * through it now and after a given crossing time.
 */
using UnityEngine;
namespace Eltavan.JungleRoll
{
    public sealed class JungleRollNotch:MonoBehaviour
    {
        public JungleRollRoller roller;public Collider[] pieces;
        public float openingAngle=140,thickness=.70f;
        public float LocalZ=>roller.transform.InverseTransformPoint(transform.position).z;
        public bool IsOpen(float crossingSeconds=0,float side=0)
        {
            Vector3 direction=roller.transform.InverseTransformDirection(transform.up);
            // Measures the notch's up direction in the roller's XY plane relative to +Y, so 0
            // means pointing straight up.
            float currentAngle=Mathf.DeltaAngle(90,Mathf.Atan2(direction.y,direction.x)*Mathf.Rad2Deg);
            // With opening 140, radius 3 and side 0, asin(0.3) ≈ 17.5°, giving 70 − 17.5 ≈ 52.5°
            // of safe tilt.
            float safeAtThisWidth=openingAngle*.5f-Mathf.Asin(Mathf.Clamp01((.9f+Mathf.Abs(side))/roller.radius))*Mathf.Rad2Deg;
            float futureAngle=currentAngle+roller.AngularSpeed*crossingSeconds;
            // Both the current and the linearly predicted angle must fall inside the safe range.
            return Mathf.Abs(currentAngle)<safeAtThisWidth&&Mathf.Abs(Mathf.DeltaAngle(0,futureAngle))<safeAtThisWidth;
        }
    }
}
