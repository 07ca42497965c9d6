/*
 * Copies a target's world position and rotation onto this object, with RotationOffset applied as
 * Euler angles after the target's rotation.
 */
using UnityEngine;
public class LocationFollow : MonoBehaviour
{
    public Transform Target;

    public Vector3 RotationOffset;

    void Awake()
    {
    }

    void Update()
    {
        // Reapplies only when Target.hasChanged is set, and this script never clears that flag.
        if (Target && Target.hasChanged)
        {
            Do();
        }
    }

    /// <summary>
    /// Can be called directly to snap into place; it does nothing while disabled or without a
    /// target.
    /// </summary>
    public void Do()
    {
        if (enabled && Target)
        {
            transform.position = Target.position;
            transform.rotation = Target.rotation * Quaternion.Euler(RotationOffset);
        }
    }
}
