// Stand-in for NGUI's SpringPanel (eases a scroll view's panel toward a target position over frames).
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
    public delegate void OnFinished();

    public Vector3 target = Vector3.zero;
    public float strength = 10f;
    public OnFinished onFinished;

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = go.GetComponent<SpringPanel>();
        if (sp == null) sp = go.AddComponent<SpringPanel>();
        sp.target = pos;
        sp.strength = strength;
        sp.onFinished = null;
        sp.enabled = true;
        return sp;
    }

    protected virtual void Update()
    {
        Transform t = transform;
        Vector3 before = t.localPosition;
        // This stub uses scaled Time.deltaTime, while NGUI's SpringPanel uses RealTime.deltaTime
        // and so still moves when the time scale is zero.
        float k = 1f - Mathf.Exp(-strength * Time.deltaTime);
        Vector3 after = Vector3.Lerp(before, target, k);
        bool done = (after - target).sqrMagnitude < 0.01f;
        if (done) after = target;
        Vector3 moved = after - before;
        t.localPosition = after;

        UIPanel p = GetComponent<UIPanel>();
        if (p != null) p.clipOffset = p.clipOffset - new Vector2(moved.x, moved.y);

        if (done)
        {
            enabled = false;
            if (onFinished != null) onFinished();
        }
    }
}
