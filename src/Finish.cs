/*
 * Reports any Player entering this trigger as finished to the scene's TumbleRush.
 */
using UnityEngine;

public class Finish : MonoBehaviour
{
    void OnTriggerEnter(Collider c)
    {
        Player p = c.GetComponent<Player>();
        if (p != null)
            FindFirstObjectByType<TumbleRush>()?.RacerFinished(p);
    }
}
