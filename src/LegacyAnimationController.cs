/*
 * Plays the single assigned AnimationClip on the object's legacy Animation component, adding the
 * clip first if it is missing. It can also stop all animation and rewind it.
 */
using UnityEngine;

public class LegacyAnimationController : MonoBehaviour
{
    public AnimationClip AnimationClip;
    public LegacyAnimationController()
    {

    }

    [AdvancedInspector.Inspect]
    public void PlayAnimation()
    {
        Animation myAnim = GetComponent<Animation>();
        // GetClip returns null when no clip has that name, and the Object-to-bool conversion then
        // makes this check true. The clip is therefore added only once, under its own name.
        if (myAnim.GetClip(AnimationClip.name)==false)
        {
            myAnim.AddClip(AnimationClip,AnimationClip.name);
        }
        myAnim.Stop();
        myAnim.Play(AnimationClip.name);
    }

    [AdvancedInspector.Inspect]
    public void StopAllAnimation()
    {
        Animation myAnim = GetComponent<Animation>();
        myAnim.Stop();
        myAnim.Rewind();
    }
    

}
