/*
 * Base component that registers itself with the DevManager singleton while enabled and unregisters
 * when disabled; subclasses override HandleDebugGUI, which carries the callback attribute.
 */
using UnityEngine;

public class DevMonoBehaviour : MonoBehaviour
{
    [DevGUICallBack("", 0f, 0f, 0f, 0f, false)]
    public virtual void HandleDebugGUI()
    {
    }

    public virtual void OnDisable()
    {
        this.UnRegister();
    }

    public virtual void OnEnable()
    {
        this.Register();
    }

    public void Register()
    {
        // Instance is null when no DevManager is found in the scene, and then registration is
        // skipped.
        if (!object.ReferenceEquals(null, DevSingleTon<DevManager>.Instance))
        {
            DevSingleTon<DevManager>.Instance.Register(this);
        }
    }

    public void UnRegister()
    {
        if (!object.ReferenceEquals(null, DevSingleTon<DevManager>.Instance))
        {
            DevSingleTon<DevManager>.Instance.UnRegister(this);
        }
    }
}
