/*
 * Each LateUpdate, takes the screen rectangle spanned by two world-space markers as seen by the
 * source camera and makes it this camera's normalized viewport rect. It also scales the
 * orthographic size with the rect's height. The camera is disabled while topLeft is inactive in
 * the hierarchy and left unchanged while either marker is unassigned.
 */
using UnityEngine;
 
[ExecuteInEditMode]
[RequireComponent(typeof (Camera))]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
public class UIViewport : MonoBehaviour 
{
        public Camera sourceCamera;
        public Transform topLeft, bottomRight;
        public float fullSize = 1.0f;
        private Camera mCam;
		
        void Start ()
        {
                mCam = GetComponent<Camera>();
                if (sourceCamera == null) sourceCamera = Camera.main;
        }
		
        void LateUpdate ()
        {
                if (topLeft != null && bottomRight != null)
                {
                        if(topLeft.gameObject.activeInHierarchy)
                        {
                                var tl  = sourceCamera.WorldToScreenPoint (topLeft.position);
                                var br  = sourceCamera.WorldToScreenPoint (bottomRight.position);
                                // Calculate the normalized viewport coordinates
                                var rect = new Rect (tl.x/Screen.width, br.y/Screen.height, (br.x-tl.x)/Screen.width, (tl.y-br.y)/Screen.height);
						
                                // Example: markers at screen (100, 500) and (300, 200) on a
                                // 1000×1000 screen give a rect with x 0.1, y 0.2, width 0.2 and
                                // height 0.3, so with fullSize 1 the orthographic size becomes
                                // 0.3.
                                var fs = fullSize * rect.height;
						
                                // Rect and size are assigned only when they differ from the
                                // camera's current values.
                                if (rect != mCam.rect) mCam.rect = rect;
                                if (mCam.orthographicSize != fs) mCam.orthographicSize = fs;
                                mCam.enabled = true;
                        }
                        else
                        {
                                mCam.enabled=false;
                        }
                }
        }
}
