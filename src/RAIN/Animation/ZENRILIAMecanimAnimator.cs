using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RAIN.Animation;
using RAIN.Motion;
using RAIN.Serialization;
using RAIN.Core;

namespace RAIN.Animation
{

    /// <summary>
    /// Animator that plays actions through the body's AnimationController, loading
    /// the Mecanim animations from the resources.
    /// </summary>
    [RAINSerializableClass]
    public class ZENRILIAMecanimAnimator : RAINAnimator, ICharacterAnimator
    {
        /// <summary>
        /// Every override below uses this without a null check, so the body must carry an
        /// AnimationController.
        /// </summary>
        private AnimationController _animationController;

        /// <summary>
        /// Initializes the Animator.  This should be called once when the AI object is created,
        /// and will perform the first setup necessary for the animator to run for the AI.
        /// </summary>
        public override void BodyInit()
        {
            base.BodyInit();

            if (AI.Body)
                _animationController = AI.Body.GetComponent<AnimationController>();

        }


        /// <summary>
        /// Get a copy of the current list of state names.
        /// </summary>
        public override List<string> GetStates()
        {
            // No state names are exposed through this animator.
            return new List<string>();
        }

        /// <summary>
        /// Returns whether or not the specified animation is currently playing.
        /// </summary>
        public override bool IsStatePlaying(string animationName)
        {
            // The name is ignored. This reports whether any action is running.
            return _animationController.IsDoingAction;
        }

        /// <summary>
        /// Starts the specified animation.
        /// </summary>
        public override bool StartState(string animationName)
        {
            // Body and head load the same resource, "Animations/Mecanim/" plus the state name.
            _animationController.ActionBodyAnimation = new AnimationSettings
                {
                    LoadFrom = AnimationSettingsLoadFrom.Resources,
                    Path = "Animations/Mecanim/" + animationName
                };
            _animationController.ActionHeadAnimation = new AnimationSettings
            {
                LoadFrom = AnimationSettingsLoadFrom.Resources,
                Path = "Animations/Mecanim/" + animationName
            };
            // DoAction runs only after both settings are assigned.
            _animationController.DoAction();
            return true;
        }

        /// <summary>
        /// Stops the specified animation.
        /// </summary>
        public override bool StopState(string animationName)
        {
            // Stops whatever action is running, whatever name is passed.
            _animationController.StopAction();
            return true;
        }

        /// <summary>
        /// This handles what actually occurs with the Animation Layer during a frame.
        /// </summary>
        public override void UpdateAnimation()
        {
            // We don't need to drive the animation here because we are using Mecanim instead of Unity's legacy animation system.
        }

        /// <summary>
        /// This handles what actually occurs with the IK Layer during a frame.
        /// </summary>
        public override void UpdateIK(int aLayerIndex)
        {
            // IK is not driven here.
        }

        public void ClearHoldingAnimations()
        {
            _animationController.StopHold();
        }

    }
}
