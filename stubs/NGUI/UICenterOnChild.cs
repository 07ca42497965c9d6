// Stand-in for NGUI's UICenterOnChild (springs the scroll view so the child nearest its centre sits in the middle).
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
    public delegate void OnCenterCallback(GameObject centeredObject);

    public float springStrength = 8f;
    public SpringPanel.OnFinished onFinished;
    public OnCenterCallback onCenter;

    GameObject mCenteredObject;

    public GameObject centeredObject { get { return mCenteredObject; } }

    protected virtual void OnEnable() { Recenter(); }

    public void Recenter()
    {
        UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
        UIPanel p = sv != null ? sv.panel : null;
        if (p == null) return;
        Vector3 centre = ViewCentreWorld(p);
        Transform best = null;
        float min = float.MaxValue;
        Transform t = transform;
        for (int i = 0; i < t.childCount; i++)
        {
            Transform c = t.GetChild(i);
            if (!c.gameObject.activeInHierarchy) continue;
            float d = (c.position - centre).sqrMagnitude;
            if (d < min) { min = d; best = c; }
        }
        if (best != null) CenterOn(best);
    }

    static Vector3 ViewCentreWorld(UIPanel p)
    {
        Vector3[] c = p.worldCorners;
        return (c[0] + c[2]) * 0.5f;
    }

    public void CenterOn(Transform target)
    {
        UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
        UIPanel p = sv != null ? sv.panel : null;
        if (p == null || target == null) return;
        Transform pt = p.cachedTransform;
        Vector3 offset = pt.InverseTransformPoint(target.position) - pt.InverseTransformPoint(ViewCentreWorld(p));
        if (!sv.canMoveHorizontally) offset.x = 0f;
        if (!sv.canMoveVertically) offset.y = 0f;
        offset.z = 0f;
        mCenteredObject = target.gameObject;
        SpringPanel.Begin(p.cachedGameObject, pt.localPosition - offset, springStrength).onFinished = onFinished;
        if (onCenter != null) onCenter(mCenteredObject);
    }
}
