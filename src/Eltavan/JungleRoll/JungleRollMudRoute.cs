/*
 * Looks up stepping-stone transforms by row and lane and derives the route's entry, exit and
 * launch points.
 */
using UnityEngine;

namespace Eltavan.JungleRoll
{
    public sealed class JungleRollMudRoute:MonoBehaviour
    {
        public Transform[] left;public Transform[] right;public Transform exit;
        /// <summary>
        /// A negative lane selects left and any other lane selects right. Row is clamped to 0–4, so
        /// each array needs five stones.
        /// </summary>
        public Transform Stone(int row,int lane)=>(lane<0?left:right)[Mathf.Clamp(row,0,4)];
        public float EntryZ=>left[0].localPosition.z-3.5f;public float ExitZ=>left[4].localPosition.z+3.5f;
        /// <summary>
        /// The launch point lies at 82% of the mesh's maximum local z, on the stone's centre line.
        /// </summary>
        public Vector3 LaunchPoint(Transform stone){var mesh=stone.GetComponent<MeshCollider>().sharedMesh;return stone.TransformPoint(new Vector3(0,0,mesh.bounds.max.z*.82f));}
    }
}
