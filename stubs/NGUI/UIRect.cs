// Stand-in for NGUI's UIRect (base of widgets and panels: alpha, anchors, cached transform).
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    [System.Serializable]
    public class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;

        public AnchorPoint() { }
        public AnchorPoint(float relative) { this.relative = relative; }

        public void Set(float relative, float absolute)
        {
            this.relative = relative;
            this.absolute = Mathf.FloorToInt(absolute + 0.5f);
        }

        public void Set(Transform target, float relative, float absolute)
        {
            this.target = target;
            Set(relative, absolute);
        }
    }

    public enum AnchorUpdate { OnStart, OnUpdate, OnEnable }

    public AnchorPoint leftAnchor = new AnchorPoint();
    public AnchorPoint rightAnchor = new AnchorPoint(1f);
    public AnchorPoint bottomAnchor = new AnchorPoint();
    public AnchorPoint topAnchor = new AnchorPoint(1f);
    public AnchorUpdate updateAnchors = AnchorUpdate.OnUpdate;

    public GameObject cachedGameObject { get { return gameObject; } }
    public Transform cachedTransform { get { return transform; } }

    public abstract float alpha { get; set; }

    // The alpha this rect shows with: its own times that of the rects above it. It is worked out
    // again from alpha each time, as the toolkit does every frame, so a value set here does not last.
    public float finalAlpha
    {
        get
        {
            Transform p = transform.parent;
            UIRect parentRect = p != null ? p.GetComponentInParent<UIRect>() : null;
            return parentRect != null ? alpha * parentRect.finalAlpha : alpha;
        }
        set { }
    }

    public bool isAnchored
    {
        get { return leftAnchor.target != null || rightAnchor.target != null || bottomAnchor.target != null || topAnchor.target != null; }
    }

    public virtual bool isAnchoredHorizontally { get { return leftAnchor.target != null || rightAnchor.target != null; } }
    public virtual bool isAnchoredVertically { get { return bottomAnchor.target != null || topAnchor.target != null; } }

    public abstract Vector3[] worldCorners { get; }

    public void SetAnchor(Transform t)
    {
        leftAnchor.target = t;
        rightAnchor.target = t;
        topAnchor.target = t;
        bottomAnchor.target = t;
    }

    public void SetAnchor(GameObject go) { SetAnchor(go != null ? go.transform : null); }

    public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
    {
        SetAnchor(go);
        leftAnchor.Set(0f, left);
        rightAnchor.Set(1f, right);
        bottomAnchor.Set(0f, bottom);
        topAnchor.Set(1f, top);
    }

    public void ResetAnchors()
    {
        SetAnchor((Transform)null);
    }

    // Nothing is laid out on a screen here; anchors keep their values only.
    public void UpdateAnchors() { }

    public void Update() { UpdateAnchors(); }

    public void ResetAndUpdateAnchors() { ResetAnchors(); UpdateAnchors(); }

    public virtual void Invalidate(bool includeChildren) { }
}
