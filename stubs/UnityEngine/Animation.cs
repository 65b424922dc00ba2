// Stand-in for Unity's animation systems (Animation, Animator): they keep their parameters and the state asked for;
// no clip is sampled (animation is the engine's).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }
    public enum AnimationBlendMode { Blend = 0, Additive = 1 }
    public enum AnimatorCullingMode { AlwaysAnimate = 0, BasedOnRenderers = 1 }
    public enum AvatarTarget { Root = 0, Body = 1, LeftFoot = 2, RightFoot = 3, LeftHand = 4, RightHand = 5 }
    public enum AvatarIKGoal { LeftFoot = 0, RightFoot = 1, LeftHand = 2, RightHand = 3 }
    public enum HumanBodyBones
    {
        Hips = 0, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head,
        LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand,
        LeftToes, RightToes, LeftEye, RightEye, Jaw, LastBone = 54
    }

    public class AnimationClip : Object
    {
        public float length = 1f;
        public float frameRate = 30f;
        public WrapMode wrapMode;
        public void AddEvent(AnimationEvent e) { }
    }

    public class AnimationEvent
    {
        public string functionName, stringParameter;
        public float time, floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;
    }

    public class AnimationState
    {
        public string name;
        public AnimationClip clip;
        public bool enabled;
        public float time, speed = 1f, weight, normalizedTime, normalizedSpeed = 1f;
        public int layer;
        public WrapMode wrapMode;
        public AnimationBlendMode blendMode;
        public float length { get { return clip != null ? clip.length : 0f; } }
        public static implicit operator bool(AnimationState s) { return s != null; }
        public void AddMixingTransform(Transform mix) { }
        public void AddMixingTransform(Transform mix, bool recursive) { }
    }

    public class Animation : Behaviour, IEnumerable
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        string playing;
        public AnimationClip clip;
        public bool playAutomatically = true;
        public bool animatePhysics;
        public WrapMode wrapMode;
        public AnimatorCullingMode cullingType;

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
        public int GetClipCount() { return states.Count; }
        public void AddClip(AnimationClip c, string name) { State(name).clip = c; }
        public void RemoveClip(string name) { states.Remove(name); }
        public AnimationClip GetClip(string name) { AnimationState s; return states.TryGetValue(name, out s) ? s.clip : null; }
        public bool isPlaying { get { return playing != null; } }
        public bool IsPlaying(string name) { return playing == name; }
        public bool Play() { return clip != null && Play(clip.name); }
        public bool Play(string name) { playing = name; State(name).enabled = true; State(name).time = 0f; return true; }
        public bool Play(string name, PlayMode mode) { return Play(name); }
        public bool Play(PlayMode mode) { return Play(); }
        public void CrossFade(string name) { Play(name); }
        public void CrossFade(string name, float fadeLength) { Play(name); }
        public void CrossFade(string name, float fadeLength, PlayMode mode) { Play(name); }
        public AnimationState PlayQueued(string name) { Play(name); return State(name); }
        public AnimationState PlayQueued(string name, QueueMode queue) { Play(name); return State(name); }
        public AnimationState PlayQueued(string name, QueueMode queue, PlayMode mode) { Play(name); return State(name); }
        public AnimationState CrossFadeQueued(string name) { Play(name); return State(name); }
        public AnimationState CrossFadeQueued(string name, float fadeLength) { Play(name); return State(name); }
        public AnimationState CrossFadeQueued(string name, float fadeLength, QueueMode queue) { Play(name); return State(name); }
        public AnimationState CrossFadeQueued(string name, float fadeLength, QueueMode queue, PlayMode mode) { Play(name); return State(name); }
        public void Blend(string name) { }
        public void Blend(string name, float targetWeight) { }
        public void Blend(string name, float targetWeight, float fadeLength) { }
        public void Stop() { playing = null; }
        public void Stop(string name) { if (playing == name) playing = null; }
        public void Rewind() { foreach (var s in states.Values) s.time = 0f; }
        public void Rewind(string name) { State(name).time = 0f; }
        public void Sample() { }
    }

    public struct AnimatorStateInfo
    {
        internal int hash, tag;
        internal float time, len;
        public int nameHash { get { return hash; } }
        public int fullPathHash { get { return hash; } }
        public int shortNameHash { get { return hash; } }
        public int tagHash { get { return tag; } }
        public float normalizedTime { get { return time; } }
        public float length { get { return len; } }
        public bool loop { get { return false; } }
        public bool IsName(string name) { return Animator.StringToHash(name) == hash; }
        public bool IsTag(string t) { return Animator.StringToHash(t) == tag; }
    }

    public struct AnimatorTransitionInfo
    {
        internal int hash;
        public int nameHash { get { return hash; } }
        public int userNameHash { get { return hash; } }
        public float normalizedTime { get { return 0f; } }
        public bool IsName(string name) { return false; }
        public bool IsUserName(string name) { return false; }
    }

    public struct MatchTargetWeightMask
    {
        public Vector3 positionXYZWeight; public float rotationWeight;
        public MatchTargetWeightMask(Vector3 positionXYZWeight, float rotationWeight) { this.positionXYZWeight = positionXYZWeight; this.rotationWeight = rotationWeight; }
    }

    public class RuntimeAnimatorController : Object { }
    public class Avatar : Object { public bool isHuman { get { return true; } } public bool isValid { get { return true; } } }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        readonly Dictionary<int, AnimatorStateInfo> layerStates = new Dictionary<int, AnimatorStateInfo>();
        readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        readonly Dictionary<HumanBodyBones, Transform> bones = new Dictionary<HumanBodyBones, Transform>();

        public RuntimeAnimatorController runtimeAnimatorController;
        public Avatar avatar;
        public bool applyRootMotion;
        public float speed = 1f;
        public AnimatorCullingMode cullingMode;
        public bool isHuman { get { return true; } }
        public bool isMatchingTarget { get; private set; }
        public bool hasRootMotion { get { return applyRootMotion; } }
        public int layerCount { get { return Math.Max(1, layerWeights.Count); } }
        public Vector3 rootPosition { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rootRotation { get { return transform.rotation; } set { transform.rotation = value; } }
        public Vector3 deltaPosition { get { return Vector3.zero; } }
        public Quaternion deltaRotation { get { return Quaternion.identity; } }
        public Vector3 bodyPosition { get { return transform.position; } set { } }
        public Quaternion bodyRotation { get { return transform.rotation; } set { } }
        public float humanScale { get { return 1f; } }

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

        T Get<T>(int id, T def) { object v; return parameters.TryGetValue(id, out v) && v is T ? (T)v : def; }
        public void SetBool(string name, bool v) { parameters[StringToHash(name)] = v; }
        public void SetBool(int id, bool v) { parameters[id] = v; }
        public bool GetBool(string name) { return Get(StringToHash(name), false); }
        public bool GetBool(int id) { return Get(id, false); }
        public void SetFloat(string name, float v) { parameters[StringToHash(name)] = v; }
        public void SetFloat(int id, float v) { parameters[id] = v; }
        public void SetFloat(string name, float v, float dampTime, float deltaTime) { SetFloat(name, v); }
        public void SetFloat(int id, float v, float dampTime, float deltaTime) { SetFloat(id, v); }
        public float GetFloat(string name) { return Get(StringToHash(name), 0f); }
        public float GetFloat(int id) { return Get(id, 0f); }
        public void SetInteger(string name, int v) { parameters[StringToHash(name)] = v; }
        public void SetInteger(int id, int v) { parameters[id] = v; }
        public int GetInteger(string name) { return Get(StringToHash(name), 0); }
        public int GetInteger(int id) { return Get(id, 0); }
        public void SetTrigger(string name) { parameters[StringToHash(name)] = true; }
        public void SetTrigger(int id) { parameters[id] = true; }
        public void ResetTrigger(string name) { parameters.Remove(StringToHash(name)); }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) { AnimatorStateInfo s; layerStates.TryGetValue(layer, out s); return s; }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layer) { return GetCurrentAnimatorStateInfo(layer); }
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layer) { return new AnimatorTransitionInfo(); }
        public bool IsInTransition(int layer) { return false; }
        public float GetLayerWeight(int layer) { float w; return layerWeights.TryGetValue(layer, out w) ? w : (layer == 0 ? 1f : 0f); }
        public void SetLayerWeight(int layer, float w) { layerWeights[layer] = w; }
        public string GetLayerName(int layer) { return "Layer " + layer; }

        public void Play(string stateName) { Play(StringToHash(stateName), -1, 0f); }
        public void Play(string stateName, int layer) { Play(StringToHash(stateName), layer, 0f); }
        public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int hash) { Play(hash, -1, 0f); }
        public void Play(int hash, int layer) { Play(hash, layer, 0f); }
        public void Play(int hash, int layer, float normalizedTime) { layerStates[Math.Max(0, layer)] = new AnimatorStateInfo { hash = hash, time = float.IsInfinity(normalizedTime) ? 0f : normalizedTime, len = 1f }; }
        public void CrossFade(string stateName, float duration) { Play(stateName); }
        public void CrossFade(string stateName, float duration, int layer) { Play(stateName, layer); }
        public void CrossFade(string stateName, float duration, int layer, float normalizedTime) { Play(stateName, layer, normalizedTime); }
        public void CrossFade(int hash, float duration, int layer, float normalizedTime) { Play(hash, layer, normalizedTime); }

        public void MatchTarget(Vector3 position, Quaternion rotation, AvatarTarget target, MatchTargetWeightMask mask, float start) { isMatchingTarget = true; }
        public void MatchTarget(Vector3 position, Quaternion rotation, AvatarTarget target, MatchTargetWeightMask mask, float start, float end) { isMatchingTarget = true; }
        public void InterruptMatchTarget() { isMatchingTarget = false; }
        public void InterruptMatchTarget(bool completeMatch) { isMatchingTarget = false; }

        public Transform GetBoneTransform(HumanBodyBones bone) { Transform t; return bones.TryGetValue(bone, out t) ? t : transform; }
        public void SetIKPosition(AvatarIKGoal goal, Vector3 p) { }
        public Vector3 GetIKPosition(AvatarIKGoal goal) { return transform.position; }
        public Quaternion GetIKRotation(AvatarIKGoal goal) { return transform.rotation; }
        public void SetIKPositionWeight(AvatarIKGoal goal, float w) { }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion r) { }
        public void SetIKRotationWeight(AvatarIKGoal goal, float w) { }
        public void SetLookAtPosition(Vector3 p) { }
        public void SetLookAtWeight(float w) { }
        public void SetLookAtWeight(float w, float body, float head, float eyes, float clamp) { }
        public void Update(float deltaTime) { }
        public void Rebind() { }
    }

    // --- particles: they keep their settings, nothing is emitted on screen ---

    public class ParticleSystem : Component
    {
        bool playing;
        public float startLifetime = 5f, startSpeed = 5f, startSize = 1f, startDelay, duration = 5f, playbackSpeed = 1f, emissionRate = 10f, gravityModifier, startRotation;
        public Color startColor = Color.white;
        public bool loop = true, playOnAwake = true, enableEmission = true;
        public int maxParticles = 1000;
        public float time;
        public int particleCount { get { return 0; } }
        public bool isPlaying { get { return playing; } }
        public bool isStopped { get { return !playing; } }
        public bool isPaused { get { return false; } }
        public bool IsAlive() { return playing; }
        public bool IsAlive(bool withChildren) { return playing; }
        public void Play() { playing = true; }
        public void Play(bool withChildren) { Play(); if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>()) p.playing = true; }
        public void Stop() { playing = false; }
        public void Stop(bool withChildren) { Stop(); if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>()) p.playing = false; }
        public void Pause() { }
        public void Pause(bool withChildren) { }
        public void Clear() { }
        public void Clear(bool withChildren) { }
        public void Emit(int count) { }
        public void Simulate(float t) { }
        public void Simulate(float t, bool withChildren) { }
    }

    public class ParticleEmitter : Component
    {
        public bool emit = true, enabled = true, useWorldSpace, rndRotation;
        public float minSize = 0.1f, maxSize = 0.1f, minEnergy = 3f, maxEnergy = 3f, minEmission = 50f, maxEmission = 50f, angularVelocity, rndAngularVelocity;
        public Vector3 worldVelocity, localVelocity, rndVelocity;
        public int particleCount { get { return 0; } }
        public void Emit() { }
        public void Emit(int count) { }
        public void ClearParticles() { }
    }
    public class ParticleAnimator : Component { public bool autodestruct, doesAnimateColor; public Color[] colorAnimation = new Color[0]; }
    public class ParticleRenderer : Renderer { }
}
