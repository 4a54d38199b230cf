/*
 * Stores named local transforms for course pieces and writes them onto every matching
 * `BalanceBayAssembly` under a root, including inactive ones, matched by `stableId`.
 */
namespace Eltavan.BalanceBay
{
    using System.Collections.Generic;
    using UnityEngine;
    public sealed class BalanceBayLayout : ScriptableObject
    {
        [System.Serializable] public sealed class Pose { public string id; public Vector3 position; public Vector3 euler; public Vector3 scale = Vector3.one; }
        public List<Pose> assemblies = new List<Pose>();
        public void Apply(Transform root)
        {
            foreach (var a in root.GetComponentsInChildren<BalanceBayAssembly>(true))
            {
                // `List.Find` returns the first record with the id, so any later duplicate records
                // are ignored.
                var pose = assemblies.Find(p => p.id == a.stableId);
                if (pose == null) continue; // Missing records leave prefab-default placement without changing stable identity.
                a.transform.SetLocalPositionAndRotation(pose.position, Quaternion.Euler(pose.euler));
                a.transform.localScale = pose.scale;
            }
        }
    }
}
