// Host-side entry of the NGUI stand-in (no NGUI counterpart): raises what a touch or the keyboard would.
using UnityEngine;

public static class NGUIHost
{
    // A tap on the object: select, press, release, click, as the touch events arrive on a device.
    // A touch does not reach an inactive object or one whose collider is switched off, nor any
    // object while a UI camera takes no touches.
    public static bool Click(GameObject go)
    {
        if (!Reachable(go)) return false;
        UICamera.MouseOrTouch touch = new UICamera.MouseOrTouch();
        touch.current = go;
        touch.pressed = go;
        UICamera.currentTouch = touch;
        UICamera.currentTouchID = -1;
        try
        {
            Select(go);
            Notify(go, "OnPress", true);
            Notify(go, "OnPress", false);
            touch.pressed = null;
            Notify(go, "OnClick", null);
        }
        finally
        {
            UICamera.currentTouch = null;
            UICamera.currentTouchID = -100;
        }
        return true;
    }

    // Typing into the input on the object (or below it): its text is replaced, then submitted as by the return key.
    public static bool Type(GameObject go, string text)
    {
        if (!Reachable(go)) return false;
        UIInput input = go.GetComponent<UIInput>();
        if (input == null) input = go.GetComponentInChildren<UIInput>();
        if (input == null) return false;
        Select(input.gameObject);
        input.Type(text);
        input.Submit();
        Notify(input.gameObject, "OnSubmit", null);
        Select(null);
        return true;
    }

    // An event reaches the object as a message: each of its components with a method of that name gets it.
    static void Notify(GameObject go, string funcName, object obj)
    {
        go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }

    static bool Reachable(GameObject go)
    {
        if (go == null || !go.activeInHierarchy) return false;
        foreach (UICamera camera in Object.FindObjectsOfType<UICamera>())
            if (camera.isActiveAndEnabled && !camera.useTouch) return false;
        Collider col = go.GetComponent<Collider>();
        return col == null || col.enabled;
    }

    static void Select(GameObject go)
    {
        if (UICamera.selectedObject == go) return;
        GameObject old = UICamera.selectedObject;
        UICamera.selectedObject = go;
        if (old != null) Notify(old, "OnSelect", false);
        if (go != null) Notify(go, "OnSelect", true);
    }
}
