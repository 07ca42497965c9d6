// Stand-in for RAIN's animators (RAIN.Animation): RAINAnimator and BasicAnimator, which plays named states on the legacy Animation.
using System.Collections.Generic;
using RAIN.Core;
using UnityEngine;

namespace RAIN.Animation
{
    [System.Serializable]
    public class RAINAnimator
    {
        public AI AI { get; internal set; }
        public virtual void BodyInit() { }
        public virtual List<string> GetStates() { return new List<string>(); }
        public virtual bool IsStatePlaying(string animationName) { return false; }
        public virtual bool StartState(string animationName) { return false; }
        public virtual bool StopState(string animationName) { return false; }
        public virtual void UpdateAnimation() { }
        public virtual void UpdateIK(int aLayerIndex) { }
    }

    /// <summary>A named state of a BasicAnimator: the clip it plays and its layer.</summary>
    [System.Serializable]
    public class BasicAnimatorState
    {
        public string stateName;
        public string clipName;
        public int layer;
        public float speed = 1f;
    }

    /// <summary>
    /// Plays its states on the body's legacy Animation. It keeps which states are playing
    /// itself, so that the states answer the same without a clip.
    /// </summary>
    [System.Serializable]
    public class BasicAnimator : RAINAnimator
    {
        public UnityEngine.Animation UnityAnimation;
        public List<BasicAnimatorState> AnimationStates = new List<BasicAnimatorState>();
        readonly HashSet<string> _playing = new HashSet<string>();

        public override void BodyInit()
        {
            if (UnityAnimation == null && AI.Body != null) UnityAnimation = AI.Body.GetComponent<UnityEngine.Animation>();
        }

        public BasicAnimatorState GetAnimationState(string stateName)
        {
            return AnimationStates.Find(s => s.stateName == stateName);
        }

        public override List<string> GetStates()
        {
            return AnimationStates.ConvertAll(s => s.stateName);
        }

        public override bool IsStatePlaying(string animationName)
        {
            return _playing.Contains(animationName);
        }

        public override bool StartState(string animationName)
        {
            var state = GetAnimationState(animationName);
            if (state == null) return false;
            _playing.Add(animationName);
            if (UnityAnimation != null) UnityAnimation.Play(state.clipName ?? state.stateName);
            return true;
        }

        public override bool StopState(string animationName)
        {
            var state = GetAnimationState(animationName);
            if (state == null || !_playing.Remove(animationName)) return false;
            if (UnityAnimation != null) UnityAnimation.Stop(state.clipName ?? state.stateName);
            return true;
        }

        /// <summary>Sets the playback speed of a state.</summary>
        public void ScaleSpeed(string stateName, float speed)
        {
            var state = GetAnimationState(stateName);
            if (state != null) state.speed = speed;
        }

        public override void UpdateAnimation() { }
        public override void UpdateIK(int aLayerIndex) { }
    }
}
