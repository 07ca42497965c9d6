/*
 * Each frame, in play and edit mode, projects two marker transforms through a source camera into
 * screen space and uses them to fit the attached camera. Start caches the attached camera and
 * falls back to the main camera when no source is set. Update does nothing until both markers and
 * a source camera exist. Results go to the camera's orthographic size and, when one is present, to
 * an ObliqueProjectionCamera's screen offset.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("NGUI/UI/Viewport Offset Camera")]
public class UIViewportOffset : MonoBehaviour
{
    public Camera sourceCamera;

    public Transform topLeft;
    public Transform bottomRight;

    public Rect CamRect;
    public float fullSize = 1.0f;
    public Vector3 tl_screen;
    public Vector3 br_screen;
    public Vector2 Size;
    public bool RetainSize = true;
    public Vector2 midpt = Vector2.zero;
    public Vector2 midpt_norm = Vector2.zero;

    #region Allocated variables
    private Camera mCam;
    #endregion



    public bool Init = false;

    void Start()
    {
        mCam = GetComponent<Camera>();
        if (sourceCamera == null)
        {
            sourceCamera = Camera.main;
        }
    }

	public void Update()
	{
		if (topLeft != null && bottomRight != null && sourceCamera != null)
		{
			tl_screen = sourceCamera.WorldToScreenPoint (topLeft.position);
			br_screen = sourceCamera.WorldToScreenPoint (bottomRight.position);
            // Midpoint of the projected markers in pixels: with tl (100,600) and br (500,200),
            // midpt is (300,400).
            midpt.Set((((br_screen.x - tl_screen.x) / 2.0f) + tl_screen.x) , ((tl_screen.y - br_screen.y) / 2.0f) + (br_screen.y ));
            // Same midpoint divided by the screen size; on an 800x800 screen that gives (0.375,
            // 0.5).
            midpt_norm.Set((((br_screen.x - tl_screen.x) / 2.0f) + tl_screen.x) / Screen.width, (((tl_screen.y - br_screen.y) / 2.0f) + br_screen.y)/ Screen.height);
            CamRect = mCam.rect;
            Size.x = bottomRight.localPosition.x - topLeft.localPosition.x;
            Size.y = topLeft.localPosition.y - bottomRight.localPosition.y;
            Rect CamPort = new Rect();
            if (!RetainSize)
            {
                CamPort.Set(tl_screen.x / Screen.width,
                                br_screen.y / Screen.height,
                                (br_screen.x - tl_screen.x) / Screen.width,
                                (tl_screen.y - br_screen.y) / Screen.height);

            }
            else
            {
                CamPort.Set(tl_screen.x / Screen.width,
                                br_screen.y / Screen.height,
                                CamRect.width, CamRect.height);
                CamPort.Set(0.0f, 0.0f, CamRect.width, CamRect.height);
                mCam.rect = CamPort;

            }
            // Orthographic size follows the viewport height fraction. With RetainSize off and the
            // markers above, the height is 400/800 = 0.5, so a fullSize of 1 gives 0.5; with
            // RetainSize on, the camera's existing rect height is used.
            float result = fullSize * CamPort.height;
            if (mCam.orthographicSize != result){
                mCam.orthographicSize = result;
            }

            ObliqueProjectionCamera ObliqueCam = null;
            ObliqueCam = GetComponent<ObliqueProjectionCamera>();
            if (ObliqueCam != null)
            {
                ObliqueCam.screenOffset.x = midpt_norm.x;
                ObliqueCam.screenOffset.y = midpt_norm.y;

            }

            // Set only after a frame in which all three references were present.
            Init = true;
        }

	}
}
