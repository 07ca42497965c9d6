/*
 * Places this UI object over a world-space target in each LateUpdate. The target position plus
 * Offset is projected to viewport coordinates by the main or chosen camera, then mapped back into
 * world space through the UI camera for this object's layer. When that point leaves a margin
 * around the screen or falls behind the camera, the object hides itself through its UIPanel or
 * UIWidget, and it shows itself again when the point returns.
 */
using UnityEngine;

public class UIFollow : MonoBehaviour {
    private Transform _cachedTransform;
    private UnityEngine.Camera _uiCamera;
    private UnityEngine.Camera _mainCamera;
    private Vector3 _vp;
    private Vector3 _wp;
    private UIPanel _panel;
    private UIWidget _widget;

    public Transform Target;
    public Vector3 Offset;
    public Camera CameraToUse;
    private bool _isViewport = true;
    public bool UseMainCamera = true;

    void Awake() {
        _cachedTransform = transform;
        _panel = gameObject.GetComponent<UIPanel>();
        _widget = gameObject.GetComponent<UIWidget>();
    }

    void Start() {
        Init ();
    }

    /// <summary>
    /// Cameras are resolved only here, so call Init again after changing UseMainCamera or
    /// CameraToUse.
    /// </summary>
    public void Init() {
        if (UseMainCamera) {
            _mainCamera = Camera.main;
        } else {
            _mainCamera = CameraToUse;
        }

        var cam = UICamera.FindCameraForLayer(gameObject.layer);
        _uiCamera = cam.GetComponent<Camera>();
    }

    void LateUpdate() {
        if(Target==null)
            return;
        
        _vp = _mainCamera.WorldToViewportPoint(Target.position + Offset);
        // The 0.1 margin keeps the object visible slightly past the edges, so an x of 1.05 still
        // counts; z must be positive, which means the point is in front of the camera.
        _isViewport = (_vp.z > 0f && _vp.x > -0.1f && _vp.x < 1.1f && _vp.y > -0.1f && _vp.y < 1.1f);

        if (_isViewport) {
            if (_panel != null && !_panel.enabled) {
                _panel.enabled = true;
            }
            else if (_widget != null && _widget.alpha == 0f){
                _widget.alpha = 1f;
            }

            _wp = _uiCamera.ViewportToWorldPoint(_vp);
            // The z from the conversion is thrown away and replaced by a fixed world z.
            _wp.z = -0.00625f;
            _cachedTransform.position = _wp;
        }else{
            if(_panel != null && _panel.enabled) {
                _panel.enabled = false;
            }else if (_widget != null && _widget.alpha > 0f) {
                _widget.alpha = 0f;
            }
        }
    }
}
