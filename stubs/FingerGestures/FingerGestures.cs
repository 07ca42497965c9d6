// Stand-in for FingerGestures' FingerGestures, GestureRecognizer (LongPressRecognizer, HoldPressRecognizer), ScreenRaycaster and GestureForwardEvents: gestures raised by a host call (tap, drag, long press, hold press).
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The touch hub. Touches come from the host calls below (stand-in API), which build the gesture
/// and deliver it the way the recognizers do: OnGestureEvent, then the message (OnFingerTap,
/// OnFingerDrag, ...) to the recognizers' objects (those holding a recognizer or the
/// ScreenRaycaster) and to the selected object.
/// </summary>
public class FingerGestures : MonoBehaviour
{
    public delegate bool GlobalTouchFilterDelegate(int fingerIndex, Vector2 position);

    public class Finger
    {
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
        var finger = new Finger { Position = from };
        var phases = new[] { ContinuousGesturePhase.Started, ContinuousGesturePhase.Updated, ContinuousGesturePhase.Ended };
        foreach (var phase in phases)
        {
            Vector2 at = phase == ContinuousGesturePhase.Started ? from : to;
            finger.Position = at;
            var g = new DragGesture
            {
                Phase = phase,
                DeltaMove = phase == ContinuousGesturePhase.Updated ? to - from : Vector2.zero,
            };
            g.Fingers.Add(finger);
            Deliver(g, "OnFingerDrag", phase == ContinuousGesturePhase.Ended ? GestureRecognitionState.Ended : GestureRecognitionState.InProgress, selection, at, 0f);
        }
        return true;
    }

    static bool Raise(Gesture g, string message, GestureRecognitionState state, GameObject selection, Vector2 position, float elapsed)
    {
        if (GlobalTouchFilter != null && !GlobalTouchFilter(0, position)) return false;
        g.Fingers.Add(new Finger { Position = position });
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
        foreach (MonoBehaviour r in Object.FindObjectsOfType<MonoBehaviour>())
            if ((r is GestureRecognizer || r is ScreenRaycaster) && !receivers.Contains(r.gameObject)) receivers.Add(r.gameObject);
        if (selection != null && !receivers.Contains(selection)) receivers.Add(selection);
        foreach (GameObject go in receivers)
            if (go != null && go.activeInHierarchy) go.SendMessage(message, g, SendMessageOptions.DontRequireReceiver);
    }
}

/// <summary>A recognizer of one kind of gesture; it sits on the object that hears its messages.</summary>
public abstract class GestureRecognizer : MonoBehaviour { }

/// <summary>Recognizes a press held Duration seconds.</summary>
public class LongPressRecognizer : GestureRecognizer
{
    public float Duration = 1f;
}

/// <summary>Follows a press held on past the long press, until Duration seconds.</summary>
public class HoldPressRecognizer : GestureRecognizer
{
    public float Duration = 2f;
}

/// <summary>Finds what a touch hits, for the recognizers on its object; layers to skip.</summary>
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
