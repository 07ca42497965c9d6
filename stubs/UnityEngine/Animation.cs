// Stand-in for the engine's animation types (UnityEngine): Animation, Animator, clips, curves, states. They keep values and play time; nothing moves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0f; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    [Serializable]
    public class AnimationCurve
    {
        List<Keyframe> m_keys;
        public AnimationCurve() { m_keys = new List<Keyframe>(); }
        public AnimationCurve(params Keyframe[] keys) { m_keys = keys.OrderBy(k => k.time).ToList(); }
        public Keyframe[] keys { get { return m_keys.ToArray(); } set { m_keys = value.OrderBy(k => k.time).ToList(); } }
        public int length { get { return m_keys.Count; } }
        public Keyframe this[int index] { get { return m_keys[index]; } }
        public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }
        /// <summary>
        /// Unity's AddKey refuses a key whose time is already taken and returns -1. Here the
        /// duplicate is added, and IndexOf gives the first equal key after sorting.
        /// </summary>
        public int AddKey(Keyframe key) { m_keys.Add(key); m_keys = m_keys.OrderBy(k => k.time).ToList(); return m_keys.IndexOf(key); }
        // SmoothTangents: the key's in and out tangents made equal (their mean, weighted by 'weight' towards flat).
        public void SmoothTangents(int index, float weight)
        {
            Keyframe k = m_keys[index];
            k.inTangent = k.outTangent = (k.inTangent + k.outTangent) * 0.5f * (1f - weight);
            m_keys[index] = k;
        }
        // Evaluate: the curve's value at 'time', cubic Hermite between the two keys around it (held flat outside the keys).
        public float Evaluate(float time)
        {
            if (m_keys.Count == 0) return 0f;
            if (time <= m_keys[0].time) return m_keys[0].value;
            if (time >= m_keys[m_keys.Count - 1].time) return m_keys[m_keys.Count - 1].value;
            int i = 1;
            while (m_keys[i].time < time) i++;
            Keyframe a = m_keys[i - 1], b = m_keys[i];
            float dt = b.time - a.time, t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * dt * a.outTangent
                + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * dt * b.inTangent;
        }
    }

    public sealed class AnimationEvent
    {
        public string functionName { get; set; } = "";
        public float time { get; set; }
        public Object objectReferenceParameter { get; set; }
        public AnimationState animationState { get; internal set; }
    }

    public sealed class AnimationClip : Object
    {
        readonly List<AnimationEvent> m_events = new List<AnimationEvent>();
        readonly Dictionary<string, AnimationCurve> m_curves = new Dictionary<string, AnimationCurve>();
        /// <summary>
        /// Settable here; in Unity a clip's length is read-only and comes from its curves.
        /// </summary>
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
        public void AddEvent(AnimationEvent evt) { m_events.Add(evt); }
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            m_curves[relativePath + "|" + type?.Name + "|" + propertyName] = curve;
            if (curve != null && curve.length > 0) length = Mathf.Max(length, curve[curve.length - 1].time);
        }
    }

    public sealed class AnimationState : TrackedReference
    {
        internal float m_startTime;
        public AnimationClip clip { get; internal set; }
        public string name { get; set; }
        public bool enabled { get; set; }
        public float weight { get; set; }
        public WrapMode wrapMode { get; set; }
        public float speed { get; set; } = 1f;
        public int layer { get; set; }
        public float length { get { return clip != null ? clip.length : 0f; } }
        /// <summary>
        /// Time is worked out from Time.time instead of adding up frame by frame as in Unity. It
        /// reads 0 while the state is disabled, and a change of speed rescales all the elapsed
        /// time: started at 10, now 12 and speed 2 gives 4, and setting speed to 1 then gives 2.
        /// </summary>
        public float time { get { return enabled ? (Time.time - m_startTime) * speed : 0f; } set { m_startTime = Time.time - value / (speed != 0f ? speed : 1f); } }
        public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }
        internal bool Playing { get { return enabled && (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.ClampForever || time < length); } }
    }
    public class TrackedReference
    {
        public static implicit operator bool(TrackedReference exists) { return !ReferenceEquals(exists, null); }
    }

    // Animation: legacy clip player; a state plays until its clip's length has passed (or forever when it loops).
    public sealed class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> m_states = new List<AnimationState>();
        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool isPlaying { get { return enabled && m_states.Any(s => s.Playing); } }
        public AnimationState this[string name] { get { return m_states.FirstOrDefault(s => s.name == name); } }
        public IEnumerator GetEnumerator() { return m_states.ToList().GetEnumerator(); }
        public int GetClipCount() { return m_states.Count; }
        public AnimationClip GetClip(string name) { return this[name]?.clip; }
        public void AddClip(AnimationClip clip, string newName)
        {
            RemoveClip(newName);
            m_states.Add(new AnimationState { clip = clip, name = newName, wrapMode = clip != null && clip.wrapMode != WrapMode.Default ? clip.wrapMode : wrapMode, weight = 1f });
        }
        /// <summary>
        /// The frame range is ignored and the whole clip is added, where Unity makes a new clip of
        /// just those frames.
        /// </summary>
        public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame) { AddClip(clip, newName); }
        public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame, bool addLoopFrame) { AddClip(clip, newName); }
        public void RemoveClip(AnimationClip clip) { m_states.RemoveAll(s => s.clip == clip); }
        public void RemoveClip(string clipName) { m_states.RemoveAll(s => s.name == clipName); }
        public bool Play() { return clip != null ? Play(clip.name) : m_states.Count > 0 && Play(m_states[0].name); }
        /// <summary>
        /// The mode is ignored here.
        /// </summary>
        public bool Play(PlayMode mode) { return Play(); }
        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
        public bool Play(string animation, PlayMode mode)
        {
            AnimationState st = this[animation];
            if (st == null && clip != null && clip.name == animation) { AddClip(clip, animation); st = this[animation]; }
            if (st == null) { Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!"); return false; }
            foreach (AnimationState s in m_states) if (s != st && (mode == PlayMode.StopAll || s.layer == st.layer)) s.enabled = false;
            st.enabled = true; st.time = 0f;
            return true;
        }
        public void CrossFade(string animation) { Play(animation); }
        /// <summary>
        /// There is no fade: the state starts at once, where Unity blends over fadeLength.
        /// </summary>
        public void CrossFade(string animation, float fadeLength) { Play(animation); }
        public void CrossFade(string animation, float fadeLength, PlayMode mode) { Play(animation, mode); }
        public void Stop() { foreach (AnimationState s in m_states) s.enabled = false; }
        public void Stop(string name) { AnimationState s = this[name]; if (s != null) s.enabled = false; }
        public void Rewind() { foreach (AnimationState s in m_states) s.time = 0f; }
        public void Rewind(string name) { AnimationState s = this[name]; if (s != null) s.time = 0f; }
        /// <summary>
        /// Does nothing, where Unity applies the current states' values to the animated objects.
        /// </summary>
        public void Sample() { }
    }

    public class RuntimeAnimatorController : Object
    {
        /// <summary>
        /// Always empty here; Unity lists the clips the controller uses.
        /// </summary>
        public virtual AnimationClip[] animationClips { get { return new AnimationClip[0]; } }
    }
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> m_overrides = new Dictionary<string, AnimationClip>();
        public AnimatorOverrideController() { }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimationClip this[string name] { get { return m_overrides.TryGetValue(name, out AnimationClip c) ? c : null; } set { m_overrides[name] = value; } }
        public override AnimationClip[] animationClips { get { return m_overrides.Values.Where(c => c != null).ToArray(); } }
        public int overridesCount { get { return m_overrides.Count; } }
        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            overrides.Clear();
            foreach (AnimationClip clip in runtimeAnimatorController != null ? runtimeAnimatorController.animationClips : new AnimationClip[0])
                overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(clip, this[clip.name]));
        }
        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> overrides) { foreach (var kv in overrides) if (kv.Key != null) this[kv.Key.name] = kv.Value; }
    }

    public struct AnimatorStateInfo
    {
        // No state machine runs here, so no state is current and none has the name.
        public bool IsName(string name) { return false; }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    // Animator: keeps its parameters and the state last asked for; there is no state machine to run.
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> m_params = new Dictionary<string, object>();
        string m_state;
        float m_stateStart;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool isInitialized { get { return runtimeAnimatorController != null; } }
        static string Key(int id) { return "#" + id; }

        public void SetTrigger(string name) { m_params[name] = true; }
        public void ResetTrigger(string name) { m_params[name] = false; }
        public void SetBool(string name, bool value) { m_params[name] = value; }
        public void SetInteger(string name, int value) { m_params[name] = value; }
        public void SetFloat(string name, float value) { m_params[name] = value; }

        public void Play(string stateName) { Play(stateName, -1, 0f); }
        public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }
        /// <summary>
        /// The layer and normalizedTime are ignored, so the state starts from now, where Unity
        /// starts it at that normalized time on that layer.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime) { m_state = stateName; m_stateStart = Time.time; }
        public void Play(int stateNameHash) { Play(Key(stateNameHash)); }
        public void CrossFade(string stateName, float transitionDuration) { Play(stateName); }
        public void CrossFade(string stateName, float transitionDuration, int layer) { Play(stateName); }
        /// <summary>
        /// Does nothing; Unity advances the animator by deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }
    }
}
