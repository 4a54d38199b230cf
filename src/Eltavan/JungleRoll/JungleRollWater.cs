/*
 * Trigger water: a Player collider that enters while the parent course's owner has not finished
 * that player increments Respawns, spawns a splash at the water's top surface and is respawned by
 * the owner.
 */
using UnityEngine;

namespace Eltavan.JungleRoll
{
    [RequireComponent(typeof(BoxCollider))]
    public sealed class JungleRollWater : MonoBehaviour
    {
        [field: SerializeField] public int Respawns { get; private set; }

        void OnTriggerEnter(Collider other)
        {
            var player = other.GetComponent<Player>();
            var course = GetComponentInParent<JungleRollCourse>();
            if (player == null || course == null || course.Owner == null || course.Owner.HasFinished(player)) return;
            Respawns++;
            // Pouso na superfície real da água.
            WaterImpactFx.Create(new Vector3(player.transform.position.x, GetComponent<BoxCollider>().bounds.max.y + 0.04f, player.transform.position.z));
            course.Owner.Respawn(player);
        }
    }
}
