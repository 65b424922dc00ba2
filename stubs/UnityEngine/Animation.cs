// Stand-in for Unity's animation systems (Animation, Animator): they keep their parameters and the state asked for;
// no clip is sampled (animation is the engine's).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AvatarTarget { Root = 0 }
    public enum AvatarIKGoal { LeftFoot = 0, RightFoot = 1 }
    public enum HumanBodyBones
    {
        Spine, Head, LeftHand, RightHand
    }

    public class AnimationClip : Object
    {
        public float length = 1f;
    }

    public class AnimationState
    {
        public string name;
        public AnimationClip clip;
        public bool enabled;
        public float time, speed = 1f, weight;
        public WrapMode wrapMode;
        public float length { get { return clip != null ? clip.length : 0f; } }
        public static implicit operator bool(AnimationState s) { return s != null; }
    }

    public class Animation : Behaviour, IEnumerable
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        string playing;
        public AnimationClip clip;
        public bool playAutomatically = true;
        public WrapMode wrapMode;

        public AnimationState this[string name] { get { AnimationState s; return states.TryGetValue(name, out s) ? s : null; } }
        AnimationState State(string name)
        {
            AnimationState s;
            if (!states.TryGetValue(name, out s)) states[name] = s = new AnimationState { name = name, clip = clip != null && clip.name == name ? clip : new AnimationClip { name = name } };
            return s;
        }

        // a clip plays for its length (nothing is sampled); the default clip plays when the Animation is enabled
        void OnEnable() { if (playAutomatically && clip != null) Play(); }
        void Update()
        {
            AnimationState s;
            if (playing == null || !states.TryGetValue(playing, out s)) return;
            s.time += Time.deltaTime * s.speed;
            if (s.time >= s.length && s.wrapMode != WrapMode.Loop && wrapMode != WrapMode.Loop) { s.time = s.length; playing = null; }
        }
        public IEnumerator GetEnumerator() { return states.Values.GetEnumerator(); }
        public bool isPlaying { get { return playing != null; } }
        public bool Play() { return clip != null && Play(clip.name); }
        public bool Play(string name) { playing = name; State(name).enabled = true; State(name).time = 0f; return true; }
        public void CrossFade(string name, float fadeLength) { Play(name); }
        public AnimationState PlayQueued(string name) { Play(name); return State(name); }
        public AnimationState CrossFadeQueued(string name, float fadeLength) { Play(name); return State(name); }
        public void Stop() { playing = null; }
        public void Rewind(string name) { State(name).time = 0f; }
        public void Sample() { }
    }

    public struct AnimatorStateInfo
    {
        internal int hash, tag;
        public int nameHash { get { return hash; } }
        public int tagHash { get { return tag; } }
    }

    public struct AnimatorTransitionInfo
    {
        internal int hash;
        public int userNameHash { get { return hash; } }
    }

    public struct MatchTargetWeightMask
    {
        public Vector3 positionXYZWeight; public float rotationWeight;
        public MatchTargetWeightMask(Vector3 positionXYZWeight, float rotationWeight) { this.positionXYZWeight = positionXYZWeight; this.rotationWeight = rotationWeight; }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        readonly Dictionary<int, AnimatorStateInfo> layerStates = new Dictionary<int, AnimatorStateInfo>();
        readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        readonly Dictionary<HumanBodyBones, Transform> bones = new Dictionary<HumanBodyBones, Transform>();

        public bool applyRootMotion;
        public float speed = 1f;
        public bool isHuman { get { return true; } }
        public bool isMatchingTarget { get; private set; }
        public Vector3 rootPosition { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rootRotation { get { return transform.rotation; } set { transform.rotation = value; } }

        /// <summary>The state names' hash as Unity computes it for a name (a stable hash of the text).</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name ?? "") h = (h ^ c) * 16777619;
                return h;
            }
        }

        public void SetBool(int id, bool v) { parameters[id] = v; }
        public void SetFloat(int id, float v) { parameters[id] = v; }
        public void SetInteger(int id, int v) { parameters[id] = v; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) { AnimatorStateInfo s; layerStates.TryGetValue(layer, out s); return s; }
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layer) { return new AnimatorTransitionInfo(); }
        public bool IsInTransition(int layer) { return false; }
        public float GetLayerWeight(int layer) { float w; return layerWeights.TryGetValue(layer, out w) ? w : (layer == 0 ? 1f : 0f); }
        public void SetLayerWeight(int layer, float w) { layerWeights[layer] = w; }

        public void MatchTarget(Vector3 position, Quaternion rotation, AvatarTarget target, MatchTargetWeightMask mask, float start, float end) { isMatchingTarget = true; }
        public void InterruptMatchTarget(bool completeMatch) { isMatchingTarget = false; }

        public Transform GetBoneTransform(HumanBodyBones bone) { Transform t; return bones.TryGetValue(bone, out t) ? t : transform; }
        public Vector3 GetIKPosition(AvatarIKGoal goal) { return transform.position; }
    }

    // --- particles: they keep their settings, nothing is emitted on screen ---

    public class ParticleSystem : Component
    {
        bool playing;
        public float startLifetime = 5f, startSpeed = 5f, duration = 5f;
        public bool enableEmission = true;
        public void Play() { playing = true; }
        public void Play(bool withChildren) { Play(); if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>()) p.playing = true; }
        public void Clear() { }
        public void Emit(int count) { }
    }

    public class ParticleEmitter : Component
    {
        public bool emit = true;
    }
}
