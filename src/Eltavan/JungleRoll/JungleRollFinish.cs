/*
 * A trigger volume reports a player to the course owner as finished, but only when the course says
 * that player has reached its last checkpoint.
 */
using UnityEngine;

namespace Eltavan.JungleRoll
{
    [RequireComponent(typeof(BoxCollider))]
    public sealed class JungleRollFinish:MonoBehaviour
    {
        void OnTriggerEnter(Collider other){TryFinish(other);}
        /// <summary>
        /// Checking on stay as well as on enter lets a player who reaches the last checkpoint
        /// inside the volume still finish.
        /// </summary>
        void OnTriggerStay(Collider other){TryFinish(other);}
        void TryFinish(Collider other)
        {
            Player player=other.GetComponent<Player>(); var course=GetComponentInParent<JungleRollCourse>();
            if(player&&course&&course.Owner&&course.CheckpointOf(player)==course.checkpoints.Length-1)course.Owner.RacerFinished(player);
        }
    }
}
