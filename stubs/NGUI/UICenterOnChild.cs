// Stand-in for NGUI's UICenterOnChild (when enabled, springs the scroll view so the child nearest its centre sits in the middle).
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
    public float springStrength = 8f;
    public SpringPanel.OnFinished onFinished;

    /// <summary>
    /// This stub recentres only when enabled, while NGUI's UICenterOnChild also recentres each time
    /// a drag of the scroll view ends.
    /// </summary>
    protected virtual void OnEnable() { Recenter(); }

    void Recenter()
    {
        UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
        UIPanel p = sv != null ? sv.panel : null;
        if (p == null) return;
        Vector3[] corners = p.worldCorners;
        Vector3 centre = (corners[0] + corners[2]) * 0.5f;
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
        if (best == null) return;

        Transform pt = p.cachedTransform;
        Vector3 offset = pt.InverseTransformPoint(best.position) - pt.InverseTransformPoint(centre);
        if (!sv.canMoveHorizontally) offset.x = 0f;
        if (!sv.canMoveVertically) offset.y = 0f;
        offset.z = 0f;
        SpringPanel.Begin(p.cachedGameObject, pt.localPosition - offset, springStrength).onFinished = onFinished;
    }
}
