using UnityEngine;

namespace Eltavan.TidalTrail {
    /// <summary>Checkpoint marker with its respawn anchor.</summary>
    public sealed class TidalTrailCheckpoint : MonoBehaviour {
        public int index;
        /// <summary>
        /// Place where runners are put back after a fall once this checkpoint is reached.
        /// </summary>
        public Transform respawn;
    }
}
