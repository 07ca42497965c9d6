/*
 * Replaces the attached camera's projection matrix on every LateUpdate while UpdateCam is set,
 * including in edit mode. With UseU it builds a standard off-center frustum from the left, right,
 * bottom and top fields. Otherwise it derives those bounds from screenOffset and the NDC extents
 * and builds a matrix scaled by the camera's field of view and the screen aspect. In that case the
 * bounds only shift the center terms. Setting Dump logs the current matrix once from Update.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ObliqueProjectionCamera : MonoBehaviour 
{
	public bool UpdateCam;
	public bool Dump;
	public bool UseU;
	
	public float left = 0.2f;
	public float right = -0.2f;
	public float top = 0.2f;
	public float bottom = -0.2f;
	public float width = 1.0f;
	
	public float widthNDC=2;
	public float heightNDC=2;

    public Vector2 perspectiveOffset = new Vector2(0.0f, 0.0f);
    public Vector2 screenOffset = new Vector2(0.0f, 0.0f);
	
    // Use this for initialization
    void Start () 
	{
	}
	

	public void SetPerspectiveOffset(Vector2 offset) 
	{
		Debug.LogError("Setting screen offset from center:"+offset);
		perspectiveOffset = offset;
	}

	/// <summary>
	/// Converts a vertical field of view in radians to the horizontal one for the current screen
	/// aspect, using 2·atan(tan(v/2)·w/h).
	/// </summary>
	private static float HFOV(float VFOV)
	{
		float w = Screen.width;
		float h = Screen.height;
		float result=0;
		result = 2 * Mathf.Atan( Mathf.Tan( VFOV/2 ) * ( w / h ));
		return result;
	}

	// Update is called once per frame
	void Update () 
	{
		if (Dump) 
		{
			Dump=false;
			Camera cam = GetComponent<Camera>();
			Matrix4x4 m=cam.projectionMatrix;
			Debug.Log(m);
			
			Debug.Log("e:"+(1f/Mathf.Tan(HFOV(Mathf.Deg2Rad*cam.fieldOfView)/2f)));
		}
	}
	
	void LateUpdate () 
	{
		if (UpdateCam) 
		{
			Camera cam = GetComponent<Camera>();
			if (UseU) 
			{
				Matrix4x4 m=PerspectiveOffCenter(left, right, bottom, top, cam.nearClipPlane, cam.farClipPlane);
				cam.projectionMatrix = m;
			} 
			else
			{
				// Scales screenOffset by twice the NDC extent and writes it back, so a value set
				// through SetPerspectiveOffset is overwritten on each frame in this mode.
				perspectiveOffset.x = screenOffset.x * (widthNDC*2);
    			perspectiveOffset.y = screenOffset.y * (heightNDC*2);

				// The two widthNDC/2 terms cancel, so left is just -perspectiveOffset.x / widthNDC
				// and the window keeps a width of widthNDC. Example: widthNDC 2 and screenOffset.x
				// 0.1 give perspectiveOffset.x 0.4, left -0.2 and right 1.8, so POCK's a term is
				// 1.6 / 2 = 0.8.
				left = -widthNDC /2- perspectiveOffset.x/widthNDC + widthNDC /2; 
				right = left + widthNDC;

				bottom = -heightNDC /2 - perspectiveOffset.y/heightNDC + heightNDC /2; 
				top = bottom + heightNDC;

				
				Matrix4x4 m=POCK(left, right, bottom, top, cam.nearClipPlane, cam.farClipPlane,cam.fieldOfView);	
				cam.projectionMatrix = m;
			}
		}
	}

	static private Matrix4x4 POCK(float left, float right, float bottom, float top, float near, float far,float fov)
	{
		// x is the cotangent of half the horizontal FOV, and multiplying it by width/height gives
		// the cotangent of half the vertical FOV. The bounds feed only a and b, so they shift the
		// frustum without resizing it.
		float x=1f/Mathf.Tan(HFOV(Mathf.Deg2Rad*fov)/2);
		float y=x*Screen.width/Screen.height;
		float a = (right + left) / (right - left);
		float b = (top + bottom) / (top - bottom);
		float c = -(far + near) / (far - near);
		float d = -(2*far*near) / (far-near);
		float e = -1;

		Matrix4x4 m =new Matrix4x4();
			
		m[0,0]=x; 	m[0,1]=0.0f;	m[0,2]=a;	m[0,3]=0.0f;
		m[1,0]=0.0f;m[1,1]=y;		m[1,2]=b;	m[1,3]=0.0f;
		m[2,0]=0.0f;m[2,1]=0.0f;	m[2,2]=c;	m[2,3]=d;
		m[3,0]=0.0f;m[3,1]=0.0f;	m[3,2]=e;	m[3,3]=0.0f;
		
		
		return m;
	}
	
	static private Matrix4x4 PerspectiveOffCenter(float left, float right, float bottom, float top, float near, float far)
	{
		// Scale follows from near and the window size, so the bounds are distances at the near
		// plane; equal left and right, or equal top and bottom, divide by zero.
		float x=(2.0f*near)/(right-left);
		float y=(2.0f*near)/(top-bottom);
		float a = (right + left) / (right - left);
		float b = (top + bottom) / (top - bottom);
		float c = -(far + near) / (far - near);
		float d = -(2*far*near) / (far-near);
		float e = -1;

		Matrix4x4 m =new Matrix4x4();
			
		m[0,0]=x; 	m[0,1]=0.0f;	m[0,2]=a;	m[0,3]=0.0f;
		m[1,0]=0.0f;m[1,1]=y;		m[1,2]=b;	m[1,3]=0.0f;
		m[2,0]=0.0f;m[2,1]=0.0f;	m[2,2]=c;	m[2,3]=d;
		m[3,0]=0.0f;m[3,1]=0.0f;	m[3,2]=e;	m[3,3]=0.0f;
		
		
		return m;
	}
}
