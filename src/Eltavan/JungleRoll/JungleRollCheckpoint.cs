/*
 * Holds a checkpoint's index and its respawn Transform as inspector data.
 */
using UnityEngine;

namespace Eltavan.JungleRoll
{
    public sealed class JungleRollCheckpoint : MonoBehaviour
    {
        public int index;
        public Transform respawn;
    }
}
