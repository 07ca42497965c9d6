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
    }

    public AnchorPoint leftAnchor = new AnchorPoint();
    public AnchorPoint rightAnchor = new AnchorPoint(1f);
    public AnchorPoint bottomAnchor = new AnchorPoint();
    public AnchorPoint topAnchor = new AnchorPoint(1f);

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

    public abstract Vector3[] worldCorners { get; }

    public void SetAnchor(Transform t)
    {
        leftAnchor.target = t;
        rightAnchor.target = t;
        topAnchor.target = t;
        bottomAnchor.target = t;
    }

    // Nothing is laid out on a screen here; anchors keep their values only.
    public void UpdateAnchors() { }

    public void Update() { UpdateAnchors(); }
}
