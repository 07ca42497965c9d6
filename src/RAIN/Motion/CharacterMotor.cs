using RAIN.Core;
using RAIN.Motion;
using RAIN.Animation;
using RAIN.Serialization;
using UnityEngine;
using System.Linq;
using Pathfinding;

namespace RAIN.Motion
{
    /// <summary>
    /// The CharacterMotor class drives the character's walk, run and idle animations
    /// from the speed it is currently moving at.
    /// </summary>
    [RAINSerializableClass]
    public class CharacterMotor : BasicMotor
    {
        /// <summary>
        /// The speed the character is currently moving at.
        /// </summary>
        [RAINNonSerializableField]
        public float CurrentSpeed;

        /// <summary>
        /// The rotation speed the character is currently moving at.
        /// </summary>
        [RAINNonSerializableField]
        public float CurrentRotationSpeed;

        /// <summary>
        /// Speed must stay at zero this long before idle is applied, so single-frame stops don't
        /// flicker between walk and idle.
        /// </summary>
        private const float IdleCooldownTime = 0.2f;
        private float IdleElapsedTime;

        private AnimationController _animationController;

        /// <summary>
        /// Initializes the Motor.  This should be called once when the AI object is created,
        /// and will perform the first setup necessary for the motor to run for the AI.
        /// </summary>
        public override void BodyInit()
        {
            base.BodyInit();

            if (AI.Body)
                _animationController = AI.Body.GetComponent<AnimationController>();
        }

        /// <summary>
        /// Applies the movement transforms that have been determined for the agent.  This is generally
        /// done in LateUpdate to ensure that Unity has completed any other processing that may be
        /// affecting the transform.
        /// </summary>
        public override void ApplyMotionTransforms()
        {
            base.ApplyMotionTransforms();
            
            // Both values are read every frame. The rotation value is only the y component of the
            // kinematic rotation.
            CurrentSpeed = AI.Kinematic.Velocity.magnitude;
            CurrentRotationSpeed = AI.Kinematic.Rotation.y;
            
            // With an AnimationController, the Mecanim "Speed" parameter drives the animation. The
            // RAIN states below are used only without one.
            if (_animationController)
            {
                if (CurrentSpeed > 0f)
                {
                    IdleElapsedTime = 0f;
                }
                else
                {
                    IdleElapsedTime += Time.deltaTime;
                    // Returning here skips SetFloat, so the last moving speed is kept for 0.2 s.
                    // After that, 0 is written every frame.
                    if (IdleElapsedTime < IdleCooldownTime)
                        return;
                }
                
                _animationController.Animator.SetFloat("Speed", CurrentSpeed);
                
                return;
            }
            
            if (CurrentSpeed > 0f)
            {
                IdleElapsedTime = 0f;
                _onMove();
            }
            else
            {
                IdleElapsedTime += Time.deltaTime;
                if (IdleElapsedTime < IdleCooldownTime)
                    return;
                
                _onStop();
            }
        }
        
        /// <summary>
        /// Only a CharacterAnimator is driven. Any other animator leaves movement unanimated.
        /// </summary>
        private void _onMove()
        {
            var animator = AI.Animator as CharacterAnimator;
            if (animator == null)
                return;
            
            string animationName;
            // Run needs a speed above 1.5 and a "Run" state. Otherwise Walk plays at any speed.
            if (CurrentSpeed > 1.5f && animator.GetAnimationState("Run") != null)
                animationName = "Run";
            else
                animationName = "Walk";
            
            // Starting only when not already playing avoids restarting the clip every frame.
            // Siblings on the layer are stopped first.
            if (!animator.IsStatePlaying(animationName))
            {
                animator.StopOtherStatesOfSameLayer(animationName);
                animator.StartState(animationName);
            }
            
            // Playback speed follows the movement speed on every frame, including the frame the
            // state started.
            animator.ScaleSpeed(animationName, CurrentSpeed);
        }
        
        private void _onStop()
        {
            var animator = AI.Animator as CharacterAnimator;
            if (animator == null)
                return;
            
            string animationName = "Idle";
            if (!animator.IsStatePlaying(animationName))
            {
                animator.StopOtherStatesOfSameLayer(animationName);
                animator.StartState(animationName);
            }
        }
    }
}
