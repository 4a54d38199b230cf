/*
 * Stores saved local poses keyed by id and applies them to each JungleRollAssembly under a root,
 * inactive ones included, matching pose id to stableId.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Eltavan.JungleRoll
{
    public sealed class JungleRollLayout:ScriptableObject
    {
        [Serializable]public sealed class Pose{public string id;public Vector3 position;public Vector3 euler;public Vector3 scale=Vector3.one;}
        public List<Pose> assemblies = new List<Pose>();
        /// <summary>
        /// Find takes the first pose with a matching id, so later duplicates are ignored. An
        /// assembly with no pose is left unchanged, and euler is read as degrees.
        /// </summary>
        public void Apply(Transform root){var components=root.GetComponentsInChildren<JungleRollAssembly>(true);for(int i=0;i<components.Length;i++){var c=components[i];var pose=assemblies.Find(x=>x.id==c.stableId);if(pose!=null){c.transform.SetLocalPositionAndRotation(pose.position,Quaternion.Euler(pose.euler));c.transform.localScale=pose.scale;}}}
    }
}
