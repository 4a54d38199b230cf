/*
 * Overwrites the local position, rotation and scale of each TidalTrailAssembly under a root,
 * inactive ones included, with the pose whose id equals its stableId. Parts without a matching
 * pose keep their transform.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Eltavan.TidalTrail {
    /// <summary>Authored local transforms for course pieces, matched by stable id.</summary>
    public sealed class TidalTrailLayout : ScriptableObject {
        [Serializable]
        public sealed class Pose {
            public string id;
            public Vector3 position, euler;
            public Vector3 scale = Vector3.one;
        }

        public List<Pose> assemblies = new List<Pose>();
        public void Apply(Transform root) {
            foreach (TidalTrailAssembly part in root.GetComponentsInChildren<TidalTrailAssembly>(true)) {
                // With duplicate ids, the first matching pose in the list wins.
                Pose pose = assemblies.Find(p => p.id == part.stableId);
                if (pose == null) continue;
                part.transform.localPosition = pose.position;
                part.transform.localEulerAngles = pose.euler;
                part.transform.localScale = pose.scale;
            }
        }
    }
}
