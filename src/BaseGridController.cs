/*
 * GridController variant that keeps a BaseGridSystem's occupancy in step with this object and
 * animates position and rotation changes over 0.25 seconds with DOTween. When a Rigidbody is
 * present the tween drives the Rigidbody; otherwise it drives the transform.
 */
using DG.Tweening;
using EvdaFen.Simulation;
using UnityEngine;

public class BaseGridController : GridController
{
    public new BaseGridSystem GridSystem
    {
        // The cast throws InvalidCastException if the base grid system is of another type.
        get { return (BaseGridSystem)base.GridSystem; }
        set { base.GridSystem = value; }
    }
    //  Core  ==================================================
    public override void Register()
    {
        // Order matters: the transform is stored, then snapped by Align, and only then is the
        // snapped area added to the grid.
        SaveLastTransform();
        Align();
        if (GridSystem != null) {
            GridSystem.AddOccupied(Position, Scale, GridLayer, OccupiedType);
        }
    }

    public override void Unregister()
    {
        // Aligns before subtracting so the area removed matches the snapped position.
        Align();
        if (GridSystem != null) {
            GridSystem.SubtractOccupied(Position, Scale, GridLayer, OccupiedType);
        }
    }

    protected override void ChangePosition(Vector3 value)
    {
        var rigidBody = GetComponent<Rigidbody>();
        // Tweening the Rigidbody moves it through physics rather than overwriting the transform
        // directly.
        if (rigidBody) {
            rigidBody.DOMove(value, 0.25f);
        } else {
            transform.DOMove(value, 0.25f);
        }
    }

    protected override void ChangeRotation(Vector3 value)
    {
        var rigidBody = GetComponent<Rigidbody>();
        if (rigidBody) {
            rigidBody.DORotate(value, 0.25f);
        } else {
            transform.DORotate(value, 0.25f);
        }
    }

    // Avoid push back each other during tweening
    public void CompleteTween()
    {
        var rigidBody = GetComponent<Rigidbody>();
        if (rigidBody) {
            // DOComplete jumps the running tweens on this target to their end values.
            rigidBody.DOComplete();
        } else {
            transform.DOComplete();
        }
    }
}
