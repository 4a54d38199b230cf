/*
 * When a runner who has not finished enters this trigger box, it counts the event, spawns a splash
 * effect, and asks the course owner to respawn that runner.
 */
namespace Eltavan.BalanceBay
{
    using UnityEngine;
    [RequireComponent(typeof(BoxCollider))]
    public sealed class BalanceBayWater : MonoBehaviour
    {
        [field:SerializeField] public int Respawns { get; private set; }
        private void OnTriggerEnter(Collider other)
        {
            var runner=other.GetComponent<Player>();var course=GetComponentInParent<BalanceBayCourse>();
            if(!runner||!course||!course.Owner||course.Owner.HasFinished(runner))return;
            // The splash is placed 0.04 above the top of the water box at the runner's horizontal
            // position.
            Respawns++;WaterImpactFx.Create(new Vector3(runner.transform.position.x,GetComponent<BoxCollider>().bounds.max.y+.04f,runner.transform.position.z));
            course.Owner.Respawn(runner);
        }
    }
}
