// Stand-in for NGUI's UICamera (the event source of a UI: the current touch and selection, the drag and click thresholds).
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        public Vector2 pos;
        public Vector2 delta;
        public GameObject current;
        public GameObject pressed;
    }

    public static BetterList<UICamera> list = new BetterList<UICamera>();

    // The touch whose events are being delivered; set only while they are.
    public static MouseOrTouch currentTouch;
    public static int currentTouchID = -100;
    public static GameObject selectedObject;

    /// <summary>While off, the camera takes no touches (no mouse clicks).</summary>
    public bool useTouch = true;
    public bool useMouse = true;
    public float mouseDragThreshold = 4f;
    public float mouseClickThreshold = 10f;
    public float touchDragThreshold = 40f;
    public float touchClickThreshold = 40f;

    public static bool IsPressed(GameObject go)
    {
        return go != null && currentTouch != null && currentTouch.pressed == go;
    }

    // The UI camera whose culling mask holds the layer.
    public static UICamera FindCameraForLayer(int layer)
    {
        int mask = 1 << layer;
        for (int i = 0; i < list.size; i++)
        {
            UICamera cam = list[i];
            Camera c = cam != null ? cam.GetComponent<Camera>() : null;
            if (c != null && (c.cullingMask & mask) != 0) return cam;
        }
        return null;
    }

    protected virtual void OnEnable() { if (!list.Contains(this)) list.Add(this); }

    protected virtual void OnDisable() { list.Remove(this); }
}
