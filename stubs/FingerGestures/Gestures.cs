// Stand-in for FingerGestures' gesture types: Gesture, TapGesture, DragGesture, LongPressGesture, HoldPressGesture, PinchGesture, TwistGesture and their states.
using System.Collections.Generic;
using UnityEngine;

public enum GestureRecognitionState { Ready, Started, InProgress, Failed, Ended }

public enum ContinuousGesturePhase { None, Started, Updated, Ended }

public abstract class Gesture
{
    public delegate void EventHandler(Gesture gesture);

    public GestureRecognitionState State;
    public GameObject Selection;
    public Vector2 Position;
    public float ElapsedTime;
    public IList<FingerGestures.Finger> Fingers = new List<FingerGestures.Finger>();
}

public abstract class ContinuousGesture : Gesture
{
    public ContinuousGesturePhase Phase;
}

public class TapGesture : Gesture { }

public class LongPressGesture : Gesture { }

public class HoldPressGesture : Gesture { }

/// <summary>
/// This stub holds only DeltaMove, while the library's DragGesture also tracks TotalMove since the
/// drag started.
/// </summary>
public class DragGesture : ContinuousGesture
{
    public Vector2 DeltaMove;
}

public class PinchGesture : ContinuousGesture
{
    public float Delta;
}

public class TwistGesture : ContinuousGesture
{
    public float DeltaRotation;
}
