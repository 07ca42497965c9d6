/*
 * Works by scanning AnimationStates and comparing each state's layer, calling StopState only on
 * states that IsStatePlaying reports as playing. An unknown state name makes
 * StopOtherStatesOfSameLayer return without stopping anything.
 */
using UnityEngine;
using RAIN.Animation;
using RAIN.Serialization;
using RAIN.Core;
using RAIN.Motion;

namespace RAIN.Animation
{
    /// <summary>
    /// BasicAnimator that can stop the states of a layer, stop the other states
    /// sharing a state's layer and clear the holding animations.
    /// </summary>
    [RAINSerializableClass]
    public class CharacterAnimator : BasicAnimator, ICharacterAnimator
    {
        /// <summary>
        /// The layer index that ClearHoldingAnimations stops everything on.
        /// </summary>
        private const int HOLD_LAYER = 2;

        public void StopStatesOfLayer(int layer)
        {
            foreach (var state in AnimationStates)
                if (state.layer == layer && IsStatePlaying(state.stateName))
                    StopState(state.stateName);
        }

        public void StopOtherStatesOfSameLayer(string stateName)
        {
            var state = GetAnimationState(stateName);
            if (state == null)
                return;

            var layer = GetAnimationState(stateName).layer;
            foreach (var otherState in AnimationStates)
            {
                // The named state itself is skipped, so if Walk and Run share a layer, stopping
                // the others for Walk stops a playing Run and leaves Walk untouched.
                if (otherState.stateName == stateName)
                    continue;
                
                if (otherState.layer != layer)
                    continue;
                
                if (!IsStatePlaying(otherState.stateName))
                    continue;
                
                StopState(otherState.stateName);
            }
        }

        public void ClearHoldingAnimations()
        {
            StopStatesOfLayer(HOLD_LAYER);
        }

        public bool HasState(string stateName)
        {
            return GetAnimationState(stateName) != null;
        }
    }

}
