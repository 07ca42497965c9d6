// Stand-in for FingerGestures' FingerGestures, ScreenRaycaster and GestureForwardEvents: gestures raised by a host call (tap, drag, long press, hold press).
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The touch hub. The engine's recognizers are replaced by the host calls below (stand-in API),
/// which build the gesture and deliver it the way the recognizers do: OnGestureEvent, then the
/// message (OnFingerTap, OnFingerDrag, ...) to the recognizers' objects (those holding a
/// ScreenRaycaster) and to the selected object.
/// </summary>
public class FingerGestures : MonoBehaviour
{
    public delegate bool GlobalTouchFilterDelegate(int fingerIndex, Vector2 position);

    public class Finger
    {
        public int Index;
        public Vector2 Position;
    }

    public static FingerGestures Instance;
    public static GlobalTouchFilterDelegate GlobalTouchFilter;
    public static event Gesture.EventHandler OnGestureEvent;

    void Awake()
    {
        if (Instance == null) Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    /// <summary>Stand-in API: a one-finger tap at position on selection (may be null).</summary>
    public static bool Tap(GameObject selection, Vector2 position)
    {
        return Raise(new TapGesture(), "OnFingerTap", GestureRecognitionState.Ended, selection, position, 0f);
    }

    /// <summary>Stand-in API: a press held past the long-press time.</summary>
    public static bool LongPress(GameObject selection, Vector2 position)
    {
        return Raise(new LongPressGesture(), "OnFingerLongPress", GestureRecognitionState.Ended, selection, position, 0f);
    }

    /// <summary>Stand-in API: a press held for seconds: in progress at each frame's worth, then ended.</summary>
    public static bool HoldPress(GameObject selection, Vector2 position, float seconds)
    {
        var g = new HoldPressGesture();
        if (!Raise(g, "OnFingerHoldPress", GestureRecognitionState.InProgress, selection, position, seconds / 2f)) return false;
        g = new HoldPressGesture();
        return Raise(g, "OnFingerHoldPress", GestureRecognitionState.Ended, selection, position, seconds);
    }

    /// <summary>Stand-in API: a one-finger drag from one point to another: Started, Updated, Ended.</summary>
    public static bool Drag(GameObject selection, Vector2 from, Vector2 to)
    {
        if (GlobalTouchFilter != null && !GlobalTouchFilter(0, from)) return false;
        var finger = new Finger { Index = 0, Position = from };
        var phases = new[] { ContinuousGesturePhase.Started, ContinuousGesturePhase.Updated, ContinuousGesturePhase.Ended };
        foreach (var phase in phases)
        {
            Vector2 at = phase == ContinuousGesturePhase.Started ? from : to;
            finger.Position = at;
            var g = new DragGesture
            {
                Phase = phase,
                DeltaMove = phase == ContinuousGesturePhase.Updated ? to - from : Vector2.zero,
                StartPosition = from,
            };
            g.Fingers.Add(finger);
            Deliver(g, "OnFingerDrag", phase == ContinuousGesturePhase.Ended ? GestureRecognitionState.Ended : GestureRecognitionState.InProgress, selection, at, 0f);
        }
        return true;
    }

    static bool Raise(Gesture g, string message, GestureRecognitionState state, GameObject selection, Vector2 position, float elapsed)
    {
        if (GlobalTouchFilter != null && !GlobalTouchFilter(0, position)) return false;
        g.Fingers.Add(new Finger { Index = 0, Position = position });
        g.StartPosition = position;
        Deliver(g, message, state, selection, position, elapsed);
        return true;
    }

    static void Deliver(Gesture g, string message, GestureRecognitionState state, GameObject selection, Vector2 position, float elapsed)
    {
        g.State = state;
        g.Selection = selection;
        g.Position = position;
        g.ElapsedTime = elapsed;
        if (OnGestureEvent != null) OnGestureEvent(g);
        var receivers = new List<GameObject>();
        foreach (ScreenRaycaster r in Object.FindObjectsOfType<ScreenRaycaster>())
            if (!receivers.Contains(r.gameObject)) receivers.Add(r.gameObject);
        if (selection != null && !receivers.Contains(selection)) receivers.Add(selection);
        foreach (GameObject go in receivers)
            if (go != null && go.activeInHierarchy) go.SendMessage(message, g, SendMessageOptions.DontRequireReceiver);
    }
}

/// <summary>Marks the recognizers' object, which finds what a touch hits; layers to skip.</summary>
public class ScreenRaycaster : MonoBehaviour
{
    public LayerMask IgnoreLayerMask;
}

/// <summary>On a touchable object: passes the chosen gesture messages on to target.</summary>
public class GestureForwardEvents : MonoBehaviour
{
    public GameObject target;
    public bool onFingerTap = true;
    public bool onFingerDrag = true;
    public bool onFingerLongPress = true;
    public bool onFingerHoldPress = true;

    void Forward(string message, Gesture gesture)
    {
        if (target != null && target != gameObject) target.SendMessage(message, gesture, SendMessageOptions.DontRequireReceiver);
    }

    void OnFingerTap(TapGesture gesture) { if (onFingerTap) Forward("OnFingerTap", gesture); }
    void OnFingerDrag(DragGesture gesture) { if (onFingerDrag) Forward("OnFingerDrag", gesture); }
    void OnFingerLongPress(LongPressGesture gesture) { if (onFingerLongPress) Forward("OnFingerLongPress", gesture); }
    void OnFingerHoldPress(HoldPressGesture gesture) { if (onFingerHoldPress) Forward("OnFingerHoldPress", gesture); }
}
