/*
 * Splashes and respawns any Player entering this trigger, through the scene's TumbleRush.
 */
using UnityEngine;

public class FallZone : MonoBehaviour
{
    void OnTriggerEnter(Collider c)
    {
        Player p = c.GetComponent<Player>();
        if (p != null)
        {
            // The top face is taken as half the world Y scale above the centre, plus 0.06.
            float surfaceY = transform.position.y + Mathf.Abs(transform.lossyScale.y) * 0.5f + 0.06f;
            WaterImpactFx.Create(new Vector3(p.transform.position.x, surfaceY, p.transform.position.z));
            FindFirstObjectByType<TumbleRush>()?.Respawn(p);
        }
    }
}
