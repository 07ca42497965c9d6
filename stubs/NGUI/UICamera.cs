// Stand-in for NGUI's UICamera (the event source of a UI: the current touch, thresholds, and event delivery by message name).
using System.Reflection;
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

    // Delivers an event the way a message is sent: to each component on the object with a method of that name.
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go == null) return;
        foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
        {
            if (mb == null) continue;
            MethodInfo m = FindHandler(mb.GetType(), funcName, obj);
            if (m == null) continue;
            m.Invoke(mb, m.GetParameters().Length == 0 ? null : new object[] { obj });
        }
    }

    static MethodInfo FindHandler(System.Type t, string name, object obj)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            MethodInfo none = null;
            foreach (MethodInfo m in t.GetMethods(flags))
            {
                if (m.Name != name) continue;
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 1 && (obj == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(obj))) return m;
                if (ps.Length == 0) none = m;
            }
            if (none != null) return none;
        }
        return null;
    }

    protected virtual void OnEnable() { if (!list.Contains(this)) list.Add(this); }

    protected virtual void OnDisable() { list.Remove(this); }
}
