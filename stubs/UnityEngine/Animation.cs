// Stand-in for the game engine (headless): Animator with stored parameters and current state, Avatar, controllers, bone enums.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

    public enum HumanBodyBones
    {
        Hips = 0, LeftUpperLeg = 1, RightUpperLeg = 2, LeftLowerLeg = 3, RightLowerLeg = 4, LeftFoot = 5, RightFoot = 6,
        Spine = 7, Chest = 8, Neck = 9, Head = 10, LeftShoulder = 11, RightShoulder = 12, LeftUpperArm = 13,
        RightUpperArm = 14, LeftLowerArm = 15, RightLowerArm = 16, LeftHand = 17, RightHand = 18, LeftToes = 19,
        RightToes = 20, LeftEye = 21, RightEye = 22, Jaw = 23, UpperChest = 54, LastBone = 55
    }

    public class RuntimeAnimatorController : Object { }

    public class Avatar : Object
    {
        internal bool Human, Valid = true;
        public bool isHuman { get { return Human; } }
        public bool isValid { get { return Valid; } }
    }

    public struct AnimatorStateInfo
    {
        internal string StateName;
        internal float Time;
        public float normalizedTime { get { return Time; } }
        public bool IsName(string name)
        {
            if (string.IsNullOrEmpty(StateName) || name == null) return false;
            return name == StateName || name == "Base Layer." + StateName || StateName.EndsWith("." + name);
        }
    }

    public class Animator : Behaviour
    {
        private Dictionary<string, float> floats = new Dictionary<string, float>();
        private Dictionary<string, bool> bools = new Dictionary<string, bool>();
        private HashSet<string> triggers = new HashSet<string>();
        private string state = "";
        private float stateTime;
        internal int RebindCount;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        /// <summary>
        /// Neither a setter nor a constructor assigns avatar, so it is always null here and isHuman
        /// is always false. Unity's avatar can be set and normally comes from the model.
        /// </summary>
        public Avatar avatar { get; }
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; } = AnimatorCullingMode.AlwaysAnimate;
        public AnimatorUpdateMode updateMode { get; set; } = AnimatorUpdateMode.Normal;
        public bool isHuman { get { return avatar != null && avatar.isHuman; } }
        public bool isInitialized { get { return runtimeAnimatorController != null; } }
        public int layerCount { get { return 1; } }

        /// <summary>
        /// This stub always returns null, unlike Unity, which returns the mapped bone's transform
        /// on a humanoid rig.
        /// </summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) { return null; }

        public void SetFloat(string name, float value) { if (name != null) floats[name] = value; }
        public void SetFloat(string name, float value, float dampTime, float deltaTime)
        {
            if (name == null) return;
            if (dampTime <= 0f || !floats.TryGetValue(name, out float current)) { floats[name] = value; return; }
            float k = 1f - (float)Math.Exp(-Math.Max(0f, deltaTime) / dampTime);
            floats[name] = current + (value - current) * k;
        }
        public float GetFloat(string name) { return name != null && floats.TryGetValue(name, out float v) ? v : 0f; }
        public void SetBool(string name, bool value) { if (name != null) bools[name] = value; }
        public void SetTrigger(string name) { if (name != null) triggers.Add(name); }
        public void ResetTrigger(string name) { if (name != null) triggers.Remove(name); }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            state = stateName ?? "";
            stateTime = float.IsInfinity(normalizedTime) || float.IsNaN(normalizedTime) ? 0f : normalizedTime;
        }
        /// <summary>
        /// The transition duration is ignored: the call jumps straight to the state, and
        /// IsInTransition below always reports false. Unity blends over the given duration and
        /// reports the transition while it runs.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset)
        {
            Play(stateName, layer, normalizedTimeOffset);
        }
        public void Rebind() { RebindCount++; stateTime = 0f; }
        // Advances the current state as a 1-second loop.
        public void Update(float deltaTime) { if (state.Length > 0 && deltaTime > 0f) stateTime += deltaTime; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { StateName = state, Time = stateTime };
        }
        public bool IsInTransition(int layerIndex) { return false; }

        protected internal override Object CloneObject()
        {
            Animator copy = (Animator)base.CloneObject();
            copy.floats = new Dictionary<string, float>(floats);
            copy.bools = new Dictionary<string, bool>(bools);
            copy.triggers = new HashSet<string>(triggers);
            return copy;
        }
    }
}
