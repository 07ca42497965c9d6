using UnityEngine;


/// <summary>
/// Helper class for updating visibility and enabled flags on objects
/// Allows visibility for rendering and collision to be customised
/// </summary>
public class VisibilityCache : MonoBehaviour 
{

    /// <summary>
    /// Empty or unset at Awake, this is filled with every Renderer under the object, including
    /// inactive ones.
    /// </summary>
    public Renderer[] Renderers;

    public Collider Touch;
    public Collider Collider;

    private void Awake()
    {
        if (this.Renderers == null || this.Renderers.Length == 0)
        {
            this.Renderers = GetComponentsInChildren<Renderer>(true);
        }

        if (Touch == null)
        {
            
            // Touch and Collider are looked up by child name only when not assigned; a missing
            // child leaves them null.
            Transform t = transform.Find("Touch");
            if (t)
            {
                Touch = t.GetComponent<Collider>();
            }
        }
        if (Collider == null)
        {
            Transform t = transform.Find("Collider");
            if (t)
            {
                Collider = t.GetComponent<Collider>();
            }
        }
    }

    /// <summary>
    /// Call this when creating the object as the cache may not be started at this point.
    /// </summary>
    public void Init()
    {
        this.Renderers = GetComponentsInChildren<Renderer>(true);
        Transform t = transform.Find("Touch");
        if (t)
        {
            Touch = t.GetComponent<Collider>();
        }
        t = transform.Find("Collider");
        if (t)
        {
            Collider = t.GetComponent<Collider>();
        }
    }
    /// <summary>
    /// Change renderers and touch visibility here.
    /// </summary>
    public void SetVisible(bool visible)
    {
        if (this.Renderers != null)
        {
            for (int i = 0; i < this.Renderers.Length; i++)
            {
                Renderer r = this.Renderers[i];
                if (r != null)
                {
                    r.enabled = visible;
                }
            }
        }

        if (Touch)
        {
            Touch.enabled = visible;

        }
    }
}
