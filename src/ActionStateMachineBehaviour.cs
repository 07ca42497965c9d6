/*
 * Reports the end of an action to the character's AnimationController from Animator state
 * callbacks. Entering the AfterAction state signals that the action is finishing, and leaving the
 * Action state signals its exit. Callbacks from an animator whose object has no
 * AnimationController do nothing.
 */
using UnityEngine;
 
/// <summary>
/// One instance is shared by every animator using this controller, so the controller is looked up
/// on each call rather than stored.
/// </summary>
[SharedBetweenAnimators]
public class ActionStateMachineBehaviour : StateMachineBehaviour {
    public bool FixedDuration = true;
    public float TransitionDuration = 0.2f;
 
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        AnimationController ac = animator.GetComponent<AnimationController>();
        if (!ac)
            return;
 
        if (stateInfo.IsName("AfterAction"))
        {
            ac.OnActionStateFinishing();
        }
        else if (stateInfo.IsName("Action")) 
        {	// OnEnter is called after the transition has finished, so we can't use it for blending
            // the animations in.
        }
        else if (stateInfo.IsName("Pose")) 
        {
        }
    }
 
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        AnimationController ac = animator.GetComponent<AnimationController>();
        if (!ac)
            return;
 
        if (stateInfo.IsName("AfterAction"))
        {
        }
        else if (stateInfo.IsName("Action"))
        {
            ac.OnActionStateExit();
        } else if (stateInfo.IsName("Pose")) {
        }
    }
}
