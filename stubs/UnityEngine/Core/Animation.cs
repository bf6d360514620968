// Stands in for Unity's Animator and legacy Animation: parameters and the played state kept, nothing animated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime, Fixed = 1 }
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
    public enum AnimationCullingType { AlwaysAnimate, BasedOnRenderers }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum QueueMode { CompleteOthers, PlayNow = 2 }
    public enum AnimationBlendMode { Blend, Additive }

    public struct AnimatorStateInfo
    {
        internal int m_Name, m_FullPath;
        internal float m_NormalizedTime, m_Length, m_Speed;
        internal bool m_Loop;
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == m_Name || h == m_FullPath; }
        public int fullPathHash => m_FullPath;
        public int shortNameHash => m_Name;
        public int nameHash => m_FullPath;
        public float normalizedTime => m_NormalizedTime;
        public float length => m_Length;
        public float speed => m_Speed;
        public float speedMultiplier => 1f;
        public int tagHash => 0;
        public bool loop => m_Loop;
        public bool IsTag(string tag) => false;
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; } = "";
        public int nameHash => Animator.StringToHash(name);
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        readonly HashSet<int> m_Triggers = new HashSet<int>();
        readonly Dictionary<int, (int name, double start)> m_States = new Dictionary<int, (int, double)>();
        readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public bool keepAnimatorStateOnDisable { get; set; }
        public bool writeDefaultValuesOnDisable { get; set; }
        public bool fireEvents { get; set; } = true;
        public bool logWarnings { get; set; } = true;
        public bool stabilizeFeet { get; set; }
        public bool isInitialized => gameObject != null && gameObject.activeInHierarchy;
        public bool hasBoundPlayables => runtimeAnimatorController != null;
        public bool isHuman => false;
        public bool hasRootMotion => false;
        public bool isOptimizable => true;
        public int layerCount => Math.Max(1, m_LayerWeights.Count);
        public int parameterCount => m_Floats.Count + m_Ints.Count + m_Bools.Count + m_Triggers.Count;
        public AnimatorControllerParameter[] parameters => Array.Empty<AnimatorControllerParameter>();
        public Vector3 deltaPosition => Vector3.zero;
        public Quaternion deltaRotation => Quaternion.identity;
        public Vector3 velocity => Vector3.zero;
        public Vector3 rootPosition { get => transform.position; set => transform.position = value; }
        public Quaternion rootRotation { get => transform.rotation; set => transform.rotation = value; }
        public float playbackTime { get; set; }

        public static int StringToHash(string name)
        {
            // a stable 32-bit hash of the name (FNV-1a)
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name ?? "") { h ^= c; h *= 16777619; }
                return (int)h;
            }
        }

        /// <summary>
        /// The damped overloads ignore dampTime and deltaTime and store the target value at once,
        /// unlike Unity, which moves the value toward the target over the damp time.
        /// </summary>
        public void SetFloat(string name, float value) => m_Floats[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => m_Floats[id] = value;
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
        public void SetFloat(int id, float value, float dampTime, float deltaTime) => SetFloat(id, value);
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => m_Floats.TryGetValue(id, out var v) ? v : 0f;
        public void SetInteger(string name, int value) => m_Ints[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => m_Ints[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => m_Ints.TryGetValue(id, out var v) ? v : 0;
        public void SetBool(string name, bool value) => m_Bools[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => m_Bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => m_Bools.TryGetValue(id, out var v) && v;
        /// <summary>
        /// In this stub a set trigger stays set until ResetTrigger or Rebind, unlike Unity, where a
        /// transition that uses the trigger clears it.
        /// </summary>
        public void SetTrigger(string name) => m_Triggers.Add(StringToHash(name));
        public void SetTrigger(int id) => m_Triggers.Add(id);
        public void ResetTrigger(string name) => m_Triggers.Remove(StringToHash(name));
        public void ResetTrigger(int id) => m_Triggers.Remove(id);
        public bool IsParameterControlledByCurve(string name) => false;

        public void Play(string stateName) => Play(StringToHash(stateName), -1, 0f);
        public void Play(string stateName, int layer) => Play(StringToHash(stateName), layer, 0f);
        public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash) => Play(stateNameHash, -1, 0f);
        public void Play(int stateNameHash, int layer) => Play(stateNameHash, layer, 0f);
        /// <summary>
        /// The normalized time is subtracted from Time.s_Time as seconds, with the clip length
        /// taken as 1; for example, a call with 0.5 at time 10 stores start 9.5, so
        /// GetCurrentAnimatorStateInfo at time 10 reports 0.5. Negative infinity restarts the state
        /// from 0, unlike Unity, which keeps the current time of a state that is already playing.
        /// Layer -1 is stored as layer 0.
        /// </summary>
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            int l = layer < 0 ? 0 : layer;
            m_States[l] = (stateNameHash, Time.s_Time - (float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime));
        }
        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = 0f) => Play(stateName, layer, fixedTime);
        /// <summary>
        /// Every CrossFade overload switches state at once without blending, and IsInTransition
        /// always returns false.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration) => Play(stateName);
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) => Play(stateName, layer);
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) => Play(stateName, layer, normalizedTimeOffset);
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = 0f) => Play(stateHashName, layer, normalizedTimeOffset);
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration) => Play(stateName);
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer) => Play(stateName, layer);
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer, float fixedTimeOffset) => Play(stateName, layer, fixedTimeOffset);
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) => Play(stateHashName, layer, fixedTimeOffset);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            // normalizedTime keeps growing past 1 and never wraps. A layer that has never been
            // played reports name hash 0 and time 0.
            var info = new AnimatorStateInfo { m_Length = 1f, m_Speed = speed };
            if (m_States.TryGetValue(layerIndex, out var s))
            {
                info.m_Name = s.name; info.m_FullPath = s.name;
                info.m_NormalizedTime = (float)((Time.s_Time - s.start) * speed);
            }
            return info;
        }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo();
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) => Array.Empty<AnimatorClipInfo>();
        public int GetCurrentAnimatorClipInfoCount(int layerIndex) => 0;
        public bool IsInTransition(int layerIndex) => false;
        /// <summary>
        /// Every state is reported as present, unlike Unity, which checks the controller.
        /// </summary>
        public bool HasState(int layerIndex, int stateID) => true;
        public float GetLayerWeight(int layerIndex) => m_LayerWeights.TryGetValue(layerIndex, out var w) ? w : (layerIndex == 0 ? 1f : 0f);
        public void SetLayerWeight(int layerIndex, float weight) => m_LayerWeights[layerIndex] = weight;
        /// <summary>
        /// Every layer name gives index 0, unlike Unity, which returns -1 for an unknown layer.
        /// </summary>
        public int GetLayerIndex(string layerName) => 0;
        public string GetLayerName(int layerIndex) => "Base Layer";
        public void Rebind() { m_States.Clear(); m_Triggers.Clear(); }
        public void Update(float deltaTime) { }
        public void StopPlayback() { }
        public void StartPlayback() { }
        public void WriteDefaultValues() { }
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => null;
        public void SetLookAtPosition(Vector3 lookAtPosition) { }
        public void SetLookAtWeight(float weight) { }
    }

    public enum HumanBodyBones { Hips = 0, Head = 10, LeftHand = 17, RightHand = 18, LastBone = 55 }

    public sealed class AnimationState
    {
        public string name { get; set; } = "";
        public AnimationClip clip { get; internal set; }
        public bool enabled { get; set; }
        public float weight { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public float time { get; set; }
        public float normalizedTime { get => length > 0 ? time / length : 0f; set => time = value * length; }
        public float speed { get; set; } = 1f;
        public float normalizedSpeed { get => length > 0 ? speed / length : 0f; set => speed = value * length; }
        public float length => clip != null ? clip.length : 1f;
        public int layer { get; set; }
        public AnimationBlendMode blendMode { get; set; }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();
        string m_Playing;
        double m_Start;

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public bool animatePhysics { get; set; }
        public AnimationCullingType cullingType { get; set; }
        public Bounds localBounds { get; set; }

        AnimationState StateFor(string name)
        {
            if (!m_States.TryGetValue(name, out var s))
                m_States[name] = s = new AnimationState { name = name, clip = clip != null && clip.name == name ? clip : null };
            return s;
        }
        public AnimationState this[string name] => m_States.TryGetValue(name ?? "", out var s) ? s : null;
        public int GetClipCount() => m_States.Count;
        public AnimationClip GetClip(string name) => this[name]?.clip;
        public void AddClip(AnimationClip clip, string newName) { var s = StateFor(newName); s.clip = clip; }
        public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame) => AddClip(clip, newName);
        public void RemoveClip(string clipName) => m_States.Remove(clipName);
        public void RemoveClip(AnimationClip clip) { foreach (var k in m_States.Where(kv => kv.Value.clip == clip).Select(kv => kv.Key).ToList()) m_States.Remove(k); }

        bool Running(string name)
        {
            if (name == null || m_Playing != name) return false;
            var s = this[name];
            var wm = s != null && s.wrapMode != WrapMode.Default ? s.wrapMode : wrapMode;
            // Loop, PingPong and ClampForever count as playing until Stop. Any other mode ends
            // once elapsed time times speed reaches the length. For example, with no clip the
            // length is 1, so a play started at 10 reads true at 10.5 and false at 11.
            if (wm == WrapMode.Loop || wm == WrapMode.PingPong || wm == WrapMode.ClampForever) return true;
            float len = s?.length ?? 1f;
            return (Time.s_Time - m_Start) * (s?.speed ?? 1f) < len;
        }
        public bool isPlaying => Running(m_Playing);
        public bool IsPlaying(string name) => Running(name);

        public bool Play() => Play(clip != null ? clip.name : m_States.Keys.FirstOrDefault(), PlayMode.StopSameLayer);
        public bool Play(PlayMode mode) => Play();
        public bool Play(string animation) => Play(animation, PlayMode.StopSameLayer);
        public bool Play(string animation, PlayMode mode)
        {
            // An unknown name gets a clip-less state and true is returned, unlike Unity, which
            // returns false when there is no clip. The PlayMode argument is ignored.
            if (string.IsNullOrEmpty(animation)) return false;
            var s = StateFor(animation);
            // time is set to 0 here and never advanced. Running state is measured from m_Start
            // instead.
            s.enabled = true; s.time = 0f;
            m_Playing = animation;
            m_Start = Time.s_Time;
            return true;
        }
        public void CrossFade(string animation) => Play(animation);
        public void CrossFade(string animation, float fadeLength) => Play(animation);
        public void CrossFade(string animation, float fadeLength, PlayMode mode) => Play(animation);
        /// <summary>
        /// The queued animation plays at once instead of after the current one.
        /// </summary>
        public AnimationState PlayQueued(string animation) { Play(animation); return this[animation]; }
        public AnimationState PlayQueued(string animation, QueueMode queue) => PlayQueued(animation);
        public AnimationState CrossFadeQueued(string animation) => PlayQueued(animation);
        public AnimationState CrossFadeQueued(string animation, float fadeLength) => PlayQueued(animation);
        public void Blend(string animation) { }
        public void Blend(string animation, float targetWeight) { }
        public void Blend(string animation, float targetWeight, float fadeLength) { }
        public void Stop() { m_Playing = null; foreach (var s in m_States.Values) s.enabled = false; }
        public void Stop(string name) { if (m_Playing == name) m_Playing = null; var s = this[name]; if (s != null) s.enabled = false; }
        public void Rewind() { m_Start = Time.s_Time; }
        public void Rewind(string name) { if (m_Playing == name) m_Start = Time.s_Time; }
        public void Sample() { }
        public void SyncLayer(int layer) { }
        public IEnumerator GetEnumerator() => m_States.Values.ToList().GetEnumerator();
    }
}
