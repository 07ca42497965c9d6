/*
 * Shows or hides a wall's visibility targets depending on whether the camera sits in front of the
 * reference transform's forward face. Awake fills in unassigned references, and Start and OnEnable
 * set the state on activation. Update re-checks after movement and forwards only actual changes to
 * SetVisible.
 */
using UnityEngine;

public class WallVisibilityController : MonoBehaviour 
{
    public Camera Camera;
    public Transform CameraTransform;
    public Transform Reference;
    public VisibilityCache[] Targets;
    public FurnitureView TargetView;

    private bool _visible = true;

    private void Awake()
    {
        if (!Camera)
        {
            var go = GameObject.FindGameObjectWithTag("MainCamera");
            if (go)
            {
                Camera = go.GetComponent<Camera>();
            }
        }
        if (!CameraTransform)
        {
            CameraTransform = Camera.transform;
        }
        if (!Reference)
        {
            Reference = transform;
        }
    }

    private void Start()
    {
        var visible = IsFacing(Reference, CameraTransform);
        SetVisible(visible);
    }

    private void OnEnable()
    {
        var visible = IsFacing(Reference, CameraTransform);
        SetVisible(visible);
    }

    private void Update()
    {
        // Recomputes only when both transforms have hasChanged set.
        if (!Reference || !Reference.hasChanged ||
            !CameraTransform || !CameraTransform.hasChanged)
        {
            return;
        }
        var visibility = IsFacing(Reference, CameraTransform);
        if (_visible != visibility)
        {
            SetVisible(visibility);
        }
    }

    public void SetVisible(bool visible)
    {
        _visible = visible;
        if (Targets != null)
        {
            foreach (var target in Targets)
            {
                if (!target)
                {
                    continue;
                }
                target.SetVisible(visible);
            }
        }
        if (TargetView)
        {
            TargetView.HiddenFromCamera = !visible;
        }
    }

    private bool IsFacing(Transform reference, Transform camera)
    {
        var direction = camera.position - reference.position;
        // A positive dot product means the camera lies on the side the forward axis points to. For
        // example, with forward (0,0,1) and the camera 5 units ahead, the product is 5 and the
        // wall is visible. A camera behind the wall, or exactly side-on, gives 0 or less and the
        // wall is hidden.
        return Vector3.Dot(reference.forward, direction) > 0f;
    }
}
