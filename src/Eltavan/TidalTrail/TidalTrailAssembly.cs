using UnityEngine;

namespace Eltavan.TidalTrail {
    /// <summary>
    /// Stable identity of an authored course piece, used to match layout poses.
    /// </summary>
    public sealed class TidalTrailAssembly : MonoBehaviour {
        /// <summary>
        /// Must match a Pose.id in TidalTrailLayout for a pose to apply.
        /// </summary>
        public string stableId;
    }
}
