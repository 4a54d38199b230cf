/*
 * Simulates a deck that tilts under runner weight. Each step the course clears the load, adds
 * normalized contact offsets, and calls `Tick`. `Tick` turns the summed load into target roll and
 * pitch angles and drives the deck toward them with a damped spring, integrated in fixed substeps
 * and clamped to angle and speed limits. Other code can read the resulting tilt through `Normal`
 * and `Slide`.
 */
namespace Eltavan.BalanceBay
{
    using UnityEngine;

    public sealed class BalanceBayPlatform : MonoBehaviour
    {
        public Transform deck; public Rigidbody body; public MeshCollider solid; public Vector2 size = new Vector2(12, 13.4f);
        [Range(0,28)] public float maximumRoll = 21;
        [Range(0,14)] public float maximumPitch;
        public float surfaceY = .5f;
        [SerializeField,HideInInspector] private Vector2 angles, angularVelocity, load;
        [SerializeField,HideInInspector] private int occupants;
        public Vector2 Angles => angles; public int Occupants => occupants;
        public Vector3 Normal => deck ? deck.up : transform.up;
        /// <summary>
        /// NaN or infinite values take the fallback. Everything else is clamped to the range.
        /// </summary>
        public static float Finite(float value, float fallback, float minimum, float maximum) => float.IsNaN(value) || float.IsInfinity(value) ? fallback : Mathf.Clamp(value, minimum, maximum);

        public void ClearLoad() { load = Vector2.zero; occupants = 0; }
        public void AddLoad(Vector3 contact)
        {
            if (!deck) return; var local = deck.InverseTransformPoint(contact);
            // Each contact adds at most ±1 per axis, so two runners on the same edge sum to 2. The
            // clamp after `influence` in `Tick` limits the final effect.
            load.x += Mathf.Clamp(local.x / Mathf.Max(.1f, size.x * .5f), -1, 1);
            load.y += Mathf.Clamp(local.z / Mathf.Max(.1f, size.y * .5f), -1, 1);
            occupants++;
        }
        public void Tick(float dt, BalanceBaySettings settings, bool immediate = false)
        {
            if (!deck || !settings || dt <= 0) return;
            float influence = Finite(settings.weightInfluence, .65f, .1f, 1.5f), roll = Finite(maximumRoll, 21, 0, 28), pitch = Finite(maximumPitch, 0, 0, 14);
            // Positive x load gives negative roll. For example, load.x=1 with influence 0.65 and
            // roll 21 targets -13.65 degrees. Pitch stays flat unless `maximumPitch` is above 0.
            var target = new Vector2(-Mathf.Clamp(load.x * influence, -1, 1) * roll, Mathf.Clamp(load.y * influence, -1, 1) * pitch);
            Integrate(ref angles, ref angularVelocity, target, dt, Finite(settings.spring, 18, 4, 36), Finite(settings.damping, 8.5f, 2, 16), Finite(settings.maxAngularSpeed, 24, 8, 40), new Vector2(roll, pitch));
            var pose = Quaternion.Euler(angles.y, 0, angles.x);
            // During play, a rigidbody is rotated through physics. In the editor, without a body,
            // or with `immediate`, the deck is set directly and the body is copied from it.
            if (body && Application.isPlaying && !immediate) body.MoveRotation(deck.parent.rotation * pose);
            else { deck.localRotation = pose; if (body) body.rotation = deck.rotation; }
        }
        // Fixed substeps keep ordinary frame rates and frame-time spikes at the same approximately 120 Hz response.
        public static void Integrate(ref Vector2 angle, ref Vector2 speed, Vector2 target, float dt, float spring, float damping, float limit, Vector2 bounds)
        {
            // `dt` is capped at 0.1. For example, dt=0.02 gives ceil(2.4)=3 substeps of about
            // 0.0067 seconds each.
            dt = Finite(dt, 0, 0, .1f); int steps = Mathf.Max(1, Mathf.CeilToInt(dt * 120)); float h = dt / steps;
            for (int i = 0; i < steps; i++)
            {
                speed += ((target - angle) * spring - speed * damping) * h;
                speed.x = Mathf.Clamp(speed.x, -limit, limit); speed.y = Mathf.Clamp(speed.y, -limit, limit);
                angle += speed * h;
                angle.x = Mathf.Clamp(angle.x, -bounds.x, bounds.x); angle.y = Mathf.Clamp(angle.y, -bounds.y, bounds.y);
            }
        }
        public void ResetPose() { angles = angularVelocity = Vector2.zero; ClearLoad(); if (deck) { deck.localRotation = Quaternion.identity; if (body) { body.position = deck.position; body.rotation = deck.rotation; } } }
        /// <summary>
        /// The lane offset is limited to 32% of the deck width, and the point sits 1.3 inside the
        /// entry or exit edge on the deck surface.
        /// </summary>
        public Vector3 RoutePoint(bool exit,float laneOffset=0)=>deck.TransformPoint(new Vector3(Mathf.Clamp(laneOffset,-size.x*.32f,size.x*.32f),surfaceY,(exit?1:-1)*(size.y*.5f-1.3f)));
        public Vector3 Slide(float maximumSpeed)
        {
            float angle = Vector3.Angle(Normal, Vector3.up);
            var fall = Vector3.ProjectOnPlane(Vector3.down, Normal); fall.y = 0;
            // Slide speed is 0 up to 13 degrees of tilt and rises to the full `maximumSpeed` at 28
            // degrees, directed downhill in the horizontal plane.
            return fall.sqrMagnitude < .0001f ? Vector3.zero : fall.normalized * Mathf.InverseLerp(13, 28, angle) * maximumSpeed;
        }
    }
}
